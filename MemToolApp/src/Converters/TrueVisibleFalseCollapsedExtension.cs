/*
 * Converts a bool to Visibility so that true shows an element and false collapses it, which frees
 * its layout space; ConvertBack maps only Visible to true. ProvideValue gives every XAML use the
 * same lazily created instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Converts a true boolean value to Visibility.Visible
    /// </summary>
    public class TrueVisibleFalseCollapsedExtension : ValueConverterBase
    {
        private static TrueVisibleFalseCollapsedExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new TrueVisibleFalseCollapsedExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Null or non-bool input leaves the target unchanged by returning Binding.DoNothing.
            bool? boolValue = value as bool?;
            if (boolValue == true)
            {
                returnValue = Visibility.Visible;
            }
            else if (boolValue == false)
            {
                returnValue = Visibility.Collapsed;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool returnValue = false;
            if (value != null)
            {
                Visibility? visibleValue = value as Visibility?;
                // Collapsed, Hidden, null and non-Visibility values all convert back to false.
                if (visibleValue == Visibility.Visible)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
