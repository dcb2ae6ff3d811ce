/*
 * Holds the fields posted when creating a modem and checks that each one is supplied. Validate
 * runs six independent presence checks, so every missing field gets its own error. When all fields
 * are present it returns an empty, valid dictionary, and it checks no format or value.
 */
namespace Syretec.PaD.WebApp.ViewModels {
    using Microsoft.AspNetCore.Mvc.ModelBinding;

    public class ModemCreateViewModel {
        private string _comment;
        private string _remoteIp;
        private string _msisdn;
        private string _meterSerial;
        /// <summary>
        /// Nullable so that an absent value can be told apart from false, since a plain bool would
        /// always count as supplied.
        /// </summary>
        private bool? _enabled;
        private int? _profileId;

        public string Comment {
            get { return _comment; }
            set { _comment = value; }
        }

        /// <summary>
        /// Named Ip but backed by the _remoteIp field.
        /// </summary>
        public string Ip {
            get { return _remoteIp; }
            set { _remoteIp = value; }
        }

        public string MSISDN {
            get { return _msisdn; }
            set { _msisdn = value; }
        }

        public string MeterSerial {
            get { return _meterSerial; }
            set { _meterSerial = value; }
        }

        public bool? Enabled {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public int? ProfileId {
            get { return _profileId; }
            set { _profileId = value; }
        }

        /// <summary>
        /// Virtual, so a derived view model can replace or extend these checks.
        /// </summary>
        public virtual ModelStateDictionary Validate() {
            ModelStateDictionary result = new ModelStateDictionary();
            if (string.IsNullOrWhiteSpace(this.Comment)) {
                result.AddModelError(nameof(Comment), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }
            // This is a presence check only, so any non-blank text passes as the address.
            if (string.IsNullOrWhiteSpace(this.Ip)) {
                result.AddModelError(nameof(Ip), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }
            if (string.IsNullOrWhiteSpace(this.MSISDN)) {
                result.AddModelError(nameof(MSISDN), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }
            if (string.IsNullOrWhiteSpace(this.MeterSerial)) {
                result.AddModelError(nameof(MeterSerial), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }
            // Checks HasValue only, so a ProfileId of 0 or a negative number passes.
            if (!this.ProfileId.HasValue) {
                result.AddModelError(nameof(ProfileId), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }
            if (!this.Enabled.HasValue) {
                result.AddModelError(nameof(Enabled), global::Resources.ResourceDecoder.ReadStringAt(23870));
            }

            return result;
        }
    }
}
