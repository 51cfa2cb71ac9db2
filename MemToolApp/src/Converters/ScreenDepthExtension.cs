/*
 * Converts depths stored in meters into the screen depth unit configured in AppConfig. Two
 * converters produce text, either a whole number or a whole number with the unit label.
 * ScreenDepthMetersToUnitsExtension returns a double in screen units for controls that need a
 * number, and converts it back to meters. Each class keeps a single static instance that
 * ProvideValue gives to XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Whole screen units via "#0"; edited text returns to the source as meters through ToMeters.
    /// </summary>
    public class ScreenDepthExtension : ValueConverterBase
    {
        private static ScreenDepthExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDepthExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Overwritten by the ToString result just below, so this value is never returned.
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            result = AppConfig.Instance.Screen.Depth.ToString(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            // Converts from the screen unit back to meters so the source stays in meters.
            return AppConfig.Instance.Screen.Depth.ToMeters(d);
        }
    }

    public class ScreenDepthWithUnitsExtension : ValueConverterBase
    {
        private static ScreenDepthWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDepthWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // Adds the unit label; ConvertBack returns DependencyProperty.UnsetValue, so the
            // source is left unchanged.
            result = AppConfig.Instance.Screen.Depth.ToStringWithUnits(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Numeric counterpart of the text converters: the target receives a double in screen units
    /// instead of a formatted string.
    /// </summary>
    public class ScreenDepthMetersToUnitsExtension : ValueConverterBase
    {
        private static ScreenDepthMetersToUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ScreenDepthMetersToUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs a boxed double; an int or float source throws InvalidCastException,
            // and null throws NullReferenceException.
            double m = (double)value;
            double d = AppConfig.Instance.Screen.Depth.FromMeters(m);
            return d;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target must also send back a boxed double, which ToMeters turns into meters for
            // the source.
            double d = (double)value;
            double m = AppConfig.Instance.Screen.Depth.ToMeters(d);
            return m;
        }
    }
}
