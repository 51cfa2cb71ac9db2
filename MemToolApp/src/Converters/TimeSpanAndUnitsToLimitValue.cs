/*
 * Multi-binding converter that expresses a TimeSpan as a whole number of the unit named by a
 * localized string. Any unit text other than days, hours or minutes is treated as seconds.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class TimeSpanAndUnitsToLimitValue : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Fewer than two bound values, or a first value that is not (yet) a TimeSpan, leaves the
            // target unchanged via Binding.DoNothing.
            if (values.Count() >= 2 && values[0] is TimeSpan delay)
            {
                string unit = values[1] as string;

                // Fractional seconds are truncated, so 90.7 s becomes 90.
                int totalSeconds = (int)delay.TotalSeconds;

                // Units are compared with the current resource strings and must match them
                // exactly; null or unmatched text falls through to the seconds branch.
                if (unit == Resx.Main.TimeEntryControl_Days)
                {
                    // Integer division drops the remainder, so 200000 s in days gives 2 (200000 /
                    // 86400).
                    returnValue = totalSeconds / TimeSpanConst.SECONDS_IN_DAY;
                }
                else if (unit == Resx.Main.TimeEntryControl_Hours)
                {
                    returnValue = totalSeconds / TimeSpanConst.SECONDS_IN_HOUR;
                }
                else if (unit == Resx.Main.TimeEntryControl_Minutes)
                {
                    returnValue = totalSeconds / TimeSpanConst.SECONDS_IN_MINUTE;
                }
                else
                {
                    returnValue = totalSeconds;
                }

                // if the raw limit value is < 1, least to a min of 1 value
                if ((int)returnValue == 0 && totalSeconds != 0)
                {
                    returnValue = 1;
                }
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
