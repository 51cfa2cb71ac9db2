/*
 * Multi-binding converter that returns false when the first two bound values, an index and a
 * count, are equal and true otherwise. Values after the second are ignored, and fewer than two
 * give Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    public class IsLastFalseNotLastTrue : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;

            if (values.Count() >= 2)
            {
                // Soft casts turn non-int values into null, so two non-int values compare equal
                // and give false, while a single non-int gives true.
                int? index = values[0] as int?;
                int? count = values[1] as int?;

                if (index == count) // hard compare what is in the box with count of #items - no conversion necessary
                {
                    returnValue = false;
                }
                else
                {
                    returnValue = true;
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
