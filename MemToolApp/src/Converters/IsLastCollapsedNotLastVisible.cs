/*
 * Multi-binding converter that collapses an element when its index equals the count and shows it
 * otherwise. Unlike the single-value converters it is not a markup extension and keeps no shared
 * instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class IsLastCollapsedNotLastVisible : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            if (values.Count() >= 2)
            {
                // Both values must be boxed ints, because other types make these casts throw. For
                // example, index 5 with count 5 gives Collapsed.
                int index = (int)values[0];
                int count = (int)values[1];

                if (index != count)
                {
                    returnValue = Visibility.Visible;
                }
                else
                {
                    returnValue = Visibility.Collapsed;
                }
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
