// Stand-in for SciChart's chart surface and themes (a commercial WPF chart renderer no registry serves). The
// surface draws nothing: it keeps its series, axes, annotations, modifier and title, holds its series and
// axes as logical children (so that their bindings see its DataContext), and exports an image of an
// in-memory copy of itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core;

namespace SciChart.Core
{
    public enum ExportType
    {
        Png,
        Jpeg,
        Bmp
    }
}

namespace SciChart.Charting
{
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ResourceDictionary> Themes = new Dictionary<string, ResourceDictionary>();
        private static readonly DependencyProperty AppliedThemeProperty = DependencyProperty.RegisterAttached("AppliedTheme", typeof(ResourceDictionary), typeof(ThemeManager));

        public static void AddTheme(string themeName, ResourceDictionary theme)
        {
            Themes[themeName] = theme;
        }

        /// <summary>Puts the named theme's resources among the element's resources, in place of the theme set before.</summary>
        public static void SetTheme(DependencyObject element, string themeName)
        {
            FrameworkElement fe = element as FrameworkElement;
            ResourceDictionary theme;
            if (fe == null || !Themes.TryGetValue(themeName, out theme))
                return;
            fe.Resources.MergedDictionaries.Remove((ResourceDictionary)fe.GetValue(AppliedThemeProperty));
            fe.Resources.MergedDictionaries.Add(theme);
            fe.SetValue(AppliedThemeProperty, theme);
        }
    }
}

namespace SciChart.Charting.Visuals
{
    public abstract class SciChartSurfaceBase : Control
    {
        /// <summary>The copy that ExportToFile renders: a new surface of the same type.</summary>
        protected virtual SciChartSurfaceBase CreateCloneOfSurfaceInMemory(Size newSize)
        {
            return (SciChartSurfaceBase)Activator.CreateInstance(GetType());
        }

        public void InvalidateElement()
        {
            InvalidateVisual();
        }

        /// <summary>Renders the in-memory copy at the given size and writes it as an image file.</summary>
        public void ExportToFile(string fileName, ExportType exportType, bool useXamlRenderSurface, Size size)
        {
            SciChartSurfaceBase surface = CreateCloneOfSurfaceInMemory(size);
            surface.Measure(size);
            surface.Arrange(new Rect(size));
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(surface);
            BitmapEncoder encoder = exportType == ExportType.Bmp ? new BmpBitmapEncoder()
                : exportType == ExportType.Jpeg ? new JpegBitmapEncoder() : (BitmapEncoder)new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }

    public class SciChartSurface : SciChartSurfaceBase
    {
        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(nameof(Annotations), typeof(AnnotationCollection), typeof(SciChartSurface));

        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            XAxes = new AxisCollection();
            YAxes = new AxisCollection();
            Annotations = new AnnotationCollection();
            RenderableSeries.CollectionChanged += Children_CollectionChanged;
            XAxes.CollectionChanged += Children_CollectionChanged;
            YAxes.CollectionChanged += Children_CollectionChanged;
        }

        /// <summary>Takes the licence key the program holds and does nothing with it.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public AnnotationCollection Annotations
        {
            get { return (AnnotationCollection)GetValue(AnnotationsProperty); }
            set { SetValue(AnnotationsProperty, value); }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; private set; }
        public AxisCollection XAxes { get; private set; }
        public AxisCollection YAxes { get; private set; }
        public IChartModifier ChartModifier { get; set; }
        public string ChartTitle { get; set; }

        /// <summary>The first X axis.</summary>
        public IAxis XAxis
        {
            get { return XAxes.Count > 0 ? XAxes[0] : null; }
            set
            {
                if (XAxes.Count > 0)
                    XAxes[0] = value;
                else
                    XAxes.Add(value);
            }
        }

        /// <summary>The panel that the series are plotted on: here the surface itself.</summary>
        public object GridLinesPanel { get { return this; } }

        protected override IEnumerator LogicalChildren
        {
            get { return RenderableSeries.Cast<object>().Concat(XAxes).Concat(YAxes).GetEnumerator(); }
        }

        /// <summary>A copy with the same title and copies of the axes (id and visible range).</summary>
        protected override SciChartSurfaceBase CreateCloneOfSurfaceInMemory(Size newSize)
        {
            SciChartSurface clone = (SciChartSurface)base.CreateCloneOfSurfaceInMemory(newSize);
            clone.ChartTitle = ChartTitle;
            foreach (AxisBase axis in XAxes)
                clone.XAxes.Add(axis.CloneAxis());
            foreach (AxisBase axis in YAxes)
                clone.YAxes.Add(axis.CloneAxis());
            return clone;
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (object child in e.OldItems)
                    RemoveLogicalChild(child);
            if (e.NewItems != null)
                foreach (object child in e.NewItems)
                    AddLogicalChild(child);
        }
    }
}
