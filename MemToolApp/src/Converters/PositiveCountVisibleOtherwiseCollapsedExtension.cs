/*
 * Shows an element only when a bound count is above zero and collapses it for zero or negative
 * counts; ConvertBack maps Collapsed back to true. ProvideValue returns the same cached instance
 * once it has been created.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class PositiveCountVisibleOtherwiseCollapsedExtension : ValueConverterBase
    {
        private static PositiveCountVisibleOtherwiseCollapsedExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new PositiveCountVisibleOtherwiseCollapsedExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Requires a boxed int, because null or other types make the cast throw.
            int cnt = (int)value;

            // For example, 3 gives Visible, while 0 and -1 both give Collapsed.
            if (cnt <= 0)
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
                // ConvertBack yields a bool, not a count: true for Collapsed, and false for
                // Visible, Hidden, null or non-Visibility input.
                if (visibleValue == Visibility.Collapsed)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
