using System;
using System.Resources;
using System.Windows;
using System.Globalization;


namespace MemToolApp.Converters
{
    /// <summary>
    /// Convert sting values to remove null characters in string
    /// </summary>
    public class NoNullsExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static NoNullsExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Shared single instance, created on first use.
            if (_converter == null) {
                _converter = new NoNullsExtension();
            }
            return _converter;
        }

        /// <summary>
        /// function to remove null characters at the start and end of strings
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>string without leading or trailing null characters</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input yields UnsetValue, so the binding falls back to the target's
            // default.
            Object result = DependencyProperty.UnsetValue;
            if (value is string)
            {
                string original = (string)value;
                // Only leading and trailing NUL characters are removed, e.g. "AB\0\0" becomes
                // "AB"; NULs inside the string are kept.
                result = original.Trim(new char[] { '\0' });
            }

            return result;
        }

        /// <summary>
        /// Passthrough
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Edited text goes back unchanged, with no NUL padding restored.
            return value;
        }
    }
    

    /// <summary>
    /// Convert string values to use resources
    /// </summary>
    public class StringToResxStringExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static StringToResxStringExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Shared single instance, created on first use.
            if (_converter == null) {
                _converter = new StringToResxStringExtension();
            }
            return _converter;
        }

        /// <summary>
        /// function to look up the string in resources
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>resource string</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Object result = DependencyProperty.UnsetValue;
            if (value is string)
            {
                // The bound string is used as a resource key looked up in the current UI culture.
                ResourceManager resMgr = Resx.Main.ResourceManager;
                string original = value as string;
                // GetString returns null for an unknown key, so such an entry shows as blank
                // rather than as the key.
                result = resMgr.GetString(original);
            }

            return result;
        }

        /// <summary>
        /// Passthrough
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Written-back text is passed through unchanged, not reverse-mapped to a key.
            return value;
        }
    }
}
