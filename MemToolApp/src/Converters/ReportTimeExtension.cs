/*
 * Formats the time-of-day part of a bound DateTime for reports, using the report format settings
 * in AppConfig. A null value shows "?", and values before MinDateTime are raised to it first.
 * ProvideValue returns one shared instance, and ConvertBack returns DependencyProperty.UnsetValue
 * so the source is never written.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ReportTimeExtension : ValueConverterBase
    {
        /// <summary>
        /// Lower bound for formatted values; DateTime.MinValue and any other earlier value is
        /// replaced by it.
        /// </summary>
        private static DateTime MinDateTime = new DateTime(2000,1,1);

        private static ReportTimeExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportTimeExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                // Requires a boxed DateTime; any other non-null type throws InvalidCastException.
                DateTime dt = (DateTime)value;
                if (dt < MinDateTime) {
                    dt = MinDateTime;
                }
                result = AppConfig.Instance.Report.Formats.ToTimeString(dt);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
