using System;
using System.Windows;
using System.Globalization;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Convert double value to string (formatted to zero decimal places)
    /// </summary>
    public class ScreenTemperatureExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenTemperatureExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Shared single instance; it must keep no state between bindings.
            if (_converter == null) {
                _converter = new ScreenTemperatureExtension();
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
            Object result = "";
            double temperatureC = GetDouble(value);
            // A missing temperature, NaN, shows as a blank field.
            if (!double.IsNaN(temperatureC))
            {
                // The source is in Celsius and is shown rounded to whole degrees in the user's
                // unit.
                result = AppConfig.Instance.Screen.Temperature.ToString(temperatureC, "#0");
            }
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
            // If the typed text does not give a number, the empty string goes back to the source.
            Object result = "";
            double temperatureC = GetDouble(value);
            if (!double.IsNaN(temperatureC))
            {
                // The typed number is in screen units and ToCelsius converts it back to stored
                // Celsius.
                result = AppConfig.Instance.Screen.Temperature.ToCelsius(temperatureC);
            }
            return result;
        }
    }


    /// <summary>
    /// Convert double value to string with units (formatted to zero decimal places)
    /// </summary>
    public class ScreenTemperatureWithUnitsExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenTemperatureWithUnitsExtension _converter;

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
                _converter = new ScreenTemperatureWithUnitsExtension();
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
            Object result = "";
            double temperatureC = GetDouble(value);
            if (!double.IsNaN(temperatureC))
            {
                // Whole degrees with the unit label; display only.
                result = AppConfig.Instance.Screen.Temperature.ToStringWithUnits(temperatureC, "#0");
            }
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
            // This converter is display only and never writes back.
            return DependencyProperty.UnsetValue;
        }
    }


    /// <summary>
    /// Convert double value to string (formatted to zero decimal places)
    /// </summary>
    public class ScreenDeltaTemperatureExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenDeltaTemperatureExtension _converter;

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
                _converter = new ScreenDeltaTemperatureExtension();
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
            Object result = "";
            double temperatureC = GetDouble(value);
            if (!double.IsNaN(temperatureC))
            {
                // A temperature difference uses DeltaToString so only the scale factor applies,
                // not the absolute offset.
                result = AppConfig.Instance.Screen.Temperature.DeltaToString(temperatureC, "#0");
            }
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
            // NaN, not an empty string, is the fallback so the source always gets a double.
            double result = double.NaN;
            double temperatureC = GetDouble(value);
            if (!double.IsNaN(temperatureC))
            {
                // CelsiusFromDelta is the inverse of DeltaToString; ToCelsius would add an offset
                // to a difference.
                result = AppConfig.Instance.Screen.Temperature.CelsiusFromDelta(temperatureC);
            }
            return result;
        }
    }

    /// <summary>
    /// Convert double value in Celsius to a double value in screen units
    /// </summary>
    public class ScreenTemperatureDblExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenTemperatureDblExtension _converter;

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
                _converter = new ScreenTemperatureDblExtension();
            }
            return _converter;
        }

        /// <summary>
        /// To convert from data value to screen units
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>value in screen units</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is a number, not a string, so controls such as sliders can bind to screen
            // units directly; NaN is not screened out here.
            double temperatureC = GetDouble(value);
            return AppConfig.Instance.Screen.Temperature.FromCelsius(temperatureC);
        }

        /// <summary>
        /// To convert from screen units back to data value
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The name assumes Fahrenheit, but the value is in whatever screen unit is selected.
            double temperatureF = GetDouble(value);
            return AppConfig.Instance.Screen.Temperature.ToCelsius(temperatureF);
        }
    }

    /// <summary>
    /// Convert temperature bucket limit to a labelled string (formatted to zero decimal places)
    /// </summary>
    public class TemperatureBucketExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static TemperatureBucketExtension _converter;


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
                _converter = new TemperatureBucketExtension();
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
            // Bucket limits are whole degrees Celsius.
            int tempDegC = GetInt(value);

            // A limit at or above Int16.MaxValue marks the open top bucket, which is labelled as
            // above a fixed 210 Celsius rather than with the limit itself.
            if (tempDegC >= Int16.MaxValue)
            {
                return "> " + AppConfig.Instance.Screen.Temperature.ToString(210.0, "#0");
            }
            else
            {
                // Every other bucket is labelled by its upper limit, inclusive.
                return "<= " + AppConfig.Instance.Screen.Temperature.ToString(tempDegC, "#0");
            }
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        /// <param name="value">the value to format</param>
        /// <param name="targetType">desitination type for conversion</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">Language culture for conversion</param>
        /// <returns>data value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bucket labels are display only; any write-back throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Convert double value to string (formatted to three decimal places)
    /// </summary>
    public class ScreenTemperatureGradientExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenTemperatureGradientExtension _converter;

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
                _converter = new ScreenTemperatureGradientExtension();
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
            Object result = "";
            double temperatureGradientF_Ft = GetDouble(value);
            if (!double.IsNaN(temperatureGradientF_Ft))
            {
                // Three decimals are shown in the user's gradient unit.
                result = AppConfig.Instance.Screen.TemperatureGradient.ToString(temperatureGradientF_Ft, "#0.000");
            }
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
            // This converter is display only and never writes back.
            return DependencyProperty.UnsetValue;
        }

    }

    /// <summary>
    /// Convert double value to string with units (formatted to three decimal places)
    /// </summary>
    public class ScreenTemperatureGradientWithUnitsExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenTemperatureGradientWithUnitsExtension _converter;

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
                _converter = new ScreenTemperatureGradientWithUnitsExtension();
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
            Object result = "";
            double temperatureGradientF_Ft = GetDouble(value);
            if (!double.IsNaN(temperatureGradientF_Ft))
            {
                // Three decimals with the unit label.
                result = AppConfig.Instance.Screen.TemperatureGradient.ToStringWithUnits(temperatureGradientF_Ft, "#0.000");
            }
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
            // This converter is display only and never writes back.
            return DependencyProperty.UnsetValue;
        }
    }
}
