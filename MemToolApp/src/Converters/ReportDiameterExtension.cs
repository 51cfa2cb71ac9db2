/*
 * Renders diameters held in meters as text in the report diameter unit configured in AppConfig.
 * The three converters differ only in format: a whole number, up to two decimals, or a whole
 * number with the unit label. Each exposes a single static instance through ProvideValue. Only the
 * two unlabelled forms convert edited text back to meters.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Whole-unit form: "#0" keeps no decimals and at least one integer digit.
    /// </summary>
    public class ReportDiameterExtension : ValueConverterBase
    {
        private static ReportDiameterExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDiameterExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Overwritten on the next assignment, so this placeholder is never returned.
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            result = AppConfig.Instance.Report.Diameter.ToString(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            // Parses the edited value through GetDouble and converts from the report unit back to
            // meters for the bound source.
            return AppConfig.Instance.Report.Diameter.ToMeters(d);
        }
    }

    public class ReportDiameterDecimalExtension : ValueConverterBase
    {
        private static ReportDiameterDecimalExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDiameterDecimalExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            // "#0.##" shows at most two decimals with trailing zeros dropped; for example, 0.125
            // becomes 0.13 and 2.0 becomes 2.
            result = AppConfig.Instance.Report.Diameter.ToString(meters, "#0.##");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            return AppConfig.Instance.Report.Diameter.ToMeters(d);
        }
    }

    /// <summary>
    /// Labelled form for display only: ConvertBack returns DependencyProperty.UnsetValue, so a
    /// two-way binding leaves the meter value untouched.
    /// </summary>
    public class ReportDiameterWithUnitsExtension : ValueConverterBase
    {
        private static ReportDiameterWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDiameterWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = Binding.DoNothing;

            double meters = GetDouble(value);
            result = AppConfig.Instance.Report.Diameter.ToStringWithUnits(meters, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

}
