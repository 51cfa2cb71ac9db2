/*
 * Formats a bound TimeSpan as a report time stamp through the report format settings in AppConfig,
 * returning "?" for null. One static instance serves every XAML use. ConvertBack yields
 * DependencyProperty.UnsetValue, so edits never flow back.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ReportTimeStampExtension : ValueConverterBase
    {
        private static ReportTimeStampExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportTimeStampExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                // The value must be a boxed TimeSpan; a DateTime or any other type throws
                // InvalidCastException here. No lower bound is applied, so negative spans reach
                // the formatter as they are.
                TimeSpan ts = (TimeSpan)value;
                result = AppConfig.Instance.Report.Formats.ToTimeStampString(ts);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
