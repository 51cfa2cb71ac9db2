/*
 * Shows an element only when its bound value is non-null, and returns Hidden for null so the
 * element still keeps its layout space. One shared instance is provided to XAML, and only the
 * forward direction is implemented.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class NullHiddenElseVisibleExtension : ValueConverterBase
    {
        private static NullHiddenElseVisibleExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new NullHiddenElseVisibleExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Any non-null value is Visible, even an empty string, zero or false.
            if (value == null)
            {
                returnValue = Visibility.Hidden;
            }
            else
            {
                returnValue = Visibility.Visible;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
