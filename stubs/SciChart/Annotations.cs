// Stand-in for SciChart's annotations (a commercial WPF chart library no registry serves). An annotation
// draws nothing: it keeps its position, axis ids, state and stroke; nothing drags or selects it.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Annotations
{
    public interface IAnnotation
    {
        bool IsHidden { get; set; }
        bool IsSelected { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }

    public abstract class AnnotationBase : ContentControl, IAnnotation
    {
        protected AnnotationBase()
        {
            XAxisId = AxisBase.DefaultAxisId;
            YAxisId = AxisBase.DefaultAxisId;
        }

#pragma warning disable CS0067 // raised by the mouse on a drawn chart, which this stand-in is not
        public event EventHandler Selected;
        public event EventHandler DragStarted;
        public event EventHandler DragEnded;
#pragma warning restore CS0067

        public IComparable X1 { get; set; }
        public IComparable Y1 { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
        public bool IsEditable { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSelected { get; set; }
        public Brush Stroke { get; set; }
    }

    /// <summary>An annotation whose look is all its own content.</summary>
    public class CustomAnnotation : AnnotationBase
    {
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
        public VerticalLineAnnotation()
        {
            AnnotationLabels = new ObservableCollection<AnnotationLabel>();
        }

        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; private set; }
    }

    public class AnnotationLabel : Control
    {
        public Style LabelStyle { get; set; }
    }
}
