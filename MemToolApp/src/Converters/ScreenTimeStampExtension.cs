/*
 * Formats a bound TimeSpan as an on-screen time stamp through the Screen format settings in
 * AppConfig, with "?" for null. One static instance serves all XAML uses. ConvertBack returns
 * DependencyProperty.UnsetValue, so nothing flows back to the source.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    public class ScreenTimeStampExtension : ValueConverterBase
    {
        private static ScreenTimeStampExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenTimeStampExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                // Only a boxed TimeSpan is accepted; any other non-null value throws
                // InvalidCastException. No floor is applied, unlike the DateTime converters.
                TimeSpan ts = (TimeSpan)value;
                result = AppConfig.Instance.Screen.Formats.ToTimeStampString(ts);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
