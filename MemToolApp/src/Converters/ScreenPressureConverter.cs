using System;
using System.Windows;
using System.Globalization;


namespace MemToolApp.Converters
{
    /// <summary>
    /// Convert double value to string (formatted to one decimal place)
    /// </summary>
    public class ScreenPressureExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenPressureExtension _converter;

        /// <summary>
        /// Function to return an instance of this converter for XAML bindings in the application
        /// This method is called for each XAML reference to this class for each instance
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Shared single instance; with no per-binding state, one object can serve every
            // binding.
            if (_converter == null) {
                _converter = new ScreenPressureExtension();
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
            // An empty string is the fallback, so NaN shows as a blank field rather than "NaN".
            Object result = "";
            double pressurePSIA = GetDouble(value);
            // NaN marks a missing reading and is left blank instead of being passed to the unit
            // conversion.
            if (!double.IsNaN(pressurePSIA))
            {
                // The source is in PSIA and "#0.0" shows one decimal in the user's pressure unit.
                result = AppConfig.Instance.Screen.Pressure.ToString(pressurePSIA, "#0.0");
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
            // If the typed text does not give a number, the empty string goes back to a numeric
            // source and binding validation handles the mismatch.
            Object result = "";
            double pressureFormatted = GetDouble(value);
            if (!double.IsNaN(pressureFormatted))
            {
                // The typed value is in screen units and ToPSIA converts it to the stored absolute
                // pressure.
                result = AppConfig.Instance.Screen.Pressure.ToPSIA(pressureFormatted);
            }
            return result;
        }
    }


    /// <summary>
    /// Convert double value to string (formatted to zero decimal places)
    /// </summary>
    public class ScreenPressure0Extension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenPressure0Extension _converter;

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
                _converter = new ScreenPressure0Extension();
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
            double pressurePSIA = GetDouble(value);
            if (!double.IsNaN(pressurePSIA))
            {
                // Same as ScreenPressureExtension but "#0" rounds to whole units, so a round trip
                // can drop decimals.
                result = AppConfig.Instance.Screen.Pressure.ToString(pressurePSIA, "#0");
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
            // An empty string goes back on a non-numeric entry, as in the one-decimal converter.
            Object result = "";
            double pressurePSIA = GetDouble(value);
            if (!double.IsNaN(pressurePSIA)) {
                // Despite the variable name, the value is in screen units until ToPSIA converts
                // it.
                result = AppConfig.Instance.Screen.Pressure.ToPSIA(pressurePSIA);
            }
            return result;
        }
    }

    /// <summary>
    /// Convert double value to string with units (formatted to two decimal places)
    /// </summary>
    public class ScreenPressureWithUnitsExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenPressureWithUnitsExtension _converter;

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
                _converter = new ScreenPressureWithUnitsExtension();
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
            double pressurePSIA = GetDouble(value);
            if (!double.IsNaN(pressurePSIA))
            {
                // "#0.00" always shows two decimals, e.g. 14.7 shows as "14.70", followed by the
                // unit label.
                result = AppConfig.Instance.Screen.Pressure.ToStringWithUnits(pressurePSIA, "#0.00");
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
            // A labelled string cannot be parsed back, so write-back is refused.
            return DependencyProperty.UnsetValue;
        }
    }


    /// <summary>
    /// Convert double value to string (formatted to one decimal place)
    /// </summary>
    public class ScreenDeltaPressureExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenDeltaPressureExtension _converter;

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
                _converter = new ScreenDeltaPressureExtension();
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
            double pressurePSIA = GetDouble(value);
            if (!double.IsNaN(pressurePSIA))
            {
                // A difference is converted with DeltaToString, not ToString, because a pressure
                // difference must not take the absolute offset the plain conversion may apply.
                result = AppConfig.Instance.Screen.Pressure.DeltaToString(pressurePSIA, "#0.0");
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
            // This converter returns NaN rather than an empty string on bad input, so the source
            // gets a double either way.
            double result = double.NaN;
            double pressureFormatted = GetDouble(value);
            if (!double.IsNaN(pressureFormatted))
            {
                // PSIFromDelta is the inverse of DeltaToString; ToPSIA would give a wrong
                // difference here.
                result = AppConfig.Instance.Screen.Pressure.PSIFromDelta(pressureFormatted);
            }
            return result;
        }
    }


    /// <summary>
    /// Convert double value to string (formatted to four decimal places)
    /// </summary>
    public class ScreenPressureGradientExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenPressureGradientExtension _converter;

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
                _converter = new ScreenPressureGradientExtension();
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
            double pressureGradientPSIA_Ft = GetDouble(value);
            if (!double.IsNaN(pressureGradientPSIA_Ft))
            {
                // The source is in PSIA per foot; four decimals keep small gradients from rounding
                // to zero.
                result = AppConfig.Instance.Screen.PressureGradient.ToString(pressureGradientPSIA_Ft, "#0.0000");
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
    /// Convert double value to string with units (formatted to four decimal places)
    /// </summary>
    public class ScreenPressureGradientWithUnitsExtension : ValueConverterBase
    {
        // Static Instance object to return for each markup instance
        static ScreenPressureGradientWithUnitsExtension _converter;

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
                _converter = new ScreenPressureGradientWithUnitsExtension();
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
            double pressureGradientPSIA_Ft = GetDouble(value);
            if (!double.IsNaN(pressureGradientPSIA_Ft))
            {
                // Four decimals, as in the plain gradient converter, plus the unit label.
                result = AppConfig.Instance.Screen.PressureGradient.ToStringWithUnits(pressureGradientPSIA_Ft, "#0.0000");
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
