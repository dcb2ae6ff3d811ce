/*
 * Frames meter commands into length-prefixed, CRC-checked packets and back, and converts measured
 * values between doubles and the fixed-width, optionally scaled integers carried in payloads.
 * CreatePackages compresses and then encrypts a command as requested, splits it into packets sized
 * by GetDataSize, and stamps each with flags from GetPackageOptions. On the receiving side,
 * ReceivePackage finds one valid packet in a byte buffer through DecodePackage. DecodeCommand then
 * sorts the collected packets, rebuilds a numbered run from first to last, and decrypts and
 * decompresses it. Every multi-byte field and CRC follows FirstHigh, so both ends must agree on
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    public abstract class ProtocolBase
    {
        /// <summary>
        /// Byte order for every multi-byte field and CRC: when true the most significant byte goes
        /// first, otherwise the least significant byte goes first.
        /// </summary>
        protected readonly bool FirstHigh;

        //Размер CRC пакета
        protected const int SizeCrc = 2;

        //Минимальный размер заголовка пакета
        protected const int SizePackageHeaderMin = 7;

        //Размер буфера для создания начального заголовка по умолчанию
        protected const int DefaultBufferSize = 100;


        //Создание пакетов
        protected List<byte[]> CreatePackages(bool client, CommandParams commandParams, byte[] command)
        {
            // Builds one complete packet per loop pass until the whole command is consumed; each
            // packet repeats the full header so it can be decoded on its own.
            var packages = new List<byte[]>();
            var packageNumber = commandParams.PackageNumber;
            var commandIndex = 0; // Текущий пакет

            byte[] packageData = new byte[DefaultBufferSize];

            // Compression is kept only when it actually shrinks the command; otherwise the
            // Compressed flag is cleared so GetPackageOptions does not mark the packets as
            // compressed.
            if (commandParams.Compressed && command.Length() > 0)
            {
                byte[] commandCompress = command.CompressData(0, command.Length());
                if (commandCompress.Length() < command.Length())
                {
                    command = commandCompress;
                }
                else
                {
                    commandParams.Compressed = false;
                }
            }

            // Encryption runs after compression, so DecodeCommand must decrypt before it
            // decompresses.
            if (commandParams.Encrypted && command.Length() > 0)
            {
                command = command.EncryptData(0, command.Length(), commandParams.PasswordEncrypt);
            }

            bool last;
            do
            {
                // The header starts with the constant 1, which DecodePackage requires;
                // headerSizeIndex then points at the options byte so it can be rewritten once this
                // packet turns out to be the last.
                int index = 0;
                ValueUtils.ByteToData((byte)1, ref packageData, ref index);
                var headerSizeIndex = index;

                // Only the packet built while commandIndex is still 0 carries FirstPacket.
                var packageOptions = GetPackageOptions(client, commandParams, commandIndex == 0);

                ValueUtils.ByteToData((byte)packageOptions, ref packageData, ref index);
                ValueUtils.ByteToData((byte)commandParams.MeterType, ref packageData, ref index);
                ValueUtils.ByteToData(GetStringSize(commandParams.SerialNumber), ref packageData, ref index);
                ValueUtils.StringToData(commandParams.SerialNumber, ref packageData, ref index, ProtocolHelper.TextEncoding);
                ValueUtils.ByteToData(commandParams.CommandNumber, ref packageData, ref index);
                ValueUtils.ByteToData(packageNumber, ref packageData, ref index);
                // Numbers count up from commandParams.PackageNumber; DecodeCommand only rebuilds a
                // run whose first packet is numbered 0.
                packageNumber++;

                int lengthSize;
                // The payload size depends on the header just written (the serial number length
                // varies) and on how many length-prefix bytes the packet will need, which comes
                // back in lengthSize.
                int dataSize = GetDataSize(commandParams, index, commandIndex, command.Length(), out lengthSize);

                ValueUtils.ArrayToData(command, commandIndex, ref packageData, ref index, dataSize);
                commandIndex += dataSize;
                // An empty command gives dataSize 0 on the first pass, so exactly one packet is
                // produced and it has no payload.
                last = commandIndex >= command.Length() || dataSize == 0;
                if (last)
                {
                    packageOptions |= PackageOptions.LastPacket;
                    ValueUtils.ByteToData((byte)packageOptions, ref packageData, ref headerSizeIndex);
                }

                // Layout: length prefix, header plus payload, then the 2-byte CRC; the encoded
                // length counts header, payload and CRC but not the prefix itself.
                byte[] package = new byte[lengthSize + index + SizeCrc];
                int packageIndex = 0;
                ProtocolHelper.LengthToData((ushort)(index + SizeCrc), ref package, ref packageIndex);
                ValueUtils.ArrayToData(packageData, 0, ref package, ref packageIndex, index);
                // The CRC covers everything written so far, length prefix included, which is the
                // same range DecodePackage checks.
                ValueUtils.UInt16ToData(Utils.Crc16(package, packageIndex), ref package, ref packageIndex, FirstHigh);
                packages.Add(package);
            } while (!last);

            return packages;
        }

        /// <summary>
        /// Parses exactly one packet that occupies data[offset..offset+count); any size, CRC or
        /// format mismatch returns false and may leave packageParams partly filled.
        /// </summary>
        public bool DecodePackage(byte[] data, int offset, int count, out PackageParams packageParams)
        {
            packageParams = new PackageParams();

            // index keeps the packet start for the CRC range and the payload size, while offset
            // moves forward through the fields.
            int index = offset;
            int indexCrc = offset + count - SizeCrc;

            //Длина пакета в зашифрованном формате
            ushort length;
            // The prefix size plus the declared length must equal count exactly, so a slice that
            // is too long or too short is rejected; this is what lets ReceivePackage probe slices
            // of many lengths.
            if (!ProtocolHelper.DataToLength(data, ref offset, out length))
            {
                return false;
            }

            //Проверка реальной длины пакета на соответствие длине пакета в зашифрованном формате
            if (ProtocolHelper.GetLengthSize(length) + length != count)
            {
                return false;
            }

            //Проверка, что в пакете содержатся минимальные данные
            if (length < SizePackageHeaderMin + SizeCrc)
            {
                // A declared length of 9 is the smallest accepted: with an empty serial number the
                // header takes 6 bytes, which leaves at least one payload byte before the CRC.
                return false;
            }

            //Проверка контрольной суммы полученного пакета
            ushort crc;
            // The CRC is the last two bytes of the slice and is compared with a CRC16 of every
            // byte before it.
            if (!data.DataToUInt16(ref indexCrc, FirstHigh, out crc))
            {
                return false;
            }

            if (data.Crc16(index, count - SizeCrc) != crc)
            {
                return false;
            }

            //Считывание заголовка
            byte temp;
            // The first header byte must be the constant 1 that CreatePackages writes.
            if (!data.DataToByte(ref offset, out temp))
            {
                return false;
            }

            //Проверка размера заголовка
            if (temp != 1)
            {
                return false;
            }

            if (!data.DataToEnum(ref offset, 1, out packageParams.PackageOptions))
            {
                return false;
            }

            if (!data.DataToEnum(ref offset, 1, out packageParams.MeterType))
            {
                return false;
            }

            if (!data.DataToByte(ref offset, out temp))
            {
                return false;
            }

            // The byte read just before gives the serial number's byte length in TextEncoding.
            if (!data.DataToString(ref offset, temp, ProtocolHelper.TextEncoding, out packageParams.SerialNumber))
            {
                return false;
            }

            if (!data.DataToByte(ref offset, out packageParams.CommandNumber))
            {
                return false;
            }

            if (!data.DataToByte(ref offset, out packageParams.PackageNumber))
            {
                return false;
            }

            //Проверка наличия данных в пакете
            int dataSize = index + count - offset - SizeCrc;
            // The payload is whatever lies between the end of the header and the CRC; a packet
            // with no payload is rejected.
            if (dataSize <= 0)
            {
                return false;
            }

            //Считывание данных пакета
            if (!data.DataToArray(ref offset, ref packageParams.PackageData, 0, dataSize))
            {
                return false;
            }

            return true;
        }

        //Определение начала пакета в буфере данных
        public int ReceivePackage(byte[] data, ref int length, int commandNumber, bool force, ushort maxPackageSize)
        {
            // Tries every start position and, for each one, every end from the longest slice down,
            // so a match is the longest valid packet at the earliest start; this can take a
            // quadratic number of DecodePackage calls.
            for (int index0 = 0; index0 < length; index0++)
            {
                for (int index1 = length - 1; index1 >= index0; index1--)
                {
                    PackageParams package;
                    if (DecodePackage(data, index0, index1 - index0 + 1, out package))
                    {
                        // A negative commandNumber accepts any command; a packet for another
                        // command is skipped and shorter slices are still tried.
                        if (commandNumber < 0 || package.CommandNumber == commandNumber)
                        {
                            // Bytes in front of the packet are discarded by shifting the buffer
                            // down, so on return the packet starts at data[0] and length has
                            // already shrunk by index0.
                            if (index0 > 0)
                            {
                                length -= index0;
                                Buffer.BlockCopy(data, index0, data, 0, length);
                            }

                            // The return value is the packet size; the packet occupies
                            // data[0..size).
                            return index1 - index0 + 1;
                        }
                    }
                }
                // Without force, only a packet starting at data[0] is accepted.
                if (!force)
                {
                    break;
                }
            }


            //Пакет не найден
            if (length >= 10 * maxPackageSize)
            {
                //Очистка буфера данных, если пакета нет, а данных в буфере много
                int index = length - maxPackageSize;
                // Example: with maxPackageSize 50 and length 500, index is 450, so the last 50
                // bytes move to the front and length becomes 50, which keeps a possible partial
                // packet at the tail.
                length -= index;
                Buffer.BlockCopy(data, index, data, 0, length);
            }

            // 0 means no packet was found, although the buffer may still have been trimmed above.
            return 0;
        }

        //Декодировать команду
        protected bool DecodeCommand(bool client, List<PackageParams> packages, string passwordDecrypt,
            out PackageParams firstPackage, out byte[] command)
        {
            // firstPackage is overwritten by each candidate, so after a false return it holds the
            // last candidate tried.
            firstPackage = new PackageParams();
            command = null;

            //Не получено ни одного пакета
            if (packages.Count() == 0)
            {
                return false;
            }

            //Сортировка пакетов
            var packagesSorted = new List<PackageParams>();
            packagesSorted.AddRange(packages);
            // Sorting by meter type, serial, command and package number puts each run in order
            // whatever the arrival order; the caller's list itself is not reordered.
            packagesSorted.Sort(ComparePackages);

            for (int packageIndex0 = 0; packageIndex0 < packagesSorted.Count(); packageIndex0++)
            {
                //Главный пакет
                firstPackage = packagesSorted[packageIndex0];

                //Проверка главного пакета
                if (!VerifyPackage(client, firstPackage.PackageOptions) ||
                    (firstPackage.PackageOptions & PackageOptions.FirstPacket) == 0 ||
                    firstPackage.PackageNumber != 0)
                {
                    continue;
                }

                // The inner loop starts at the candidate itself, so a single packet that is both
                // first and last forms a complete command.
                for (int packageIndex1 = packageIndex0; packageIndex1 < packagesSorted.Count(); packageIndex1++)
                {
                    //Проверка последующего пакета
                    PackageParams temp = packagesSorted[packageIndex1];
                    // The run must stay on the same meter, serial and command, and each packet
                    // number must equal its distance from the first one; a gap or a duplicate ends
                    // the run, e.g. sorted numbers 0,1,1,2 stop at the second 1.
                    if (temp.MeterType != firstPackage.MeterType ||
                        temp.SerialNumber != firstPackage.SerialNumber ||
                        temp.CommandNumber != firstPackage.CommandNumber ||
                        temp.PackageNumber != packageIndex1 - packageIndex0)
                    {
                        break;
                    }

                    // Packets without LastPacket stay in the run and are joined later; the scan
                    // moves on until a correctly addressed packet with LastPacket closes the run.
                    if (!VerifyPackage(client, temp.PackageOptions) ||
                        (temp.PackageOptions & PackageOptions.LastPacket) == 0)
                    {
                        continue;
                    }

                    //Объединение данных пакетов
                    for (int packageIndex2 = packageIndex0; packageIndex2 <= packageIndex1; packageIndex2++)
                    {
                        // Payloads are appended in package-number order, from the first packet
                        // through the one that closed the run.
                        command.AddArrays(packagesSorted[packageIndex2].PackageData, Int32.MaxValue, out command);
                    }

                    // Only the first packet's flags decide the decoding; decryption comes before
                    // decompression, the reverse of CreatePackages.
                    if ((firstPackage.PackageOptions & PackageOptions.Encrypted) != 0)
                    {
                        command = command.DecryptData(0, command.Length(), passwordDecrypt);
                    }

                    if ((firstPackage.PackageOptions & PackageOptions.Compressed) != 0)
                    {
                        command = command.DecompressData(0, command.Length());
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Layout: one value-type byte, one byte giving the byte length of the values, then values
        /// of the width DataToValue picks for that type, read until the declared length is used up;
        /// a length of 0 yields an empty array.
        /// </summary>
        protected bool DataToInstantValue(byte[] data, ref int offset, out InstantaneousValue instantValue)
        {
            instantValue = new InstantaneousValue();

            if (!data.DataToEnum(ref offset, 1, out instantValue.ValueType))
            {
                return false;
            }

            byte length;
            if (!data.DataToByte(ref offset, out length))
            {
                return false;
            }

            int offset1 = offset + length;
            var values = new List<double>();
            while (offset < offset1)
            {
                double value;
                if (!DataToValue(instantValue.ValueType, data, ref offset, out value))
                {
                    return false;
                }

                // A value that runs past the declared length fails; e.g. a declared length of 5
                // with 6-byte values reads one value that ends at offset1 + 1 and is rejected.
                if (offset > offset1)
                {
                    return false;
                }

                values.Add(value);
            }

            instantValue.Values = values.ToArray();

            return true;
        }

        protected void InstantValueToData(InstantaneousValue instantValue, ref byte[] data, ref int offset)
        {
            ValueUtils.ByteToData((byte)instantValue.ValueType, ref data, ref offset);
            int index = offset;
            // The length byte is written as a placeholder 0 and filled in after the values are
            // known.
            ValueUtils.ByteToData((byte)0, ref data, ref offset);

            for (int index0 = 0; index0 < instantValue.Values.Length(); index0++)
            {
                ValueToData(instantValue.ValueType, instantValue.Values[index0], ref data, ref offset);
            }

            // Backfills the byte count of the values; e.g. two 6-byte values give offset - index -
            // 1 = 12.
            ValueUtils.ByteToData((byte)(offset - index - 1), ref data, ref index);
        }

        /// <summary>
        /// Layout: a count byte followed by that many pairs of value-type byte and tariff byte; on
        /// failure lcdValues keeps the array with only the entries read so far filled.
        /// </summary>
        protected bool DataToLcdValues(byte[] data, ref int offset, out LcdValueParams[] lcdValues)
        {
            lcdValues = null;

            //Длина
            byte total;
            if (!data.DataToByte(ref offset, out total))
            {
                return false;
            }

            lcdValues = new LcdValueParams[total];

            //Параметры
            for (int index = 0; index < total; index++)
            {
                if (!data.DataToEnum(ref offset, 1, out lcdValues[index].ValueType))
                {
                    return false;
                }

                if (!data.DataToByte(ref offset, out lcdValues[index].TariffNumber))
                {
                    return false;
                }
            }

            return true;
        }

        protected bool DataToVersion(byte[] data, ref int offset, out Version version)
        {
            version = new Version();
            uint temp;
            if (!DataToUInt24(data, ref offset, out temp))
            {
                return false;
            }

            // The three bytes hold major, minor and build from high to low; e.g. 0x010203 gives
            // Major 1, Minor 2, Build 3, and VersionToData packs them back the same way.
            version.Build = (byte)(temp & 0xFF);
            version.Minor = (byte)((temp >> 8) & 0xFF);
            version.Major = (byte)((temp >> 16) & 0xFF);
            return true;
        }

        protected void VersionToData(Version version, ref byte[] data, ref int offset)
        {
            uint temp = version.Build | (uint)(version.Minor << 8) | (uint)(version.Major << 16);
            UInt24ToData(temp, ref data, ref offset);
        }

        /// <summary>
        /// Used by DecodeCommand's sort, so the key order here decides which packets end up next to
        /// each other; serial numbers are compared with the invariant culture.
        /// </summary>
        protected int ComparePackages(PackageParams package1, PackageParams package2)
        {
            //Сравнение типа счетчиков
            int result = package1.MeterType.CompareTo(package2.MeterType);
            if (result != 0)
            {
                return result;
            }

            //Сравнение серийных номеров
            result = string.Compare(package1.SerialNumber, package2.SerialNumber, StringComparison.InvariantCulture);
            if (result != 0)
            {
                return result;
            }

            //Сравнение номеров команд
            result = package1.CommandNumber.CompareTo(package2.CommandNumber);
            if (result != 0)
            {
                return result;
            }

            //Сравнение номеров пакетов
            result = package1.PackageNumber.CompareTo(package2.PackageNumber);

            return result;
        }

        //Получить данные из массива
        protected bool DataToValue(ValueType valueType, byte[] data, ref int offset, out double value)
        {
            value = 0;
            if (((int)valueType >= 1 && (int)valueType <= 72) || valueType == ValueType.EnergyLossLine ||
                valueType == ValueType.EnergyLossTransformer)
            {
                ulong temp;
                if (!DataToUInt48(data, ref offset, out temp))
                {
                    return false;
                }

                value = temp;
                return true;
            }
            else if (valueType == ValueType.TrafficDay)
            {
                uint temp;
                if (!data.DataToUInt32(ref offset, FirstHigh, out temp))
                {
                    return false;
                }

                value = temp;
                return true;
            }
            else if ((int)valueType >= 73 && (int)valueType <= 78)
            {
                uint temp;
                if (!DataToUInt24(data, ref offset, out temp))
                {
                    return false;
                }

                value = temp;
                return true;
            }
            else if (valueType == ValueType.MeterState || 
                    valueType == ValueType.PowerLimitPeriodActiveImport ||
                    valueType == ValueType.PowerLimitPeriodActiveExport || 
                    valueType == ValueType.PowerLimitPeriodReactiveImport ||
                     valueType == ValueType.PowerLimitPeriodReactiveExport ||
                    ((int)valueType >= 180 && (int)valueType <= 194))
            {
                ushort temp;
                if (!data.DataToUInt16(ref offset, FirstHigh, out temp))
                {
                    return false;
                }

                value = temp;
                return true;
            }
            else if (valueType == ValueType.ActiveChannel || valueType == ValueType.LcdSwitchPeriod ||
                     valueType == ValueType.LoadState)
            {
                byte temp;
                if (!data.DataToByte(ref offset, out temp))
                {
                    return false;
                }

                value = temp;
                return true;
            }
            else if (valueType == ValueType.Temperature)
            {
                sbyte temp;
                if (!data.DataToSByte(ref offset, out temp))
                {
                    return false;
                }

                value = temp;
                return true;
            }
            else if ((int)valueType >= 79 && (int)valueType <= 162 ||
                     valueType == ValueType.PowerLimitActiveImport ||
                     valueType == ValueType.PowerLimitActiveExport ||
                    valueType == ValueType.PowerLimitReactiveImport ||
                     valueType == ValueType.PowerLimitReactiveExport)
            {
                // Scaled types divide the raw integer; e.g. a raw 22050 read as UInt32M100 gives
                // 220.5.
                return DataToUInt32M100(data, ref offset, out value);
            }
            else if ((int)valueType >= 175 && (int)valueType <= 177 ||
                ((int)valueType >= 167 && (int)valueType <= 170))
            {
                return DataToUInt24M100(data, ref offset, out value);
            }
            else if ((int)valueType >= 163 && (int)valueType <= 166 ||
                ((int)valueType >= 195 && (int)valueType <= 197))
            {
                return DataToUInt24M1000(data, ref offset, out value);
            }
            else if (valueType == ValueType.Frequency || ((int)valueType >= 198 && (int)valueType <= 200))
            {
                return DataToUInt16M100(data, ref offset, FirstHigh, out value);
            }
            else if ((int)valueType >= 171 && (int)valueType <= 174)
            {
                // Signed 16-bit over 1000, so the range is -32.768 to 32.767.
                return DataToInt16M1000(data, ref offset, out value);
            }

            // An unknown type returns false, which makes DataToInstantValue fail.
            return false;
        }

        //Отправить данные в массива
        protected void ValueToData(ValueType valueType, double value, ref byte[] data, ref int offset)
        {
            // Mirrors DataToValue branch for branch; scaled values are multiplied and then cast,
            // which truncates, e.g. 220.456 as UInt32M100 becomes 22045 and reads back as 220.45.
            if ((int)valueType >= 1 && (int)valueType <= 72 || 
                valueType == ValueType.EnergyLossLine ||
                valueType == ValueType.EnergyLossTransformer)
            {
                UInt48ToData((ulong)value, ref data, ref offset);
                return;
            }

            if (valueType == ValueType.TrafficDay)
            {
                ValueUtils.UInt32ToData((uint)value, ref data, ref offset, FirstHigh);
                return;
            }

            if ((int)valueType >= 73 && (int)valueType <= 78)
            {
                UInt24ToData((uint)value, ref data, ref offset);
                return;
            }

            if (valueType == ValueType.MeterState || 
                valueType == ValueType.PowerLimitPeriodActiveImport ||
                valueType == ValueType.PowerLimitPeriodActiveExport ||
                valueType == ValueType.PowerLimitPeriodReactiveImport ||
                valueType == ValueType.PowerLimitPeriodReactiveExport ||
                ((int)valueType >= 180 && (int)valueType <= 194))
            {
                ValueUtils.UInt16ToData((ushort)value, ref data, ref offset, FirstHigh);
                return;
            }

            if (valueType == ValueType.ActiveChannel || 
                valueType == ValueType.LcdSwitchPeriod ||
                valueType == ValueType.LoadState)
            {
                ValueUtils.ByteToData((byte)value, ref data, ref offset);
                return;
            }

            if (valueType == ValueType.Temperature)
            {
                ValueUtils.SByteToData((sbyte)value, ref data, ref offset);
                return;
            }

            if ((int)valueType >= 79 && (int)valueType <= 162 ||
                valueType == ValueType.PowerLimitActiveImport ||
                valueType == ValueType.PowerLimitActiveExport ||
                valueType == ValueType.PowerLimitReactiveImport ||
                valueType == ValueType.PowerLimitReactiveExport)
            {
                ValueUtils.UInt32ToData((uint)(value * 100), ref data, ref offset, FirstHigh);
                return;
            }

            if ((int)valueType >= 175 && (int)valueType <= 177 ||
                ((int)valueType >= 167 && (int)valueType <= 170))
            {
                // UInt24ToData keeps only the low three bytes, so a scaled value above 16777215
                // (over 167772.15 here) loses its high bits.
                UInt24ToData((uint)(value * 100), ref data, ref offset);
                return;
            }

            if ((int)valueType >= 163 && (int)valueType <= 166 ||
                ((int)valueType >= 195 && (int)valueType <= 197))
            {
                UInt24ToData((uint)(value * 1000), ref data, ref offset);
                return;
            }

            if (valueType == ValueType.Frequency || ((int)valueType >= 198 && (int)valueType <= 200))
            {
                ValueUtils.UInt16ToData((ushort)(value * 100), ref data, ref offset, FirstHigh);
                return;
            }

            if ((int)valueType >= 171 && (int)valueType <= 174)
            {
                ValueUtils.Int16ToData((short)(value * 1000), ref data, ref offset, FirstHigh);
                return;
            }

            // Unlike DataToValue, an unknown type throws here instead of returning false.
            throw new Exception(string.Format("ProtocolBase.ValueToData, Unknown value type, ValueType={0}", valueType));
        }

        protected bool DataToUInt32M100(byte[] data, ref int offset, out double value)
        {
            value = 0;
            uint temp;
            if (!data.DataToUInt32(ref offset, FirstHigh, out temp))
            {
                return false;
            }

            value = (double)temp / 100;
            return true;
        }

        protected bool DataToUInt32M1000(byte[] data, ref int offset, out double value)
        {
            value = 0;
            uint temp;
            if (!data.DataToUInt32(ref offset, FirstHigh, out temp))
            {
                return false;
            }

            value = (double)temp / 1000;
            return true;
        }

        protected bool DataToUInt24M100(byte[] data, ref int offset, out double value)
        {
            value = 0;
            uint temp;
            if (!DataToUInt24(data, ref offset, out temp))
            {
                return false;
            }

            value = (double)temp / 100;
            return true;
        }

        protected bool DataToUInt24M1000(byte[] data, ref int offset, out double value)
        {
            value = 0;
            uint temp;
            if (!DataToUInt24(data, ref offset, out temp))
            {
                return false;
            }

            value = (double)temp / 1000;
            return true;
        }

        protected bool DataToUInt16M10(byte[] data, ref int offset, out double value)
        {
            value = 0;
            ushort temp;
            if (!data.DataToUInt16(ref offset, FirstHigh, out temp))
            {
                return false;
            }

            value = (double)temp / 10;
            return true;
        }

        protected void UInt16M10ToDate(double value, ref byte[] data, ref int offset)
        {
            ValueUtils.UInt16ToData((ushort)(value * 10), ref data, ref offset, FirstHigh);
        }

        /// <summary>
        /// Takes the byte order as a parameter rather than reading FirstHigh; DataToValue passes
        /// FirstHigh.
        /// </summary>
        protected bool DataToUInt16M100(byte[] data, ref int offset, bool firstHigh, out double value)
        {
            value = 0;
            ushort temp;
            if (!data.DataToUInt16(ref offset, firstHigh, out temp))
            {
                return false;
            }

            value = (double)temp / 100;
            return true;
        }

        protected void UInt16M100ToData(double value, ref byte[] data, ref int offset)
        {
            ValueUtils.UInt16ToData((ushort)(value * 100), ref data, ref offset, FirstHigh);
        }

        protected bool DataToInt16M1000(byte[] data, ref int offset, out double value)
        {
            value = 0;
            short temp;
            if (!data.DataToInt16(ref offset, FirstHigh, out temp))
            {
                return false;
            }

            value = (double)temp / 1000;
            return true;
        }

        protected void SByteM100ToData(double value, ref byte[] data, ref int offset)
        {
            ValueUtils.SByteToData((sbyte)(value * 100), ref data, ref offset);
        }

        protected bool DataToUInt48(byte[] data, ref int offset, out ulong value)
        {
            return DataToUInteger(data, ref offset, 6, out value);
        }

        protected bool DataToUInt24(byte[] data, ref int offset, out uint value)
        {
            value = 0;
            ulong temp;
            if (!DataToUInteger(data, ref offset, 3, out temp))
            {
                return false;
            }

            value = (uint)temp;
            return true;
        }

        protected void UInt24ToData(uint value, ref byte[] data, ref int offset)
        {
            UIntegerToData(value, 3, ref data, ref offset);
        }

        protected void UInt48ToData(ulong value, ref byte[] data, ref int offset)
        {
            UIntegerToData(value, 6, ref data, ref offset);
        }

        protected void UInt32M1000ToData(double value, ref byte[] data, ref int offset)
        {
            ValueUtils.UInt32ToData((uint)(value * 1000), ref data, ref offset, FirstHigh);
        }

        /// <summary>
        /// Reads size bytes and assembles them in the FirstHigh order; e.g. bytes 01 02 03 give
        /// 0x010203 when FirstHigh is true and 0x030201 otherwise.
        /// </summary>
        protected bool DataToUInteger(byte[] data, ref int offset, byte size, out ulong value)
        {
            value = 0;
            byte[] bytes = new byte[size];
            for (int index = 0; index < bytes.Length; index++)
            {
                // On a failed read, offset has already moved past the bytes read before it.
                if (!data.DataToByte(ref offset, out bytes[index]))
                {
                    return false;
                }
            }

            for (int index = 0; index < bytes.Length; index++)
            {
                if (FirstHigh)
                {
                    value |= ((ulong)bytes[bytes.Length - index - 1] << (8 * index));
                }
                else
                {
                    value |= ((ulong)bytes[index] << (8 * index));
                }
            }

            return true;
        }

        /// <summary>
        /// Writes only the low size bytes of value; e.g. 0x01000005 with size 3 is written as 00 00
        /// 05.
        /// </summary>
        protected void UIntegerToData(ulong value, byte size, ref byte[] data, ref int offset)
        {
            for (int index = 0; index < size; index++)
            {
                if (FirstHigh)
                {
                    ValueUtils.ByteToData((byte)((value >> (8 * (size - index - 1))) & 0xFF), ref data, ref offset);
                }
                else
                {
                    ValueUtils.ByteToData((byte)((value >> (8 * index)) & 0xFF), ref data, ref offset);
                }
            }
        }

        /// <summary>
        /// Months and Years are cast to int, which drops any fraction (1.5 months adds 1); an
        /// unlisted period type leaves dateTime unchanged.
        /// </summary>
        protected DateTime AddPeriod(DateTime dateTime, Period period)
        {
            switch (period.Type)
            {
                case PeriodType.Milliseconds:
                    return dateTime.AddMilliseconds((double)period.Value);
                case PeriodType.Seconds:
                    return dateTime.AddSeconds((double)period.Value);
                case PeriodType.Minutes:
                    return dateTime.AddMinutes((double)period.Value);
                case PeriodType.Hours:
                    return dateTime.AddHours((double)period.Value);
                case PeriodType.Days:
                    return dateTime.AddDays((double)period.Value);
                case PeriodType.Months:
                    return dateTime.AddMonths((int)period.Value);
                case PeriodType.Years:
                    return dateTime.AddYears((int)period.Value);
            }

            return dateTime;
        }

        /// <summary>
        /// Only the 2-byte CRC16 of the password's TextEncoding bytes is written, not the password
        /// itself.
        /// </summary>
        protected void PasswordToData(string password, ref byte[] data, ref int offset)
        {
            byte[] passwordData = password.StringToData(ProtocolHelper.TextEncoding);
            ValueUtils.UInt16ToData(Utils.Crc16(passwordData, 0, passwordData.Length()), ref data, ref offset, FirstHigh);
        }

        //Получить размер строки
        protected byte GetStringSize(string str)
        {
            //Определение размера строки
            int length = 0;
            // A null string counts as 0 bytes; the count is in TextEncoding bytes and is clamped
            // to 255 so it fits the one-byte field.
            if (str != null)
            {
                length = ProtocolHelper.TextEncoding.GetByteCount(str);
            }

            if(length > 255)
            {
                length = 255;
            }

            return (byte)length;
        }

        //Получить параметры пакетов
        protected PackageOptions GetPackageOptions(bool client, CommandParams commandParams, bool firstPackage)
        {
            // Builds the flags shared by all packets of a command; LastPacket is not set here but
            // added by CreatePackages to the final packet.
            var result = PackageOptions.None;

            //Параметры пакета
            if (firstPackage)
            {
                result |= PackageOptions.FirstPacket;
            }

            // PacketToMeter marks the sending direction, and VerifyPackage checks it on receipt.
            if (client)
            {
                result |= PackageOptions.PacketToMeter;
            }

            if (commandParams.Response)
            {
                result |= PackageOptions.Response;
            }

            if (commandParams.Compressed)
            {
                result |= PackageOptions.Compressed;
            }

            if (commandParams.Encrypted)
            {
                result |= PackageOptions.Encrypted;
            }

            if (commandParams.Acknowledgment)
            {
                result |= PackageOptions.Acknowledgment;
            }

            return result;
        }

        //Получить размер данных
        protected int GetDataSize(CommandParams commandParams, int headerSize, int commandIndex, int commandSize, out int lengthSize)
        {
            // Starts by assuming a one-byte length prefix and gives the payload whatever is left
            // of MaxPackageSize after the prefix, header and CRC.
            lengthSize = 1;
            int result = commandParams.MaxPackageSize - lengthSize - headerSize - SizeCrc;
            if (result < 1)
            {
                // Thrown when the header alone leaves no payload room; e.g. MaxPackageSize 20 with
                // a 17-byte header gives 20 - 1 - 17 - 2 = 0.
                throw new Exception(String.Format(
                    "ProtocolBase.GetDataSize, Incorrect package parameters, MaxPackageSize={0}, SerialNumber={1}",
                    commandParams.MaxPackageSize, commandParams.SerialNumber));
            }

            //Проверка последнего пакета
            if (commandIndex + result > commandSize)
            {
                // The last packet carries only the remainder; e.g. with room for 31 bytes,
                // commandIndex 90 and commandSize 100, the payload becomes 10.
                result = commandSize - commandIndex;
            }

            //Проверка длины длины пакета
            if (ProtocolHelper.GetLengthSize((ushort)(headerSize + result + SizeCrc)) != lengthSize)
            {
                // If the encoded length needs a longer prefix, lengthSize grows by one and the
                // payload drops by one byte when needed to stay within MaxPackageSize; each
                // adjustment happens at most once.
                lengthSize++;

                //Определение превышения максимальной длины пакета
                if (lengthSize + headerSize + result + SizeCrc > commandParams.MaxPackageSize)
                {
                    result--;
                }
            }

            if (result < 0)
            {
                // A zero payload makes CreatePackages treat the packet as the last one.
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// A client accepts only packets without PacketToMeter, i.e. sent by a meter, and the meter
        /// side accepts only those with it, matching how CreatePackages sets the flag from client.
        /// </summary>
        private bool VerifyPackage(bool client, PackageOptions packageOptions)
        {
            return (client && !IsPacketToMeter(packageOptions)) || (!client && IsPacketToMeter(packageOptions));
        }

        private bool IsPacketToMeter(PackageOptions packageOptions)
        {
            return (packageOptions & PackageOptions.PacketToMeter) != 0;
        }
    }
}
