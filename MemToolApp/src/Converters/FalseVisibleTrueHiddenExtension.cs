/*
 * Converts a bool into Visibility so that true hides the element while it keeps its layout space,
 * and false shows it. ConvertBack treats any state other than Visible as true, and ProvideValue
 * returns one shared cached instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Converts a true boolean value to Visibility.Hidden
    /// </summary>
    public class FalseVisibleTrueHiddenExtension : ValueConverterBase
    {
        private static FalseVisibleTrueHiddenExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new FalseVisibleTrueHiddenExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Null or non-bool input yields Binding.DoNothing, leaving the target as it was.
            bool? boolValue = value as bool?;
            if (boolValue == true)
            {
                returnValue = Visibility.Hidden;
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
                // Hidden and Collapsed both map back to true, and a non-null value that is not a
                // Visibility becomes null here and so also returns true.
                if (visibleValue != Visibility.Visible)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
