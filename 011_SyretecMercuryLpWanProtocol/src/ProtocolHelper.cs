/*
 * Shared encoders and decoders for the protocol's small fields: a one- or two-byte length,
 * value-quality flag tests, a 16-bit period, a 32-bit timestamp, and archive settings built from
 * these. Each writer appends through ValueUtils at a shared offset, and each reader advances the
 * same offset and returns false when a read fails, so both sides must process fields in the same
 * order. The firstHigh flag is passed straight through to the ValueUtils integer calls.
 */
using System;
using System.Text;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    public static class ProtocolHelper
	{
        public const byte Version = 1;
        public static readonly Encoding TextEncoding = Encoding.UTF8;
        private static readonly DateTime EpochDate = new DateTime(1970, 1, 1);
        
        /// <summary>
        /// Lengths below 0x80 fit in one byte; larger ones take two bytes, with the top bit of the
        /// first byte as the flag.
        /// </summary>
        public static int GetLengthSize(ushort length)
		{
			return length < 0x80 ? 1 : 2;
		}

		public static void LengthToData(ushort length, ref byte[] data, ref int offset)
		{
		    if (GetLengthSize(length) == 1)
		    {
		        ValueUtils.ByteToData((byte)length, ref data, ref offset);
		        return;
		    }
		    
            // The first byte is the 0x80 flag plus the low seven bits, and the second byte holds
            // the bits from seven up. Example: 300 (0x12C) is written as 0xAC then 0x02, and
            // DataToLength rebuilds 0x2C | (2 << 7) = 300.
            ValueUtils.ByteToData((byte)(0x80 | (length & 0x7F)), ref data, ref offset);
            ValueUtils.ByteToData((byte)((length >> 7) & 0xFF), ref data, ref offset);
		}

		public static bool DataToLength(byte[] data, ref int offset, out ushort length)
		{
			length = 0;
			
			byte high;
			if (!ValueUtils.DataToByte(data, ref offset, out high))
				return false;
			length = (ushort)(high & 0x7F);
			
			if ((high & 0x80) != 0)
			{
				byte low;
                if (!ValueUtils.DataToByte(data, ref offset, out low))
					return false;
                length = (ushort)(length | (low << 7));
			}

			return true;
		}

        /// <summary>
        /// Good is no bit of its own (0): a good quality has neither the Uncertain nor the Bad bit.
        /// </summary>
        public static bool IsGoodQuality(ValueQuality quality)
		{
			return (quality & (ValueQuality.Uncertain | ValueQuality.Bad)) == 0;
		}

		/// <summary>
		/// Uncertain and Bad are separate bits, so a value can test as both uncertain and bad at
		/// once.
		/// </summary>
		public static bool IsUncertainQuality(ValueQuality quality)
		{
			return (quality & ValueQuality.Uncertain) == ValueQuality.Uncertain;
		}

		public static bool IsBadQuality(ValueQuality quality)
		{
			return (quality & ValueQuality.Bad) == ValueQuality.Bad;
		}
        
        /// <summary>
        /// Packs the value into the low 12 bits (0 to 4095) and the type into the top 4 bits.
        /// Example: type 2 with value 15 gives 0x200F.
        /// </summary>
        public static void PeriodToData(Period period, ref byte[] data, ref int offset, bool firstHigh)
        {
            ValueUtils.UInt16ToData((ushort)((period.Value & 0xFFF) | (((byte)period.Type & 0xF) << 12)), ref data, ref offset, firstHigh);
        }
        
        public static bool DataToPeriod(byte[] data, ref int offset, bool firstHigh, out Period period)
        {
            period = new Period();
            
            ushort tmp;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out tmp))
                return false;
            
            period.Value = (ushort)(tmp & 0xFFF);
            period.Type = (PeriodType)((tmp >> 12) & 0xF);
            
            return true;
        }
        
        public static void DateTimeToData(DateTime dateTime, ref byte[] data, ref int offset, bool firstHigh)
        {
            // Whole seconds since 1970-01-01, with no time-zone conversion; earlier times are
            // clamped to zero.
            var t = (long)(dateTime - EpochDate).TotalSeconds;
            if (t < 0) t = 0;
            ValueUtils.UInt32ToData((uint)t, ref data, ref offset, firstHigh);
        }
        
        public static bool DataToDateTime(byte[] data, ref int offset, bool firstHigh, out DateTime dateTime)
        {
            dateTime = new DateTime();
            
            uint tmp;
            if (!ValueUtils.DataToUInt32(data, ref offset, firstHigh, out tmp))
                return false;
            
            // A stored zero decodes to default(DateTime), not to 1970-01-01, so a default or
            // pre-1970 time written by DateTimeToData reads back as default.
            if (tmp > 0)
                dateTime = EpochDate.AddSeconds(tmp);

            return true;
        }

        public static bool DataToArchiveParams(byte[] data, ref int offset, bool firstHigh, out ArchiveParams archiveParams)
        {
            archiveParams = new ArchiveParams();

            if (!DataToPeriod(data, ref offset, firstHigh, out archiveParams.Period))
                return false;
            if (!DataToPeriod(data, ref offset, firstHigh, out archiveParams.Offset))
                return false;

            byte tmp;
            if (!ValueUtils.DataToByte(data, ref offset, out tmp))
                return false;
            // One byte packs DataType in bits 0-1 and DataStore in bits 2-3; bits 4-7 are ignored
            // on read and written as zero. Example: DataType 1 with DataStore 2 gives 0x09.
            archiveParams.DataType = (ArchiveDataType)(tmp & 0x3);
            archiveParams.DataStore = (ArchiveDataStore)((tmp >> 2) & 0x3);

            byte valueTypeCount;
            if (!ValueUtils.DataToByte(data, ref offset, out valueTypeCount))
                return false;
            
            // The count byte sizes the array before its entries are read, so after a failed read
            // the entries not yet read keep their default value.
            archiveParams.ValueTypes = new ValueType[valueTypeCount];
            for (var i = 0; i < valueTypeCount; i++)
            {
                if (!ValueUtils.DataToEnum(data, ref offset, 1, out archiveParams.ValueTypes[i]))
                    return false;
            }

            return true;
        }
        
        public static void ArchiveParamsToData(ArchiveParams archiveParams, ref byte[] data, ref int offset, bool firstHigh)
        {
            PeriodToData(archiveParams.Period, ref data, ref offset, firstHigh);
            PeriodToData(archiveParams.Offset, ref data, ref offset, firstHigh);
            ValueUtils.ByteToData((byte)(((byte)archiveParams.DataType & 0x3) | (((byte)archiveParams.DataStore & 0x3) << 2)), ref data, ref offset);
            var valueTypeCount = (byte)Utils.Length(archiveParams.ValueTypes);
            ValueUtils.ByteToData(valueTypeCount, ref data, ref offset);
            for (var i = 0; i < valueTypeCount; i++)
            {
                ValueUtils.ByteToData((byte)archiveParams.ValueTypes[i], ref data, ref offset);
            }
        }
	}
}
