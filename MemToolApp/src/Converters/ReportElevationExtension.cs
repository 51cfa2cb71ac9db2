/*
 * Formats elevations stored in meters for reports, using the elevation unit from AppConfig. There
 * are three variants: whole numbers, up to two decimals, and whole numbers followed by the unit.
 * Each hands XAML its own shared static instance from ProvideValue. Only the two plain variants
 * write typed values back, converted through ToMeters.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Rounds to whole report units with the "#0" pattern; for example, 12.6 formats as 13 under
    /// .NET custom formatting.
    /// </summary>
    public class ReportElevationExtension : ValueConverterBase
    {
        private static ReportElevationExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportElevationExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Set again unconditionally below, so callers never receive Binding.DoNothing from
            // this method.
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            result = AppConfig.Instance.Report.Elevation.ToString(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            // Converts the typed number from the report unit back to meters before it reaches the
            // source.
            return AppConfig.Instance.Report.Elevation.ToMeters(d);
        }
    }

    public class ReportElevationDecimalExtension : ValueConverterBase
    {
        private static ReportElevationDecimalExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportElevationDecimalExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // Up to two decimal places: "#0.##" turns 7.005 into 7.01 or 7 depending on double
            // rounding, and 7.10 into 7.1.
            result = AppConfig.Instance.Report.Elevation.ToString(meters, "#0.##");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            return AppConfig.Instance.Report.Elevation.ToMeters(d);
        }
    }

    /// <summary>
    /// Includes the unit text; ConvertBack yields DependencyProperty.UnsetValue, so the binding
    /// writes nothing back.
    /// </summary>
    public class ReportElevationWithUnitsExtension : ValueConverterBase
    {
        private static ReportElevationWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportElevationWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            result = AppConfig.Instance.Report.Elevation.ToStringWithUnits(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
