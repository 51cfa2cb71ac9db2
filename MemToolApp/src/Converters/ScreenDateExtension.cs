/*
 * Formats a bound DateTime as a date for on-screen display, using the Screen format settings
 * rather than the Report ones. A null value shows "?", and values earlier than MinDateTime are
 * raised to it. ProvideValue hands XAML a single shared instance, and ConvertBack returns
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ScreenDateExtension : ValueConverterBase
    {
        /// <summary>
        /// Floor applied before formatting; default(DateTime) is shown as this date instead of
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime MinDateTime = new DateTime(2000, 1, 1);

        private static ScreenDateExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDateExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                // Only a boxed DateTime passes this cast; other non-null values throw
                // InvalidCastException.
                DateTime dt = (DateTime)value;
                if (dt < MinDateTime) {
                    dt = MinDateTime;
                }
                result = AppConfig.Instance.Screen.Formats.ToDateString(dt);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
