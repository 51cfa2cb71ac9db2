/*
 * Passes a double through unchanged unless it is NaN, which becomes 0.0, so a bound display shows
 * zero instead of NaN. The converter is a lazily created shared instance and works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class DoubleNaNToZeroExtension : ValueConverterBase
    {
        private static DoubleNaNToZeroExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new DoubleNaNToZeroExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;


            // Requires a boxed double, so a boxed int or null makes this cast throw.
            double dval = (double)value;

            if (double.IsNaN(dval))
            {
                returnValue = 0.0;
            }
            else
            {
                returnValue = dval;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
