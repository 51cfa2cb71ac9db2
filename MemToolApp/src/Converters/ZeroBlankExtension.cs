using System;
using System.Globalization;
using System.Windows;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Used to display no zero value in a control (converts 0 to string.Empty).
    /// </summary>
    public class ZeroBlankExtension : ValueConverterBase
    {
        /// <summary>
        /// One shared instance serves every XAML use of this extension.
        /// </summary>
        private static ZeroBlankExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ZeroBlankExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unparseable text also reads as 0 and shows blank. Null throws inside GetInt.
            int val = GetInt(value);
            if (val != 0)
                return val.ToString();

            return " "; // single space to maintain control sizing on display screen
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding that no source value is produced.
            return DependencyProperty.UnsetValue;
        }
    }
}
