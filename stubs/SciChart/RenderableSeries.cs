// Stand-in for SciChart's line series (a commercial WPF chart library no registry serves). A series draws
// nothing: it keeps its data series and axis ids, and a hit test maps a point on the surface through the X
// axis's visible range to the nearest point of its data.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
    }

    public struct HitTestInfo
    {
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
    }

    public abstract class BaseRenderableSeries : ContentControl, IRenderableSeries
    {
        /// <summary>Settable and bindable, unlike UIElement.IsVisible, which it hides.</summary>
        public static readonly new DependencyProperty IsVisibleProperty = DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(true));

        protected BaseRenderableSeries()
        {
            XAxisId = AxisBase.DefaultAxisId;
            YAxisId = AxisBase.DefaultAxisId;
        }

        public IDataSeries DataSeries { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }

        public new bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// The X value under a point given in the surface's coordinates, with the Y value of the data point
        /// nearest to it; both null where the surface, the X axis, its visible range or the data are missing.
        /// </summary>
        public HitTestInfo HitTest(Point rawPoint, bool interpolate)
        {
            SciChartSurface surface = Parent as SciChartSurface;
            IDataValues data = DataSeries as IDataValues;
            AxisBase xAxis = surface == null ? null : surface.XAxes.OfType<AxisBase>().FirstOrDefault(a => a.Id == XAxisId);
            if (xAxis == null || data == null || surface.ActualWidth <= 0)
                return new HitTestInfo();
            IComparable x = xAxis.ValueAt(rawPoint.X / surface.ActualWidth);
            int index = x == null ? -1 : data.FindIndex(x, SearchMode.Nearest);
            return index < 0 ? new HitTestInfo() : new HitTestInfo { XValue = x, YValue = data.YAt(index) };
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }
}
