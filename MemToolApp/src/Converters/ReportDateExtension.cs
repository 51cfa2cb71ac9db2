/*
 * Formats a bound DateTime as a date string using the report format settings held by AppConfig,
 * and shows "?" when the bound value is null. ProvideValue gives XAML a single shared instance.
 * ConvertBack returns DependencyProperty.UnsetValue, so a two-way binding leaves its source
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows;

namespace MemToolApp.Converters
{
    public class ReportDateExtension : ValueConverterBase
    {
        private static DateTime MinDateTime = new DateTime(2000,1,1);

        private static ReportDateExtension _converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null) {
                _converter = new ReportDateExtension();
            }

            return _converter;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "?";

            if (value != null) {
                // A non-null value that is not a boxed DateTime throws InvalidCastException here.
                // The date reaches ToDateString unchanged, with no lower bound applied.
                DateTime dt = (DateTime)value;
                result = AppConfig.Instance.Report.Formats.ToDateString(dt);
            }

            return result;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
