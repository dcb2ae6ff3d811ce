/*
 * Wraps a modem and its status record into a read-only view. Identity fields are copied from the
 * modem, while a status string and local-time timestamps are derived from the status record.
 * Status is worked out on each read from the Enabled flag and from the order of the last
 * successful and last failed ping. The three date properties convert the stored UTC times to the
 * server's local time zone.
 */
using System;
using Syretec.PaD.Domain;

namespace Syretec.PaD.WebApp.Dto
{
    public class ModemDto
    {
        private readonly Modem modem;
        private readonly ModemStatus modemStatus;

        public ModemDto(Modem modem, ModemStatus modemStatus)
        {
            this.modem = modem ?? throw new ArgumentNullException(nameof(modem));
            this.modemStatus = modemStatus ?? throw new ArgumentNullException(nameof(modemStatus));
        }

        public int Id { get { return modem.Id; } }
        public String Comment { get { return modem.Comment; } }
        public String Ip { get { return modem.Ip; } }
        public String MSISDN { get { return modem.MSISDN; } }
        public String MeterSerial { get { return modem.MeterSerial; } }

        public String Status
        {
            get
            {
                ModemStatuses r;
                // A disabled modem reports Disabled regardless of its ping history.
                if (!this.modem.Enabled)
                {
                    r = ModemStatuses.Disabled;
                }
                else
                {
                    DateTime? dateLastSuccessPingUtc = this.modemStatus.DateLastSuccessPingUtc;
                    DateTime? dateLastFailedPingUtc = this.modemStatus.DateLastFailedPingUtc;
                    // Traced cases: neither ping gives Unknown, and a failure only gives Offline.
                    // A success only gives Online, and a success at 10:05 after a failure at 10:00
                    // gives Online. A later failure gives Offline, and equal times fall through to
                    // Unknown.
                    if (!dateLastSuccessPingUtc.HasValue)
                    {
                        r = dateLastFailedPingUtc.HasValue ? ModemStatuses.Offline : ModemStatuses.Unknown;
                    }
                    else if (!dateLastFailedPingUtc.HasValue || dateLastSuccessPingUtc.Value > dateLastFailedPingUtc.Value)
                    {
                        r = ModemStatuses.Online;
                    }
                    else if (dateLastFailedPingUtc.Value > dateLastSuccessPingUtc.Value)
                    {
                        r = ModemStatuses.Offline;
                    }
                    else
                    {
                        r = ModemStatuses.Unknown;
                    }
                }
                // The enum member name, such as "Online", is returned as text.
                return r.ToString();
            }
        }

        public DateTime? DateLastSuccessPing
        {
            get
            {
                DateTime? value = this.modemStatus.DateLastSuccessPingUtc;
                // Null stays null. A value is treated as UTC and shifted, so 12:00 UTC on a UTC+2
                // server reads 14:00.
                return value.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(value.Value, TimeZoneInfo.Local) : value;
            }
        }

        public DateTime? DateLastFailedPing
        {
            get
            {
                DateTime? value = this.modemStatus.DateLastFailedPingUtc;
                return value.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(value.Value, TimeZoneInfo.Local) : value;
            }
        }

        public DateTime? DateLastSms2Sent
        {
            get
            {
                DateTime? value = this.modemStatus.DateSms2SentUtc;
                return value.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(value.Value, TimeZoneInfo.Local) : value;
            }
        }

        /// <summary>
        /// This reads the failed-attempts counter directly, and as a Byte its range is 0 to 255.
        /// </summary>
        public Byte AttemptsMade { get { return this.modemStatus.FailedAttempts; } }

        public Boolean Enabled { get { return this.modem.Enabled; } }
        public Int32 ProfileId { get { return this.modem.ProfileId; } }
    }
}
