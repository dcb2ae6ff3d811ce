/*
 * Carries modem polling settings from a form and checks that each one was supplied. Every numeric
 * setting is nullable, so an absent value stays null and Validate can tell it apart from zero.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Syretec.PaD.WebApp.ViewModels
{
    public class ModemsSettingsUpdateViewModel
    {
        public int? PeriodicityMins { get; set; }

        public int? DelayBetweenPingsSecs { get; set; }

        public int? DelayBetweenSmsSecs { get; set; }

        public int? DelayBetweenAttemptsMins { get; set; }

        public byte? AttemptsBeforeDisable { get; set; }

        public string ComPort { get; set; }

        /// <summary>
        /// Checks presence only, not ranges, so zero or negative values pass. Each missing field
        /// adds its own entry, keyed by its resource message, so every problem is reported at once
        /// instead of stopping at the first.
        /// </summary>
        public ModelStateDictionary Validate()
        {
            ModelStateDictionary modelError = new ModelStateDictionary();

            // A port name of only whitespace counts as missing.
            if (String.IsNullOrWhiteSpace(ComPort))
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemDeviceName, Resources.Common.ValidationGlobalError);

            if (!PeriodicityMins.HasValue)
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemPeriodicity, Resources.Common.ValidationGlobalError);

            if (!DelayBetweenPingsSecs.HasValue)
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemDelayBetweenPings, Resources.Common.ValidationGlobalError);

            if (!DelayBetweenSmsSecs.HasValue)
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemDelayBetweenSms, Resources.Common.ValidationGlobalError);

            if (!DelayBetweenAttemptsMins.HasValue)
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemDelayBetweenAttempts, Resources.Common.ValidationGlobalError);

            if (!AttemptsBeforeDisable.HasValue)
                modelError.AddModelError(Resources.Modem.ValidationError_NeedModemAttempsBeforeDisable, Resources.Common.ValidationGlobalError);

            // An empty dictionary means the settings are valid, and callers can test IsValid on
            // it.
            return modelError;
        }
    }
}
