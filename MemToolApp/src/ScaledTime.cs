/*
 * Converts durations between counts of time units and TimeSpan, and reduces a TimeSpan to the
 * largest unit that expresses it exactly. Going to a TimeSpan multiplies a count by the tick
 * factors from TimeSpan. One FromTimeSpan overload returns a fractional count in a requested unit.
 * The other rounds the span to milliseconds or whole seconds and uses the constants here to find
 * the coarsest exact unit. All members are static, and the class holds no state.
 */
using MemToolApp.Converters;
using System;
using System.ComponentModel;

namespace MemToolApp
{
    public class ScaledTime
    {
        public const int MilliSecondsPerSecond = 1000;
        public const int SecondsPerMinute = 60;
        public const int MilliSecondsPerMinute = (MilliSecondsPerSecond * SecondsPerMinute);
        public const int MinutesPerHour = 60;
        public const int SecondsPerHour = (SecondsPerMinute * MinutesPerHour);
        public const int MilliSecondsPerHour = (MilliSecondsPerSecond * SecondsPerHour);

        public const int HoursPerDay = 24;
        public const int MinutesPerDay = (HoursPerDay * MinutesPerHour);
        public const int SecondsPerDay = (HoursPerDay * SecondsPerHour);
        public const int MilliSecondsPerDay = (HoursPerDay * MilliSecondsPerHour);

        public const int DaysPerWeek = 7;
        public const int HoursPerWeek = (DaysPerWeek * HoursPerDay);
        public const int MinutesPerWeek = (DaysPerWeek * MinutesPerDay);
        public const int SecondsPerWeek = (DaysPerWeek * SecondsPerDay);
        /// <summary>
        /// The largest constant is 7 * 86,400,000 = 604,800,000, which still fits in an int.
        /// </summary>
        public const int MilliSecondsPerWeek = (DaysPerWeek * MilliSecondsPerDay);

        /// <summary>
        /// Labels for these members come from the localized converter.
        /// </summary>
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum TimeUnits
        {
            MilliSeconds,
            Seconds,
            Minutes,
            Hours,
            Days,
            Weeks,
        }

        /// <summary>
        /// Pairs a whole count with its unit; the default value is 0 MilliSeconds.
        /// </summary>
        public struct TimeValue
        {
            public long Value;
            public TimeUnits Units;
            public TimeValue(long value, TimeUnits units)
            {
                this.Value = value;
                this.Units = units;
            }
        }

        /// <returns>returns the specified value as a .NET TimeSpan</returns>
        public static TimeSpan ToTimeSpan(long value, TimeUnits fromUnits)
        {
            // Each case scales the count to 100-nanosecond ticks, so 3 Minutes becomes 3 *
            // 600,000,000 ticks, and an unknown unit is treated as milliseconds.
            switch (fromUnits)
            {
                case TimeUnits.MilliSeconds:
                    value *= TimeSpan.TicksPerMillisecond;
                    break;
                case TimeUnits.Seconds:
                    value *= TimeSpan.TicksPerSecond;
                    break;
                case TimeUnits.Minutes:
                    value *= TimeSpan.TicksPerMinute;
                    break;
                case TimeUnits.Hours:
                    value *= TimeSpan.TicksPerHour;
                    break;
                case TimeUnits.Days:
                    value *= TimeSpan.TicksPerDay;
                    break;
                case TimeUnits.Weeks:
                    value *= (TimeSpan.TicksPerDay * DaysPerWeek);
                    break;
                default:
                    value *= TimeSpan.TicksPerMillisecond;
                    break;
            }
            return TimeSpan.FromTicks(value);
        }

        public static TimeSpan ToTimeSpan(TimeValue timeval)
        {
            return ToTimeSpan(timeval.Value, timeval.Units);
        }

        /// <summary>
        /// The division is done in double, so fractions survive: 90 seconds in Minutes gives 1.5.
        /// </summary>
        public static double FromTimeSpan(TimeSpan time, TimeUnits toUnits)
        {
            double ticks = time.Ticks;
            // Zero and negative spans both return 0, whatever the unit.
            if (ticks <= 0)
            {
                ticks = 0;
            }
            else
            {
                switch (toUnits)
                {
                    case TimeUnits.MilliSeconds:
                        ticks /= TimeSpan.TicksPerMillisecond;
                        break;
                    case TimeUnits.Seconds:
                        ticks /= TimeSpan.TicksPerSecond;
                        break;
                    case TimeUnits.Minutes:
                        ticks /= TimeSpan.TicksPerMinute;
                        break;
                    case TimeUnits.Hours:
                        ticks /= TimeSpan.TicksPerHour;
                        break;
                    case TimeUnits.Days:
                        ticks /= TimeSpan.TicksPerDay;
                        break;
                    case TimeUnits.Weeks:
                        ticks /= TimeSpan.TicksPerDay * DaysPerWeek;
                        break;
                    default:
                        ticks /= TimeSpan.TicksPerMillisecond;
                        break;
                }
            }
            return ticks;
        }

        /// <summary>
        /// Weeks are checked first, so 604,800 seconds gives 1 Weeks rather than 7 Days.
        /// </summary>
        public static TimeValue FromTimeSpan(TimeSpan time)
        {
            TimeUnits units;
            // From here ticks holds whole milliseconds, not TimeSpan ticks.
            long ticks = (long)Math.Round(time.Ticks / (double)TimeSpan.TicksPerMillisecond);
            // Zero or negative spans become 0 Seconds.
            if (ticks <= 0)
            {
                ticks = 0;
                units = TimeUnits.Seconds;
            }
            else if (ticks < MilliSecondsPerSecond)
            {
                units = TimeUnits.MilliSeconds;
            }
            else
            {
                // This divides by 1000 and rounds to whole seconds using Math.Round's default
                // to-even rule, so 1,500 ms becomes 2 seconds and 2,500 ms also becomes 2.
                ticks = (long)Math.Round(ticks / (double)(TimeSpan.TicksPerSecond / TimeSpan.TicksPerMillisecond));
                // 604,800 is the number of seconds in a week; 7,200 seconds fails the week and day
                // tests and passes the hour test, giving 2 Hours.
                if (ticks % (SecondsPerDay * DaysPerWeek) == 0)
                {
                    ticks /= (SecondsPerDay * DaysPerWeek);
                    units = TimeUnits.Weeks;
                }
                else if (ticks % (SecondsPerDay) == 0)
                {
                    ticks /= SecondsPerDay;
                    units = TimeUnits.Days;
                }
                else if (ticks % (SecondsPerHour) == 0)
                {
                    ticks /= SecondsPerHour;
                    units = TimeUnits.Hours;
                }
                else if (ticks % (SecondsPerMinute) == 0)
                {
                    ticks /= SecondsPerMinute;
                    units = TimeUnits.Minutes;
                }
                else
                {
                    // Seconds that no larger unit divides evenly stay as they are, so 90 seconds
                    // gives 90 Seconds.
                    units = TimeUnits.Seconds;
                }
            }
            return new TimeValue(ticks, units);
        }
    }
}
