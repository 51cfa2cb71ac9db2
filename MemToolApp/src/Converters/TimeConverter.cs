/*
 * Converts TimeSpan values to and from display text for XAML bindings, and supports a time-entry
 * control that splits a span into a count and a unit. Each single-value converter hands out one
 * lazily created static instance from ProvideValue. Convert formats a TimeSpan; ConvertBack parses
 * text with TryParseTimeSpan and returns the span only if a MemoryTool validity check accepts it,
 * otherwise DependencyProperty.UnsetValue. The timestamp converters add the span to a start time
 * held elsewhere. The multi-value converters share a 100 ms span as a sentinel:
 * DisplayTimeToTimeSpan produces it when its flag is set, the units and digits converters then
 * read the prior span instead, and TimeSpanT0pt1SecondsCheckedExtension reports whether a span
 * equals it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using System.Linq;
using MemToolApp.ViewModel;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Shows a scan rate: spans under one second as plain seconds with at most one decimal, longer
    /// spans as hours, minutes and seconds.
    /// </summary>
    public class ScanRateExtension : ValueConverterBase
    {
        /// <summary>
        /// One instance shared by every markup reference, created on the first ProvideValue call
        /// and reused afterwards.
        /// </summary>
        static ScanRateExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScanRateExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            // The cast throws InvalidCastException if the bound value is not a TimeSpan, and
            // NullReferenceException if it is null.
            TimeSpan t = (TimeSpan)value;
            double s = t.TotalSeconds;
            if (s < 1.0)
            {
                // Example: 0.5 s gives "0.5" and a zero span gives "0".
                result = s.ToString("0.#");
            }
            else if (s < 60.0)
            {
                // %h is the hours component only, so 90 s gives "0:01:30".
                result = t.ToString(@"%h\:mm\:ss");
            }
            else
            {
                result = t.ToString(@"%h\:mm\:ss");
            }
            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            // GetString and TryParseTimeSpan come from ValueConverterBase. Text that fails to
            // parse or fails isValidScanRate yields UnsetValue, so no value is written to the
            // source.
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidScanRate(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Shows a start delay in days.hours:minutes:seconds form for every range. For example, 90 s
    /// gives "0.00:01:30" and 2 days 3 hours gives "2.03:00:00".
    /// </summary>
    public class StartDelayExtension : ValueConverterBase
    {
        static StartDelayExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new StartDelayExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            TimeSpan t = (TimeSpan)value;
            double s = t.TotalSeconds;
            if (s == 0.0)
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            else if (s < 60.0)
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            else if (s < 86400.0)
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            else
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            // Parsed text is accepted only if isValidStartDelay passes; the duration converters
            // below use isValidDuration instead.
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidStartDelay(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Shows a duration in days.hours:minutes:seconds form; a zero span gives "0.00:00:00".
    /// </summary>
    public class DurationExtension : ValueConverterBase
    {
        static DurationExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new DurationExtension();                
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            TimeSpan t = (TimeSpan)value;
            double s = t.TotalSeconds;
            if (s == 0.0)
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            else if (s < 60.0)
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            else if (s < 86400.0)
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            else
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidDuration(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Shows a duration as a whole number of days and reads a day count back.
    /// </summary>
    public class DurationDaysExtension : ValueConverterBase
    {
        static DurationDaysExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new DurationDaysExtension();                
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Math.Round uses round-half-to-even by default. So 36 hours (1.5 days) gives "2",
            // while 60 hours (2.5 days) also gives "2".
            int days = (int)Math.Round(((TimeSpan)value).TotalDays);
            return days.ToString();
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            int result;
            // The day count must fit a TimeSpan and pass the tool library's duration check.
            if (int.TryParse(GetString(value), out result)
                && result >= TimeSpan.MinValue.Days && result <= TimeSpan.MaxValue.Days)
            {
                // Example: "7" becomes 7.00:00:00. Text such as "1.5" fails int.TryParse, so only
                // whole days round-trip.
                TimeSpan t = TimeSpan.FromDays(result);
                if (MemoryTool.isValidDuration(t))
                {
                    return t;
                }
            }
            return DependencyProperty.UnsetValue;
        }
    }
 

    /// <summary>
    /// Omits the day field for spans under a day. For example, 3725 s gives "01:02:05" and 90000 s
    /// gives "1.01:00:00".
    /// </summary>
    public class ShortDurationExtension : ValueConverterBase
    {
        static ShortDurationExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ShortDurationExtension();                
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            TimeSpan t = (TimeSpan)value;
            if (t.TotalSeconds < 86400.0)
            {
                // The hh field shows only the hours component, which stays below 24 here because
                // the branch is limited to spans under one day.
                result = t.ToString(@"hh\:mm\:ss");
            }
            else
            {
                result = t.ToString(@"%d\.hh\:mm\:ss");
            }
            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidDuration(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Shows the day field only when Days is positive, and adds a tenths digit only when the
    /// millisecond component is non-zero.
    /// </summary>
    public class TimespanExtension : ValueConverterBase
    {
        static TimespanExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new TimespanExtension();                
            }
            return _converter;
        }        

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t = (TimeSpan)value;
            string format;
            // The TimeSpan "f" specifier shows the tenths digit without rounding. So 00:00:10.050
            // gives "00:00:10.0", while 00:00:10.000 gives "00:00:10".
            string millis = t.Milliseconds > 0 ? @"\.f" : "";
            if (t.Days > 0)
            {
                format = @"%d\.hh\:mm\:ss"+millis;
            }
            else
            {
                format = @"hh\:mm\:ss"+millis;
            }
                
            return t.ToString(format);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidDuration(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    public class TimestampExtension : ValueConverterBase
    {
        /// <summary>
        /// Captured once, when the type is initialised, from RecordingManager.Instance.
        /// </summary>
        static RecordingManager Recordings = RecordingManager.Instance;

        static TimestampExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new TimestampExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan s = (TimeSpan)value;
            // Requires ActiveRecording to be set when the binding updates. Example: start 09:15:00
            // plus offset 00:01:30.5 gives "09:16:30.5".
            DateTime d = Recordings.ActiveRecording.RecordingStartTime + s;
            String format = @"HH\:mm\:ss";
            // The tenths digit is chosen from the offset's millisecond part, not from the
            // resulting clock time.
            string millis = s.Milliseconds > 0 ? @"\.f" : "";
            return d.ToString(format + millis);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidDuration(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Same clock-time display as TimestampExtension but always in whole seconds, with no tenths
    /// digit.
    /// </summary>
    public class TimestampFixedExtension : ValueConverterBase
    {
        static RecordingManager Recordings = RecordingManager.Instance;

        static TimestampFixedExtension _converter;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new TimestampFixedExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan s = (TimeSpan)value;
            DateTime d = Recordings.ActiveRecording.RecordingStartTime + s;
            String format = @"HH\:mm\:ss";
            // DateTime "HH" is the 24-hour clock, so 13:05:09 shows as "13:05:09".
            return d.ToString(format);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidDuration(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Shows the offset as a clock time relative to AppConfig.Instance.DifferenceStartTime, which
    /// is read afresh on each conversion.
    /// </summary>
    public class DifferenceTimestampExtension : ValueConverterBase
    {
        static DifferenceTimestampExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new DifferenceTimestampExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan s = (TimeSpan)value;
            DateTime d = AppConfig.Instance.DifferenceStartTime + s;
            String format = @"HH\:mm\:ss";
            string millis = s.Milliseconds > 0 ? @"\.f" : "";
            return d.ToString(format + millis);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan t;
            if (TryParseTimeSpan(GetString(value), out t) && MemoryTool.isValidDuration(t))
            {
                return t;
            }

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Builds a TimeSpan from three bound values: an int count, a unit label and a bool flag.
    /// </summary>
    public class DisplayTimeToTimeSpan : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing is returned when there are fewer than three values or any value
            // has the wrong type, so the target keeps its current value.
            object result = Binding.DoNothing;

            if (values.Count() >= 3)
            {
                int? n = values[0] as int?;
                string str = values[1] as string;
                bool? bl = values[2] as bool?;

                if (n != null && str != null && bl != null)
                {
                    // When the flag is true, the count and unit are ignored and the 100 ms
                    // sentinel is produced instead.
                    if (!bl.Value)
                    {
                        int val = n.Value;

                        // Units are matched against the localized resource strings, so the labels
                        // must come from the same resources. Any label that matches no unit is
                        // treated as seconds.
                        if (str == Resx.Main.TimeEntryControl_Minutes)
                        {
                            // The constructor arguments are days, hours, minutes and seconds, so a
                            // count of 5 with the minutes label gives 00:05:00.
                            result = new TimeSpan(0, 0, val, 0);
                        }
                        else if (str == Resx.Main.TimeEntryControl_Hours)
                        {
                            result = new TimeSpan(0, val, 0, 0);
                        }
                        else if (str == Resx.Main.TimeEntryControl_Days)
                        {
                            result = new TimeSpan(val, 0, 0, 0);
                        }
                        else
                        {
                            result = new TimeSpan(0, 0, 0, val);
                        }
                    }
                    else
                    {
                        result = new TimeSpan(0, 0, 0, 0, 100);
                    }
                }
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

   
    /// <summary>
    /// Chooses the unit label for a span. The inputs are the span, allowDays, the prior span and a
    /// flag, expected in that order and types; a wrong type makes the casts throw.
    /// </summary>
    public class TimeSpanAndAllowDaysToUnits : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            string result = "";

            if (values.Count() >= 4)
            {
                TimeSpan span = (TimeSpan)values[0];
                bool allowDays = (bool)values[1];
                TimeSpan t0s1PriorTimeSpan = (TimeSpan)values[2];
                // A set flag or a zero span forces the seconds label before any divisibility test
                // is made.
                if ((bool)values[3])
                {
                    result = Resx.Main.TimeEntryControl_Seconds;
                }
                else if (span == new TimeSpan(0))
                {
                    result = Resx.Main.TimeEntryControl_Seconds;
                }
                else
                {
                    int duration;
                    // For the 100 ms sentinel the unit is taken from the prior span, so the
                    // control keeps showing the unit of the earlier entry.
                    if (span == new TimeSpan(0, 0, 0, 0, 100))
                    {
                        // The (int) cast truncates fractional seconds, so 90.7 s is tested as 90.
                        duration = (int)t0s1PriorTimeSpan.TotalSeconds;
                    }
                    else
                    {
                        duration = (int)span.TotalSeconds;
                    }
                    // The largest unit that divides evenly wins. For example, 86400 s gives Days
                    // when allowDays is true and Hours otherwise, 5400 s gives Minutes, and 90 s
                    // gives Seconds.
                    if (allowDays && ((duration % TimeSpanConst.SECONDS_IN_DAY) == 0))
                    {
                        result = Resx.Main.TimeEntryControl_Days;
                    }
                    else if ((duration % TimeSpanConst.SECONDS_IN_HOUR) == 0)
                    {
                        result = Resx.Main.TimeEntryControl_Hours;
                    }
                    else if ((duration % TimeSpanConst.SECONDS_IN_MINUTE) == 0)
                    {
                        result = Resx.Main.TimeEntryControl_Minutes;
                    }
                    else
                    {
                        result = Resx.Main.TimeEntryControl_Seconds;
                    }
                }
            }

            return result;
            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }


    /// <summary>
    /// Gives the count that goes with the unit chosen by TimeSpanAndAllowDaysToUnits, using the
    /// same tests. It does not read a fourth value, so a set flag there does not affect this count.
    /// </summary>
    public class TimeSpanAndAllowDaysToDigits : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            int result = 0;
            if (values.Count() >= 3)
            {
                TimeSpan span = (TimeSpan)values[0];
                bool allowDays = (bool)values[1];
                TimeSpan t0s1PriorTimeSpan = (TimeSpan)values[2];
                if (span == new TimeSpan(0))
                {
                    result = 0;
                }
                else
                {
                    int duration;
                    if (span == new TimeSpan(0, 0, 0, 0, 100))
                    {
                        duration = (int)t0s1PriorTimeSpan.TotalSeconds;
                    }
                    else
                    {
                        duration = (int)span.TotalSeconds;
                    }
                    if (allowDays && ((duration % TimeSpanConst.SECONDS_IN_DAY) == 0))
                    {
                        // Example: 172800 s with allowDays true gives 2; with allowDays false the
                        // hours branch gives 48.
                        result = (duration / TimeSpanConst.SECONDS_IN_DAY);
                    }
                    else if ((duration % TimeSpanConst.SECONDS_IN_HOUR) == 0)
                    {
                        result = (duration / TimeSpanConst.SECONDS_IN_HOUR);
                    }
                    else if ((duration % TimeSpanConst.SECONDS_IN_MINUTE) == 0)
                    {
                        result = (duration / TimeSpanConst.SECONDS_IN_MINUTE);
                    }
                    else
                    {
                        // Seconds that divide into no larger unit are returned unchanged, so 90 s
                        // gives 90 and 5400 s gives 90 minutes.
                        result = (duration);
                    }
                }
            }

            return result;
            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Four DoNothing entries, one per possible source binding, so editing the target
            // writes nothing back.
            return new object[]
            {
                Binding.DoNothing, Binding.DoNothing, Binding.DoNothing,Binding.DoNothing
            };
        }

    }



    /// <summary>
    /// Returns true only when the span equals exactly 100 ms, the sentinel that
    /// DisplayTimeToTimeSpan produces when its flag is set.
    /// </summary>
    public class TimeSpanT0pt1SecondsCheckedExtension : ValueConverterBase
    {
        static TimeSpanT0pt1SecondsCheckedExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new TimeSpanT0pt1SecondsCheckedExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;

            TimeSpan span = (TimeSpan)value;
            if (span == new TimeSpan(0, 0, 0, 0, 100))
            {
                result = true;
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding on this converter throws when the target value
            // changes.
            throw new NotSupportedException();
        }
    }
}
