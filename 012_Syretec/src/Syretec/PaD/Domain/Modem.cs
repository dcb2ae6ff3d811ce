/*
 * Models a modem entry whose state changes only through its constructor, Update and Disable, since
 * every setter is private. Both the public constructor and Update require a non-null ModemProfile
 * and overwrite all six values at once, while Disable clears only the Enabled flag. ProfileId is
 * read from the attached profile rather than stored.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Syretec.PaD.Domain
{
    public class Modem
    {
        /// <summary>
        /// Callable only from inside the class or through reflection; an instance made this way has
        /// a null Profile until one is set.
        /// </summary>
        private Modem() { }

        public Modem(string ip, string comment, string msisdn, string meterSerial, bool enabled, ModemProfile profile)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            Ip          = ip;
            Comment     = comment;
            MSISDN      = msisdn;
            MeterSerial = meterSerial;
            Enabled     = enabled;
            Profile     = profile;
        }

        /// <summary>
        /// Replaces every value, not only changed ones; apart from profile nothing is checked, so
        /// null strings are stored as given.
        /// </summary>
        public void Update(string ip, string comment, string msisdn, string meterSerial, bool enabled, ModemProfile profile)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            Ip          = ip;
            Comment     = comment;
            MSISDN      = msisdn;
            MeterSerial = meterSerial;
            Enabled     = enabled;
            Profile     = profile;
        }

        public void Disable()
        {
            Enabled = false;
        }

        public int Id { get; private set; }

        public string Ip { get; private set; }

        public string Comment { get; private set; }

        public string MSISDN { get; private set; }

        public string MeterSerial { get; private set; }

        public bool Enabled { get; private set; }

        public ModemProfile Profile { get; private set; }

        /// <summary>
        /// Reads through Profile, so it throws NullReferenceException when Profile was never set,
        /// as after the private constructor.
        /// </summary>
        public int ProfileId => Profile.Id;
    }
}
