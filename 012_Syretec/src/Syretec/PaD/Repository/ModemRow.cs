/*
 * Mutable record describing one modem: id, comment, IP, MSISDN, meter serial, enabled flag and a
 * profile id, each a property wrapping a private field.
 */
namespace Syretec.PaD.Repository {
    public class ModemRow {
        private int _id;
        private string _comment;
        /// <summary>
        /// Kept as a plain string; no address format is checked here.
        /// </summary>
        private string _ip;
        private string _msisdn;
        private string _meterSerial;
        private bool _enabled;
        /// <summary>
        /// Plain int; nothing here ties it to an existing profile row, and a new instance starts at
        /// 0.
        /// </summary>
        private int _profileId;

        public int Id {
            get { return this._id; }
            set { this._id = value; }
        }


        public string Comment {
            get { return this._comment; }
            set { this._comment = value; }
        }

        public string Ip {
            get { return this._ip; }
            set { this._ip = value; }
        }

        public string MSISDN {
            get { return this._msisdn; }
            set { this._msisdn = value; }
        }

        public string MeterSerial {
            get { return this._meterSerial; }
            set { this._meterSerial = value; }
        }

        public bool Enabled {
            get { return this._enabled; }
            set { this._enabled = value; }
        }

        public int ProfileId {
            get { return this._profileId; }
            set { this._profileId = value; }
        }
    }
}
