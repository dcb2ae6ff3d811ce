/*
 * Encodes and decodes a schedule as four counted lists in fixed order: seasons, weeks, days and
 * special days. Each list is a count byte followed by its fixed-size entries. The writer and the
 * reader walk the lists in the same order over one shared offset, and each private per-entry pair
 * mirrors the other field for field. GetScheduleCrc runs the writer into a scratch buffer and
 * takes a CRC-16 over exactly the bytes written, so the checksum depends on the encoded bytes
 * alone.
 */
using System;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
			
	public static class ProtocolSchedule
	{						
		/// <summary>
		/// The CRC covers bytes 0 up to offset, the length the writer reached, rather than the
		/// whole buffer. Example: one season, one week, no days and no special days encode to (1 +
		/// 3) + (1 + 1 + WeekSize) + 1 + 1 bytes.
		/// </summary>
		public static ushort GetScheduleCrc<TScheduleValue>(ScheduleParams<TScheduleValue> schedule) where TScheduleValue : IConvertible
		{
			byte[] data = new byte[100];
			var offset = 0;
			ScheduleParamsToData(schedule, ref data, ref offset);
			return Utils.Crc16(data, 0, offset);
		}

		public static void ScheduleParamsToData<TScheduleValue>(ScheduleParams<TScheduleValue> schedule, ref byte[] data, ref int offset) where TScheduleValue : IConvertible
		{
			int i;
			
			// Counts are single bytes. A count of zero writes just the count byte, and the reader
			// then builds an empty array rather than null.
			byte n = (byte)Utils.Length(schedule.Seasons);
			ValueUtils.ByteToData(n, ref data, ref offset);
			for (i = 0; i < n; i++)
			{
				ScheduleSeasonParamsToData(schedule.Seasons[i], ref data, ref offset);
			}

			n = (byte)Utils.Length(schedule.Weeks);
			ValueUtils.ByteToData(n, ref data, ref offset);
			for (i = 0; i < n; i++)
			{
				ScheduleWeekParamsToData(schedule.Weeks[i], ref data, ref offset);
			}

			n = (byte)Utils.Length(schedule.Days);
			ValueUtils.ByteToData(n, ref data, ref offset);
			for (i = 0; i < n; i++)
			{
				ScheduleDayParamsToData(schedule.Days[i], ref data, ref offset);
			}

			n = (byte)Utils.Length(schedule.SpecialDays);
			ValueUtils.ByteToData(n, ref data, ref offset);
			for (i = 0; i < n; i++)
			{
				ScheduleSpecialParamsToData(schedule.SpecialDays[i], ref data, ref offset);
			}			
		}

		/// <summary>
		/// Reads in the same order as ScheduleParamsToData. Each count byte sizes its array before
		/// any entry is read, and the first failed read ends the call with false.
		/// </summary>
		public static bool DataToScheduleParams<TScheduleValue>(byte[] data, ref int offset, out ScheduleParams<TScheduleValue> schedule) where TScheduleValue : IConvertible
		{
			schedule = new ScheduleParams<TScheduleValue>();

			byte n;
			int i;
			
			if (!ValueUtils.DataToByte(data, ref offset, out n))
				return false;
			schedule.Seasons = new ScheduleSeasonParams[n];
			for (i = 0; i < n; i++)
			{
				if (!DataToScheduleSeasonParams(data, ref offset, out schedule.Seasons[i]))
					return false;
			}

			if (!ValueUtils.DataToByte(data, ref offset, out n))
				return false;
			schedule.Weeks = new ScheduleWeekParams[n];
			for (i = 0; i < n; i++)
			{
				if (!DataToScheduleWeekParams(data, ref offset, out schedule.Weeks[i]))
					return false;
			}

			if (!ValueUtils.DataToByte(data, ref offset, out n))
				return false;
			schedule.Days = new ScheduleDayParams<TScheduleValue>[n];
			for (i = 0; i < n; i++)
			{
				if (!DataToScheduleDayParams(data, ref offset, out schedule.Days[i]))
					return false;
			}
			
			if (!ValueUtils.DataToByte(data, ref offset, out n))
				return false;
			schedule.SpecialDays = new ScheduleSpecialParams[n];
			for (i = 0; i < n; i++)
			{
				if (!DataToScheduleSpecialParams(data, ref offset, out schedule.SpecialDays[i]))
					return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Three bytes per special day, in the same order that DataToScheduleSpecialParams reads
		/// them.
		/// </summary>
		private static void ScheduleSpecialParamsToData(ScheduleSpecialParams specialDay, ref byte[] data, ref int offset)
		{
			ValueUtils.ByteToData(specialDay.Month, ref data, ref offset);
			ValueUtils.ByteToData(specialDay.Day, ref data, ref offset);
			ValueUtils.ByteToData(specialDay.DayId, ref data, ref offset);
		}
		
		private static bool DataToScheduleSpecialParams(byte[] data, ref int offset, out ScheduleSpecialParams specialDay)
		{
			specialDay = new ScheduleSpecialParams();
			
			if (!ValueUtils.DataToByte(data, ref offset, out specialDay.Month))
				return false;
			if (!ValueUtils.DataToByte(data, ref offset, out specialDay.Day))
				return false;
			if (!ValueUtils.DataToByte(data, ref offset, out specialDay.DayId))
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Four bytes per day entry: DayId, hour, minute and the value byte.
		/// </summary>
		private static void ScheduleDayParamsToData<TScheduleValue>(ScheduleDayParams<TScheduleValue> day, ref byte[] data, ref int offset) where TScheduleValue : IConvertible
		{
			ValueUtils.ByteToData(day.DayId, ref data, ref offset);
			ValueUtils.ByteToData(day.Hour, ref data, ref offset);
			ValueUtils.ByteToData(day.Minute, ref data, ref offset);
			// The schedule value goes out as one byte through IConvertible.ToByte with a null
			// format provider; DataToScheduleDayParams turns the byte back with
			// ValueUtils.ConvertToType.
			ValueUtils.ByteToData((byte)day.ScheduleValue.ToByte(null), ref data, ref offset);
		}

		private static bool DataToScheduleDayParams<TScheduleValue>(byte[] data, ref int offset, out ScheduleDayParams<TScheduleValue> day) where TScheduleValue : IConvertible
		{
			day = new ScheduleDayParams<TScheduleValue>();
			
			if (!ValueUtils.DataToByte(data, ref offset, out day.DayId))
				return false;
			if (!ValueUtils.DataToByte(data, ref offset, out day.Hour))
				return false;
			if (!ValueUtils.DataToByte(data, ref offset, out day.Minute))
				return false;
			
			byte tmp;
			if (!ValueUtils.DataToByte(data, ref offset, out tmp))
				return false;
			day.ScheduleValue = ValueUtils.ConvertToType<TScheduleValue>(tmp);

			return true;
		}

		private static void ScheduleWeekParamsToData(ScheduleWeekParams week, ref byte[] data, ref int offset)
		{
			ValueUtils.ByteToData(week.WeekId, ref data, ref offset);
			
			// A week must list exactly Constants.Schedule.WeekSize day ids, because the reader
			// takes that many bytes with no count. Any other length throws before the ids are
			// written, although the week id byte has already been written.
			if (Utils.Length(week.DayIds) != Constants.Schedule.WeekSize)
                throw new Exception("ProtocolSchedule.ScheduleWeekParamsToData, Incorrect number of daily identifiers");
			
			for (var i = 0; i < Utils.Length(week.DayIds); i++)
			{
				ValueUtils.ByteToData(week.DayIds[i], ref data, ref offset);
			}
		}

		private static bool DataToScheduleWeekParams(byte[] data, ref int offset, out ScheduleWeekParams week)
		{
			week = new ScheduleWeekParams();
			
			if (!ValueUtils.DataToByte(data, ref offset, out week.WeekId))
				return false;
			// Weeks have no count byte, so the day-id array is WeekSize long.
			week.DayIds = new byte[Constants.Schedule.WeekSize];
			for (var i = 0; i < week.DayIds.Length; i++)
			{
				if (!ValueUtils.DataToByte(data, ref offset, out week.DayIds[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Three bytes per season (month, day and WeekId), matching DataToScheduleSeasonParams.
		/// </summary>
		private static void ScheduleSeasonParamsToData(ScheduleSeasonParams season, ref byte[] data, ref int offset)
		{
			ValueUtils.ByteToData(season.Month, ref data, ref offset);
			ValueUtils.ByteToData(season.Day, ref data, ref offset);
			ValueUtils.ByteToData(season.WeekId, ref data, ref offset);
		}

		private static bool DataToScheduleSeasonParams(byte[] data, ref int offset, out ScheduleSeasonParams season)
		{
			season = new ScheduleSeasonParams();
			if (!ValueUtils.DataToByte(data, ref offset, out season.Month))
				return false;
			if (!ValueUtils.DataToByte(data, ref offset, out season.Day))
				return false;
			if (!ValueUtils.DataToByte(data, ref offset, out season.WeekId))
				return false;

			return true;
		}
	}
}
