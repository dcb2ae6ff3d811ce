/*
 * Holds modem polling settings: a COM port name plus a period, an attempt count and three delays,
 * in the minutes or seconds their names give. The parameterless constructor fills fixed defaults
 * without checks, while the full constructor validates every argument against an inclusive range
 * and throws before assigning anything, so it never yields a half-filled object. All setters are
 * private, so values change only through construction.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Syretec.PaD.Domain
{
    public class ModemsSettings
    {
        /// <summary>
        /// Defaults are an empty port, a 5-minute period, 3 attempts, 5 minutes between attempts,
        /// 15 seconds between pings and 60 seconds between SMS; the empty port would itself be
        /// rejected by the validating constructor.
        /// </summary>
        public ModemsSettings()
        {
            ComPort = String.Empty;
            PeriodicityMins = 5;
            AttemptsBeforeDisable = 3;
            DelayBetweenAttemptsMins = 5;
            DelayBetweenPingsSecs = 15;
            DelayBetweenSmsSecs = 60;
        }

        public ModemsSettings(string comPort, int periodicityMins, byte attemptsBeforeDisable, int delayBetweenAttemptsMins, int delayBetweenPingsSecs, int delayBetweenSmsSecs)
        {
            // Null, empty and whitespace-only names all throw ArgumentNullException.
            if (String.IsNullOrWhiteSpace(comPort))
                throw new ArgumentNullException(nameof(comPort));

            // Accepts 1 to 1440 minutes inclusive: 1440 passes, 1441 throws.
            if (periodicityMins < 1) throw new ArgumentOutOfRangeException(nameof(periodicityMins), periodicityMins, "Должно быть десятичным числом, большим 0");
            if (periodicityMins > 1440) throw new ArgumentOutOfRangeException(nameof(periodicityMins), periodicityMins, "Должно быть десятичным числом, большим 0");

            // Accepts 3 to 10; being a byte, the argument can never exceed 255 before reaching
            // this check.
            if (attemptsBeforeDisable < 3) throw new ArgumentOutOfRangeException(nameof(attemptsBeforeDisable), attemptsBeforeDisable, "Должно быть десятичным числом, большим или равным 3");
            if (attemptsBeforeDisable > 10) throw new ArgumentOutOfRangeException(nameof(attemptsBeforeDisable), attemptsBeforeDisable, "Должно быть десятичным числом, большим или равным 3");

            // Accepts 0 to 60 minutes inclusive.
            if (delayBetweenAttemptsMins < 0) throw new ArgumentOutOfRangeException(nameof(delayBetweenAttemptsMins), delayBetweenAttemptsMins, "Должно быть неотрицательным десятичным числом");
            if (delayBetweenAttemptsMins > 60) throw new ArgumentOutOfRangeException(nameof(delayBetweenAttemptsMins), delayBetweenAttemptsMins, "Должно быть неотрицательным десятичным числом");

            // Accepts 0 to 60 seconds inclusive.
            if (delayBetweenPingsSecs < 0) throw new ArgumentOutOfRangeException(nameof(delayBetweenPingsSecs), delayBetweenPingsSecs, "Должно быть неотрицательным десятичным числом");
            if (delayBetweenPingsSecs > 60) throw new ArgumentOutOfRangeException(nameof(delayBetweenPingsSecs), delayBetweenPingsSecs, "Должно быть неотрицательным десятичным числом");

            // Accepts 10 to 300 seconds inclusive; the default of 60 lies inside this range.
            if (delayBetweenSmsSecs < 10) throw new ArgumentOutOfRangeException(nameof(delayBetweenSmsSecs), delayBetweenSmsSecs, "Должно быть десятичным числом, большим или равным 10");
            if (delayBetweenSmsSecs > 300) throw new ArgumentOutOfRangeException(nameof(delayBetweenSmsSecs), delayBetweenSmsSecs, "Должно быть десятичным числом, большим или равным 10");

            PeriodicityMins = periodicityMins;
            DelayBetweenPingsSecs = delayBetweenPingsSecs;
            DelayBetweenSmsSecs = delayBetweenSmsSecs;
            DelayBetweenAttemptsMins = delayBetweenAttemptsMins;
            AttemptsBeforeDisable = attemptsBeforeDisable;
            ComPort = comPort ?? string.Empty;
        }


        public int Id { get; private set; }

        public string ComPort { get; private set; }

        public int PeriodicityMins { get; private set; }

        public byte AttemptsBeforeDisable { get; private set; }

        public int DelayBetweenPingsSecs { get; private set; }

        public int DelayBetweenSmsSecs { get; private set; }

        public int DelayBetweenAttemptsMins { get; private set; }
    }
}
