/*
 * Formats temperatures stored in degrees Celsius for reports through the temperature and
 * temperature-gradient units in AppConfig. ReportTemperatureExtension shows whole numbers and
 * converts edited text back with ToCelsius. The labelled, delta and gradient converters are
 * display-only and return DependencyProperty.UnsetValue from ConvertBack. Gradients use three
 * decimals and show an empty string for NaN. Each class supplies one shared static instance
 * through ProvideValue.
 */
using System;
using System.Globalization;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Whole degrees: "#0" rounds away the fraction, so 21.5 shows as 22 under .NET formatting.
    /// </summary>
    public class ReportTemperatureExtension : ValueConverterBase
    {
        private static ReportTemperatureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportTemperatureExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound number is taken as Celsius, which the Temperature unit object turns into
            // the report unit.
            double c = GetDouble(value);
            return AppConfig.Instance.Report.Temperature.ToString(c, "#0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = GetDouble(value);
            // The inverse step: text typed in the report unit becomes Celsius again for the
            // source.
            return AppConfig.Instance.Report.Temperature.ToCelsius(d);
        }
    }

    /// <summary>
    /// Whole degrees followed by the unit label; no conversion back is offered.
    /// </summary>
    public class ReportTemperatureWithUnitsExtension : ValueConverterBase
    {
        private static ReportTemperatureWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportTemperatureWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = System.Windows.Data.Binding.DoNothing;
            double c = GetDouble(value);
            result = AppConfig.Instance.Report.Temperature.ToStringWithUnits(c, "#0");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Uses DeltaToString, so the value is formatted as a temperature difference rather than an
    /// absolute temperature.
    /// </summary>
    public class ReportDeltaTemperatureExtension : ValueConverterBase
    {
        private static ReportDeltaTemperatureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDeltaTemperatureExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double c = GetDouble(value);
            return AppConfig.Instance.Report.Temperature.DeltaToString(c, "#0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ReportTemperatureGradientExtension : ValueConverterBase
    {
        private static ReportTemperatureGradientExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportTemperatureGradientExtension();
            }

            return _converter;
        }

        /// <summary>
        /// Reads the value as a Celsius-based gradient for the TemperatureGradient unit object.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double c = GetDouble(value);

            // NaN stands for a missing gradient and renders as an empty string instead of a
            // number.
            if (double.IsNaN(c)) {
                return "";
            }

            // "#0.000" gives three decimals, so 0.0182 shows as 0.018 and 1 as 1.000.
            return AppConfig.Instance.Report.TemperatureGradient.ToString(c, "#0.000");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Labelled twin of ReportTemperatureGradientExtension with the same NaN rule and three-decimal
    /// pattern.
    /// </summary>
    public class ReportTemperatureGradientWithUnitsExtension : ValueConverterBase
    {
        private static ReportTemperatureGradientWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportTemperatureGradientWithUnitsExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = System.Windows.Data.Binding.DoNothing;
            double c = GetDouble(value);

            // Returns before formatting, so NaN yields "" rather than the Binding.DoNothing
            // placeholder.
            if (double.IsNaN(c)) {
                return "";
            }

            result = AppConfig.Instance.Report.TemperatureGradient.ToStringWithUnits(c, "#0.000");

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
