using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;


namespace MemToolApp.Converters
{
    /// <summary>
    /// Convert double value to string (formatted to zero decimal places)
    /// </summary>
    public class ScreenElevationExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenElevationExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The instance is created on first use and shared by every XAML reference to this
            // converter, so it must hold no per-binding state.
            if (_converter == null)
            {
                _converter = new ScreenElevationExtension();
            }
            return _converter;
        }

        /// <summary>
        /// To convert from data value to string
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>string in desired format</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DoNothing is only an initial value; it is always replaced before return, so a
            // non-numeric value is not screened out here.
            Object result = Binding.DoNothing;
            // The bound value is taken to be in feet, the stored unit, and the screen setting
            // decides the unit shown.
            double elevationFt = GetDouble(value);
            // "#0" rounds to whole units, so fractional elevation is lost on display and an edit
            // round trip can change the stored value.
            result = AppConfig.Instance.Screen.Elevation.ToString(elevationFt, "#0");
            return result;
        }

        /// <summary>
        /// To convert from string back to data value
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Despite its name, this holds the number as typed in screen units; ToMeters turns it
            // back into the stored unit.
            double meters = GetDouble(value);
            return AppConfig.Instance.Screen.Elevation.ToMeters(meters);
        }
    }


    /// <summary>
    /// Convert double value to string (formatted to up to two decimal places)
    /// </summary>
    public class ScreenElevationDecimalExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenElevationDecimalExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Shared single instance, as for the whole-number elevation converter.
            if (_converter == null)
            {
                _converter = new ScreenElevationDecimalExtension();
            }
            return _converter;
        }

        /// <summary>
        /// To convert from data value to string
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>string in desired format</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Object result = Binding.DoNothing;
            double elevationFt = GetDouble(value);
            // "#0.##" shows up to two decimals and drops trailing zeros, e.g. 12.50 shows as
            // "12.5" and 12.00 as "12".
            result = AppConfig.Instance.Screen.Elevation.ToString(elevationFt, "#0.##");
            return result;
        }

        /// <summary>
        /// To convert from string back to data value
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The typed number is in screen units and ToMeters converts it back, as in the
            // whole-number converter.
            double meters = GetDouble(value);
            return AppConfig.Instance.Screen.Elevation.ToMeters(meters);
        }
    }


    /// <summary>
    /// Convert double value to string with units (formatted to zero decimal places)
    /// </summary>
    public class ScreenElevationWithUnitsExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenElevationWithUnitsExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Shared single instance, created on first use.
            if (_converter == null)
            {
                _converter = new ScreenElevationWithUnitsExtension();
            }
            return _converter;
        }

        /// <summary>
        /// To convert from data value to string
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>string in desired format</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Object result = Binding.DoNothing;
            double elevationFt = GetDouble(value);
            // Same rounding as the plain converter, with the unit label appended, so this is
            // display only.
            result = AppConfig.Instance.Screen.Elevation.ToStringWithUnits(elevationFt, "#0");
            return result;
        }

        /// <summary>
        /// To convert from string back to data value
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells WPF the conversion failed, so a labelled field cannot write back to
            // the source.
            return DependencyProperty.UnsetValue;
        }
    }

}
