/*
 * Integer time-unit constants, with the derived ones computed at compile time: SECONDS_IN_HOUR is
 * 3600 and SECONDS_IN_DAY is 86400.
 */
namespace MemToolApp.Converters
{
    public static class TimeSpanConst
    {
        public const int SECONDS_IN_MINUTE = 60;
        public const int MINUTES_IN_HOUR = 60;
        public const int HOURS_IN_DAY = 24;
        public const int SECONDS_IN_HOUR = SECONDS_IN_MINUTE * MINUTES_IN_HOUR;
        public const int SECONDS_IN_DAY = SECONDS_IN_MINUTE * MINUTES_IN_HOUR * HOURS_IN_DAY;
    }
}
