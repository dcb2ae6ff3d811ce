/*
 * Carries a serial number and external port for rejecting an unregistered client, but only the
 * serial number is validated.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class UnknownClientRejectViewModel
    {
        public string SerialNumber { get; set; }

        public int ExternalPortNumber { get; set; }

        /// <summary>
        /// ExternalPortNumber is never checked, so its default of 0 passes.
        /// </summary>
        public ModelStateDictionary Validate()
        {
            ModelStateDictionary modelError = new ModelStateDictionary();

            if (String.IsNullOrWhiteSpace(SerialNumber))
                modelError.AddModelError(Resources.Modem.ValidationError_NeedSerialNumber, Resources.Common.ValidationGlobalError);

            return modelError;
        }
    }
}
