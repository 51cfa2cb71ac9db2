/*
 * Formats the time part of a bound DateTime for on-screen display, using AppConfig's Screen format
 * settings. A null value shows "?", and values before MinDateTime are raised to it before
 * formatting. ProvideValue gives XAML one shared instance, and ConvertBack returns
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ScreenTimeExtension : ValueConverterBase
    {
        /// <summary>
        /// Lower bound for formatted values; DateTime.MinValue and anything else earlier is
        /// replaced by it.
        /// </summary>
        private static DateTime MinDateTime = new DateTime(2000, 1, 1);

        private static ScreenTimeExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenTimeExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                // Requires a boxed DateTime; another non-null type throws InvalidCastException.
                DateTime dt = (DateTime)value;
                if (dt < MinDateTime) {
                    dt = MinDateTime;
                }
                result = AppConfig.Instance.Screen.Formats.ToTimeString(dt);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
