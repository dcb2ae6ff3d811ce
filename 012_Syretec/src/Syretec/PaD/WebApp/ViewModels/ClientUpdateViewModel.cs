/*
 * Validates a client-update form in two stages: a blank Name, SerialNumber or LocalPort each gets
 * "required", and only when none are blank is LocalPort parsed into LocalPortResult and
 * range-checked.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class ClientUpdateViewModel
    {
        public string LocalPort { get; set; }

        public string SerialNumber { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Written by Validate on a successful parse; holds 0 until then.
        /// </summary>
        public int LocalPortResult { get; set; }

        public string MSISDN { get; set; }

        public string Params { get; set; }

        public ModelStateDictionary Validate()
        {
            var res = new ModelStateDictionary();

            if (string.IsNullOrWhiteSpace(Name))
                res.AddModelError(nameof(Name), "required");

            if (string.IsNullOrWhiteSpace(SerialNumber))
                res.AddModelError(nameof(SerialNumber), "required");

            if (string.IsNullOrWhiteSpace(LocalPort))
                res.AddModelError(nameof(LocalPort), "required");

            // Returning here keeps a blank LocalPort from also getting "not number".
            if (!res.IsValid)
                return res;

            if (!int.TryParse(LocalPort, out int localPort))
                res.AddModelError(nameof(LocalPort), "not number");
            else
            {
                LocalPortResult = localPort;

                // Range is 1 through 65535: "65535" passes, while "0" and "65536" add an error.
                if (LocalPortResult <= 0 || LocalPortResult > 65535)
                    res.AddModelError(nameof(LocalPort), "must be between 0-65535");
            }

            return res;
        }
    }
}
