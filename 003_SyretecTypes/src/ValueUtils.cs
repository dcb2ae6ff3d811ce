/*
 * Converts primitive values, strings, BCD numbers, IP addresses, dates, time spans, enums and
 * runtime types to and from a growable byte array. Writers take the buffer and a position by ref,
 * grow the buffer through CheckBufferSize when needed and move the position past what they wrote.
 * Readers check that enough bytes remain, return false instead of throwing when they do not, and
 * advance the position on success. The firstHigh flag sets the byte order of multi-byte fields:
 * true puts the most significant byte first. Readers and writers come in matching pairs, so a
 * record must be read back with the same sequence of calls and flags that wrote it; composite
 * layouts such as tagged objects, nullable doubles and dates are built by chaining the
 * single-value methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Reflection;

namespace Syretec.Types
{
	/// <summary>
	/// Static helpers, many of them extension methods on byte[] and string, grouped as
	/// writer/reader pairs over the same byte layout. The class has no fields, so calls share
	/// nothing but the buffer and the position that the caller passes in.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public static class ValueUtils
	{
        /// <summary>
        /// Записывает тип в массив байт.
        /// </summary>
        public static void TypeToData(Type type, ref byte[] data, ref int index, bool firstHigh)
        {
            // A one-byte presence flag comes first, so a null type costs a single zero byte and
            // DataToType can return success with a null result without reading further.
            bool isType = type != null;
            BoolToData(isType, ref data, ref index);

            if (!isType) return;

            // Both names are written as a 2-byte length followed by UTF-16 bytes. The assembly's
            // full name, with version, culture and key token, lets DataToType load that assembly
            // before it resolves the type inside it.
            WideStringToData(type.Assembly.FullName, ref data, ref index, firstHigh);
            WideStringToData(type.FullName, ref data, ref index, firstHigh);
        }
        /// <summary>
        /// Читает тип из массива байт.
        /// </summary>
        public static bool DataToType(byte[] data, ref int index, bool firstHigh, out Type type)
        {
            type = null;
            bool isType;

            // A short buffer fails here. A zero flag is a valid empty type and returns true with
            // type left null.
            if (!DataToBool(data, ref index, out isType)) return false;
            if (!isType) return true; // Пустой тип.

            string assemblyName;
            string typeName;

            // Names are read in the same order that TypeToData wrote them.
            if (!DataToWideString(data, ref index, firstHigh, out assemblyName)) return false;
            if (!DataToWideString(data, ref index, firstHigh, out typeName)) return false;

            // Assembly.Load can throw for a missing or malformed name. Every such exception, and a
            // null result, becomes false, so callers see one failure path.
            try
            {
                // Загружаю сборку.
                Assembly assembly = Assembly.Load(assemblyName);

                if (assembly == null) return false;

                // Получаю тип.
                type = assembly.GetType(typeName);

                // Assembly.GetType(string) returns null rather than throwing when the name is not
                // found in that assembly, so this null check is the only not-found signal.
                if (type == null) return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// Записывает строку. В начале — размер строки в байтах.
		/// </summary>
        public static void String2ToData(string value, ref byte[] data, ref int offset)
		{
            // Uses UTF-8 with a one-byte length prefix, so at most 255 encoded bytes of the text
            // are stored.
            String2ToData(value, ref data, ref offset, Encoding.UTF8, 1, false);
		}
        /// <summary>
        /// Записывает строку. В начале — размер строки в байтах.
        /// </summary>
        public static void String2ToData(string value, ref byte[] data, ref int offset, Encoding encoding, byte size, bool firstHigh)
        {
            // Null is written as an empty string, which is just a zero length prefix.
            if (value == null)
                value = String.Empty;

            // Размер строки в байтах.
            int count = encoding.GetByteCount(value);

            // Any size other than 1 selects a 2-byte prefix in firstHigh order. The count is
            // clamped to what the prefix can hold, and the same clamped count limits the bytes
            // copied. For example, a 300-byte string with size 1 writes prefix 255 followed by its
            // first 255 encoded bytes.
            if (size == 1)
            {
                if (count > byte.MaxValue) count = byte.MaxValue;

                // Записываю размер.
                ByteToData((byte)count, ref data, ref offset);
            }
            else
            {
                if (count > ushort.MaxValue) count = ushort.MaxValue;

                // Записываю размер.
                UInt16ToData((ushort)count, ref data, ref offset, firstHigh);
            }

            // The prefix is already written and offset points past it, so the buffer only needs
            // room for count more bytes.
            CheckBufferSize(ref data, offset + count);

            // Записываю строку.
            Buffer.BlockCopy(encoding.GetBytes(value), 0, data, offset, count);

            // Увеличиваю смещение на размер строки.
            offset += count;
        }
        
        /// <summary>
		/// Считывает UTF8-строку.
		/// </summary>
        public static bool DataToString2(byte[] data, ref int offset, out string value)
		{
            // Reads what the short String2ToData overload writes: UTF-8, a one-byte length and no
            // trimming.
            return DataToString2(data, ref offset, Encoding.UTF8, 1, false, false, out value);
		}

        /// <summary>
        /// Считывает строку.
        /// </summary>
        public static bool DataToString2(byte[] data, ref int offset, Encoding encoding, byte sizeCount, bool firstHigh, bool filter, out string value)
        {
            // value is empty on every failure path.
            value = String.Empty;

            int count;
            
            // Считываю длину строки.
            if (sizeCount == 1)
            {
                // sizeCount 1 reads a one-byte length; any other value reads a 2-byte length in
                // firstHigh order. This matches the size argument of String2ToData.
                byte countN;

                if (!DataToByte(data, ref offset, out countN))
                    return false;

                count = countN;
            }
            else
            {
                ushort countN;

                if (!DataToUInt16(data, ref offset, firstHigh, out countN))
                    return false;

                count = countN;
            }
            
            // If the declared length runs past the buffer, the method returns false with offset
            // already moved past the prefix.
            if (offset + count > Utils.Length(data)) return false;

            value = encoding.GetString(data, offset, count);

            offset += count;

            // filter strips spaces and NUL characters from both ends, which suits fixed-size
            // fields padded with either.
            if (filter)
                value = value.Trim(new char[] { ' ', '\0' });

            return true;
        }

        /// <summary>
        /// Clr.Equals for null values too.
        /// </summary>       
        public static bool ValueEquals(Object value1, Object value2)
        {
            // Uses value1's own Equals, so two nulls are equal and a null never equals a non-null.
            // Boxed numbers compare by their own type's Equals, so a boxed int 5 and a boxed long
            // 5 are not equal.
            if (value1 != null)
                return value1.Equals(value2);

            return value2 == null;
        }

        /// <summary>
		/// Записывает строковое представление числа в формате BCD.
		/// </summary>
		public static void BcdStrToData(string value, ref byte[] data, ref int offset, bool firstHigh)
		{
			// Each byte holds two digits, so an odd digit count needs one extra byte. For "12345",
			// 5/2 = 2, which is bumped to 3.
			int size = (Utils.Length(value) / 2); // Количество пар цифр.

            if (Utils.Length(value) % 2 != 0)
                size++;

            // Записываю.
            BcdStrToData(value, size, ref data, ref offset, firstHigh);
		}
        /// <summary>
        /// Записывает строковое представление числа в формате BCD.
        /// </summary>
        public static void BcdStrToData(string value, int size, ref byte[] data, ref int offset, bool firstHigh)
        {
            // An odd-length string gets a leading '0' so digits pair from the right: "12345"
            // becomes "012345", with pairs "01", "23" and "45".
            if (Utils.Length(value) % 2 != 0)
                value = "0" + value;

            // If the string has more pairs than size, only the first size pairs (the leading
            // digits) are kept. For "123456" with size 2, "12" and "34" are kept.
            int count = (Utils.Length(value) / 2); // Количество пар цифр.

            // Проверка на размер.
            if (count > size)
                count = size;

            // A zeroed scratch array of exactly size bytes keeps unused positions at 0, and the
            // output is always size bytes long whatever the string length.
            byte[] dataTmp = new byte[size];

            // Перебираю пары цифр.
            for (int i = 0; i < count; i++)
            {
                // Читаю из строки пару цифр.
                byte number;

                // Each pair is parsed as hex, so a decimal digit pair maps straight to its nibbles
                // ("45" becomes 0x45). A pair that fails to parse is written as 0.
                if (!byte.TryParse(value.Substring(i * 2, 2), NumberStyles.HexNumber, null, out number))
                    number = 0;

                // With firstHigh, pairs are right-aligned in reading order, most significant
                // first. Without it, pairs are stored reversed from index 0, least significant
                // first. For "012345" with size 4, firstHigh gives 00 01 23 45 and the other order
                // gives 45 23 01 00.
                if (firstHigh)
                    dataTmp[size - count + i] = number;
                else
                    dataTmp[count - i - 1] = number;
            }

            // Записываю в поток.
            ArrayToData(dataTmp, 0, ref data, ref offset, dataTmp.Length);
        }

        /// <summary>
        /// Преобразует строку в массив ushort.
        /// </summary>
        public static ushort[] StrHexToArray2(string str)
        {
            // Splits on a single space by default.
            return StrHexToArray2(str, ' ');
        }

        /// <summary>
        /// Преобразует строку в массив ushort.
        /// </summary>
        public static ushort[] StrHexToArray2(string str, char divider)
        {
            // A null string gives an empty array. An empty string gives one element (0), because
            // Split returns one empty item.
            if (str == null)
                return new ushort[0];


            List<ushort> data = new List<ushort>();

            // Every item produces exactly one element, so result positions match item positions.
            // "12 ab  zz" gives 0x0012, 0x00AB, 0, 0: both the empty item between the two spaces
            // and "zz" become 0.
            foreach (string item in str.Split(divider))
            {
                ushort value;

                if (!ushort.TryParse(item, NumberStyles.HexNumber, null, out value))
                    value = 0; // Запрещенные символы пропускаем. Например, пробелы.

                data.Add(value);
            }

            return data.ToArray();
        }

        /// <summary>
        /// Преобразует массив в строку.
        /// </summary>
        public static string DataToStrHex2(ushort[] data)
        {
            // Uses a single-space divider, the same as StrHexToArray2's default, so the output
            // parses back with it.
            return DataToStrHex2(data, ' ');
        }

        /// <summary>
        /// Преобразует массив в строку.
        /// </summary>
        public static string DataToStrHex2(ushort[] data, char divider)
        {
            // Null data gives an empty string; otherwise the whole array is formatted.
            if (data == null)
                return String.Empty;

            return DataToStrHex2(data, 0, data.Length, divider);
        }

        /// <summary>
        /// Записывает данные в строку. Укорачивает длину строки.
        /// </summary>
        public static string DataToStrHex2(ushort[] data, int offset, int length, char divider)
        {
            // Turns the char divider into a one-character string for the string overload.
            return DataToStrHex2(data, offset, length, Convert.ToString(divider));
        }

        /// <summary>
        /// Записывает данные в строку. Укорачивает длину строки.
        /// </summary>
        public static string DataToStrHex2(ushort[] data, int offset, int length, string divider)
        {
            // A zero length returns an empty string before any element is read. Otherwise offset
            // through offset+length-1 must lie within data.
            if (data == null || length == 0)
                return String.Empty;

            StringBuilder result = new StringBuilder();

            // Each value becomes four uppercase hex digits, with the divider only between items:
            // {0x12, 0xABCD} gives "0012 ABCD".
            for (int i = offset; i < offset + length; i++)
            {
                if (i > offset) result.Append(divider);

                result.Append(data[i].ToString("X4"));
            }

            return result.ToString();
        }

		/// <summary>
		/// Читает строковое представление числа в формате BCD.
		/// </summary>
		public static bool DataToBcdStr(byte[] data, ref int offset, int size, out string value)
		{
			// Defaults to least significant byte first and strips leading zeros.
			return DataToBcdStr(data, ref offset, size, false, out value);
		}
        /// <summary>
        /// Читает строковое представление числа в формате BCD.
        /// </summary>
        public static bool DataToBcdStr(byte[] data, ref int offset, int size, bool firstHigh, out string value)
        {
            // Strips leading zeros by default.
            return DataToBcdStr(data, ref offset, size, firstHigh, true, out value);
        }
        /// <summary>
        /// Читает строковое представление числа в формате BCD.
        /// </summary>
        public static bool DataToBcdStr(byte[] data, ref int offset, int size, bool firstHigh, bool removeZero, out string value)
        {
            // On a short buffer the method returns false, and offset has already advanced past any
            // bytes read.
            value = String.Empty;

            StringBuilder str = new StringBuilder();

            // Перебираю байты.
            for (int i = 0; i < size; i++)
            {
                // Читаю байт.
                byte bt;
                // Each step consumes exactly one byte, so a successful call always moves offset by
                // size.
                if (!DataToByte(data, ref offset, out bt))
                    return false;

                // Преобразую байт в строку.
                string s = bt.ToString("X2");

                // Each byte becomes two hex digits. With firstHigh, bytes keep stream order;
                // otherwise each byte is prepended, so the text always reads most significant
                // first. Bytes 45 23 01 with firstHigh false give "012345".
                if (firstHigh)
                    str.Append(s);
                else
                    str.Insert(0, s);
            }

            // Leading '0's are removed, but one digit is always kept: "000123" becomes "123" and
            // "0000" becomes "0". With size 0 the string stays empty because the index starts at
            // -1.
            if (removeZero)
            {
                // Избавляюсь от лидирующих нулей.
                int index = str.Length - 1; // на случай если не найдется 0.

                // Ищу индекс.
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] != '0')
                    {
                        index = i;
                        break;
                    }
                }

                if (index > 0)
                    str.Remove(0, index);
            }

            value = str.ToString();

            return true;
        }

        /// <summary>
        /// Читает BCD-число.
        /// </summary>
        public static bool DataToBcd(byte[] data, ref int offset, byte sizeValue, bool firstHigh, out ulong value)
        {
            // Each byte holds two decimal digits, tens in the high nibble and units in the low
            // one. A byte adds tens*10+units times 100 to the power of its position.
            value = 0;

            // Перебираю байты.
            for (int i = 0; i < sizeValue; i++)
            {
                // Читаю байт (два числа в диапазоне от 0 до 9).
                byte item;
                if (!DataToByte(data, ref offset, out item)) return false;

                int normal = item & 0x0F;
                int tens = (item >> 4) & 0x0F;

                // A nibble above 9 is not a decimal digit, so the read fails at that byte.
                if (normal > 9 || tens > 9) return false;

                int index = i;

                // Without firstHigh, the first byte is the lowest pair; with it, the first byte is
                // the highest. Bytes 12 34 with firstHigh give 12*100 + 34 = 1234, and without it
                // give 12 + 34*100 = 3412.
                if (firstHigh) index = sizeValue - i - 1;

                value += (ulong)((normal + (tens * 10)) * (Math.Pow(100, index)));
            }

            return true;
        }
        /// <summary>
        /// Читает BCD-число.
        /// </summary>
        public static bool DataToBcd8(byte[] data, ref int offset, out byte value)
        {
            // One byte holds at most 99, so the cast to byte keeps every digit.
            value = 0;

            ulong valueN;

            if (!DataToBcd(data, ref offset, 1, false, out valueN))
                return false;

            value = (byte)valueN;

            return true;
        }
        
        /// <summary>
        /// Читает BCD-число.
        /// </summary>
        public static bool DataToBcd16(byte[] data, ref int offset, bool firstHigh, out ushort value)
        {
            // Two bytes give at most 9999, which fits in ushort.
            value = 0;

            ulong valueN;

            if (!DataToBcd(data, ref offset, 2, firstHigh, out valueN))
                return false;

            value = (ushort)valueN;

            return true;
        }

        /// <summary>
        /// Читает BCD-число.
        /// </summary>
        public static bool DataToBcd32(byte[] data, ref int offset, bool firstHigh, out uint value)
        {
            // Four bytes give at most 99,999,999, which fits in uint.
            value = 0;

            ulong valueN;

            if (!DataToBcd(data, ref offset, 4, firstHigh, out valueN))
                return false;

            value = (uint)valueN;

            return true;
        }
        /// <summary>
        /// Читает BCD-число.
        /// </summary>
        public static bool DataToBcd64(byte[] data, ref int offset, bool firstHigh, out ulong value)
        {
            // Eight bytes cover up to sixteen decimal digits.
            value = 0;

            ulong valueN;

            if (!DataToBcd(data, ref offset, 8, firstHigh, out valueN))
                return false;

            value = valueN;

            return true;
        }

		/// <summary>
		/// Reads the raw number with the least significant byte first.
		/// </summary>
		public static bool DataToEnum2<T>(byte[] data, ref int offset, int sizeMask, out T enumValue) where T : IConvertible
		{
            return DataToEnum2(data, ref offset, sizeMask, false, out enumValue);
		}

        /// <summary>
        /// Reads sizeMask bytes as an unsigned number through DataToMask, then turns it into T
        /// through ConvertToType with onlyFromSettings false. On a short buffer the method returns
        /// false and T's default.
        /// </summary>
        public static bool DataToEnum2<T>(byte[] data, ref int offset, int sizeMask, bool firstHigh, out T enumValue) where T : IConvertible
        {
            enumValue = default(T);

            // Читаю маску.
            ulong mask;
            if (!DataToMask(data, ref offset, sizeMask, firstHigh, out mask))
                return false;

            enumValue = ConvertToType<T>(mask, false);

            return true;
        }

        /// <summary>
        /// Extension-method form with the same layout as DataToEnum2; defaults to least significant
        /// byte first.
        /// </summary>
        public static bool DataToEnum<T>(this byte[] data, ref int offset, int sizeMask, out T enumValue) where T : IConvertible
        {
            return DataToEnum(data, ref offset, sizeMask, false, out enumValue);
        }

        /// <summary>
        /// Follows the same steps as DataToEnum2: DataToMask, then ConvertToType with
        /// onlyFromSettings false. DataToDateTime2000_2 calls it with sizeMask 1 to read a
        /// DateTimeKind.
        /// </summary>
        public static bool DataToEnum<T>(this byte[] data, ref int offset, int sizeMask, bool firstHigh, out T enumValue) where T : IConvertible
        {
            enumValue = default(T);

            // Читаю маску.
            ulong mask;
            if (!DataToMask(data, ref offset, sizeMask, firstHigh, out mask))
                return false;

            enumValue = ConvertToType<T>(mask, false);

            return true;
        }
        
        /// <summary>
		/// Читает маску.
		/// </summary>
		public static bool DataToMask(byte[] data, ref int offset, int sizeMask, bool firstHigh, out ulong mask)
		{
			// maskBytes starts null, so DataToArray allocates exactly sizeMask bytes for the copy
			// before they are assembled into a ulong.
			mask = 0;

			// Читаю маску.
			byte[] maskBytes = null;
			if (!DataToArray(data, ref offset, ref maskBytes, 0, sizeMask)) return false;

			for (int i = 0; i < sizeMask; i++)
			{
				int index = i;

				// Without firstHigh, byte i carries weight 256^i; with firstHigh the order is
				// reversed. For bytes 01 02, firstHigh false gives 0x0201 and true gives 0x0102.
				// Sizes up to 8 fit in the ulong.
				if (firstHigh) index = sizeMask - i - 1;

				mask += ((ulong)maskBytes[index] << (8 * i));
			}

			return true;
		}

        /// <summary>
        /// Преобразует UInt64 в Enum.
        /// </summary>
        public static T ConvertToType<T>(ulong value) where T : IConvertible
        {
            // The single-argument form passes onlyFromSettings as true.
            return ConvertToType<T>(value, true);
        }

        public static T ConvertToType<T>(ulong value, bool onlyFromSettings) where T : IConvertible
        {
            T result;

            // For an enum T, the number first becomes an enum value through Enum.ToObject. That
            // value is then passed through SettingsAttribute's string conversion and back, with
            // onlyFromSettings passed along, and the object returned becomes the result.
            if (typeof(T).IsEnum)
            {
                result = (T)Enum.ToObject(typeof(T), value);

                // Из сервисного класса с атрибутами энумов, если указаны (если взяли во внешнем коде — получится уже из системы).
                string atts = SettingsAttribute.EnumToStr(result, onlyFromSettings);

                result = (T)SettingsAttribute.StrToEnum(atts, typeof(T));
            }
            else
            {
                // Other types go through Convert.ChangeType, which throws OverflowException when
                // the number doesn't fit T, for example 300 into byte.
                result = (T)Convert.ChangeType(value, typeof(T), null);
            }

            return result;
        }

        /// <summary>
        /// One BCD byte holds two digits, so only value % 100 is stored: 123 becomes 0x23.
        /// </summary>
        public static void ByteToBcd(byte value, ref byte[] data, ref int offset)
        {
            ValueToBcd(value, 1, ref data, ref offset, false);
        }

        public static void ByteToBcd(byte value, ref byte[] data, ref int offset, bool firstHigh)
        {
            ValueToBcd(value, 1, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Two bytes hold four digits, so 12345 is stored as 2345.
        /// </summary>
        public static void UInt16ToBcd(ushort value, ref byte[] data, ref int offset)
        {
            ValueToBcd(value, 2, ref data, ref offset, false);
        }

        public static void UInt16ToBcd(ushort value, ref byte[] data, ref int offset, bool firstHigh)
        {
            ValueToBcd(value, 2, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Four bytes hold eight decimal digits.
        /// </summary>
        public static void UInt32ToBcd(uint value, ref byte[] data, ref int offset)
        {
            ValueToBcd(value, 4, ref data, ref offset, false);
        }

        public static void UInt32ToBcd(uint value, ref byte[] data, ref int offset, bool firstHigh)
        {
            ValueToBcd(value, 4, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Eight bytes hold sixteen decimal digits.
        /// </summary>
        public static void UInt64ToBcd(ulong value, ref byte[] data, ref int offset)
        {
            ValueToBcd(value, 8, ref data, ref offset, false);
        }
        public static void UInt64ToBcd(ulong value, ref byte[] data, ref int offset, bool firstHigh)
        {
            ValueToBcd(value, 8, ref data, ref offset, firstHigh);
        }
        
        /// <summary>
        /// Convert From data to value.
        /// </summary>
        public static bool DataToValue<T>(byte[] data, ref int offset, bool firstHigh, out T value) where T : IConvertible
        {
            // Chooses the reader by comparing typeof(T) with each supported type. For any other T
            // nothing is read, value stays default and the method returns true.
            value = default(T);

            // Читаю значение.

            if (typeof(T) == typeof(byte))
            {
                byte resultByte;
                if (!DataToByte(data, ref offset, out resultByte)) return false;
                // Boxing to object and unboxing to T is needed because a concrete byte can't be
                // cast straight to a type parameter. The unbox succeeds because T is exactly that
                // type.
                value = (T)(object)resultByte;
            }
            else if (typeof(T) == typeof(sbyte))
            {
                sbyte resultSByte;
                if (!DataToSByte(data, ref offset, out resultSByte)) return false;
                value = (T)(object)resultSByte;
            }
            else if (typeof(T) == typeof(UInt16))
            {
                UInt16 resultUint16;
                if (!DataToUInt16(data, ref offset, firstHigh, out resultUint16)) return false;
                value = (T)(object)resultUint16;
            }
            else if (typeof(T) == typeof(Int16))
            {
                Int16 resultInt16;
                if (!DataToInt16(data, ref offset, firstHigh, out resultInt16)) return false;
                value = (T)(object)resultInt16;
            }
            else if (typeof(T) == typeof(UInt32))
            {
                UInt32 resultUint32;
                if (!DataToUInt32(data, ref offset, firstHigh, out resultUint32)) return false;
                value = (T)(object)resultUint32;
            }
            else if (typeof(T) == typeof(Int32))
            {
                Int32 resultInt32;
                if (!DataToInt32(data, ref offset, firstHigh, out resultInt32)) return false;
                value = (T)(object)resultInt32;
            }
            else if (typeof(T) == typeof(UInt64))
            {
                UInt64 resultUint64;
                if (!DataToUInt64(data, ref offset, firstHigh, out resultUint64)) return false;
                value = (T)(object)resultUint64;
            }
            else if (typeof(T) == typeof(Int64))
            {
                Int64 resultInt64;
                if (!DataToInt64(data, ref offset, firstHigh, out resultInt64)) return false;
                value = (T)(object)resultInt64;
            }
            else if (typeof(T) == typeof(Single))
            {
                Single resultSingle;
                if (!DataToSingle(data, ref offset, firstHigh, out resultSingle)) return false;
                value = (T)(object)resultSingle;
            }
            else if (typeof(T) == typeof(Double))
            {
                Double resultDouble;
                if (!DataToDouble(data, ref offset, firstHigh, out resultDouble)) return false;
                value = (T)(object)resultDouble;
            }
            else if (typeof(T) == typeof(Boolean))
            {
                Boolean resultBoolean;
                if (!DataToBool(data, ref offset, out resultBoolean)) return false;
                value = (T)(object)resultBoolean;
            }
            else if (typeof(T) == typeof(String))
            {
                // Strings are read as a 2-byte byte count plus UTF-16 text, the same layout that
                // ValueToData<T> writes.
                String resultString;
                if (!DataToWideString(data, ref offset, firstHigh, out resultString)) return false;
                value = (T)(object)resultString;
            }
            else if (typeof(T) == typeof(DateTime))
            {
                // An all-zero date record reads as null. It is rejected here because a
                // non-nullable DateTime can't represent it.
                DateTime? resultDateTime;
                if (!DataToDateTime2000(data, ref offset, firstHigh, out resultDateTime)) return false;
                if (!resultDateTime.HasValue) return false;
                value = (T)(object)resultDateTime.Value;
            }

            return true;
        }

        /// <summary>
        /// Convert value to data.
        /// </summary>
        public static void ValueToData<T>(T value, ref byte[] data, ref int offset, bool firstHigh) where T : IConvertible
        {
            // Uses the same type list, widths and flags as DataToValue<T>, so a value written here
            // reads back with the same T. For a T outside the list nothing is written and offset
            // stays put.
            if (typeof(T) == typeof(byte))
            {
                ByteToData(Convert.ToByte(value), ref data, ref offset);
            }
            else if (typeof(T) == typeof(sbyte))
            {
                SByteToData(Convert.ToSByte(value), ref data, ref offset);
            }
            else if (typeof(T) == typeof(UInt16))
            {
                UInt16ToData(Convert.ToUInt16(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(Int16))
            {
                Int16ToData(Convert.ToInt16(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(UInt32))
            {
                UInt32ToData(Convert.ToUInt32(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(Int32))
            {
                Int32ToData(Convert.ToInt32(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(UInt64))
            {
                UInt64ToData(Convert.ToUInt64(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(Int64))
            {
                Int64ToData(Convert.ToInt64(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(Single))
            {
                SingleToData(Convert.ToSingle(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(Double))
            {
                DoubleToData(Convert.ToDouble(value), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(Boolean))
            {
                BoolToData(Convert.ToBoolean(value), ref data, ref offset);
            }
            else if (typeof(T) == typeof(String))
            {
                // Strings are converted with the invariant culture and written with a 2-byte byte
                // count before the UTF-16 text.
                WideStringToData(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), ref data, ref offset, firstHigh);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                // Written as the 8-byte DateTime2000 record, so only years 2000 to 2255 survive
                // its one-byte year field.
                DateTime2000ToData(Convert.ToDateTime(value), ref data, ref offset, firstHigh);
            }
        }

		/// <summary>
		/// Записывает IP-адрес.
		/// </summary>
		public static void IpAddressToData(string ipAddress, ref byte[] data, ref int offset)
		{
			// Проверка на null.
			if (String.IsNullOrEmpty(ipAddress)) ipAddress = "0.0.0.0";

			string[] parts = ipAddress.Split('.');

			// Room for all four bytes is made once, so the direct data[offset] writes below stay
			// in range.
			CheckBufferSize(ref data, offset + 4); // На 4 байта.

			for (int i = 0; i < 4; i++)
			{
				// The byte is zeroed first and overwritten only when the part parses.
				data[offset] = 0;
				byte part;

				if (i < parts.Length && byte.TryParse(parts[i], out part))
				{
					data[offset] = part;
				}

				offset++;
			}
		}

		/// <summary>
		/// Считывает IP-адрес.
		/// </summary>
		public static bool DataToIpAddress(byte[] data, ref int offset, out string ipAddress)
		{
			// Parts are joined with dots as invariant-culture decimal numbers. On a short buffer
			// the method returns false, and value may hold the parts read so far.
			ipAddress = String.Empty;

			for (int i = 0; i < 4; i++)
			{
				byte resultByte;

				// Читаю часть IP-адреса.
				if (!DataToByte(data, ref offset, out resultByte))
					return false;

				if (i > 0) ipAddress += ".";

				ipAddress += resultByte.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			return true;
		}

		/// <summary>
		/// Данные с указанного индекса.
		/// </summary>
		public static byte[] GetData(byte[] data, int index, int count)
		{
			// Размер массива.
			byte[] res = new byte[count];

			// A zero count returns an empty array without touching data.
			if (count == 0)
			{
				return res; // В никуда.
			}

			int offset = 0;

			// ArrayToData copies only when index+count fits inside data; otherwise res comes back
			// as count zero bytes.
			ArrayToData(data, index, ref res, ref offset, count);

			return res;
		}

		/// <summary>
		/// Проверка и перевыделение буфера.
		/// </summary>
		public static void CheckBufferSize(ref byte[] data, int length)
		{
            // Growth doubles the requested size by default, so repeated small writes rarely
            // reallocate.
            CheckBufferSize(ref data, length, true);
		}

		/// <summary>
		/// Проверка и перевыделение буфера.
		/// </summary>
        public static void CheckBufferSize(ref byte[] data, int length, bool optimizeAlloc)
		{
            // Создание массива.
            if (data == null)
            {
                // A null buffer is created at exactly the requested length. The size check below
                // then returns at once, so the first write gets no spare capacity.
                data = new byte[length];
            }

			// length is a total required size, not an increment; writers pass offset plus the
			// bytes they need.
			if (length <= data.Length) // Текущий размер массива.
			{
				return; // Ничего делать не надо.
			}

            // Перевыделение памяти (2-кратное)
            if (optimizeAlloc)
                length *= 2;

			// Пишу все данные.
			byte[] dataN = new byte[length];

			// Growing to a required 12 doubles to 24 bytes with optimizeAlloc and gives exactly 12
			// without it. The old contents are copied to the start of the new array.
			int offsetN = 0;

			// The whole old array is copied; the new bytes past its end are zero.
			ArrayToData(data, 0, ref dataN, ref offsetN, data.Length);

			// The caller's reference now points to the new array. Any other reference to the old
			// array still sees the old, shorter buffer.
			data = dataN;
		}

		/// <summary>
		/// Читает UInt16 из двух байт в указанном порядке.
		/// </summary>
        public static bool DataToUInt16(this byte[] data, ref int offset, bool firstHigh, out ushort value)
		{
            value = 0;

            // В массиве мало байт.
            if (offset + 2 > Utils.Length(data))
                return false;

            // Bytes are copied into a scratch array so the swap never changes the caller's buffer.
            // The swap runs when IsLittleEndian equals firstHigh, meaning the machine order
            // differs from the requested one. On a little-endian machine, bytes 12 34 read as
            // 0x1234 with firstHigh and as 0x3412 without it.
            byte[] dataBt = new byte[2];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 2);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 2);
            
            // Преобразую в значение.
            value = BitConverter.ToUInt16(dataBt, 0);

            offset += 2; // На 2 байта.

            return true;
		}

		/// <summary>
		/// Записывает UInt16 в указанном порядке.
		/// </summary>
        public static void UInt16ToData(ushort value, ref byte[] data, ref int offset, bool firstHigh)
		{
            CheckBufferSize(ref data, offset + 2); // На 2 байта.

            // GetBytes yields machine order, which is reversed when it differs from the requested
            // order. With firstHigh, 0x1234 is written as 12 34 on any machine.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 2);

            offset += 2; // На 2 байта.
		}

		/// <summary>
		/// Читает Int16 из двух байт в указанном порядке.
		/// </summary>
        public static bool DataToInt16(this byte[] data, ref int offset, bool firstHigh, out short value)
		{
            value = 0;

            // В массиве мало байт.
            if (offset + 2 > Utils.Length(data))
                return false;

            // Follows the same steps as DataToUInt16, but the two bytes are read as two's
            // complement, so FF FE with firstHigh gives -2.
            byte[] dataBt = new byte[2];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 2);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 2);

            // Преобразую в значение.
            value = BitConverter.ToInt16(dataBt, 0);

            offset += 2; // На 2 байта.

            return true;
		}

		/// <summary>
		/// Записывает Int16 в указанном порядке.
		/// </summary>
		public static void Int16ToData(short value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 2); // На 2 байта.

            // Uses the same byte ordering as UInt16ToData; -2 with firstHigh becomes FF FE.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 2);

            offset += 2; // На 2 байта.
		}

		/// <summary>
		/// Читает UInt32 из четырех байт в указанном порядке.
		/// </summary>
		public static bool DataToUInt32(this byte[] data, ref int offset, bool firstHigh, out uint value)
		{
			value = 0;

            // В массиве мало байт.
			if (offset + 4 > Utils.Length(data))
				return false;

			// Four-byte form of the DataToUInt16 steps: bounds check, scratch copy, swap when
			// machine order differs, then convert.
			byte[] dataBt = new byte[4];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 4);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 4);

            // Преобразую в значение.
            value = BitConverter.ToUInt32(dataBt, 0);

            offset += 4; // На 4 байта.

			return true;
		}

		/// <summary>
		/// Записывает UInt32 в указанном порядке.
		/// </summary>
		public static void UInt32ToData(uint value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 4); // На 4 байта.

            // With firstHigh, 0x01020304 is written as 01 02 03 04; without it, as 04 03 02 01.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 4);

            offset += 4; // На 4 байта.
		}

		/// <summary>
		/// Читает UInt64 из восьми байт в указанном порядке.
		/// </summary>
		public static bool DataToUInt64(byte[] data, ref int offset, bool firstHigh, out ulong value)
		{
            value = 0;

            // В массиве мало байт.
			if (offset + 8 > Utils.Length(data))
				return false;

			// Reads eight bytes with the same scratch copy and swap as the shorter readers.
			byte[] dataBt = new byte[8];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 8);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 8);

            // Преобразую в значение.
            value = BitConverter.ToUInt64(dataBt, 0);

            offset += 8; // На 8 байт.

			return true;
		}

		/// <summary>
		/// Записывает UInt64 в указанном порядке.
		/// </summary>
		public static void UInt64ToData(ulong value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 8);

            // The swap reverses all eight bytes, so with firstHigh the most significant byte lands
            // at offset.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 8);

            offset += 8; // На 8 байт.
		}

		/// <summary>
		/// Читает Int32 из четырех байт в указанном порядке.
		/// </summary>
		public static bool DataToInt32(byte[] data, ref int offset, bool firstHigh, out int value)
		{
            value = 0;

            // В массиве мало байт.
			if (offset + 4 > Utils.Length(data))
				return false;

			// Signed four-byte counterpart of DataToUInt32.
			byte[] dataBt = new byte[4];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 4);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 4);

            // Преобразую в значение.
            value = BitConverter.ToInt32(dataBt, 0);

            offset += 4; // На 4 байта.

			return true;
		}

		/// <summary>
		/// Записывает Int32 в указанном порядке.
		/// </summary>
		public static void Int32ToData(int value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 4);

            // Uses the same ordering as UInt32ToData; negative values are written in two's
            // complement.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 4);

            offset += 4; // На 4 байта.
		}

		/// <summary>
		/// Читает Int64 из восьми байт в указанном порядке.
		/// </summary>
		public static bool DataToInt64(byte[] data, ref int offset, bool firstHigh, out long value)
		{
            value = 0;

            // В массиве мало байт.
			if (offset + 8 > Utils.Length(data))
				return false;

			// Signed eight-byte counterpart of DataToUInt64; DataToTimeSpan reads its ticks
			// through this method.
			byte[] dataBt = new byte[8];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 8);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 8);
            
            // Преобразую в значение.
            value = BitConverter.ToInt64(dataBt, 0);

            offset += 8; // На 8 байт.

			return true;
		}

		/// <summary>
		/// Записывает Int64 в указанном порядке.
		/// </summary>
		public static void Int64ToData(long value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 8);

            // TimeSpanToData writes its ticks through this method.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 8);

            offset += 8; // На 8 байт.
		}

		/// <summary>
		/// Записывает байт.
		/// </summary>
		public static void ByteToData(byte value, ref byte[] data, ref int offset)
		{
			// Grows the buffer by one byte before the direct index write.
			CheckBufferSize(ref data, offset + 1);

			data[offset] = value;

            offset += 1;
		}

		/// <summary>
		/// Читает байт.
		/// </summary>
		public static bool DataToByte(this byte[] data, ref int offset, out byte value)
		{
            // Many readers in this class build on this one. It returns false on a short buffer;
            // otherwise it reads one byte and moves offset by 1.
            value = 0;

            // В массиве мало байт.
            if (offset + 1 > Utils.Length(data))
                return false;

            // Считываю значение.
			value = data[offset];

            offset += 1;

			return true;
		}

		/// <summary>
		/// Записывает signed byte.
		/// </summary>
		public static void SByteToData(sbyte value, ref byte[] data, ref int offset)
		{
			CheckBufferSize(ref data, offset + 1);

			// Stores the two's-complement bit pattern, so -1 becomes 0xFF.
			data[offset] = (byte)value;

            offset += 1;
		}

		/// <summary>
		/// Читает signed byte.
		/// </summary>
        public static bool DataToSByte(this byte[] data, ref int offset, out sbyte value)
		{
			// Reinterprets the byte as signed, so 0xFF reads back as -1.
			value = 0;

            // В массиве мало байт.
            if (offset + 1 > Utils.Length(data))
                return false;

            // Считываю значение.
            value = (sbyte)data[offset];

            offset += 1;

			return true;
		}

		/// <summary>
		/// Записывает булево значение.
		/// </summary>
		public static void BoolToData(bool value, ref byte[] data, ref int offset)
		{
			CheckBufferSize(ref data, offset + 1);

			// The stored byte is always exactly 0 or 1.
			if (value)
			{
				data[offset] = 1;
			}
			else
			{
				data[offset] = 0;
			}

			offset++;
		}

		/// <summary>
		/// Читает булево значение.
		/// </summary>
		public static bool DataToBool(byte[] data, ref int offset, out bool value)
		{
			// Any non-zero byte reads as true, so 0x02 also gives true.
			value = false;

			// В массиве мало байт.
			if (offset + 1 > Utils.Length(data)) return false;

			// Считываю байт.
			if (data[offset] != 0)
			{
				value = true;
			}

			offset++;

			return true;
		}
        
        /// <summary>
        /// Записывает массив.
        /// </summary>
        public static void ArrayToData(byte[] value, int valueOffset, ref byte[] data, ref int dataOffset, int count)
        {
            // The destination grows to dataOffset+count before the early return, so even a null or
            // empty source reserves space without advancing dataOffset.
            CheckBufferSize(ref data, dataOffset + count);

            // Указанный массив был создан (возможно пустой)?
            if (value == null || value.Length == 0 || count == 0) return;

            // Проверка на длину.
            if (valueOffset + count <= value.Length)
            {
                // The copy and the offset advance happen only when valueOffset+count fits inside
                // value. Otherwise nothing is copied and dataOffset stays put.
                Buffer.BlockCopy(value, valueOffset, data, dataOffset, count);

                dataOffset += count;
            }
        }

        /// <summary>
        /// Читает массив.
        /// </summary>
        public static bool DataToArray(this byte[] data, ref int dataOffset, ref byte[] value, int valueOffset, int count)
        {
            // The destination is grown to exactly valueOffset+count with no doubling, so a null
            // value becomes an array of that size.
            CheckBufferSize(ref value, valueOffset + count, false);

            // В массиве мало байт.
            if (dataOffset + count > Utils.Length(data)) return false;

            // A zero count still succeeds and leaves dataOffset unchanged.
            if (count > 0)
                Buffer.BlockCopy(data, dataOffset, value, valueOffset, count);

            dataOffset += count;

            return true;
        }

        /// <summary>
		/// Записывает строку в UTF8. Используется количество байт для хранения строки.
		/// </summary>
        public static void StringToData(this string value, ref byte[] data, ref int offset)
		{
            // Writes UTF-8 with no length prefix, so the reader must know the byte count, for
            // example by calling DataToString with a count.
            StringToData(value, ref data, ref offset, Encoding.UTF8);
		}
        /// <summary>
        /// Записывает строку. Используется количество байт для хранения строки.
        /// </summary>
        public static void StringToData(this string value, ref byte[] data, ref int offset, Encoding encoding)
        {
            // Null writes nothing. The text goes straight into the buffer with no length or
            // terminator.
            if (value == null)
                value = String.Empty;

			// Размер строки в байтах.
			int count = encoding.GetByteCount(value);
            
			// Encoding straight into data needs no temporary array; the count from GetByteCount
			// matches what GetBytes writes.
			CheckBufferSize(ref data, offset + count);
            
            // Записываю строку.
            encoding.GetBytes(value, 0, value.Length, data, offset);

			// Увеличиваю смещение на размер строки.
			offset += count;
		}

        /// <summary>
        /// Записывает строку. Первые 2 байта длина строки, далее строка.
        /// </summary>
        public static void StringToData(this string value, ref byte[] data, ref int offset, Encoding encoding, bool firstHigh)
        {
            // Null is written as a zero length.
            if (value == null)
                value = String.Empty;

            // Размер строки в байтах.
            int count = encoding.GetByteCount(value);

            // Room for both the 2-byte prefix and the text is reserved up front. The length counts
            // encoded bytes, not characters, and is cast to ushort, so texts must stay within
            // 65535 encoded bytes.
            CheckBufferSize(ref data, offset + 2 + count);

            // Записываю размер.
            UInt16ToData((ushort)count, ref data, ref offset, firstHigh);

            // Записываю строку.
            encoding.GetBytes(value, 0, value.Length, data, offset);

            // Увеличиваю смещение на размер строки.
            offset += count;
        }

        /// <summary>
        /// Читает строку. Первые 2 байта — длина строки.
        /// </summary>
        public static bool DataToString(this byte[] data, ref int offset, Encoding encoding, bool firstHigh, out string value)
        {
            value = String.Empty;

            // В массиве мало байт.
            if (offset + 2 > Utils.Length(data)) return false;

            // Читаю размер.
            ushort count;
            // The two-byte check above guarantees that this read succeeds. If the text then runs
            // past the buffer, the method returns false with offset already past the prefix.
            DataToUInt16(data, ref offset, firstHigh, out count);

            // В массиве мало байт.
            if (offset + count > Utils.Length(data)) return false; 

            // Считываю строку.
            value = encoding.GetString(data, offset, count);

            offset += count;

            return true;
        }

        /// <summary>
        /// Encodes the whole string as UTF-8 into a new array of exactly its byte length.
        /// </summary>
        public static byte[] StringToData(this string value)
		{
			return StringToData(value, Encoding.UTF8);
		}

		public static byte[] StringToData(this string value, Encoding encoding)
		{
			// Starting from null makes CheckBufferSize allocate exactly count bytes, so the
			// returned array has no spare tail. A null or empty string gives a zero-length array.
			byte[] data = null;
			int offset = 0;

			StringToData(value, ref data, ref offset, encoding);

			return data;
		}

        /// <summary>
		/// Считывает строку из UTF8.
		/// </summary>
		public static bool DataToString(this byte[] data, ref int offset, int count, out string value)
		{
            // Decodes as UTF-8 without trimming.
            return DataToString(data, ref offset, count, Encoding.UTF8, out value);
		}

        /// <summary>
        /// Считывает строку.
        /// </summary>
        public static bool DataToString(this byte[] data, ref int offset, int count, bool filter, out string value)
        {
            return DataToString(data, ref offset, count, Encoding.UTF8, filter, out value);
        }

		/// <summary>
		/// Считывает строку.
		/// </summary>
		public static bool DataToString(this byte[] data, ref int offset, int count, Encoding encoding, out string value)
		{
            return DataToString(data, ref offset, count, encoding, false, out value);
		}
        /// <summary>
        /// Считывает строку.
        /// </summary>
        public static bool DataToString(this byte[] data, ref int offset, int count, Encoding encoding, bool filter, out string value)
        {
            value = String.Empty;

            // A zero count succeeds before the bounds check, giving an empty string and leaving
            // offset as it was.
            if (count == 0) return true; // В пустую строку.

            // В массиве мало байт.
            if (offset + count > Utils.Length(data))
                return false;

            // Считываю строку.
            value = encoding.GetString(data, offset, count);

            offset += count;

            // Trimming runs after offset has advanced, so it changes only the returned text, not
            // how many bytes were consumed.
            if (filter)
                value = value.Trim(new char[] { ' ', '\0' });

            return true;
        }

		public static string DataToString(this byte[] data)
		{
			return DataToString(data, Encoding.UTF8);
		}

		public static string DataToString(this byte[] data, Encoding encoding)
		{
			// A null or empty array decodes to an empty string. Otherwise every byte is decoded,
			// including any zero bytes.
			if (data == null || Utils.Length(data) == 0)
				return String.Empty;

			return encoding.GetString(data, 0, data.Length);
		}

        /// <summary>
        /// Записывает строку. Добавляет символ \0 в конце.
        /// </summary>
        public static void String1ToData(string value, ref byte[] data, ref int offset)
        {
            // Writes UTF-8 followed by a single zero terminator, with no length prefix.
            String1ToData(value, ref data, ref offset, Encoding.UTF8);
        }

        /// <summary>
        /// Записывает строку. Добавляет символ \0 в конце.
        /// </summary>
        public static void String1ToData(string value, ref byte[] data, ref int offset, Encoding encoding)
        {
            // Пишу строку по индксу.
            StringToData(value, ref data, ref offset, encoding);

            // Записываю ноль.
            ByteToData(0, ref data, ref offset);
        }
        
        /// <summary>
        /// Читает массив как строку с завершающим нулем. UTF8.
        /// </summary>
        public static string DataToString1(byte[] data)
        {
            string value;
            int offset = 0;
            // The whole array serves as the maximum length, so without a zero byte the entire
            // array is decoded. The success flag is not passed on.
            int maxLength = Utils.Length(data);

            DataToString1(data, ref offset, maxLength, Encoding.UTF8, out value);

            return value;
        }

		/// <summary>
		/// Читает строку с завершающим нулем. UTF8.
		/// </summary>
		public static bool DataToString1(byte[] data, ref int offset, int maxSize, out string value)
		{
            return DataToString1(data, ref offset, maxSize, Encoding.UTF8, out value);
		}
        
        /// <summary>
        /// Читает строку с завершающим нулем.
        /// </summary>
		public static bool DataToString1(byte[] data, ref int offset, int maxSize, Encoding encoding, out string value)
		{
			value = String.Empty;

			// Ищу кол-во байт.
			int count = 0;

            // Scans at most maxSize bytes for a zero. Reaching the end of data first makes the
            // method return false with value empty and offset unchanged.
            for (int i = 0; i < maxSize; i++)
            {
                // Проверка на выход за границы.
                if (offset + i >= Utils.Length(data))
                    return false;

                if (data[offset + i] == 0)
                    break; // Нашли ноль.

                count++;
            }
            
			// Считываю строку.
			value = encoding.GetString(data, offset, count);

			// The terminator is consumed only when it was found within maxSize bytes; a field that
			// fills all maxSize bytes has none. With maxSize 8 and bytes 41 42 00 …, value is "AB"
			// and offset moves by 3.
			offset += count;

			// Нашли конец?
			if (count < maxSize) 
				offset++; // Смещение за ноль.

			return true;
		}

        /// <summary>
        /// Записывает строку в Unicode.
        /// </summary>
        public static void WideStringToData(string value, ref byte[] data, ref int offset)
        {
            // Writes UTF-16 little-endian (Encoding.Unicode) with no length prefix, and null
            // writes nothing. ValueToData(object) writes its own prefix before calling this.
            if (value == null)
                value = String.Empty;

            // Размер строки в байтах.
            int count = Encoding.Unicode.GetByteCount(value);

            CheckBufferSize(ref data, offset + count);

            // Записываю строку.
            Encoding.Unicode.GetBytes(value, 0, value.Length, data, offset);

            // Увеличиваю смещение на размер строки.
            offset += count;
        }
		/// <summary>
		/// Записывает строку в Unicode.
		/// </summary>
		public static void WideStringToData(string value, ref byte[] data, ref int offset, bool firstHigh)
		{
            // The 2-byte prefix counts bytes, not characters ("AB" gives 4), and follows
            // firstHigh. The text itself is always UTF-16 little-endian.
            if (value == null)
                value = String.Empty;

			// Размер строки в байтах.
			int count = Encoding.Unicode.GetByteCount(value);

			// Room for the prefix and the text is reserved together.
			CheckBufferSize(ref data, offset + 2 + count);

            // Записываю размер.
            UInt16ToData((ushort)count, ref data, ref offset, firstHigh);

            // Записываю строку.
            Encoding.Unicode.GetBytes(value, 0, value.Length, data, offset);

            // Увеличиваю смещение на размер строки.
            offset += count;
		}

        /// <summary>
        /// Считывает строку в Unicode.
        /// </summary>
        public static bool DataToWideString(byte[] data, ref int offset, int count, out string value)
        {
            // Reads exactly count bytes as UTF-16 little-endian. The count comes from the caller,
            // as in the string branch of DataToValue(object).
            value = String.Empty;

            // В массиве мало байт.
            if (offset + count > Utils.Length(data))
                return false;

            // Считываю строку.
            value = Encoding.Unicode.GetString(data, offset, count);

            offset += count;

            return true;
        }
		/// <summary>
		/// Считывает строку в Unicode.
		/// </summary>
		public static bool DataToWideString(byte[] data, ref int offset, bool firstHigh, out string value)
		{
            value = String.Empty;

            // В массиве мало байт.
            if (offset + 2 > Utils.Length(data)) return false;

            // Читаю размер.
            ushort count;
            // The two bytes were checked above, so this read can't fail. If the text doesn't fit,
            // the method returns false with offset already past the prefix.
            DataToUInt16(data, ref offset, firstHigh, out count);

            // В массиве мало байт.
            if (offset + count > Utils.Length(data)) return false; 

            // Считываю строку.
            value = Encoding.Unicode.GetString(data, offset, count);

            offset += count;

            return true;
		}

        /// <summary>
		/// Читает float из четырех байт в указанном порядке.
		/// </summary>
		public static bool DataToSingle(byte[] data, ref int offset, bool firstHigh, out float value)
		{
            value = 0;

            // В массиве мало байт.
            if (offset + 4 > Utils.Length(data))
                return false;

            // Reads an IEEE 754 single with the same scratch copy and swap as the integer readers.
            byte[] dataBt = new byte[4];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 4);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 4);

            // Преобразую в значение.
            value = BitConverter.ToSingle(dataBt, 0);

            offset += 4; // На 4 байта.

            return true;
		}

		/// <summary>
		/// Записывает float в указанном порядке.
		/// </summary>
		public static void SingleToData(float value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 4); // На 4 байта.

            // Uses the same byte ordering as the integer writers.
            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 4);

            offset += 4; // На 4 байта.
		}

		/// <summary>
		/// Читает double из восьми байт в указанном порядке.
		/// </summary>
		public static bool DataToDouble(byte[] data, ref int offset, bool firstHigh, out double value)
		{
            value = 0;

            // В массиве мало байт.
			if (offset + 8 > Utils.Length(data))
				return false;

			// Reads an IEEE 754 double of eight bytes.
			byte[] dataBt = new byte[8];

            // Копирую массив.
            Array.Copy(data, offset, dataBt, 0, 8);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt, 0, 8);

            // Преобразую в значение.
            value = BitConverter.ToDouble(dataBt, 0);

            offset += 8; // На 8 байт.

			return true;
		}
        /// <summary>
        /// Читает double из восьми байт в указанном порядке.
        /// </summary>
        public static bool DataToDouble(byte[] data, ref int offset, bool firstHigh, out double? value)
        {
            value = null;

            // The layout is a flag byte, where non-zero means null, followed by eight double
            // bytes. Those bytes are read even for null, so a successful call always moves offset
            // by 9.
            bool isNull;
            if (!DataToBool(data, ref offset, out isNull))
                return false;

            double resultN;
            if (!DataToDouble(data, ref offset, firstHigh, out resultN))
                return false;

            if (!isNull)
                value = resultN;
            
            return true;
        }

		/// <summary>
		/// Записывает double в указанном порядке.
		/// </summary>
		public static void DoubleToData(double value, ref byte[] data, ref int offset, bool firstHigh)
		{
			CheckBufferSize(ref data, offset + 8);

            byte[] dataBt = BitConverter.GetBytes(value);

            // Проверка на обратный порядок байт.
            if (!(BitConverter.IsLittleEndian ^ firstHigh))
                Array.Reverse(dataBt);
            
            Array.Copy(dataBt, 0, data, offset, 8);

            offset += 8; // На 8 байт.
		}
        /// <summary>
        /// Записывает double в указанном порядке.
        /// </summary>
        public static void DoubleToData(double? value, ref byte[] data, ref int offset, bool firstHigh)
        {
            // The flag records "is null", so it is true when there is no value. A null still
            // writes 0.0, so the record is always 9 bytes, matching the nullable reader.
            BoolToData(!value.HasValue, ref data, ref offset);

            if (!value.HasValue)
            {
                DoubleToData(0, ref data, ref offset, firstHigh);
                return;
            }

            DoubleToData(value.Value, ref data, ref offset, firstHigh);
        }

        #region DateTime
        public static void DateTime2000ToData(DateTime? value, ref byte[] data, ref int offset, bool firstHigh)
        {
            // The record is 8 bytes: day, month, year−2000, hour, minute, second, then
            // milliseconds as 2 bytes in firstHigh order. Each ByteToData checks the size again,
            // so this 6-byte reservation only grows the buffer early.
            CheckBufferSize(ref data, offset + 6);

            // Записываю время.
            if (value != null)
            {
                ByteToData((byte)value.Value.Day, ref data, ref offset);
                ByteToData((byte)value.Value.Month, ref data, ref offset);
                // The year is stored as an offset from 2000 in one byte: year 2000+n is stored as
                // n, so only years 2000 to 2255 round-trip.
                ByteToData((byte)(value.Value.Year - 2000), ref data, ref offset);
                ByteToData((byte)value.Value.Hour, ref data, ref offset);
                ByteToData((byte)value.Value.Minute, ref data, ref offset);
                ByteToData((byte)value.Value.Second, ref data, ref offset);
				UInt16ToData((ushort)value.Value.Millisecond, ref data, ref offset, firstHigh);
            }
            else
            {
                // A null date is written as eight zero bytes. A real date always has day and month
                // of at least 1, so it can't be mistaken for this marker.
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
				UInt16ToData(0, ref data, ref offset, firstHigh);
            }
        }

        public static bool DataToDateTime2000(byte[] data, ref int offset, bool firstHigh, out DateTime value)
        {
            // A null (all-zero) record comes back as default(DateTime) with true.
            bool isOk = DataToDateTime2000(data, ref offset, firstHigh, out DateTime? resultN);

            value = resultN.GetValueOrDefault();

            return isOk;
        }

        public static bool DataToDateTime2000(byte[] data, ref int offset, bool firstHigh, out DateTime? value)
        {
            value = null;

			// Читаю время.
			byte day;
			if (!DataToByte(data, ref offset, out day))
				return false;

			byte month;
			if (!DataToByte(data, ref offset, out month))
				return false;

			byte year;
			if (!DataToByte(data, ref offset, out year))
				return false;

			byte hour;
			if (!DataToByte(data, ref offset, out hour))
				return false;

			byte min;
			if (!DataToByte(data, ref offset, out min))
				return false;

			byte sec;
            if (!DataToByte(data, ref offset, out sec))
                return false;

            // All eight bytes are consumed before any validation, so offset moves by 8 even when
            // the date turns out invalid.
            ushort millisecond;
            if (!DataToUInt16(data, ref offset, firstHigh, out millisecond))
                return false;

            // Проверка на равенство нулю.
			if (sec == 0 && min == 0 && hour == 0 && day == 0 && month == 0 && year == 0 && millisecond == 0)
			{
                // All zeros is the null marker that DateTime2000ToData writes.
                value = null;
				return true;
			}

			// Конвертирую время.
			try
			{
                // The DateTime constructor throws for impossible values such as month 13 or day 31
                // in April, and that becomes false with value null. A successful result has
                // DateTimeKind.Unspecified.
                value = new DateTime(year + 2000, month, day, hour, min, sec, millisecond);
			}
			catch
			{
                value = null;
				return false;
			}
			
			return true;
        }

        /// <summary>
        /// This layout holds the same six fields without milliseconds, 6 bytes in all. No
        /// byte-order flag is needed because every field is a single byte.
        /// </summary>
        public static void DateTime2000ToData_1(DateTime? value, ref byte[] data, ref int offset)
        {
            CheckBufferSize(ref data, offset + 6);

            // Записываю время.
            if (value != null)
            {
                ByteToData((byte)value.Value.Day, ref data, ref offset);
                ByteToData((byte)value.Value.Month, ref data, ref offset);
                ByteToData((byte)(value.Value.Year - 2000), ref data, ref offset);
                ByteToData((byte)value.Value.Hour, ref data, ref offset);
                ByteToData((byte)value.Value.Minute, ref data, ref offset);
                ByteToData((byte)value.Value.Second, ref data, ref offset);
            }
            else
            {
                // Null is written as six zero bytes.
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
            }
        }

		public static bool DataToDateTime2000_1(byte[] data, ref int offset, out DateTime value)
		{
			// Null comes back as default(DateTime) with true.
			bool isOk = DataToDateTime2000_1(data, ref offset, out DateTime? resultN);

			value = resultN.GetValueOrDefault();

			return isOk;
		}

		public static bool DataToDateTime2000_1(byte[] data, ref int offset, out DateTime? value)
		{
            // Six bytes are always consumed before the checks. All zeros means null, and an
            // invalid combination gives false.
            value = null;

            // Читаю время.
            byte day;
            if (!DataToByte(data, ref offset, out day))
                return false;

            byte month;
            if (!DataToByte(data, ref offset, out month))
                return false;

            byte year;
            if (!DataToByte(data, ref offset, out year))
                return false;

            byte hour;
            if (!DataToByte(data, ref offset, out hour))
                return false;

            byte min;
            if (!DataToByte(data, ref offset, out min))
                return false;

            byte sec;
            if (!DataToByte(data, ref offset, out sec))
                return false;

            // Проверка на равенство нулю.
            if (sec == 0 && min == 0 && hour == 0 && day == 0 && month == 0 && year == 0)
            {
                value = null;
                return true;
            }

            // Конвертирую время.
            try
            {
                // Milliseconds are not stored, so any sub-second part of the written value is
                // lost.
                value = new DateTime(year + 2000, month, day, hour, min, sec);
            }
            catch
            {
                value = null;
                return false;
            }

            return true;
		}

        /// <summary>
        /// Записывает дату+время, причем записывается Kind (как на диск, так и в память).
        /// </summary>
        public static void DateTime2000ToData_2(DateTime? value, ref byte[] data, ref int offset, bool firstHigh)
        {
            // The record is the 8-byte DateTime2000 layout plus one byte for Kind, 9 bytes in
            // total. Kind's enum value goes in the last byte (Unspecified 0, Utc 1, Local 2).
            CheckBufferSize(ref data, offset + 6);

            // Записываю время.
            if (value != null)
            {
                ByteToData((byte)value.Value.Day, ref data, ref offset);
                ByteToData((byte)value.Value.Month, ref data, ref offset);
                ByteToData((byte)(value.Value.Year - 2000), ref data, ref offset);
                ByteToData((byte)value.Value.Hour, ref data, ref offset);
                ByteToData((byte)value.Value.Minute, ref data, ref offset);
                ByteToData((byte)value.Value.Second, ref data, ref offset);
                UInt16ToData((ushort)value.Value.Millisecond, ref data, ref offset, firstHigh);
                ByteToData((byte)value.Value.Kind, ref data, ref offset);
            }
            else
            {
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                ByteToData(0, ref data, ref offset);
                UInt16ToData(0, ref data, ref offset, firstHigh);
                // Null is written as nine zero bytes.
                ByteToData(0, ref data, ref offset);
            }
        }

        /// <summary>
        /// Читает дату+время, причем записывается Kind (как на диск, так и в память).
        /// </summary>
        public static bool DataToDateTime2000_2(byte[] data, ref int offset, bool firstHigh, out DateTime value)
        {
            // Null comes back as default(DateTime) with true.
            bool isOk = DataToDateTime2000_2(data, ref offset, firstHigh, out DateTime? resultN);

            value = resultN.GetValueOrDefault();

            return isOk;
        }

        /// <summary>
        /// Читает дату+время, причем записывается Kind (как на диск, так и в память).
        /// </summary>
        public static bool DataToDateTime2000_2(byte[] data, ref int offset, bool firstHigh, out DateTime? value)
        {
            value = null;

            // Читаю время.
            byte day;
            if (!DataToByte(data, ref offset, out day))
                return false;

            byte month;
            if (!DataToByte(data, ref offset, out month))
                return false;

            byte year;
            if (!DataToByte(data, ref offset, out year))
                return false;

            byte hour;
            if (!DataToByte(data, ref offset, out hour))
                return false;

            byte min;
            if (!DataToByte(data, ref offset, out min))
                return false;

            byte sec;
            if (!DataToByte(data, ref offset, out sec))
                return false;

            ushort millisecond;
            if (!DataToUInt16(data, ref offset, firstHigh, out millisecond))
                return false;

            DateTimeKind kind;
            // Kind is read as a one-byte enum through DataToEnum, which passes it through
            // ConvertToType.
            if (!DataToEnum(data, ref offset, 1, firstHigh, out kind))
                return false;

            // Проверка на равенство нулю.
            if (sec == 0 && min == 0 && hour == 0 && day == 0 && month == 0 && year == 0 && millisecond == 0)
            {
                // The null check ignores the Kind byte, so an all-zero date reads as null whatever
                // Kind was stored.
                value = null;
                return true;
            }

            // Конвертирую время.
            try
            {
                // The stored Kind is restored on the new value. Invalid fields or an unknown Kind
                // make the constructor throw, which gives false.
                value = new DateTime(year + 2000, month, day, hour, min, sec, millisecond, kind);
            }
            catch
            {
                value = null;
                return false;
            }

            return true;
        }
        #endregion

		#region TimeSpan
		public static void TimeSpanToData(TimeSpan value, ref byte[] data, ref int offset, bool firstHigh)
		{
			// Stores the exact tick count as an 8-byte signed integer, so any TimeSpan, including
			// a negative one, round-trips.
			Int64ToData(value.Ticks, ref data, ref offset, firstHigh);
		}

		public static bool DataToTimeSpan(byte[] data, ref int offset, bool firstHigh, out TimeSpan value)
		{
			// value is the zero span on failure.
			value = new TimeSpan();
			
			// Считываю.
			if (!DataToInt64(data, ref offset, firstHigh, out long ticks)) return false;
			
			value = new TimeSpan(ticks);

			return true;
		}
		#endregion

		#region Object

		public static void ValueToData(Object value, ref byte[] data, ref int offset, bool firstHigh)
		{
			 // A null value writes nothing at all, not even a type tag.
			 if (value == null) return;
            

            // .NET-тип.
            Type type = value.GetType();

            // UInt8.
            if (type == typeof(byte))
            {
                // Each record is a one-byte TypeCode tag followed by the payload at the matching
                // fixed width. With firstHigh, a UInt16 of 0x1234 becomes 08 12 34, since
                // TypeCode.UInt16 is 8.
                ByteToData((byte)TypeCode.Byte, ref data, ref offset);
                ByteToData((byte)value, ref data, ref offset);
            }
            else if (type == typeof(UInt16))
            {
                ByteToData((byte)TypeCode.UInt16, ref data, ref offset);
                UInt16ToData((UInt16)value, ref data, ref offset, firstHigh);
            }
            else if (type == typeof(UInt32))
            {
                ByteToData((byte)TypeCode.UInt32, ref data, ref offset);
                UInt32ToData((UInt32)value, ref data, ref offset, firstHigh);
            }
            else if (type == typeof(UInt64))
            {
                ByteToData((byte)TypeCode.UInt64, ref data, ref offset);
                UInt64ToData((UInt64)value, ref data, ref offset, firstHigh);
            }
            // Int8.
            else if (type == typeof(SByte))
            {
                ByteToData((byte)TypeCode.SByte, ref data, ref offset);
                // SByte is stored as its two's-complement byte, so -1 is written as 0xFF.
                ByteToData((byte)(SByte)value, ref data, ref offset);
            }
            else if (type == typeof(Int16))
            {
                ByteToData((byte)TypeCode.Int16, ref data, ref offset);
                Int16ToData((Int16)value, ref data, ref offset, firstHigh);
            }
            else if (type == typeof(Int32))
            {
                ByteToData((byte)TypeCode.Int32, ref data, ref offset);
                Int32ToData((Int32)value, ref data, ref offset, firstHigh);
            }
            else if (type == typeof(Int64))
            {
                ByteToData((byte)TypeCode.Int64, ref data, ref offset);
                Int64ToData((Int64)value, ref data, ref offset, firstHigh);
            }
            // Single.
            else if (type == typeof(Single))
            {
                ByteToData((byte)TypeCode.Single, ref data, ref offset);
                SingleToData((Single)value, ref data, ref offset, firstHigh);
            }
            // Double.
            else if (type == typeof(Double))
            {
                ByteToData((byte)TypeCode.Double, ref data, ref offset);
                DoubleToData((Double)value, ref data, ref offset, firstHigh);
            }
            // Boolean.
            else if (type == typeof(Boolean))
            {
                ByteToData((byte)TypeCode.Boolean, ref data, ref offset);
                BoolToData((Boolean)value, ref data, ref offset);
            }
            else
            {
                // String.
                String str = value.ToString();
                // Every other runtime type, including string, char, decimal, DateTime and enums
                // (whose runtime type is the enum, not its underlying number), is stored as its
                // ToString text. It is tagged String, then written as a 2-byte byte count followed
                // by the UTF-16 text.
                ByteToData((byte)TypeCode.String, ref data, ref offset);
                UInt16ToData((ushort)Encoding.Unicode.GetByteCount(str), ref data, ref offset, firstHigh);
                // The unprefixed WideStringToData is used because the length was just written in
                // firstHigh order.
                WideStringToData(str, ref data, ref offset);
            }
		}

        public static bool DataToValue(byte[] data, ref int offset, bool firstHigh, out Object value)
        {
            value = null;

            byte typeCode;
            // The tag byte picks the reader; payload widths and firstHigh handling match
            // ValueToData(object).
            if (!DataToByte(data, ref offset, out typeCode))
                return false;
            
            // UInt8.
            if (typeCode == (byte)TypeCode.Byte)
            {
                byte resultByte;
                if (!DataToByte(data, ref offset, out resultByte))
                    return false;

                value = resultByte;
            }
            else if (typeCode == (byte)TypeCode.UInt16)
            {
                UInt16 resultByte;
                if (!DataToUInt16(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            else if (typeCode == (byte)TypeCode.UInt32)
            {
                UInt32 resultByte;
                if (!DataToUInt32(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            else if (typeCode == (byte)TypeCode.UInt64)
            {
                UInt64 resultByte;
                if (!DataToUInt64(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            // Int8.
            else if (typeCode == (byte)TypeCode.SByte)
            {
                byte resultByte;
                if (!DataToByte(data, ref offset, out resultByte))
                    return false;

                // The raw byte is reinterpreted as signed, so 0xFF reads back as -1.
                value = (SByte)resultByte;
            }
            else if (typeCode == (byte)TypeCode.Int16)
            {
                Int16 resultByte;
                if (!DataToInt16(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            else if (typeCode == (byte)TypeCode.Int32)
            {
                Int32 resultByte;
                if (!DataToInt32(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            else if (typeCode == (byte)TypeCode.Int64)
            {
                Int64 resultByte;
                if (!DataToInt64(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            // Single.
            else if (typeCode == (byte)TypeCode.Single)
            {
                Single resultByte;
                if (!DataToSingle(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            // Double.
            else if (typeCode == (byte)TypeCode.Double)
            {
                Double resultByte;
                if (!DataToDouble(data, ref offset, firstHigh, out resultByte))
                    return false;

                value = resultByte;
            }
            // Boolean.
            else if (typeCode == (byte)TypeCode.Boolean)
            {
                Boolean resultByte;
                if (!DataToBool(data, ref offset, out resultByte))
                    return false;

                value = resultByte;
            }
            else
            {
                // String.
                ushort count;
                // Any tag not matched above, including String, is read as a 2-byte byte count
                // followed by that many UTF-16 bytes. Values written through ToString therefore
                // come back as strings, not as their original type.
                if (!DataToUInt16(data, ref offset, firstHigh, out count))
                    return false;

                string str;
                if (!DataToWideString(data, ref offset, count, out str))
                    return false;

                value = str;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Writes the low 2*sizeValue decimal digits of value, two per byte, with units in the low
        /// nibble and tens in the high nibble; higher digits are dropped.
        /// </summary>
        public static void ValueToBcd(ulong value, byte sizeValue, ref byte[] data, ref int offset, bool firstHigh)
        {
            // Перебираю пары байтов.
            for (int i = 0; i < sizeValue; i++)
            {
                // Записываю пару байтов, каждый из которых содержит два числа (десятки, единицы) в диапазоне [0; 9].
                byte normal = (byte)(value % 10);
                value /= 10;
                // Despite its name, tens holds the whole packed byte: the units digit OR'd with
                // the next digit shifted left by 4.
                byte tens = (byte)(normal | ((byte)(value % 10) << 4));
                value /= 10;

                // Without firstHigh, the lowest pair goes to offset; with it, the lowest pair goes
                // to the last byte. 1234 in 2 bytes gives 34 12, or 12 34 with firstHigh.
                int index = offset + i;

                if (firstHigh)
                    index = offset + sizeValue - i - 1;

                // A local copy of the position is passed, so ByteToData's advance doesn't move
                // offset, while ByteToData still grows the buffer for each index.
                ByteToData(tens, ref data, ref index);
            }

            // offset moves by sizeValue once all the bytes are placed.
            offset += sizeValue;
        }

		/// <summary>
		/// Splits on a single space by default.
		/// </summary>
		public static byte[] StrHexToArray(string str)
		{
			return StrHexToArray(str, ' ');
		}

		public static byte[] StrHexToArray(string str, char divider)
		{
			// Null gives an empty array, and an empty string gives a single 0.
			if (str == null)
				return new byte[0];

			List<byte> data = new List<byte>();

			string[] items = str.Split(divider);

			foreach (string item in items)
			{
                byte value;

                // Each item is parsed as hex. Items that fail, including empty ones between
                // repeated dividers and values above FF, become 0 rather than being dropped, so
                // "0A  FF" gives 0A 00 FF.
                if (!byte.TryParse(item, NumberStyles.HexNumber, null, out value))
                    value = 0; // Запрещенные символы пропускаем. Например, пробелы.

				data.Add(value);
			}

			return data.ToArray();
		}

		public static string DataToStrHex(byte[] data)
		{
			// Uses one space, matching StrHexToArray's default.
			return DataToStrHex(data, ' ');
		}

		public static string DataToStrHex(byte[] data, char divider)
		{
			if (data == null)
				return String.Empty;

			return DataToStrHex(data, 0, data.Length, divider);
		}

		/// <summary>
		/// Записывает данные в строку. Укорачивает длину строки.
		/// </summary>
		public static string DataToStrHex(byte[] data, int offset, int length, char divider)
		{
			return DataToStrHex(data, offset, length, Convert.ToString(divider));
		}

		/// <summary>
		/// Записывает данные в строку. Укорачивает длину строки.
		/// </summary>
		public static string DataToStrHex(byte[] data, int offset, int length, string divider)
		{
			// A zero length returns an empty string before any element is read. Otherwise offset
			// through offset+length-1 must lie within data.
			if (data == null || length == 0)
				return String.Empty;

			StringBuilder res = new StringBuilder();

			for (int i = offset; i < offset + length; i++)
			{
				if (i > offset) res.Append(divider);

				// Each byte becomes two uppercase hex digits, with the divider only between items:
				// {0x0A, 0xFF} gives "0A FF".
				res.Append(data[i].ToString("X2"));
			}

			return res.ToString();
		}
	}
}
