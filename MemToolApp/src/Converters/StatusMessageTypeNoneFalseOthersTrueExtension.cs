/*
 * Turns a StatusMessageType into a bool that is false only for NONE and true for every other
 * message type. One cached instance serves all XAML uses.
 */
using System;
using System.Globalization;
using MemToolApp.View;

namespace MemToolApp.Converters
{
    public class StatusMessageTypeNoneFalseOthersTrueExtension : ValueConverterBase
    {
        private static StatusMessageTypeNoneFalseOthersTrueExtension _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new StatusMessageTypeNoneFalseOthersTrueExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool returnValue = false;

            // Unlike the converters that return Binding.DoNothing, this one treats null or a value
            // of another type as not NONE, so it returns true.
            StatusMessageType? msgTypeValue = value as StatusMessageType?;
            if (msgTypeValue == StatusMessageType.NONE)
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
            bool returnValue = false;
            if (value != null)
            {
                // ConvertBack reads a Visibility rather than a StatusMessageType: any non-null
                // value other than Visible, including one that is not a Visibility, gives true.
                System.Windows.Visibility? visibleValue = value as System.Windows.Visibility?;
                if (visibleValue != System.Windows.Visibility.Visible)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
