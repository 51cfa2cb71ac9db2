/*
 * Passes an int through unchanged except -1, which becomes 0, so a value of -1 shows as zero.
 * ProvideValue returns one lazily created instance for every XAML reference.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class NegativeOneToTwoOtherwiseValueExtension : ValueConverterBase
    {
        private static NegativeOneToTwoOtherwiseValueExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new NegativeOneToTwoOtherwiseValueExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // The value must be a boxed int, because null or other types throw here. For example,
            // 4 stays 4, -1 gives 0 and -2 stays -2.
            int cnt = (int)value;

            if (cnt != -1)
            {
                returnValue = cnt;
            }
            else
            {
                returnValue = 0;
            }

            return returnValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
