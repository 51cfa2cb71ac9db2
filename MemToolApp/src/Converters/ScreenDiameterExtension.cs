/*
 * Three WPF markup-extension converters format a screen diameter stored in meters through the unit
 * settings at AppConfig.Instance.Screen.Diameter. Each ProvideValue lazily creates one static
 * instance, so every XAML use of a given converter shares it. Convert reads the bound value with
 * GetDouble and formats it in the configured unit. The two editable converters reverse this with
 * ToMeters in ConvertBack. They keep no unit state and read the config on every call, so a unit
 * change applies at the next conversion.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Shows a diameter stored in meters as a whole number in the screen diameter unit; ConvertBack
    /// turns text back into meters.
    /// </summary>
    public class ScreenDiameterExtension : ValueConverterBase
    {
        /// <summary>
        /// Created on the first ProvideValue call and then reused for every binding.
        /// </summary>
        private static ScreenDiameterExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDiameterExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Overwritten below, so DoNothing is never returned.
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // "#0" rounds to a whole number, so 215.9 in the chosen unit shows as 216.
            result = AppConfig.Instance.Screen.Diameter.ToString(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The typed number is in the screen unit, and ToMeters turns it back into meters for
            // the source.
            double d = GetDouble(value);
            return AppConfig.Instance.Screen.Diameter.ToMeters(d);
        }
    }

    /// <summary>
    /// Up to two optional decimals: 0.2159 shown in the chosen unit rounds to two places.
    /// </summary>
    public class ScreenDiameterDecimalExtension : ValueConverterBase
    {
        private static ScreenDiameterDecimalExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDiameterDecimalExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // "#0.##" drops trailing zeros, so 8.50 shows as 8.5 and 8.00 as 8.
            result = AppConfig.Instance.Screen.Diameter.ToString(meters, "#0.##");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            return AppConfig.Instance.Screen.Diameter.ToMeters(d);
        }
    }

    /// <summary>
    /// Display only: the text carries a unit suffix, so ConvertBack returns UnsetValue.
    /// </summary>
    public class ScreenDiameterWithUnitsExtension : ValueConverterBase
    {
        private static ScreenDiameterWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDiameterWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // Rounds to a whole number as in ScreenDiameterExtension, with the unit text added by
            // ToStringWithUnits.
            result = AppConfig.Instance.Screen.Diameter.ToStringWithUnits(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With UnsetValue, WPF leaves the source property unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
