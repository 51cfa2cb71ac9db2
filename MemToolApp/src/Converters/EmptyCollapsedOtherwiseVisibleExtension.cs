/*
 * Hides an element whose bound text is null or empty by returning Visibility.Collapsed, and shows
 * it otherwise. One shared instance, created on first use, serves all XAML uses, and only the
 * forward direction is implemented.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class EmptyCollapsedOtherwiseVisibleExtension : ValueConverterBase
    {
        private static EmptyCollapsedOtherwiseVisibleExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new EmptyCollapsedOtherwiseVisibleExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // A non-string value such as a number becomes null here, so it collapses the element.
            string svalue = value as string;

            // Whitespace-only text such as a single space is not empty and stays Visible.
            if (svalue == null || svalue == string.Empty || svalue == "")
            {
                returnValue = Visibility.Collapsed;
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
