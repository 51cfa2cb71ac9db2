/*
 * Defines a chart vertical line annotation that marks a reference point, carrying an integer index
 * and a description alongside its drawing state. Construction binds it to the axes with ids
 * "TimeAxisId" and "PressureAxisId", places it at time zero, makes it editable and applies styles
 * looked up from resources.
 */
using System;
using SciChart.Charting.Visuals.Annotations;
using System.Windows;
using System.Windows.Media;


namespace MemToolApp.View
{
    public class ReferenceMarker : VerticalLineAnnotation
    {
        #region Constructor

        public ReferenceMarker()
            : this(0, "", new SolidColorBrush(Colors.White))
        {
        }

        public ReferenceMarker(int index, string description, Brush stroke)
        {
            Index = index;

            Description = description;

            this.XAxisId = "TimeAxisId";
            this.YAxisId = "PressureAxisId";
            this.X1 = TimeSpan.Zero;
            this.IsEditable = true;

            this.IsHidden = false;
            // TryFindResource yields null when the key is missing, so an unresolved style leaves
            // Style null instead of throwing.
            this.Style = this.TryFindResource("ReferenceMarkerStyle") as Style;
            this.Stroke = stroke;

            // Style any label definitions
            if (AnnotationLabels.Count > 0)
            {
                this.AnnotationLabels[0].LabelStyle = this.TryFindResource("ReferenceMarkerLabelStyle") as Style;
                this.AnnotationLabels[0].BorderBrush = stroke;
            }
        }

        #endregion

        #region Properties

        public int Index { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
