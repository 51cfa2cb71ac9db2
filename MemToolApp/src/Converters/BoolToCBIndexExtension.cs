/*
 * Maps a bool to a combo box selected index and back, with true as index 0 and false as index 1.
 * ProvideValue gives every XAML use one shared instance, and Convert leaves the target untouched
 * for null or non-bool input by returning Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class BoolToCBIndexExtension : ValueConverterBase
    {
        private static BoolToCBIndexExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new BoolToCBIndexExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            bool? boolValue = value as bool?;
            if (boolValue == true)
            {
                returnValue = 0;
            }
            else if (boolValue == false)
            {
                returnValue = 1;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool returnValue = false;

            // Any value other than a boxed int 0 converts back to false, including null, 1 and -1
            // for no selection.
            int? comboboxIndex = value as int?;
            if (comboboxIndex == 0)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }
    }
}
