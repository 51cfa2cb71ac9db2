// Stand-in for SciChart's axes and label providers (a commercial WPF chart library no registry serves). An
// axis draws nothing: it keeps its id and visible range, and its maximum range is the extent of the data of
// the series on its surface that name it.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// Axes draw nothing here. GetMaximumRange looks at the parent SciChartSurface: it checks the
    /// series X axis ids if this axis is one of the surface's X axes, and the Y axis ids otherwise.
    /// It takes the extent of the non-NaN values of each series whose id matches this axis's Id,
    /// and gives 0..0 when there are none. ValueAt and NewRange work through doubles, with a
    /// TimeSpan counted in ticks. CloneAxis copies only Id and VisibleRange. TimeSpanLabelProvider
    /// gives a value's plain string in the current culture.
    /// </summary>
    public enum AxisAlignment
    {
        Left,
        Right
    }

    public interface IAxisCore
    {
    }

    public interface IAxis : IAxisCore
    {
        ILabelProvider LabelProvider { get; set; }
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    public abstract class AxisBase : ContentControl, IAxis
    {
        /// <summary>The id of an axis, series or annotation that names none.</summary>
        internal const string DefaultAxisId = "DefaultAxisId";

        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(AxisBase));

        protected AxisBase()
        {
            Id = DefaultAxisId;
        }

        public string Id { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public object AxisTitle { get; set; }
        public ILabelProvider LabelProvider { get; set; }

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        /// <summary>The extent of the data on this axis; 0..0 while there is none.</summary>
        public IRange GetMaximumRange()
        {
            double min = double.MaxValue, max = double.MinValue;
            SciChartSurface surface = Parent as SciChartSurface;
            if (surface != null)
            {
                bool isXAxis = surface.XAxes.Contains(this);
                foreach (BaseRenderableSeries series in surface.RenderableSeries.OfType<BaseRenderableSeries>())
                {
                    IDataValues data = series.DataSeries as IDataValues;
                    if (data == null || (isXAxis ? series.XAxisId : series.YAxisId) != Id)
                        continue;
                    foreach (double value in data.Values(isXAxis).Where(v => !double.IsNaN(v)))
                    {
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }
            }
            return min > max ? NewRange(0, 0) : NewRange(min, max);
        }

        /// <summary>The value at a fraction (0 at Min, 1 at Max) of the visible range, or null without one.</summary>
        internal IComparable ValueAt(double fraction)
        {
            if (VisibleRange == null)
                return null;
            double min = Numbers.ToDouble(VisibleRange.Min);
            return FromDouble(min + fraction * (Numbers.ToDouble(VisibleRange.Max) - min));
        }

        internal AxisBase CloneAxis()
        {
            AxisBase clone = (AxisBase)Activator.CreateInstance(GetType());
            clone.Id = Id;
            clone.VisibleRange = VisibleRange;
            return clone;
        }

        internal abstract IComparable FromDouble(double value);

        internal abstract IRange NewRange(double min, double max);
    }

    public class NumericAxis : AxisBase
    {
        internal override IComparable FromDouble(double value)
        {
            return value;
        }

        internal override IRange NewRange(double min, double max)
        {
            return new DoubleRange(min, max);
        }
    }

    public class TimeSpanAxis : AxisBase
    {
        internal override IComparable FromDouble(double value)
        {
            return TimeSpan.FromTicks((long)value);
        }

        internal override IRange NewRange(double min, double max)
        {
            return new TimeSpanRange(TimeSpan.FromTicks((long)min), TimeSpan.FromTicks((long)max));
        }
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);
        string FormatCursorLabel(IComparable dataValue);
    }

    public class TimeSpanLabelProvider : ILabelProvider
    {
        public virtual void Init(IAxisCore parentAxis)
        {
        }

        public virtual void OnBeginAxisDraw()
        {
        }

        public virtual string FormatLabel(IComparable dataValue)
        {
            return Convert.ToString(dataValue, CultureInfo.CurrentCulture);
        }

        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
