/*
 * Formats pressures for reports from values stored in psia, using the pressure and
 * pressure-gradient units configured in AppConfig. The plain converters differ in decimals: one
 * for ReportPressureExtension and none for ReportPressure0Extension. Both turn edited text back
 * into psia with ToPSIA. The labelled, delta and gradient converters are display-only and return
 * DependencyProperty.UnsetValue from ConvertBack. The two gradient converters show an empty string
 * for NaN instead of calling the unit object. Every class hands XAML one static instance through
 * ProvideValue.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    /// <summary>
    /// One decimal place: "#0.0" formats 14.696 as 14.7 and 100 as 100.0.
    /// </summary>
    public class ReportPressureExtension : ValueConverterBase
    {
        private static ReportPressureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportPressureExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double psia = GetDouble(value);
            // The bound value is read as psia and handed to the pressure unit object along with
            // the pattern.
            return AppConfig.Instance.Report.Pressure.ToString(psia, "#0.0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            // Converts text typed in the report pressure unit back to psia for the source.
            return AppConfig.Instance.Report.Pressure.ToPSIA(d);
        }
    }

    /// <summary>
    /// Same conversion with "#0", which shows whole numbers only; for example, 14.696 becomes 15.
    /// </summary>
    public class ReportPressure0Extension : ValueConverterBase
    {
        private static ReportPressure0Extension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportPressure0Extension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double psia = GetDouble(value);
            return AppConfig.Instance.Report.Pressure.ToString(psia, "#0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            return AppConfig.Instance.Report.Pressure.ToPSIA(d);
        }
    }

    /// <summary>
    /// Two decimals with the unit label: "#0.00" keeps trailing zeros, so 3 formats as 3.00.
    /// </summary>
    public class ReportPressureWithUnitsExtension : ValueConverterBase
    {
        private static ReportPressureWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportPressureWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always replaced after GetDouble returns, so this placeholder is never the result.
            object result = System.Windows.Data.Binding.DoNothing;
            double psia = GetDouble(value);
            result = AppConfig.Instance.Report.Pressure.ToStringWithUnits(psia, "#0.00");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Goes through DeltaToString rather than ToString, so the value is handled as a pressure
    /// difference rather than an absolute reading.
    /// </summary>
    public class ReportDeltaPressureExtension : ValueConverterBase
    {
        private static ReportDeltaPressureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDeltaPressureExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double psia = GetDouble(value);
            return AppConfig.Instance.Report.Pressure.DeltaToString(psia, "#0.0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ReportPressureGradientExtension : ValueConverterBase
    {
        private static ReportPressureGradientExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportPressureGradientExtension();
            }

            return _converter;
        }

        /// <summary>
        /// The value is taken as a gradient in psi-based units and passed to the PressureGradient
        /// unit object, not the Pressure one.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double psi = GetDouble(value);

            // NaN marks a gradient with no value; it is shown as an empty cell rather than being
            // formatted.
            if (double.IsNaN(psi)) {
                return "";
            }

            // Four decimals, because gradients are small numbers; "#0.0000" formats 0.4331 as
            // 0.4331 and 0.5 as 0.5000.
            return AppConfig.Instance.Report.PressureGradient.ToString(psi, "#0.0000");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Same NaN handling and four-decimal pattern as ReportPressureGradientExtension, with the unit
    /// text added.
    /// </summary>
    public class ReportPressureGradientWithUnitsExtension : ValueConverterBase
    {
        private static ReportPressureGradientWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportPressureGradientWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = System.Windows.Data.Binding.DoNothing;
            double psi = GetDouble(value);

            // Checked before formatting, so NaN returns "" even though result was initialized to
            // Binding.DoNothing.
            if (double.IsNaN(psi)) {
                return "";
            }

            result = AppConfig.Instance.Report.PressureGradient.ToStringWithUnits(psi, "#0.0000");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
