// Stand-in for SciChart's data ranges (a commercial WPF chart library no registry serves): ranges are classes
// whose Min and Max the caller may change in place.
using System;
using System.Globalization;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; }
        IComparable Max { get; }
    }

    public class DoubleRange : IRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            SetMinMax(min, max);
        }

        public double Min { get; set; }
        public double Max { get; set; }

        IComparable IRange.Min { get { return Min; } }
        IComparable IRange.Max { get { return Max; } }

        public void SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    public class TimeSpanRange : IRange
    {
        public TimeSpanRange()
        {
        }

        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            Min = min;
            Max = max;
        }

        public TimeSpan Min { get; set; }
        public TimeSpan Max { get; set; }

        public bool IsDefined { get { return Min <= Max; } }

        IComparable IRange.Min { get { return Min; } }
        IComparable IRange.Max { get { return Max; } }
    }

    public enum SearchMode
    {
        Nearest
    }

    /// <summary>Axis and data values on one number line: a TimeSpan counts in ticks.</summary>
    internal static class Numbers
    {
        internal static double ToDouble(IComparable value)
        {
            return value is TimeSpan ? ((TimeSpan)value).Ticks : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
