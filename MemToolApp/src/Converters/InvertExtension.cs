/*
 * Negates a bool in both directions, for properties that must hold the opposite of their bound
 * source. One instance is cached and reused by every XAML use.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class InvertExtension : ValueConverterBase
    {
        private static InvertExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new InvertExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // Null or non-bool input returns Binding.DoNothing rather than a value.
            bool? boolValue = value as bool?;
            if (boolValue == true)
            {
                returnValue = false;
            }
            else if (boolValue == false)
            {
                returnValue = true;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool returnValue = false;
            if (value != null)
            {
                // Converting back, only false yields true, while true, null or a non-bool value
                // all yield false.
                bool? boolValue = value as bool?;
                if (boolValue == false)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
