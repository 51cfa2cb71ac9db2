/*
 * Formats a bound DateTime as a combined date-and-time string through the report format settings,
 * showing "?" for null. Dates earlier than MinDateTime are raised to it before formatting. One
 * shared instance from ProvideValue serves every XAML use, and ConvertBack returns
 * DependencyProperty.UnsetValue so nothing is written back.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ReportDateTimeExtension : ValueConverterBase
    {
        /// <summary>
        /// Floor for displayed values; for example, default(DateTime), which is DateTime.MinValue,
        /// is formatted as this value instead.
        /// </summary>
        private static DateTime MinDateTime = new DateTime(2000,1,1);

        private static ReportDateTimeExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDateTimeExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            // A non-null value that is not a boxed DateTime throws InvalidCastException on the
            // cast below.
            if (value != null) {
                DateTime dt = (DateTime)value;
                if (dt < MinDateTime) {
                    dt = MinDateTime;
                }
                result = AppConfig.Instance.Report.Formats.ToDateTimeString(dt);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
