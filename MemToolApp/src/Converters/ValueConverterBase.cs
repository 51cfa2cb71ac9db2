using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Base for converters used directly as XAML markup extensions; subclasses override only the
    /// directions they support.
    /// </summary>
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public abstract class ValueConverterBase : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Subclasses that do not override a direction throw when the binding uses it.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null value maps to an empty string.
        /// </summary>
        protected static string GetString(object value)
        {
            if (value != null)
            {
                return value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Throws on null because ToString is called unguarded; any text other than "true" or
        /// "false" yields false.
        /// </summary>
        protected static bool GetBool(object value)
        {
            bool out_bool;
            bool.TryParse(value.ToString(), out out_bool);
            return out_bool;
        }

        /// <summary>
        /// Unparseable text yields 0, so 0 cannot be told apart from bad input. Null throws.
        /// </summary>
        protected static int GetInt(object value)
        {
            int result = 0;
            int.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Parses as long but returns double, so large values can lose precision beyond 2^53.
        /// </summary>
        protected static double GetLong(object value)
        {
            long result = 0;
            long.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Returns NaN for null; parse failure still yields 0, because TryParse overwrites d.
        /// </summary>
        protected static double GetDouble(object value)
        {
            double d = Double.NaN;
            if (value != null)
                double.TryParse(value.ToString(), out d);
            return d;
        }


        /// <summary>
        /// This method attempts to convert the incoming string into a <c cref="System.TimeSpan">TimeSpan</c> value.
        /// The incoming string may be  digit, a timespan, or something like Days:Hours.
        /// If it is a digit, then the digit is multiplied by 1000 to get the milliseconds, e.g. 12 -> 12000 ms
        /// If it is Hours:Minutes:Seconds, then convert to Msec
        /// If it is Days:Hours:Minutes:Seconds, then convert to Msec
        /// If none of these things happen, then this returns false.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        protected static bool TryParseTimeSpan(string input, out TimeSpan ts)
        {
            // On failure msec stays 0, so ts is a zero TimeSpan whenever false is returned.
            long msec = 0;

            // convert input TimeSpan to Milli-Seconds
            bool conversion = TryParseMilliseconds(input, out msec);

            // Create the output TimeSpan from milliseconds
            ts = TimeSpan.FromMilliseconds(msec);

            return conversion;
        }

        /// <summary>
        /// Parses a string into a long value of milliseconds
        /// This supports more than the standard TimeSpan string formats such as "Days:Hours:Minutes:Seconds" and "Hours:Minutes:Seconds"
        /// </summary>
        /// <param name="input"></param>
        /// <param name="msec"></param>
        /// <returns></returns>

        protected static bool TryParseMilliseconds(string input, out long msec)
        {
            msec = 0;
            bool success = false;

            // Spaces, commas and colons all separate fields, so "1 30" and "1:30" both read as
            // minutes and seconds.
            char[] delims = { ' ', ',', ':' };
            // first trim any white space
            input.Trim(delims);

            // Empty entries are dropped, so leading, trailing or doubled delimiters do not change
            // the field count.
            string[] values = input.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            // trim each count value of white space
            foreach (string v in values)
                v.Trim();

            switch (values.Length)
            {
                // A single field is total seconds and may be fractional, e.g. "12.5" gives 12500
                // ms.
                case 1:
                    // This should be a TOTAL SECONDS
                    double secs;
                    success = double.TryParse(values[0], out secs);
                    if (success)
                        msec = (long)Math.Round(secs * ScaledTime.MilliSecondsPerSecond);
                    break;

                // Two fields are minutes and seconds, e.g. "2:30" gives 150000 ms.
                case 2:
                    // This should be "Mins:Secs"
                    int mins, secs2;
                    success = int.TryParse(values[0], out mins);
                    if (success)
                    {
                        success = int.TryParse(values[1], out secs2);
                        if (success)
                        {
                            // mins * 60000 is int arithmetic before widening, so very large minute
                            // counts overflow.
                            msec += mins * ScaledTime.MilliSecondsPerMinute;
                            msec += secs2 * ScaledTime.MilliSecondsPerSecond;
                        }
                    }
                    break;

                // Three fields are hours, minutes and seconds, where the first field may be
                // "days.hours".
                case 3:
                    // This should be Hours:Mins:Secs
                    long[] values3 = new long[0];
                    // The first field splits on '.', so "1.02:00:00" gives 1 day plus 2 hours =
                    // 93600000 ms.
                    success = TrySplitInt64(new char[] { '.' }, values[0], out values3);
                    if (success)
                    {
                        switch (values3.Length)
                        {
                            case 1:
                                // This should be Hours
                                msec += values3[0] * ScaledTime.MilliSecondsPerHour;
                                break;
                            case 2:
                                // This should be 'Days:Hours'
                                msec += values3[0] * ScaledTime.MilliSecondsPerDay;
                                msec += values3[1] * ScaledTime.MilliSecondsPerHour;
                                break;
                            default:
                                success = false;
                                break;
                        }

                        // This reassignment runs after the inner switch, so a success = false set
                        // by its default case is overwritten.
                        success = int.TryParse(values[1], out mins);
                        if (success)
                        {
                            msec += mins * ScaledTime.MilliSecondsPerMinute;
                            success = int.TryParse(values[2], out secs2);
                            if (success)
                            {
                                msec += secs2 * ScaledTime.MilliSecondsPerSecond;
                            }
                        }
                    }
                    break;

                default:
                    success = false;
                    break;
            }
            return success;
        }


        /// <summary>
        /// Attempts to split and convert the delimited string into an array of int
        /// </summary>
        /// <param name="delims"></param>
        /// <param name="input"></param>
        /// <param name="valarray"></param>
        /// <returns></returns>
        private static bool TrySplitInt64(char[] delims, string input, out long[] valarray)
        {
            // An empty part, as in "1.", fails int parsing and makes the whole split fail.
            bool success = false;
            System.Collections.Generic.List<long> values = new System.Collections.Generic.List<long>();
            foreach (string v in input.Split(delims))
            {
                v.Trim();
                int val;
                // Each part is parsed as int and then widened, so parts beyond the int range fail.
                success = int.TryParse(v, out val);
                if (!success)
                    break;

                values.Add(val);
            }

            if (success)
                valarray = values.ToArray();
            else
                valarray = new Int64[0];

            return success;
        }
    }
}
