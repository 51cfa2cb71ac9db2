/*
 * Chart surface that adjusts the in-memory copy SciChart builds when rendering at a new size.
 * Every annotation on the copy gets a scale transform taken from the ratio of new to on-screen
 * size, kept within a fixed band. The copy also receives this surface's axis label providers. Any
 * failure during these steps is logged, and the partly adjusted copy is still returned.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using System.Windows.Media;
using System.Linq;
using System.Windows.Markup;
using System.Windows;
using System;

namespace MemToolApp.View
{
    public class PTChartSurface : SciChartSurface
    {
        protected AppInfo Info = AppInfo.Instance;

        protected override SciChartSurfaceBase CreateCloneOfSurfaceInMemory(Size newSize)
        {
            SciChartSurface clone = (SciChartSurface)base.CreateCloneOfSurfaceInMemory(newSize);

            string msg = "CreateCloneOfSurfaceInMemory(nW=" + newSize.Width + ",nH=" + newSize.Height + ")";
            msg += ", aW=" + this.ActualWidth + ",aH=" + this.ActualHeight;
            Info.Log.LogInfo(msg);
           
            try
            {
                // Example: an 800x600 surface cloned at 1600x900 gives sfx=2 and sfy=1.5, so
                // sf=1.5, the smaller ratio.
                double sfx = newSize.Width / ActualWidth;
                double sfy = newSize.Height / ActualHeight;
                double sf = Math.Min(sfx, sfy);
                // workaround for AnnotationLabels
                if (double.IsInfinity(sf) || double.IsNaN(sf) || sf < 1.5) sf = 1.5;
                // workaround for AnnotationLabels 
                else if (sf >= 2.25) sf = 2.24;
                Info.Log.LogInfo("    sfX=" + sfx + ", sfY=" + sfy + ", sfXY=" + sf);

                Style eventAnnotStyle = new Style(typeof(EventAnnotation));
                eventAnnotStyle.Setters.Add(new Setter(LayoutTransformProperty, new ScaleTransform(sf, sf)));

                for (int ii = 0; ii < clone.Annotations.Count; ii++)
                {
                    // Each annotation is cast to ContentControl. If one is not, the exception
                    // skips the rest of the annotations and the label-provider copy.
                    var evAnnot = (System.Windows.Controls.ContentControl)clone.Annotations[ii];
                    evAnnot.Style = evAnnot.Style == null ? eventAnnotStyle : MergeStyles(evAnnot.Style, eventAnnotStyle);
                }

                // Loops use this surface's axis counts to index the clone's axes, so both are
                // assumed to have the same number of axes.
                for (int ii = 0; ii < XAxes.Count; ii++)
                    clone.XAxes[ii].LabelProvider = XAxes[ii].LabelProvider;
                for (int ii = 0; ii < YAxes.Count; ii++)
                    clone.YAxes[ii].LabelProvider = YAxes[ii].LabelProvider;

            }
            catch (Exception ee)
            {
                Info.Log.LogEx(ee, "CreateCloneOfSurfaceInMemory exception", true);
            }

            return clone; 
        }

        /// <summary>
        /// Builds a new style for the first style's target type, holding the first style's Setter
        /// entries followed by the other's. Triggers, resources, BasedOn and non-Setter entries are
        /// not carried over.
        /// </summary>
        private Style MergeStyles(Style style, Style other)
        {
            if (style == null)
                return other;

            if (other == null)
                return style;

            if (other.Setters.Count == 0)
                return style;

            var newStyle = new Style(style.TargetType);

            var properties = style.Setters.OfType<Setter>().Concat(other.Setters.OfType<Setter>());

            foreach (var p in properties)
            {
                var dp = p.Property;
                var vv = p.Value;
                newStyle.Setters.Add(new Setter(dp, vv));
            }

            return newStyle;
        }
    }
}
