/*
 * Bundles stateless helpers for bit masks, null-tolerant lengths, version comparison, XML
 * round-tripping, transliteration, debug-style value formatting, array and list text conversion,
 * CRC checksums, zlib compression and AES encryption. The only shared state is the read-only
 * transliteration table and three constants. ValueToStr is the hub of the formatting code: it
 * dispatches to DataToStr, DateTimeToStr, ValueListToStr and EnumToStr, and recurses through
 * public fields. CompareVersion relies on ParseVersion to split version strings into comparable
 * segments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using ComponentAce.Compression.Libs.zlib;

namespace Syretec.Types;

public static class Utils
{
    /// <summary>
    /// Per-element formatter passed to ValueListToStr; ValueToStr matches this signature and is the
    /// default.
    /// </summary>
    public delegate string ValueToStrHandler(object? obj);

    /// <summary>
    /// Lookup rows for RussianToLatin: only the first character of column 0 is matched, and column
    /// 1 replaces it. An empty replacement drops the character, and the first matching row wins.
    /// </summary>
    private static readonly string[][] SymbolsRusLat = new string[][]
    {
        new string[] {"Є", "EH"}, new string[] {"І", "I"}, new string[] {"і", "i"}, new string[] {"№", "#"},
        new string[] {"є", "eh"}, new string[] {"А", "A"}, new string[] {"Б", "B"}, new string[] {"В", "V"},
        new string[] {"Г", "G"}, new string[] {"Д", "D"}, new string[] {"Е", "E"}, new string[] {"Ё", "JO"},
        new string[] {"Ж", "ZH"}, new string[] {"З", "Z"}, new string[] {"И", "I"}, new string[] {"Й", "JJ"},
        new string[] {"К", "K"}, new string[] {"Л", "L"}, new string[] {"М", "M"}, new string[] {"Н", "N"},
        new string[] {"О", "O"}, new string[] {"П", "P"}, new string[] {"Р", "R"}, new string[] {"С", "S"},
        new string[] {"Т", "T"}, new string[] {"У", "U"}, new string[] {"Ф", "F"}, new string[] {"Х", "KH"},
        new string[] {"Ц", "C"}, new string[] {"Ч", "CH"}, new string[] {"Ш", "SH"}, new string[] {"Щ", "SHH"},
        new string[] {"Ъ", "'"}, new string[] {"Ы", "Y"}, new string[] {"Ь", ""}, new string[] {"Э", "EH"},
        new string[] {"Ю", "YU"}, new string[] {"Я", "YA"}, new string[] {"а", "a"}, new string[] {"б", "b"},
        new string[] {"в", "v"}, new string[] {"г", "g"}, new string[] {"д", "d"}, new string[] {"е", "e"},
        new string[] {"ё", "jo"}, new string[] {"ж", "zh"}, new string[] {"з", "z"}, new string[] {"и", "i"},
        new string[] {"й", "jj"}, new string[] {"к", "k"}, new string[] {"л", "l"}, new string[] {"м", "m"},
        new string[] {"н", "n"}, new string[] {"о", "o"}, new string[] {"п", "p"}, new string[] {"р", "r"},
        new string[] {"с", "s"}, new string[] {"т", "t"}, new string[] {"у", "u"}, new string[] {"ф", "f"},
        new string[] {"х", "kh"}, new string[] {"ц", "c"}, new string[] {"ч", "ch"}, new string[] {"ш", "sh"},
        new string[] {"щ", "shh"}, new string[] {"ъ", ""}, new string[] {"ы", "y"}, new string[] {"ь", ""},
        new string[] {"э", "eh"}, new string[] {"ю", "yu"}, new string[] {"я", "ya"}, new string[] {"«", ""},
        new string[] {"»", ""}, new string[] {"—", "-"}
    };

    /// <summary>
    /// Default cap on how many items ValueListToStr renders before it elides the middle of a list.
    /// </summary>
    private const int MaxCount = 100;
    /// <summary>
    /// Separator shared by the default ArrayToStr overloads, ListToStr, StrToArray and StrToList,
    /// so text produced by one can be split by the other.
    /// </summary>
    private const char DividerArray = ',';
    /// <summary>
    /// Byte count above which DataToStr, without detail, prints only the head and tail of the
    /// buffer.
    /// </summary>
    private const int SizeDataNotDetail = 100;

    #region Assembly

    public static string GetCurrentPath()
    {
        // Directory of the entry assembly; when there is no entry assembly the location is null,
        // and Path.GetDirectoryName(null) returns null.
        return Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
    }


    /// <summary>
    /// Tries the exact manifest name first, then the first resource name that ends with
    /// resourcePath, ignoring case, so a bare "Data.xml" can find a namespace-qualified resource;
    /// returns null when neither matches.
    /// </summary>
    public static Stream? GetResourceStream(Assembly assembly, string resourcePath)
    {
        if (String.IsNullOrEmpty(resourcePath)) return null;

        // A null assembly falls back to the assembly of the method that called this one.
        if (assembly == null) assembly = Assembly.GetCallingAssembly();

        var stream = assembly.GetManifestResourceStream(resourcePath);
        if (stream == null)
        {
            var names = assembly.GetManifestResourceNames();
            foreach (var name in names)
            {
                if (name.EndsWith(resourcePath, StringComparison.OrdinalIgnoreCase))
                {
                    stream = assembly.GetManifestResourceStream(name);
                    break;
                }
            }
        }

        return stream;
    }

    #endregion

    #region Mask

    public static bool IsSetBit(ulong mask, int index)
    {
        // Out-of-range indexes report false because C# masks a 64-bit shift count to six bits, so
        // index 64 would otherwise test bit 0.
        if (index < 0 || index >= 64) return false;
        // Bit 63 becomes the sign bit after the cast to long, but the comparison against zero
        // still detects it.
        return (((long) mask) & (((long) 1) << index)) != 0;
    }

    /// <summary>
    /// Invalid indexes leave the mask unchanged rather than throwing; the two overloads below
    /// follow the same rule.
    /// </summary>
    public static void SetBit(ref ulong mask, int index)
    {
        if (index < 0 || index >= 64) return;

        mask = mask | ((ulong) 1 << index);
    }

    public static ulong SetBit(ulong mask, int index)
    {
        if (index < 0 || index >= 64) return mask;

        return mask | ((ulong) 1 << index);
    }

    public static ulong ClearBit(ulong mask, int index)
    {
        if (index < 0 || index >= 64) return mask;

        return mask & ~((ulong) 1 << index);
    }

    #endregion

    #region Array

    /// <summary>
    /// Extension so array.Length() returns 0 on a null array instead of throwing.
    /// </summary>
    public static int Length<T>(this T[]? array)
    {
        if (array == null) return 0;
        return array.Length;
    }

    public static int Count<T>(IList<T>? list)
    {
        if (list == null) return 0;

        return list.Count;
    }

    public static int Length(this string? str)
    {
        if (str == null) return 0;

        return str.Length;
    }

    /// <summary>
    /// Null sorts before any string. Segments are compared in order, numerically when both parse as
    /// int and otherwise ordinally. Example: "1.10" vs "1.9" gives ["1","10"] vs ["1","9"], and 10
    /// &gt; 9 returns 1. "1.2" vs "1.2.0" exhausts the first list and the segment counts 2 &lt; 3
    /// return -1.
    /// </summary>
    public static int CompareVersion(string? version1, string? version2)
    {
        if (version1 == null && version2 == null) return 0;
        if (version1 == null) return -1;
        if (version2 == null) return 1;

        ParseVersion(version1, out var list1);
        ParseVersion(version2, out var list2);

        var count1 = Length(list1);
        var count2 = Length(list2);

        for (var index = 0; index < count1; index++)
        {
            // version1 still has segments left after version2 ran out, so it counts as greater.
            if (index >= count2) return 1;
            if (list1[index] == list2[index]) continue;

            if (int.TryParse(list1[index], out var value1) && int.TryParse(list2[index], out var value2))
                return value1.CompareTo(value2);

            return String.Compare(list1[index], list2[index], StringComparison.Ordinal);
        }

        return count1.CompareTo(count2);
    }

    /// <summary>
    /// Serializes into a memory buffer, rewinds the buffer and decodes it as UTF-8 text; a null
    /// object yields an empty string without touching the serializer.
    /// </summary>
    public static string Serialize<T>(T objectValue, XmlSerializer serializer)
    {
        if (objectValue == null) return String.Empty;

        using var ms = new MemoryStream();
        var xmlWriter = System.Xml.XmlWriter.Create(ms);

        serializer.Serialize(xmlWriter, objectValue);

        using var streamReader = new StreamReader(ms, Encoding.UTF8);
        streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
        return streamReader.ReadToEnd();
    }

    /// <summary>
    /// Null or empty input returns default(T), so reference types come back as null rather than
    /// raising an XML error.
    /// </summary>
    public static T Deserialize<T>(string? stringValue, XmlSerializer serializer)
    {
        if (String.IsNullOrEmpty(stringValue)) return default(T);

        using var xmlReader =
            System.Xml.XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(stringValue)));
        return (T) serializer.Deserialize(xmlReader);
    }

    #endregion

    #region String

    /// <summary>
    /// Linear scan that compares each element to item with the element's own Equals.
    /// </summary>
    public static bool Contains<T>(T[]? array, T item)
    {
        if (array == null) return false;

        foreach (var element in array)
        {
            if (element.Equals(item)) return true;
        }

        return false;
    }

    /// <summary>
    /// Each character from Path.GetInvalidPathChars is replaced with '_' via ConvertInvalidChars.
    /// </summary>
    public static string ConvertInvalidPathChars(string path)
    {
        return ConvertInvalidChars(path, Path.GetInvalidPathChars());
    }

    public static string ConvertInvalidChars(string str, char[] invalidChars)
    {
        string result = str;
        foreach (char invalidChar in invalidChars)
            result = result.Replace(invalidChar, '_');

        return result;
    }

    /// <summary>
    /// Length tolerates null, so a null input yields an empty string.
    /// </summary>
    public static string RemoveControlChars(string str)
    {
        int length = Length(str);
        StringBuilder sb = new StringBuilder(length);

        for (int i = 0; i < length; i++)
        {
            if (!Char.IsControl(str[i]))
                sb.Append(str[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Each character is looked up linearly in SymbolsRusLat, and characters without a row are
    /// copied unchanged. Example: "Объём" maps О→O, б→b, ъ→"", ё→jo, м→m, giving "Objom". A null
    /// input returns an empty string.
    /// </summary>
    public static string RussianToLatin(string? strRussian)
    {
        if (strRussian == null) return String.Empty;

        StringBuilder result = new StringBuilder();

        string strLower = strRussian;
        for (int index = 0; index < strLower.Length; index++)
        {
            char symbol = strLower[index];
            bool find = false;
            foreach (string[] list in SymbolsRusLat)
            {
                if (list[0][0] == symbol)
                {
                    find = true;
                    result.Append(list[1]);
                    break;
                }
            }

            if (!find)
                result.Append(symbol);
        }

        return result.ToString();
    }

    /// <summary>
    /// Mirrors Array.Resize: a null array becomes a new array of newSize. An equal size keeps the
    /// same array reference. Otherwise min(old, new) elements are copied and the rest stay at
    /// default(T).
    /// </summary>
    public static void Resize<T>(ref T[]? array, int newSize)
    {
        if (newSize < 0)
            throw new ArgumentOutOfRangeException("newSize");

        T[]? array2 = array;
        if (array2 == null)
        {
            array = new T[newSize];
        }
        else if (array2.Length != newSize)
        {
            T[] array3 = new T[newSize];
            Array.Copy(array2, 0, array3, 0, (array2.Length > newSize) ? newSize : array2.Length);
            array = array3;
        }
    }

    /// <summary>
    /// Array.Copy throws if index + length runs past the end of data.
    /// </summary>
    public static T[] SubArray<T>(T[] data, int index, int length)
    {
        var result = new T[length];
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    public static bool EqualString(string str1, string str2)
    {
        return EqualString(str1, str2, false);
    }

    /// <summary>
    /// Uses invariant-culture comparison rather than ordinal, so culture-equivalent strings can
    /// compare equal.
    /// </summary>
    public static bool EqualString(string str1, string str2, bool ignoreCase)
    {
        if (ignoreCase)
            return String.Compare(str1, str2, StringComparison.InvariantCultureIgnoreCase) == 0;
        return String.Compare(str1, str2, StringComparison.InvariantCulture) == 0;
    }

    /// <summary>
    /// Formats as "name (number)", where the name comes from SettingsAttribute.EnumToStr and the
    /// number is the enum's underlying value converted to Int64.
    /// </summary>
    public static string EnumToStr(object? value)
    {
        if (value == null) return String.Empty;

        return String.Format("{0} ({1})", SettingsAttribute.EnumToStr(value, false), Convert.ToInt64(value));
    }

    /// <summary>
    /// Turns constructor exceptions into a false result, so an impossible date such as month 13 or
    /// day 30 of February returns false with result left at default.
    /// </summary>
    public static bool TryCreate(int year, int month, int day, int hour, int minute, int second, int millisecond,
        out DateTime result)
    {
        result = default;

        try
        {
            result = new DateTime(year, month, day, hour, minute, second, millisecond);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The order of the checks matters: byte[] must be tested before IList because arrays implement
    /// IList, and it renders as hex through DataToStr. Types with their own string form use
    /// ToString. Anything else is rendered as "(field=value, ...)" over its public fields,
    /// recursing into each value.
    /// </summary>
    public static string ValueToStr(this object? objectInstance)
    {
        if (objectInstance == null) return "null";

        var arrayInstance = objectInstance as byte[];
        if (arrayInstance != null) return DataToStr(arrayInstance);

        if (objectInstance is DateTime dateValue) return DateTimeToStr(dateValue);

        var listValue = objectInstance as IList;
        if (listValue != null) return ValueListToStr(listValue);

        if (objectInstance is Enum) return EnumToStr(objectInstance);

        Type type = objectInstance.GetType();
        // StringDefault accepts IConvertible or IFormattable values, and classes that declare
        // ToString themselves.
        if (StringDefault(objectInstance, type)) return objectInstance.ToString();

        StringBuilder stringValue = new StringBuilder();

        // значение является структурой или классом
        stringValue.Append("(");
        // GetFields returns fields only, so properties never appear in the output.
        var members = type.GetFields();
        bool isFirst = true;
        foreach (var member in members)
        {
            // добавляем только открытые члены
            if (!member.IsPublic) continue;

            if (!isFirst) stringValue.Append(", ");
            isFirst = false;

            var value = member.GetValue(objectInstance);
            if (value == null)
            {
                stringValue.AppendFormat(null, "{0}=null", member.Name);
                continue;
            }

            // Interface-typed fields are shown through the value's ToString inside parentheses and
            // are not recursed into.
            if (member.FieldType.IsInterface)
            {
                stringValue.AppendFormat(null, "{0}=({1})", member.Name, value);
                continue;
            }

            var member_array = value as byte[];
            if (member_array != null)
            {
                stringValue.AppendFormat(null, "{0}={1}", member.Name, DataToStr(member_array));
                continue;
            }

            var member_list = value as IList;
            if (member_list != null)
            {
                stringValue.AppendFormat(null, "{0}={1}", member.Name, ValueListToStr(member_list));
                continue;
            }

            // Recursion goes as deep as the field nesting of the object graph.
            stringValue.AppendFormat(null, "{0}={1}", member.Name, ValueToStr(value));
        }

        stringValue.Append(")");

        return stringValue.ToString();
    }

    public static string ValueListToStr(IList? objectList)
    {
        return ValueListToStr(objectList, ValueToStr, MaxCount);
    }

    public static string ValueListToStr(IList? objectList, ValueToStrHandler valueToStr)
    {
        return ValueListToStr(objectList, valueToStr, MaxCount);
    }

    /// <summary>
    /// When the count exceeds maxItems, the first maxItems/2 items are printed, then " ... ", then
    /// the last maxItems - maxItems/2 items. Example: 250 items with maxItems 100 prints indexes
    /// 0–49, jumps to 250-100+50=200 and prints 200–249. The header "([250] " always carries the
    /// full count.
    /// </summary>
    public static string ValueListToStr(IList? objectList, ValueToStrHandler valueToStr, int maxItems)
    {
        if (objectList == null) return String.Empty;

        StringBuilder listValue = new StringBuilder();

        listValue.AppendFormat(null, "([{0}] ", objectList.Count);

        var index = 0;
        var sizeReached = false;
        while (index < objectList.Count)
        {
            // sizeReached ensures the jump happens once; without it, later indexes would keep
            // satisfying index >= maxItems/2.
            if (maxItems < objectList.Count && !sizeReached && index >= maxItems / 2)
            {
                listValue.Append(" ... ");
                sizeReached = true;
                index = objectList.Count - maxItems + index;
                continue;
            }

            listValue.Append(valueToStr(objectList[index]));
            // The separator is skipped only after the final item, so the element printed just
            // before the jump still gets "; " ahead of " ... ".
            if (index < objectList.Count - 1) listValue.Append("; ");

            index++;
        }

        listValue.Append(")");

        return listValue.ToString();
    }

    /// <summary>
    /// Same output as the IList overload, for read-only generic lists.
    /// </summary>
    public static string ValueListToStr<T>(IReadOnlyList<T>? objectList)
    {
        return ValueListToStr(objectList, ValueToStr, MaxCount);
    }

    /// <summary>
    /// Same elision arithmetic as the IList overload above: head of maxItems/2 items, one " ... ",
    /// then the tail.
    /// </summary>
    public static string ValueListToStr<T>(IReadOnlyList<T>? objectList, ValueToStrHandler valueToStr, int maxItems)
    {
        if (objectList == null) return String.Empty;

        StringBuilder listValue = new StringBuilder();

        listValue.AppendFormat(null, "([{0}] ", objectList.Count);

        var index = 0;
        var sizeReached = false;
        while (index < objectList.Count)
        {
            if (maxItems < objectList.Count && !sizeReached && index >= maxItems / 2)
            {
                listValue.Append(" ... ");
                sizeReached = true;
                index = objectList.Count - maxItems + index;
                continue;
            }

            listValue.Append(valueToStr(objectList[index]));
            if (index < objectList.Count - 1) listValue.Append("; ");

            index++;
        }

        listValue.Append(")");

        return listValue.ToString();
    }

    #endregion

    #region Reflection

    /// <summary>
    /// Example: typeof(int?) returns true with underlyingType int; any other type returns false
    /// with underlyingType null.
    /// </summary>
    public static bool IsNullableType(Type type, out Type underlyingType)
    {
        underlyingType = null;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            underlyingType = Nullable.GetUnderlyingType(type);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Возвращает значение поумолчанию для выбранного типа
    /// </summary>
    /// <param name="type">тип данных</param>
    /// <returns> Для типов значений возвращается значение типа, для ссылочных типов - пустая ссылка</returns>
    public static object GetDefaultValue(Type type)
    {
        return GetDefaultValue(type, false);
    }

    /// <summary>
    /// Возвращает значение поумолчанию для выбранного типа
    /// </summary>
    /// <param name="type">тип данных</param>
    /// <param name="create">если create = false, то создаются только типы значений,
    /// если create = true, то создаются все типы за исключением интерфейсов</param>
    /// <returns>Для типов значений возвращаетя значение типа, для ссылочных типов - пустая ссылка,
    /// для массивов - массив нулевой длины: System.Array.CreateInstance(type, 0), 
    /// String - пустая строка, для всех остальных типов, вызывается конструктор без параметров.</returns>
    public static object GetDefaultValue(Type type, bool create)
    {
        // if the type is a value type then instantiate the type using the parameterless constructor
        // if the instance is a reference type, null is returned
        if (type.IsValueType)
        {
            // Activator.CreateInstance on a value type yields its zeroed default, for example 0
            // for int or an all-default struct.
            return Activator.CreateInstance(type);
        }

        if (!create)
            return null;

        if (type.Equals(typeof(string)))
            return String.Empty;

        // Arrays become zero-length arrays of the element type rather than null.
        if (type.IsArray)
        {
            Type elementType = type.GetElementType();
            if (elementType != null)
                return Array.CreateInstance(elementType, 0);
        }

        // Only public constructors are searched, and the first parameterless one is invoked;
        // interfaces and types without one fall through to null.
        var constructors = type.GetConstructors();
        foreach (var constructor in constructors)
        {
            var parameters = constructor.GetParameters();
            if (parameters.Length == 0)
                return constructor.Invoke(null);
        }

        return null;
    }

    #endregion

    #region DateTime

    public static string DateTimeToStr(DateTime dateTime)
    {
        return DateTimeToStr((DateTime?) dateTime);
    }

    public static string DateTimeToStr(DateTime? dateTime)
    {
        if (dateTime == null)
            return String.Empty;

        // Two-digit year, 24-hour clock; in a custom format the ':' is the current culture's time
        // separator, while '.' is literal.
        return String.Format("{0:dd.MM.yy HH:mm:ss}", dateTime);
    }

    #endregion

    #region Binary

    /// <summary>
    /// Fails only when both arrays are present and their combined length exceeds maxSize; result
    /// then stays equal to arraySource. If either input is null, maxSize is ignored. Example: 10 +
    /// 5 bytes with maxSize 12 returns false. Two nulls yield an empty array and true.
    /// </summary>
    public static bool AddArrays(this byte[]? arraySource, byte[]? arrayAdd, int maxSize, out byte[]? result)
    {
        result = arraySource;

        int resultLength = 0;
        if (arraySource != null) resultLength += arraySource.Length;
        if (arrayAdd != null) resultLength += arrayAdd.Length;

        // слишком длинный массив
        if (resultLength > maxSize && arraySource != null && arrayAdd != null) return false;

        // создадим новый массив
        result = new byte[resultLength];
        int index = 0;

        // добавим к нулевому массиву исходный массив
        if (arraySource != null) ValueUtils.ArrayToData(arraySource, 0, ref result, ref index, arraySource.Length);

        // добавим добавляемый массив
        if (arrayAdd != null) ValueUtils.ArrayToData(arrayAdd, 0, ref result, ref index, arrayAdd.Length);

        return true;
    }

    /// <summary>
    /// Null and zero-length arrays compare equal because both count as length 0.
    /// </summary>
    public static bool IsEqual(byte[]? array1, byte[]? array2)
    {
        int len1 = 0;
        if (array1 != null) len1 = array1.Length;

        int len2 = 0;
        if (array2 != null) len2 = array2.Length;

        if (len1 != len2) return false;

        for (int i = 0; i < len1; i++)
        {
            if (array1 != null && array2 != null && array1[i] != array2[i]) return false;
        }

        return true;
    }

    /// <summary>
    /// Elements are boxed and compared with Equals, so an int 1 and a long 1 compare unequal.
    /// </summary>
    public static bool IsEqual(Array? array1, Array? array2)
    {
        int len1 = 0;
        if (array1 != null) len1 = array1.Length;

        int len2 = 0;
        if (array2 != null) len2 = array2.Length;

        if (len1 != len2) return false;

        for (int i = 0; i < len1; i++)
        {
            if (array1 != null && array2 != null && !array1.GetValue(i).Equals(array2.GetValue(i))) return false;
        }

        return true;
    }

    public static string ArrayToStr<T>(T[]? array)
    {
        return ArrayToStr(array, DividerArray, false);
    }

    public static string ArrayToStr<T>(T[]? array, char dividerArray)
    {
        return ArrayToStr(array, dividerArray, false);
    }

    public static string ArrayToStr<T>(T[]? array, bool showCount)
    {
        return ArrayToStr(array, DividerArray, showCount);
    }

    /// <summary>
    /// DateTimes go through DateTimeToStr, enums through SettingsAttribute.EnumToStr, and
    /// everything else through string concatenation. Example: {1,2,3} with showCount and the
    /// default divider gives "[3] 1,2,3".
    /// </summary>
    public static string ArrayToStr<T>(T[]? array, char dividerArray, bool showCount)
    {
        if (array == null) return String.Empty;

        var result = String.Empty;
        if (showCount) result = String.Format("[{0}] ", array.Length);

        for (int i = 0; i < array.Length; i++)
        {
            if (i > 0) result += dividerArray.ToString();

            switch (array[i])
            {
                case DateTime:
                    result += DateTimeToStr((DateTime) (object) array[i]);
                    break;
                case Enum:
                    result += SettingsAttribute.EnumToStr(array[i], false);
                    break;
                default:
                    result += array[i];
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// All-or-nothing: if any piece fails Convert.ChangeType, the whole result is an empty array.
    /// Example: "1,2,x" for int yields an empty array. Conversion uses the current culture because
    /// the provider is null.
    /// </summary>
    public static T[] StrToArray<T>(string str)
    {
        if (String.IsNullOrEmpty(str)) return new T[0];

        string[] strArray = str.Split(DividerArray);
        try
        {
            T[] array = new T[strArray.Length];
            for (int i = 0; i < strArray.Length; i++)
            {
                array[i] = (T) Convert.ChangeType(strArray[i], typeof(T), null);
            }

            return array;
        }
        catch
        {
            return new T[0];
        }
    }

    /// <summary>
    /// Enums are written by name via SettingsAttribute.EnumToStr, and all other items by their
    /// default string conversion, joined with DividerArray.
    /// </summary>
    public static string ListToStr<T>(IList<T>? list)
    {
        if (list == null) return String.Empty;

        var result = String.Empty;
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0) result += DividerArray;

            switch (list[i])
            {
                case Enum:
                    result += SettingsAttribute.EnumToStr(list[i], false);
                    break;
                default:
                    result += list[i];
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike StrToArray, a conversion failure returns the items parsed before it. Example: "1,2,x"
    /// for int yields [1,2]. An empty string splits into one empty piece, which fails for numeric
    /// types and yields an empty list.
    /// </summary>
    public static List<T> StrToList<T>(string str)
    {
        var result = new List<T>();

        if (str == null) return result;
        string[] strArray = str.Split(DividerArray);
        try
        {
            foreach (string t in strArray)
            {
                result.Add((T) Convert.ChangeType(t, typeof(T), null));
            }

            return result;
        }
        catch
        {
            return result;
        }
    }

    public static UInt16 Crc16(this byte[] buffer, long count)
    {
        return Crc16(buffer, 0, count);
    }

    /// <summary>
    /// Bitwise CRC-16 processed least-significant bit first, with register start 0xFFFF and
    /// constant 0xA001. There is no final XOR, and a range past the buffer end throws.
    /// </summary>
    public static UInt16 Crc16(this byte[] buffer, long index, long count)
    {
        int result = 0xFFFF;

        for (long ind = index; ind < (index + count); ind++)
        {
            result ^= (buffer[ind]);
            for (int i = 0; i < 8; i++)
            {
                if ((result & 1) == 1)
                    result = ((result >> 1) ^ 0xA001);
                else
                    result = (result >> 1);
            }
        }

        return (UInt16) result;
    }

    public static UInt16 Crc16(this Stream stream, long count)
    {
        return Crc16(stream, count, 0xFFFF);
    }

    /// <summary>
    /// Reads up to count bytes and stops early at end of stream. Since no final XOR is applied,
    /// feeding one call's result back as prevCrc for the next chunk gives the same value as a
    /// single pass over both chunks.
    /// </summary>
    public static UInt16 Crc16(this Stream stream, long count, UInt16 prevCrc)
    {
        int result = prevCrc;

        for (int i = 0; i < count; i++)
        {
            var b = stream.ReadByte();
            if (b == -1) break;

            result = result ^ (byte) b;

            for (int num2 = 0; num2 < 8; num2++)
            {
                if ((result & 1) == 1)
                    result = (result >> 1) ^ 0xA001;
                else
                    result = (result >> 1);
            }
        }

        return (UInt16) result;
    }

    /// <summary>
    /// Applies the defaults of an all-ones start value and 0xEDB88320 as the shift constant.
    /// </summary>
    public static UInt32 Crc32(byte[] buffer, long index, long count)
    {
        const uint INIT_CRC = 0xFFFFFFFF;
        const uint CHECK_CRC = 0xEDB88320;

        return Crc32(buffer, index, count, INIT_CRC, CHECK_CRC);
    }

    /// <summary>
    /// The register is kept in a long but never exceeds 32 bits, because it only shifts right and
    /// XORs 32-bit values. It is returned as is, without a final XOR.
    /// </summary>
    public static UInt32 Crc32(byte[] buffer, long index, long count, uint initCrc, uint checkCrc)
    {
        long result = initCrc;

        for (long ind = index; ind < (index + count); ind++)
        {
            result ^= (buffer[ind]);
            for (int i = 0; i < 8; i++)
            {
                if ((result & 1) == 1)
                    result = ((result >> 1) ^ checkCrc);
                else
                    result = (result >> 1);
            }
        }

        return (UInt32) result;
    }

    /// <summary>
    /// Writes "([length]" followed by each byte as two hex digits. Without detail and above
    /// SizeDataNotDetail bytes, it prints the first 98 bytes, " ...", then the last 2. Example:
    /// length 300 prints indexes 0–97 and then, at i=98, jumps to 298 and prints 298 and 299.
    /// </summary>
    public static string DataToStr(byte[]? data, int offset, int length, bool detail)
    {
        if (data == null) return "null";

        StringBuilder result = new StringBuilder();

        result.Append(String.Format("([{0}]", length));
        for (int i = offset; i < offset + length; i++)
        {
            // The jump lands on offset + length - 2 inside the loop body, and the following index
            // fails i - offset <= length - 2, so the ellipsis is emitted only once.
            if (!detail && length > SizeDataNotDetail && i - offset >= SizeDataNotDetail - 2 &&
                i - offset <= length - 2)
            {
                result.Append(" ...");
                i = offset + length - 2;
            }

            result.Append(" ");
            result.Append(data[i].ToString("X2"));
        }

        result.Append(")");

        return result.ToString();
    }

    public static string DataToStr(byte[]? data, int offset, int length)
    {
        return DataToStr(data, offset, length, false);
    }

    public static string DataToStr(byte[]? data, bool detail)
    {
        return DataToStr(data, 0, Length(data), detail);
    }

    public static string DataToStr(byte[]? data)
    {
        return DataToStr(data, 0, Length(data), false);
    }

    /// <summary>
    /// Deflates with zlib level 9. The using block must close the compressor before ToArray so the
    /// final block is flushed; MemoryStream.ToArray still works after the stream is closed.
    /// </summary>
    public static byte[] CompressData(this byte[] sourceData, int index, int length)
    {
        var stream = new MemoryStream();
        using (var compressStream = new ZOutputStream(stream, 9))
        {
            compressStream.Write(sourceData, index, length);
        }

        return stream.ToArray();
    }

    /// <summary>
    /// ZOutputStream built without a level inflates, so writing zlib-format bytes into it puts the
    /// original data into the memory stream.
    /// </summary>
    public static byte[] DecompressData(this byte[] compressData, int index, int count)
    {
        var stream = new MemoryStream();
        using (var decompressStream = new ZOutputStream(stream))
        {
            decompressStream.Write(compressData, index, count);
        }

        return stream.ToArray();
    }

    /// <summary>
    /// The key is the 16-byte MD5 hash of the UTF-8 password, giving AES-128, and the same bytes
    /// serve as the IV. With PKCS7 padding the output is count rounded up to the next multiple of
    /// 16, always at least one byte longer, so 16 bytes in produce 32 out.
    /// </summary>
    public static byte[] EncryptData(this byte[] sourceData, int index, int count, string password)
    {
        byte[] salt = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password));

        using (var aes = Aes.Create())
        {
            if (aes == null) throw new Exception("Utils.EncryptData, Aes.Create - Fail");

            aes.Key = salt; // key must be 16, 24 or 32 bytes long
            aes.IV = salt;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            return encryptor.TransformFinalBlock(sourceData, index, count);
        }
    }

    /// <summary>
    /// Reverses EncryptData only when the same password is given, since the key and IV are derived
    /// from it the same way; count must be the full ciphertext length, a multiple of 16.
    /// </summary>
    public static byte[] DecryptData(this byte[] encryptData, int index, int count, string password)
    {
        byte[] salt = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password));

        using (var aes = Aes.Create())
        {
            if (aes == null) throw new Exception("Utils.DecryptData, Aes.Create - Fail");

            aes.Key = salt; // key must be 16, 24 or 32 bytes long
            aes.IV = salt;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            return decryptor.TransformFinalBlock(encryptData, index, count);
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Decides whether ValueToStr may use ToString directly. A class qualifies only if ToString is
    /// declared on that exact type; an override inherited from a base class still leads to the
    /// field dump, as do structs that are neither IConvertible nor IFormattable.
    /// </summary>
    private static bool StringDefault(object? objectInstance, Type objectType)
    {
        if (objectInstance is IConvertible || objectInstance is IFormattable) return true;

        Type type = objectType;
        if (type.IsClass)
        {
            MethodInfo info = type.GetMethod("ToString");
            if (info != null && info.DeclaringType == type) return true;
        }

        return false;
    }

    /// <summary>
    /// Digits accumulate into a segment and '.' closes it. The first other character closes the
    /// current segment and turns the whole remainder into one final segment. Example: "1.2.3-beta"
    /// gives ["1","2","3","-beta"], and "v1.2" gives ["","v1.2"]. A trailing dot adds nothing, so
    /// "1." gives ["1"].
    /// </summary>
    private static void ParseVersion(string version, out string[] versionList)
    {
        versionList = new string[0];
        if (version == null) return;

        version = version.Trim();

        var list = new List<string>();
        var v_char = string.Empty;
        for (int index = 0; index < version.Length; index++)
        {
            var v_str = Convert.ToString(version[index]);
            if (byte.TryParse(v_str, out var v_byte))
                v_char += v_str;
            else if (v_str == ".")
            {
                list.Add(v_char);
                v_char = string.Empty;
            }
            else
            {
                list.Add(v_char);
                v_char = version.Substring(index, version.Length - index);
                list.Add(v_char);
                v_char = string.Empty;
                break;
            }
        }

        if (v_char.Length > 0) list.Add(v_char);

        versionList = list.ToArray();
    }

    #endregion
}
