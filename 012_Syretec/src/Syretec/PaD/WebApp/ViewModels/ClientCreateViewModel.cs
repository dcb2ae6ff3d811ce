/*
 * Validates a client-creation form in two stages: four text fields must be non-blank, then both
 * port strings are parsed into the integer Result properties callers read afterwards. Errors
 * collect in a fresh ModelStateDictionary keyed by property name.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class ClientCreateViewModel
    {
        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string LocalPort { get; set; }

        public string ExternalPortNumber { get; set; }

        /// <summary>
        /// Set only by Validate, and only when LocalPort parses; stays 0 otherwise.
        /// </summary>
        public int LocalPortResult { get; set; }

        public int ExternalPortNumberResult { get; set; }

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

            if (string.IsNullOrWhiteSpace(ExternalPortNumber))
                res.AddModelError(nameof(ExternalPortNumber), "required");

            // Stops before parsing when any field is blank, so a blank port gets only "required",
            // not also "not number".
            if (!res.IsValid)
                return res;

            if (!int.TryParse(LocalPort, out int localPort))
                res.AddModelError(nameof(LocalPort), "not number");
            else
            {
                LocalPortResult = localPort;

                // Accepts 1 through 65535: "0" parses but fails here, as does "70000".
                if ((LocalPortResult <= 0) || (LocalPortResult > 65535))
                    res.AddModelError(nameof(LocalPort), "must be between 0-65535");
            }

            // Only parsing is checked here, so any int, e.g. -5, is accepted.
            if (!int.TryParse(ExternalPortNumber, out int externalPort))
                res.AddModelError(nameof(ExternalPortNumber), "not number");
            else
                ExternalPortNumberResult = externalPort;

            return res;
        }
    }
}
