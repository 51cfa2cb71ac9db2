/*
 * Formats a bound DateTime as a combined date and time for on-screen display, through AppConfig's
 * Screen format settings. It shows "?" for null and raises values below MinDateTime to that floor
 * before formatting. The shared instance from ProvideValue serves every XAML use, and ConvertBack
 * returns DependencyProperty.UnsetValue, so nothing is written back.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ScreenDateTimeExtension : ValueConverterBase
    {
        /// <summary>
        /// Any earlier value, such as an unset DateTime, is formatted as this one.
        /// </summary>
        private static DateTime MinDateTime = new DateTime(2000, 1, 1);

        private static ScreenDateTimeExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDateTimeExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                DateTime dt = (DateTime)value;
                if (dt < MinDateTime) {
                    dt = MinDateTime;
                }
                result = AppConfig.Instance.Screen.Formats.ToDateTimeString(dt);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
