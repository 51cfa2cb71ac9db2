using System;
using System.Globalization;
using System.Windows;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Used to display a dash when a value is zero, otherwise show the int value as it is.
    /// </summary>
    public class ZeroDashExtension : ValueConverterBase
    {
        /// <summary>
        /// One shared instance serves every XAML use of this extension.
        /// </summary>
        private static ZeroDashExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ZeroDashExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unparseable text reads as 0 and shows a dash. Null throws inside GetInt.
            int val = GetInt(value);
            if (val != 0)
                return val.ToString();

            return "-";
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding that no source value is produced.
            return DependencyProperty.UnsetValue;
        }
    }
}
