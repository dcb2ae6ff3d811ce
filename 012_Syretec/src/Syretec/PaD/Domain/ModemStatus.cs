/*
 * Keeps the ping and SMS state of one modem. Failed pings are counted and timestamped, and a
 * successful ping resets the count. Once three failures in a row are reached,
 * IsMaxFailedPingsReached turns true. Sending SMS 2 counts one failed attempt and starts a new
 * ping round. All setters are private, so state changes only through the constructors or the Set
 * methods, and every timestamp comes from DateTime.UtcNow.
 */
using System;

namespace Syretec.PaD.Domain
{
    public class ModemStatus
    {
        private Modem _modem;
        /// <summary>
        /// Consecutive failed pings since the last success or the last SMS 2, held as a byte.
        /// </summary>
        private byte _failedPings;
        /// <summary>
        /// Number of completed attempts, raised only by SetSms2Sent.
        /// </summary>
        private byte _failedAttempts;
        private DateTime? _dateLastSuccessPingUtc;
        private DateTime? _dateLastFailedPingUtc;
        private DateTime? _dateSms1SentUtc;
        private DateTime? _dateSms2SentUtc;
        /// <summary>
        /// The modem is required; the full constructor chains through here, so both constructors
        /// reject a null modem.
        /// </summary>
        public ModemStatus(Modem modem)
        {
            if (modem == null)
            {
                throw new ArgumentNullException(nameof(modem));
            }
            this.Modem = modem;
        }
        /// <summary>
        /// Restores stored state as given, with no range or order checks between the dates.
        /// </summary>
        public ModemStatus(Modem modem, byte failedPings, byte failedAttempts,
                                        DateTime? dateLastSuccessPingUtc,
                                        DateTime? dateLastFailedPingUtc,
                                        DateTime? dateSms1SentUtc,
                                        DateTime? dateSms2SentUtc)
            : this(modem)
        {
            FailedPings = failedPings;
            FailedAttempts = failedAttempts;
            DateLastSuccessPingUtc = dateLastSuccessPingUtc;
            DateLastFailedPingUtc = dateLastFailedPingUtc;
            DateSms1SentUtc = dateSms1SentUtc;
            DateSms2SentUtc = dateSms2SentUtc;
        }
        public Modem Modem
        {
            get
            {
                return _modem;
            }
            private set
            {
                _modem = value;
            }
        }
        public byte FailedPings
        {
            get
            {
                return _failedPings;
            }
            private set
            {
                _failedPings = value;
            }
        }
        public byte FailedAttempts
        {
            get
            {
                return _failedAttempts;
            }
            private set
            {
                _failedAttempts = value;
            }
        }
        public DateTime? DateLastSuccessPingUtc
        {
            get
            {
                return _dateLastSuccessPingUtc;
            }
            private set
            {
                _dateLastSuccessPingUtc = value;
            }
        }
        public DateTime? DateLastFailedPingUtc
        {
            get
            {
                return _dateLastFailedPingUtc;
            }
            private set
            {
                _dateLastFailedPingUtc = value;
            }
        }
        public DateTime? DateSms1SentUtc
        {
            get
            {
                return _dateSms1SentUtc;
            }
            private set
            {
                _dateSms1SentUtc = value;
            }
        }
        public DateTime? DateSms2SentUtc
        {
            get
            {
                return _dateSms2SentUtc;
            }
            private set
            {
                _dateSms2SentUtc = value;
            }
        }
        /// <summary>
        /// An attempt counts as completed when SMS 2 is sent, so this is just the SMS 2 time and
        /// stays null until then.
        /// </summary>
        public DateTime? DateLastAttemptCompletedUtc
        {
            get
            {
                return DateSms2SentUtc;
            }
        }
        public bool IsMaxFailedPingsReached
        {
            get
            {
                // With FailedPings at 2 this is false; a third SetPingFailed makes it 3 and true.
                return FailedPings >= 3;
            }
        }
        public void SetPingFailed()
        {
            // The success date is left alone, so both ping dates can be set at once.
            FailedPings++;
            DateLastFailedPingUtc = DateTime.UtcNow;
        }
        public void SetPingSuccess()
        {
            // Any success clears the failure streak, so the three-failure threshold must be
            // reached again from zero.
            FailedPings = 0;
            DateLastSuccessPingUtc = DateTime.UtcNow;
        }
        /// <summary>
        /// Returns the newer of the two ping dates. If only one is recorded it returns that one,
        /// and null when neither is recorded.
        /// </summary>
        public DateTime? DateLastPingUtc
        {
            get
            {
                // && binds tighter than ||, so success wins when both dates are set and success is
                // later, or when there is no failed date. For example, success at 10:00 and
                // failure at 09:00 gives 10:00. Equal dates return the failed date. If only a
                // failure is recorded, that date is returned.
                if (DateLastSuccessPingUtc != null && DateLastFailedPingUtc != null && DateLastSuccessPingUtc > DateLastFailedPingUtc || DateLastFailedPingUtc == null)
                {
                    return DateLastSuccessPingUtc;
                }
                else
                {
                    return DateLastFailedPingUtc;
                }
            }
        }
        public void SetSms1Sent()
        {
            DateSms1SentUtc = DateTime.UtcNow;
        }
        public void SetSms2Sent()
        {
            // The SMS 1 date is not cleared here. Resetting FailedPings lets a fresh round of
            // three failures build before the next escalation.
            FailedAttempts++;
            FailedPings = 0;
            DateSms2SentUtc = DateTime.UtcNow;
        }
    }
}
