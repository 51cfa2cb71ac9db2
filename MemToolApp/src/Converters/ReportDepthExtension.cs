/*
 * Converts depths stored in meters into text in the report depth unit taken from AppConfig, in
 * three forms: whole numbers, up to two decimals, and whole numbers with a unit label. Each class
 * keeps one static instance that its ProvideValue hands to XAML. The first two read edited text
 * back through GetDouble and ToMeters, so two-way bindings store meters again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// "#0" is the .NET custom numeric pattern for at least one integer digit and no decimals; it
    /// is passed to the depth unit object together with the meter value.
    /// </summary>
    public class ReportDepthExtension : ValueConverterBase
    {
        private static ReportDepthExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDepthExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Replaced unconditionally two lines down, so this Binding.DoNothing never reaches the
            // caller.
            object result = Binding.DoNothing;

            // GetDouble is inherited from ValueConverterBase, and its result is treated as meters.
            double meters = GetDouble(value);
            result = AppConfig.Instance.Report.Depth.ToString(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            // Reverses the unit conversion, so the bound source receives meters whatever unit the
            // report is set to.
            return AppConfig.Instance.Report.Depth.ToMeters(d);
        }
    }

    /// <summary>
    /// Shows a depth stored in meters with up to two decimals in the report depth unit.
    /// </summary>
    public class ReportDepthDecimalExtension : ValueConverterBase
    {
        private static ReportDepthDecimalExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDepthDecimalExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // Under .NET custom formatting, "#0.##" renders 3.456 as 3.46 and 3.50 as 3.5, always
            // keeping the ones digit.
            result = AppConfig.Instance.Report.Depth.ToString(meters, "#0.##");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            return AppConfig.Instance.Report.Depth.ToMeters(d);
        }
    }

    /// <summary>
    /// Adds the unit label; its ConvertBack returns DependencyProperty.UnsetValue, which the
    /// binding engine treats as no value, leaving the source as it was.
    /// </summary>
    public class ReportDepthWithUnitsExtension : ValueConverterBase
    {
        private static ReportDepthWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDepthWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            result = AppConfig.Instance.Report.Depth.ToStringWithUnits(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
