/*
 * Holds form data for accepting an unregistered client, identified by its current serial number,
 * and validates it. Validate writes the parsed port into LocalPortResult as a side effect, so that
 * value is meaningful only after a Validate call.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class UnknownClientAcceptViewModel
    {
        public string CurrentSerialNumber { get; set; }

        public int CurrentExternalPortNumber { get; set; }

        public string LocalPort { get; set; }

        public string SerialNumber { get; set; }

        public string Name { get; set; }

        public int LocalPortResult { get; set; }

        public string MSISDN { get; set; }

        public string Params { get; set; }

        /// <summary>
        /// Runs in stages: required text fields first, then parsing, then the range check.
        /// </summary>
        public ModelStateDictionary Validate()
        {
            ModelStateDictionary modelError = new ModelStateDictionary();

            if (String.IsNullOrWhiteSpace(CurrentSerialNumber))
                modelError.AddModelError(Resources.Modem.ValidationError_NeedSerialNumber, Resources.Common.ValidationGlobalError);

            if (String.IsNullOrWhiteSpace(Name))
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemName, Resources.Common.ValidationGlobalError);

            if (String.IsNullOrWhiteSpace(SerialNumber))
                modelError.AddModelError(Resources.Modem.ValidationError_NeedSerialNumber, Resources.Common.ValidationGlobalError);

            if (String.IsNullOrWhiteSpace(LocalPort))
                modelError.AddModelError(Resources.Modem.ValidationError_NeedLocalPort, Resources.Common.ValidationGlobalError);

            // Returns before parsing when a required field is blank, so an empty port gets one
            // missing-value error and not a parse error as well.
            if (!modelError.IsValid)
                return modelError;

            int localPort;
            // Text such as "80a" fails here and leaves LocalPortResult unchanged.
            if (!Int32.TryParse(LocalPort, out localPort))
            {
                modelError.AddModelError(Resources.Modem.ValidationError_NotValidModemLocalPortValue, Resources.Common.ValidationGlobalError);
                return modelError;
            }

            // Stored before the range check, so an out-of-range value such as 70000 is still
            // written to LocalPortResult alongside its error.
            LocalPortResult = localPort;

            // Accepts 1 to 65535, rejecting 0 and negative values as well as anything above the
            // top.
            if (LocalPortResult <= 0 || LocalPortResult > 65535)
                modelError.AddModelError(Resources.Modem.ValidationError_ModemPortAboveRange, Resources.Common.ValidationGlobalError);

            return modelError;

        }
    }
}
