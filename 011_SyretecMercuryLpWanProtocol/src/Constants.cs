namespace Syretec.Mercury.LpWan.Protocol
{
    public static class Constants
    {
        public static class Schedule
        {
            /// <summary>
            /// The number of day ids in a week schedule: one for each day of the week.
            /// </summary>
            public const int WeekSize = 7;
        }
    }
}
