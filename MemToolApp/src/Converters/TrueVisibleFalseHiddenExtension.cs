/*
 * Converts a bool to Visibility so that true shows an element and false hides it while it keeps
 * its layout space. It differs from TrueVisibleFalseCollapsedExtension only in returning Hidden,
 * and one cached instance serves every XAML use.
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
    public class TrueVisibleFalseHiddenExtension : ValueConverterBase
    {
        private static TrueVisibleFalseHiddenExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new TrueVisibleFalseHiddenExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Null or non-bool input gives Binding.DoNothing, so the target keeps its last value.
            bool? boolValue = value as bool?;
            if (boolValue == true)
            {
                returnValue = Visibility.Visible;
            }
            else if (boolValue == false)
            {
                returnValue = Visibility.Hidden;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool returnValue = false;
            if (value != null)
            {
                Visibility? visibleValue = value as Visibility?;
                // Only Visible converts back to true, while Hidden, Collapsed and anything else
                // give false.
                if (visibleValue == Visibility.Visible)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
