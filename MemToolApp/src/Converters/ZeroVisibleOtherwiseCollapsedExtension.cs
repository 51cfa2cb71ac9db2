/*
 * Shows an element only when a bound int is exactly zero and collapses it for any other value,
 * negatives included; ConvertBack returns true for Visible. ProvideValue returns one lazily
 * created shared instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class ZeroVisibleOtherwiseCollapsedExtension : ValueConverterBase
    {
        private static ZeroVisibleOtherwiseCollapsedExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ZeroVisibleOtherwiseCollapsedExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Requires a boxed int, because null, long or double values make this cast throw.
            int cnt = (int)value;

            // For example, 0 gives Visible, while 5 and -1 give Collapsed.
            if (cnt != 0)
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
            bool returnValue = false;
            if (value != null)
            {
                Visibility? visibleValue = value as Visibility?;
                // Collapsed, Hidden, null and non-Visibility values convert back to false.
                if (visibleValue == Visibility.Visible)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
