// Stand-in for SciChart's chart modifiers (a commercial WPF chart library no registry serves): the mouse
// zoom, pan, rollover and cursor behaviours of a drawn chart. These keep what is set on them and do nothing.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;
using SciChart.Charting.Model.ChartData;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Core.Utility.Mouse
{
    public class ModifierMouseArgs : EventArgs
    {
        /// <summary>True on the chart that the mouse acts on, false on charts linked to it.</summary>
        public bool IsMaster { get; set; }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public interface IChartModifier
    {
    }

    public abstract class ChartModifierBase : ContentControl, IChartModifier, INotifyPropertyChanged
    {
#pragma warning disable CS0067 // raised by the mouse on a drawn chart, which this stand-in is not
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore CS0067

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }
    }

    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers = new ObservableCollection<IChartModifier>();
        }

        public ObservableCollection<IChartModifier> ChildModifiers { get; private set; }
    }

    public class RubberBandXyZoomModifier : ChartModifierBase
    {
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
    }

    public class CursorModifier : ChartModifierBase
    {
    }

    public class XAxisDragModifier : ChartModifierBase
    {
        public string AxisId { get; set; }
    }

    public class YAxisDragModifier : ChartModifierBase
    {
        public string AxisId { get; set; }
    }

    public class RolloverModifier : ChartModifierBase
    {
        public RolloverModifier()
        {
            SeriesData = new ChartDataObject();
        }

        public bool DrawVerticalLine { get; set; }
        public ChartDataObject SeriesData { get; private set; }
    }
}
