/*
 * Mutable status record per modem id: two byte failure counters and four nullable timestamps, all
 * plain property wrappers that a fresh instance leaves at 0 and null.
 */
using System;

namespace Syretec.PaD.Repository {
    public class ModemStatusRow {

        private int _modemId;
        /// <summary>
        /// Byte counters range from 0 to 255; incrementing past 255 wraps to 0 in an unchecked
        /// context.
        /// </summary>
        private byte _failedPings;
        private byte _failedAttempts;
        /// <summary>
        /// Null means no such event is recorded; the Utc suffix is not enforced, so DateTime.Kind
        /// is whatever the caller stores.
        /// </summary>
        private DateTime? _dateLastSuccessPingUtc;
        private DateTime? _dateLastFailedPingUtc;
        private DateTime? _dateSms1SentUtc;
        private DateTime? _dateSms2SentUtc;

        public int ModemId {
            get { return this._modemId; }
            set { this._modemId = value; }
        }

        public byte FailedPings {
            get { return this._failedPings; }
            set { this._failedPings = value; }
        }

        public byte FailedAttempts {
            get { return this._failedAttempts; }
            set { this._failedAttempts = value; }
        }

        public DateTime? DateLastSuccessPingUtc {
            get { return this._dateLastSuccessPingUtc; }
            set { this._dateLastSuccessPingUtc = value; }
        }

        public DateTime? DateLastFailedPingUtc {
            get { return this._dateLastFailedPingUtc; }
            set { this._dateLastFailedPingUtc = value; }
        }

        public DateTime? DateSms1SentUtc {
            get { return this._dateSms1SentUtc; }
            set { this._dateSms1SentUtc = value; }
        }

        public DateTime? DateSms2SentUtc {
            get { return this._dateSms2SentUtc; }
            set { this._dateSms2SentUtc = value; }
        }
    }
}
