/*
 * Converts a bool into Visibility so that an element disappears when a flag is set: true collapses
 * it and false shows it, and ConvertBack maps Collapsed back to true. ProvideValue returns a
 * single lazily created instance for every XAML use.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Converts a true boolean value to Visibility.Collapsed
    /// </summary>
    public class FalseVisibleTrueCollapsedExtension : ValueConverterBase
    {
        private static FalseVisibleTrueCollapsedExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new FalseVisibleTrueCollapsedExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Null or non-bool input matches neither branch and returns Binding.DoNothing, leaving
            // the target's current value in place.
            bool? boolValue = value as bool?;
            if (boolValue == true)
            {
                returnValue = Visibility.Collapsed;
            }
            else if (boolValue == false)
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
                // Hidden and Visible both convert back to false, so the round trip is exact only
                // for Collapsed and Visible.
                if (visibleValue == Visibility.Collapsed)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
