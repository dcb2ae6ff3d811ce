/*
 * Holds shared constants and builds a meter key from the meter type and serial number. It also
 * packs a list of byte arrays into one buffer and unpacks it again. The buffer starts with a
 * UInt16 count. Each array follows as a UInt16 length and then its bytes, and DataToPackages reads
 * back what PackagesToData writes.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils = Syretec.Types.Utils;
using ValueUtils = Syretec.Types.ValueUtils;

namespace Syretec.Mercury.LpWan.Client
{
    public static class LpWanClientHelper
    {
        public const string Version = "1.0.21";

        public const int MaxReceivePackages = 200;
        public const int TimeoutCheckPeriod = 1;

        public const int MaxSendCommands = 200;
        public const int TimeoutSendCommand = 1000;

        public static string GetMeterKey(MeterParams meterParams)
        {
            // For example, a meter whose type casts to 3, with serial number 1234, gives the key
            // "3:1234".
            return $"{(int)meterParams.MeterType}:{meterParams.SerialNumber}";
        }

        public static void PackagesToData(List<byte[]> packages, out byte[] data)
        {
            int position = 0;
            byte[] d = new byte[100];
            UInt16 arraySize = (UInt16)Utils.Count(packages);
            ValueUtils.UInt16ToData(arraySize, ref d, ref position, false);

            for (int i = 0; i < arraySize; i++)
            {
                UInt16 size = (UInt16)Syretec.Types.Utils.Length(packages[i]);
                ValueUtils.UInt16ToData(size, ref d, ref position, false);
                ValueUtils.ArrayToData(packages[i], 0, ref d, ref position, size);
            }

            // Trims the working buffer to the bytes actually written.
            data = ValueUtils.GetData(d, 0, position);
        }

        public static bool DataToPackages(byte[] data, out List<byte[]> packages)
        {
            // If reading fails part way, the packages read so far stay in this list when false is
            // returned.
            packages = new List<byte[]>();

            int position = 0;
            // Returns false as soon as the count, a length or a package body can't be read from
            // data.
            if (!ValueUtils.DataToUInt16(data, ref position, false, out UInt16 arraySize))
            {
                return false;
            }

            for (int i = 0; i < arraySize; i++)
            {
                if (!ValueUtils.DataToUInt16(data, ref position, false, out UInt16 packageSize))
                {
                    return false;
                }

                byte[] package = new byte[packageSize];
                if (!ValueUtils.DataToArray(data, ref position, ref package, 0, packageSize))
                {
                    return false;
                }

                packages.Add(package);
            }

            return true;
        }
    }
}
