using System;
using System.Globalization;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Converts a value into 1 less than the displayed number, but will not display negative values.
    /// e.g. 3 will display 2, 2 will display 1, 1 will display 0 and 0 will display 0.
    /// </summary>
    public class OneLessExtension : ValueConverterBase
    {
        /// <summary>
        /// One shared instance serves every XAML use of this extension.
        /// </summary>
        private static OneLessExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new OneLessExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            // The value must be a boxed int; null throws on the cast.
            int cnt = (int)value;

            // Negative inputs also show 0.
            if (cnt > 0)
            {
                returnValue = cnt - 1;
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
