/*
 * Formats exported values for display through the settings at AppConfig.Instance.Export, with one
 * markup-extension converter for each kind of value. Dates, times and combined date-times are
 * raised to a floor before formatting, and time spans are formatted as time stamps. Pressure and
 * temperature values go through the configured unit objects as plain numbers, as numbers with
 * units or as differences. Each class hands out one shared instance from ProvideValue. Only the
 * plain pressure and temperature converters convert back, turning a typed number into the stored
 * unit; the rest return UnsetValue, so their source is never written.
 */
using System;
using System.Globalization;
using System.Windows.Markup;

namespace MemToolApp.Converters
{
    #region Extension Classes
    /// <summary>
    /// Shows the date part of a DateTime using the export date format.
    /// </summary>
    public class ExportDateExtension : ValueConverterBase
    {
        /// <summary>
        /// Each of the three date converters keeps its own copy of this floor, so changing one
        /// leaves the others as they are.
        /// </summary>
        private static DateTime MinDateTime = new DateTime (2000, 01, 01);  // Minimum date/time to display
        /// <summary>
        /// Created on the first ProvideValue call and reused after that.
        /// </summary>
        private static ExportDateExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportDateExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input is shown as "?" instead of a date.
            string str = "?";
            if (value != null)
            {
                // Unboxing cast: a non-null value that is not a DateTime throws
                // InvalidCastException.
                DateTime dateTime = (DateTime) value;

                // limit display of pre-qualified and invalid dates 
                if (dateTime < MinDateTime)
                {
                    // For example, 15 March 1995 or DateTime.MinValue is shown as 1 January 2000;
                    // any later value passes through unchanged.
                    dateTime = MinDateTime;
                }
                // Null is passed as the second argument, so the configured export formats alone
                // decide the output.
                str = AppConfig.Instance.Export.Formats.ToDateString(dateTime, null);
            }
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Same null handling and date floor as the date converter, but only the time part is
    /// formatted.
    /// </summary>
    public class ExportTimeExtension : ValueConverterBase
    {
        private static DateTime MinDateTime = new DateTime(2000, 01, 01);  // Minimum date/time to display
        private static ExportTimeExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportTimeExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = "?";
            if (value != null)
            {
                DateTime dateTime = (DateTime)value;

                // limit display of pre-qualified and invalid dates 
                if (dateTime < MinDateTime)
                {
                    dateTime = MinDateTime;
                }
                str = AppConfig.Instance.Export.Formats.ToTimeString(dateTime, null);
            }
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }


    /// <summary>
    /// Same as the two converters above, but formats date and time together through
    /// ToDateTimeString.
    /// </summary>
    public class ExportDateTimeExtension : ValueConverterBase
    {
        private static DateTime MinDateTime = new DateTime(2000, 01, 01);  // Minimum date/time to display
        private static ExportDateTimeExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportDateTimeExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = "?";
            if (value != null)
            {
                DateTime dateTime = (DateTime)value;

                // limit display of pre-qualified and invalid dates 
                if (dateTime < MinDateTime)
                {
                    dateTime = MinDateTime;
                }
                str = AppConfig.Instance.Export.Formats.ToDateTimeString(dateTime, null);
            }
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Formats a TimeSpan; unlike the date converters it applies no lower limit, and a null value
    /// shows "?".
    /// </summary>
    public class ExportTimeStampExtension : ValueConverterBase
    {
        private static ExportTimeStampExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportTimeStampExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = "?";
            if (value != null)
            {
                // A non-null value that is not a TimeSpan throws InvalidCastException here.
                TimeSpan ts = (TimeSpan)value;
                str = AppConfig.Instance.Export.Formats.ToTimeStampString(ts, null);
            }
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ExportPressureExtension : ValueConverterBase
    {
        private static ExportPressureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportPressureExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The number from GetDouble is passed to the configured pressure unit together with
            // the "#0.0" pattern.
            double pressure = GetDouble(value);
            string str = AppConfig.Instance.Export.Pressure.ToString(pressure, "#0.0");
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double num = GetDouble(value);
            // Reverses the display conversion: the typed number goes through ToPSIA, so the source
            // receives that result rather than the number as typed.
            return AppConfig.Instance.Export.Pressure.ToPSIA(num);
        }
    }

    public class ExportPressureWithUnitsExtension : ValueConverterBase
    {
        private static ExportPressureWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportPressureWithUnitsExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double pressure = GetDouble(value);
            // Uses the "#0.00" pattern, one more decimal than the plain pressure converter, and
            // returns text with units.
            string str = AppConfig.Instance.Export.Pressure.ToStringWithUnits(pressure, "#0.00");
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ExportDeltaPressureExtension : ValueConverterBase
    {
        private static ExportDeltaPressureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportDeltaPressureExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double num = GetDouble(value);
            // Pressure differences go through DeltaToString instead of ToString, which keeps them
            // apart from absolute readings; the pattern matches the plain converter.
            return AppConfig.Instance.Export.Pressure.DeltaToString(num, "#0.0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ExportTemperatureExtension : ValueConverterBase
    {
        private static ExportTemperatureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportTemperatureExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The source value is treated as Celsius and shown in the configured unit with the
            // "#0" pattern.
            double celsius = GetDouble(value);
            string str = AppConfig.Instance.Export.Temperature.ToString(celsius, "#0");
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double num = GetDouble(value);
            // Turns a number typed in the display unit back into Celsius, the unit that Convert
            // expects from the source.
            return AppConfig.Instance.Export.Temperature.ToCelsius(num);
        }
    }

    public class ExportTemperatureWithUnitsExtension : ValueConverterBase
    {
        private static ExportTemperatureWithUnitsExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportTemperatureWithUnitsExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double celsius = GetDouble(value);
            // Same Celsius input and pattern as the plain temperature converter, but the result
            // comes from ToStringWithUnits.
            string str = AppConfig.Instance.Export.Temperature.ToStringWithUnits(celsius, "#0");
            return str;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    public class ExportDeltaTemperatureExtension : ValueConverterBase
    {
        private static ExportDeltaTemperatureExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
            {
                _converter = new ExportDeltaTemperatureExtension();
            }
            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double num = GetDouble(value);
            // Temperature differences go through DeltaToString, separately from absolute readings,
            // with the same "#0" pattern.
            return AppConfig.Instance.Export.Temperature.DeltaToString(num, "#0");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A formatted difference has no way back, so the bound source is left unchanged.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }

    #endregion
}
