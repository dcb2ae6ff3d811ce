namespace Syretec.PaD.Repository {
    /// <summary>
    /// Global monitoring settings shared by all modems. Units are in the names: minutes or seconds.
    /// </summary>
    public class ModemSettingsRow {
        private int _periodicityMins;
        /// <summary>
        /// Seconds, unlike PeriodicityMins and DelayBetweenAttemptsMins, which are minutes.
        /// </summary>
        private int _delayBetweenPingsSecs;
        private int _delayBetweenSmsSecs;
        private int _delayBetweenAttemptsMins;
        /// <summary>
        /// A byte, so at most 255 attempts; values above that cannot be stored.
        /// </summary>
        private byte _attemptsBeforeDisable;
        private string _comPort;

        /// <summary>
        /// Периодичность Пинга в минутах
        /// </summary>
        public int PeriodicityMins {
            get { return this._periodicityMins; }
            set { this._periodicityMins = value; }
        }

        /// <summary>
        /// Задержка между попытками Пинга
        /// </summary>
        public int DelayBetweenPingsSecs {
            get { return this._delayBetweenPingsSecs; }
            set { this._delayBetweenPingsSecs = value; }
        }

        /// <summary>
        /// Задержка между отправкой смс
        /// </summary>
        public int DelayBetweenSmsSecs {
            get { return this._delayBetweenSmsSecs; }
            set { this._delayBetweenSmsSecs = value; }
        }

        /// <summary>
        /// Задержка между попытками пинга
        /// </summary>
        public int DelayBetweenAttemptsMins {
            get { return this._delayBetweenAttemptsMins; }
            set { this._delayBetweenAttemptsMins = value; }
        }

        /// <summary>
        /// Количество попыток до перевода ETH-CDMA в отключенное состояние
        /// </summary>
        public byte AttemptsBeforeDisable {
            get { return this._attemptsBeforeDisable; }
            set { this._attemptsBeforeDisable = value; }
        }

        /// <summary>
        /// Serial port name as a string; no port name format is checked here.
        /// </summary>
        public string ComPort {
            get { return this._comPort; }
            set { this._comPort = value; }
        }
    }
}
