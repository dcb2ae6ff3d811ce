/*
 * Holds the state of one client: identity fields, a connection status with the local time it was
 * last set, the IP, and byte counters. Both constructors set RSSI, MSISDN and Ip to empty strings
 * and stamp the current time. CreateUnknown builds a placeholder client, and UpdateStatus changes
 * the status while keeping the old IP and RSSI when the new ones are blank. LocalPortString and
 * IsConnected are computed from other fields, and assigning to them does nothing. GetStatuses
 * pairs each status with a Russian display label.
 */
using System;
using System.Collections.Generic;
using Syretec.PaD.Dto;
using Syretec.ServerRouter;
using Syretec.ServerRouter.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Syretec.PaD.Domain {
    /// <summary>
    /// Подключенный клиент
    /// </summary>
    public class Client {

        private string _serialNumber;
        private string _RSSI;
        private string _name;
        private int _localPort;
        private string _MSISDN;
        private string _params;
        private EClientStatus _status;
        private DateTime _dateStatusUpdated;

        private string _ip;

        private int _sentBytes;
        private int _receivedBytes;

        private int _externalPortNumber;

        public Client(){
            _RSSI = string.Empty;
            _MSISDN = string.Empty;
            // DateTime.Now is local time, so a client whose status is never updated reports the
            // moment it was created.
            _dateStatusUpdated = DateTime.Now;
            _ip = string.Empty;
        }

        /// <summary>
        /// Null MSISDN and rssi become empty strings. The serial number, name and params are stored
        /// as given, so they can be null.
        /// </summary>
        public Client(string serialNumber, string name, int localPort, string MSISDN, string @params, string rssi) {
            _RSSI = string.Empty;
            _MSISDN = string.Empty;
            _dateStatusUpdated = DateTime.Now;
            _ip = string.Empty;

            SerialNumber = serialNumber;
            Name = name;
            LocalPort = localPort;
            this.MSISDN = MSISDN ?? string.Empty;
            Params = @params;
            RSSI = rssi ?? string.Empty;

        }

        /// <summary>
        /// Yields status Unknown, the name "Unknown" and LocalPort 0, so LocalPortString shows the
        /// "не привязан" label. Ip is assigned directly, so a null ip stays null, while a null rssi
        /// becomes an empty string.
        /// </summary>
        public static Client CreateUnknown(string serialNumber, string rssi, string ip) {
            return new Client
            {
                SerialNumber = serialNumber,
                RSSI = rssi ?? string.Empty,
                Ip = ip,
                LocalPort = 0,
                Status = EClientStatus.Unknown,
                Name = "Unknown"
            };
        }

        public string SerialNumber {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public string RSSI {
            get { return _RSSI; }
            set {
                _RSSI = value;
            }
        }


        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public int LocalPort {
            get { return _localPort; }
            set {
                _localPort = value;
            }
        }

        public string MSISDN {
            get { return _MSISDN; }
            set { _MSISDN = value; }
        }

        public string Params {
            get { return _params; }
            set {
                _params = value;
            }
        }

        /// <summary>
        /// Any value of zero or less gives the fixed "не привязан" label, and any other value gives
        /// the number as text, e.g. LocalPort 4001 gives "4001". The empty setter ignores any value
        /// assigned to it.
        /// </summary>
        public string LocalPortString
        {
            get
            {
                if (LocalPort <= 0) return "не привязан";

                var t = LocalPort;

                return t.ToString();
            }
            set
            {
                
            }
        }

        /// <summary>
        /// StringEnumConverter makes Json.NET write and read this status as the enum member name,
        /// not its integer value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EClientStatus Status {
            get { return _status; }
            set {
                _status = value;
            }
        }

        public DateTime DateStatusUpdated
        {
            get { return _dateStatusUpdated; }
            set {
                _dateStatusUpdated = value;
            }
        }

        /// <summary>
        /// True only for Connected or Transmitting, the same test
        /// ExternalPort.ConnectedClientsCount uses. The empty setter ignores any value assigned to
        /// it.
        /// </summary>
        public bool IsConnected {
            get { return Status == EClientStatus.Connected || Status == EClientStatus.Transmitting; }
            set { }
        }

        public string Ip
        {
            get { return _ip; }
            set {
                _ip = value;
            }
        }

        public int SentBytes {
            get { return _sentBytes; }
            set {
                _sentBytes = value;
            }
        }

        public int ReceivedBytes {
            get { return _receivedBytes; }
            set {
                _receivedBytes = value;
            }
        }

        public int ExternalPortNumber {
            get { return _externalPortNumber; }
            set {
                _externalPortNumber = value;
            }
        }

        /// <summary>
        /// The status is always replaced, but a null, empty or whitespace ip or rssi keeps the
        /// previous value. For example, UpdateStatus(Error, "", null) changes only the status and
        /// the time stamp. The time stamp is refreshed on every call, even when the status does not
        /// change.
        /// </summary>
        public void UpdateStatus(EClientStatus status, string ip, string rssi) {
            Status = status;
            if (!string.IsNullOrWhiteSpace(ip)) {
                Ip = ip;
            }

            if (!string.IsNullOrWhiteSpace(rssi)) {
                RSSI = rssi;
            }

            DateStatusUpdated = DateTime.Now;
        }

        /// <summary>
        /// Adds value to the running total, so a negative value lowers it. Assigning SentBytes
        /// directly is the way to reset it.
        /// </summary>
        public void IncrementSentBytes(int value) {
            SentBytes += value;
        }

        /// <summary>
        /// Works like IncrementSentBytes, but for the received-byte total.
        /// </summary>
        public void IncrementReceivedBytes(int value) {
            ReceivedBytes += value;
        }

        /// <summary>
        /// Builds a new list on each call. Each entry holds the enum integer, a Russian label and
        /// the enum member name, in this fixed order. Unknown is shown as "Подключенный клиент".
        /// </summary>
        public static List<EnumValueNameDto> GetStatuses() {
            var statuses = new List<EnumValueNameDto> {
                new EnumValueNameDto((int) EClientStatus.WaitConnection, "Ожидается подключение",
                    EClientStatus.WaitConnection.ToString()),
                new EnumValueNameDto((int) EClientStatus.Connected, "Подключен",
                    EClientStatus.Connected.ToString()),
                new EnumValueNameDto((int) EClientStatus.Transmitting, "Идет передача данных",
                    EClientStatus.Transmitting.ToString()),
                new EnumValueNameDto((int) EClientStatus.Error, "Ошибка", EClientStatus.Error.ToString()),
                new EnumValueNameDto((int) EClientStatus.Unknown, "Подключенный клиент",
                    EClientStatus.Unknown.ToString())
            };
            return statuses;
        }
    }
}
