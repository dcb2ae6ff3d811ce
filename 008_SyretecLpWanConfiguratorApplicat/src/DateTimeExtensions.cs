using System;

namespace Syretec.LpWan.Configurator.Application
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Unix seconds of the clock reading as it stands, without shifting it by a time zone (a
        /// meter's time is taken as UTC whatever its Kind).
        /// </summary>
        public static long ToUnixTimeSecondsAsUnspecified(this DateTime dateTime)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }
    }
}
