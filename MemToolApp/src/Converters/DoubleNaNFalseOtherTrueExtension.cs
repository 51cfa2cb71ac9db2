/*
 * Turns a double into a bool that is false only for NaN and true for every other value, infinities
 * included. One cached instance serves all XAML uses, and only the forward direction is
 * implemented.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class DoubleNaNFalseOtherTrueExtension : ValueConverterBase
    {
        private static DoubleNaNFalseOtherTrueExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new DoubleNaNFalseOtherTrueExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // The unboxing cast needs a boxed double, so null or a boxed int throws
            // InvalidCastException.
            if (double.IsNaN((double)value))
            {
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
