/*
 * Holds the zoom and scaling state shared by the pressure/temperature plot controls: visible
 * ranges for pressure, temperature, time and depth, the factors used to step them, and the code
 * that exports the chart to an image. Button handlers and the Set*Range methods compute a new
 * range with the ZoomPlotIn/Out/Adjust helpers and assign it to a property. The pressure and
 * temperature setters enforce the configured minimum and maximum spans, then pass the result to
 * the abstract SetMinMaxVisible methods a derived control implements. Image export swaps the chart
 * theme and several application brush resources to export variants around the SciChart export,
 * then restores the screen ones. Derived classes must assign Chart and the axis fields, which the
 * handlers, FitPlotToData and the export dereference.
 */
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Model;
using SciChart.Charting.Modifiers;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;
using SciChart.Charting;
using SciChart.Core.Extensions;
using SciChart.Core.Framework;
using Fenrivel.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Runtime;
using System.Timers;
using System.ComponentModel;
using System.IO.Ports;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Lorvarix.MemoryToolLib;
using MemToolApp.Model;


namespace MemToolApp.View
{
    /// <summary>
    /// A derived control supplies the chart surface and axes and decides how a clamped pressure or
    /// temperature range reaches its axes. This base keeps the range arithmetic and the export
    /// steps.
    /// </summary>
    public abstract class PTPlotBase : ObservableUserControl
    {
        /// <summary>
        /// Fraction of the data span added below the pressure range by FitPlotToData; for data
        /// spanning 0..100 the range becomes -50..100, leaving the curve in the upper two thirds.
        /// </summary>
        public const double DEFAULT_PRESSURE_BIAS    = 0.50;
        /// <summary>
        /// A negative bias extends the top instead: data at 20..30 gets 20..40, leaving the
        /// temperature curve in the lower half.
        /// </summary>
        public const double DEFAULT_TEMPERATURE_BIAS = -1.00;
        public const double DEFAULT_RIGHT_AXIS_WIDTH = 70;

        public PTPlotBase()
        {
            Info = AppInfo.Instance;
            Cfg  = AppConfig.Instance;

            Recordings      = RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;

            SecondaryRecording = Recordings.SecondaryRecording;

            // The chart is redrawn only when the time axis format changes; other format properties
            // are ignored in Formats_PropertyChanged.
            Cfg.Screen.Formats.PropertyChanged += new PropertyChangedEventHandler(Formats_PropertyChanged);

            // The square root of 2, so two zoom-in steps halve the visible span and two zoom-out
            // steps double it.
            XZoomMultiplier = 1.41421356237;
            // A headroom of 1.00 makes the Adjust helpers keep the input span unchanged; above 1
            // they pad it around its center.
            XZoomHeadroom = 1.00;

            YZoomMultiplier = 1.41421356237;
            YZoomHeadroom = 1.00;

            PressureBias = DEFAULT_PRESSURE_BIAS;
            TemperatureBias = DEFAULT_TEMPERATURE_BIAS;

            PlotTheme = "PTPlotScreen";
            PlotImageTheme = "PTPlotExport";

            // Each setter runs a virtual OnShow...Changed hook when the value changes from false,
            // so a derived override runs here before the derived constructor body has run.
            ShowPressure1 = true;
            ShowPressure2 = true;
            ShowTemperature1 = true;
            ShowTemperature2 = true;

            RightAxisWidth = DEFAULT_RIGHT_AXIS_WIDTH;

            // Both themes must be registered before SaveImageFile switches between them by name.
            ThemeManager.AddTheme(PlotTheme, new Themes.PTPlotScreen());
            ThemeManager.AddTheme(PlotImageTheme, new Themes.PTPlotExport());
        }

        public AppInfo         Info        { get; protected set; }
        public AppConfig       Cfg         { get; protected set; }
        public RecordingManager Recordings { get; private set; }

        /// <summary>
        /// Read once in the constructor; nothing in this class refreshes it if the manager's active
        /// recording changes later.
        /// </summary>
        public Recording           ActiveRecording { get; private set; }
        public Recording           SecondaryRecording { get; private set; }

        private bool          _ShowPressure1;
        private bool          _ShowTemperature1;
        private bool          _ShowPressure2;
        private bool          _ShowTemperature2;

        public double         XZoomMultiplier  { get; protected set; }
        public double         XZoomHeadroom    { get; protected set; }

        public double         YZoomMultiplier  { get; protected set; }
        public double         YZoomHeadroom    { get; protected set; }

        public double         PressureBias     { get; protected set; }
        public double         TemperatureBias  { get; protected set; }

        public string         PlotTheme        { get; set; }
        public string         PlotImageTheme   { get; set; }

        public bool           ShowPressure1
        {
            get { return _ShowPressure1; }
            set { if (SetValue(ref _ShowPressure1, value)) { OnShowPressureChanged(value); } }
        }

        public bool           ShowTemperature1
        {
            get { return _ShowTemperature1; }
            set { if (SetValue(ref _ShowTemperature1, value)) { OnShowTemperatureChanged(value); } }
        }

        public bool           ShowPressure2
        {
            get { return _ShowPressure2; }
            set { if (SetValue(ref _ShowPressure2, value)) { OnShowPressureChanged(value); } }
        }

        public bool           ShowTemperature2
        {
            get { return _ShowTemperature2; }
            set { if (SetValue(ref _ShowTemperature2, value)) { OnShowTemperatureChanged(value); } }
        }

        protected string      _ImageFilePath;
        public string         ImageFilePath
        {
            get { return _ImageFilePath; }
            set { SetValue(ref _ImageFilePath, value); }
        }

        private DoubleRange   _PressureVisibleRange;
        private DoubleRange   _TemperatureVisibleRange;
        private TimeSpanRange _TimeVisibleRange;
        private DoubleRange   _DepthVisibleRange;
        private double        _RightAxisWidth;
        private int           _PlotActiveIndex;


        public virtual DoubleRange PressureVisibleRange
        {
            get { return _PressureVisibleRange; }
            set
            {
                // Unchanged assignments are ignored, so SetMinMaxVisiblePressure is not called
                // again.
                if (_PressureVisibleRange != value)
                {
                    // A span below the configured minimum is widened to exactly that minimum
                    // around its own center. With a minimum of 10, 100..104 has center 102 and
                    // becomes 97..107.
                    var range = value.Max - value.Min;
                    if ( range < Cfg.MinPressureRange)
                    {
                        // Half the minimum span, used as the distance from the center to each
                        // edge.
                        range = Cfg.MinPressureRange / 2.00;

                        var center = (value.Max + value.Min) / 2.00;

                        value.Min = center - range;
                        value.Max = center + range;
                    }
                    else if (range > Cfg.MaxPressureRange)
                    {
                        // Spans above the maximum are dropped silently, so the visible range stays
                        // as it was; this is where repeated zoom-out stops.
                        return;
                    }

                    // The axes are updated only when SetValue reports a change.
                    if (SetValue(ref _PressureVisibleRange, value ) )
                    {
                        SetMinMaxVisiblePressure(value.Min, value.Max);
                    }
                }
            }
        }

        public virtual DoubleRange TemperatureVisibleRange
        {
            get { return _TemperatureVisibleRange; }
            set
            {
                if (_TemperatureVisibleRange != value)
                {

                    // Same clamping as PressureVisibleRange, using the temperature limits from the
                    // configuration.
                    var range = value.Max - value.Min;
                    if (  range < Cfg.MinTemperatureRange)
                    {
                        range = Cfg.MinTemperatureRange / 2.00;

                        var center = (value.Max + value.Min) / 2.00;

                        value.Min = center - range;
                        value.Max = center + range;
                    }
                    else if (range > Cfg.MaxTemperatureRange)
                    {
                        // An oversized temperature span is discarded without notice, leaving the
                        // current range in place.
                        return;
                    }


                    if (SetValue(ref _TemperatureVisibleRange, value))
                    {
                        SetMinMaxVisibleTemperature(value.Min, value.Max);
                    }
                }
            }
        }

        /// <summary>
        /// Time and depth ranges are stored as given, with no minimum or maximum span enforced.
        /// </summary>
        public virtual TimeSpanRange TimeVisibleRange
        {
            get { return _TimeVisibleRange; }
            set { SetValue(ref _TimeVisibleRange, value); }
        }

        public virtual DoubleRange DepthVisibleRange
        {
            get { return _DepthVisibleRange; }
            set { SetValue(ref _DepthVisibleRange, value); }
        }

        public double RightAxisWidth
        {
            get { return _RightAxisWidth; }
            set { SetValue(ref _RightAxisWidth, value);}
        }

        public int PlotActiveIndex
        {
            get { return _PlotActiveIndex; }
            set { SetValue(ref _PlotActiveIndex, value); }
        }

        protected string ID = "";

        protected PTChartSurface          Chart;
        protected NumericAxis             PAxis;
        protected NumericAxis             TAxis;
        protected TimeSpanAxis XAxis;
        protected NumericAxis             XDAxis;

        protected TimeSpan                MinVisibleTimeStamp;
        protected TimeSpan                MaxVisibleTimeStamp;

        protected bool                    EnableDisplayPressureThreshold;
        protected double                  DisplayPressureThreshold;
        protected bool                    FirstThresholdCrossing;
        protected bool                    AbovePressureThreshold;
        protected DataSample              LatestSampleAboveThreshold;

        /// <summary>
        /// Shrinks the span by YZoomMultiplier around its center. With the default multiplier,
        /// 0..100 gives a half-span of 50 / 1.414 = 35.36, so the result is 14.64..85.36.
        /// </summary>
        protected DoubleRange YZoomPlotIn(DoubleRange visible)
        {
            var range = new DoubleRange();
            // Math.Abs lets an inverted input still yield a range with Min below Max.
            var rad = Math.Abs(visible.Max - visible.Min) / 2.00 / YZoomMultiplier;
            var center = (visible.Max + visible.Min) / 2.00;
            range.Max = center + rad;
            range.Min = center - rad;
            return range;
        }

        /// <summary>
        /// Widens the span by YZoomMultiplier around its center; 0..100 becomes about -20.7..120.7.
        /// The setter may reject the result if it exceeds the maximum span.
        /// </summary>
        protected DoubleRange YZoomPlotOut( DoubleRange visible)
        {
            var range = new DoubleRange();
            var center = (visible.Max + visible.Min) / 2.00;
            var rad = Math.Abs(visible.Max - visible.Min) / 2.00 * YZoomMultiplier;
            range.Max = center + rad;
            range.Min = center - rad;
            return range;
        }

        /// <summary>
        /// Derives a display range from a data range: floors the span, scales it by YZoomHeadroom,
        /// then extends one end by span times the bias.
        /// </summary>
        protected virtual DoubleRange YZoomPlotAdjust(DoubleRange visible, double minrange, double bias)
        {
            DoubleRange range = new DoubleRange();

            // An inverted input returns 0..0, which the property setters then widen to the
            // configured minimum around zero.
            if (visible.Max >= visible.Min)
            {
                var center = (visible.Max + visible.Min) / 2.00;
                var total = Math.Abs(visible.Max - visible.Min);
                // The floor here is half the minimum; the setter later widens any span still below
                // the full minimum.
                if (total < minrange / 2.00)
                {
                    total = minrange / 2.00;
                }
                var rad = total * YZoomHeadroom / 2.00;
                range.Max = center + rad;
                range.Min = center - rad;

                // A bias of zero takes this branch and leaves the range as computed. A positive
                // bias lowers Min, for example 0.5 on 0..100 gives -50..100.
                if (bias >= 0)
                {
                    range.Min -= total * bias;
                }
                else
                {
                    // Subtracting a negative bias raises Max: -1 on 20..30 adds the full span of
                    // 10, giving 20..40.
                    range.Max -= total * bias;
                }
            }
            else
            {
                range.Min = 0.00;
                range.Max = 0.00;
            }
            return range;
        }

        /// <summary>
        /// Works on the tick counts. The midpoint and half-span are doubles, and the cast back to
        /// long truncates any fraction of a tick.
        /// </summary>
        protected TimeSpanRange XZoomPlotIn( TimeSpanRange visible)
        {
            var range = new TimeSpanRange();
            var center = (visible.Max.Ticks + visible.Min.Ticks) / 2.00;
            var rad = Math.Abs(visible.Max.Ticks - visible.Min.Ticks) / 2.00 / XZoomMultiplier;
            range.Max = TimeSpan.FromTicks((long)(center + rad));
            range.Min = TimeSpan.FromTicks((long)(center - rad));
            return range;
        }

        protected TimeSpanRange XZoomPlotOut(TimeSpanRange visible)
        {
            var range = new TimeSpanRange();
            var center = (visible.Max.Ticks + visible.Min.Ticks) / 2.00;
            var rad = Math.Abs(visible.Max.Ticks - visible.Min.Ticks) / 2.00 * XZoomMultiplier;
            range.Max = TimeSpan.FromTicks((long)(center + rad));
            range.Min = TimeSpan.FromTicks((long)(center - rad));
            return range;
        }

        /// <summary>
        /// Scales the time span by XZoomHeadroom around its center; at the default of 1.00 the
        /// range comes back unchanged apart from tick truncation.
        /// </summary>
        protected TimeSpanRange XZoomPlotAdjust(TimeSpanRange visible)
        {
            var range = new TimeSpanRange();
            var center = (visible.Max.Ticks + visible.Min.Ticks) / 2.00;
            var rad = Math.Abs(visible.Max.Ticks - visible.Min.Ticks) / 2.00 * XZoomHeadroom;
            range.Max = TimeSpan.FromTicks((long)(center + rad));
            range.Min = TimeSpan.FromTicks((long)(center - rad));
            return range;
        }

        /// <summary>
        /// The depth axis reuses the X zoom multiplier and headroom, so time and depth zoom by the
        /// same step.
        /// </summary>
        protected DoubleRange XDZoomPlotIn(DoubleRange visible)
        {
            var range = new DoubleRange();
            var center = (visible.Max + visible.Min) / 2.00;
            var rad = Math.Abs(visible.Max - visible.Min) / 2.00 / XZoomMultiplier;
            range.Max = center + rad;
            range.Min = center - rad;
            return range;
        }

        protected DoubleRange XDZoomPlotOut(DoubleRange visible)
        {
            var range = new DoubleRange();
            var center = (visible.Max + visible.Min) / 2.00;
            var rad = Math.Abs(visible.Max - visible.Min) / 2.00 * XZoomMultiplier;
            range.Max = center + rad;
            range.Min = center - rad;
            return range;
        }

        protected DoubleRange XDZoomPlotAdjust(DoubleRange visible)
        {
            var range = new DoubleRange();
            var center = (visible.Max + visible.Min) / 2.00;
            var rad = Math.Abs(visible.Max - visible.Min) / 2.00 * XZoomHeadroom;
            range.Max = center + rad;
            range.Min = center - rad;
            return range;
        }


        /// <summary>
        /// Returns right away. The fit runs later, when the started task calls FitPlotToData
        /// through MvvmUtils.Invoke.
        /// </summary>
        protected void AutoScalePlot()
        {
            Info.Log.LogTrace("AutoScalePlot(), " + ID);
            Task.Factory.StartNew(() =>
            {
                MvvmUtils.Invoke(() => { FitPlotToData(); });
            });
        }

        /// <summary>
        /// Empty hook, called only when a ShowPressure flag actually changes value; derived
        /// controls override it to show or hide their series.
        /// </summary>
        protected virtual void OnShowPressureChanged(bool value)
        {

        }

        protected virtual void OnShowTemperatureChanged(bool value)
        {

        }

        /// <summary>
        /// Goes through XZoomPlotAdjust so headroom applies, then through the property, which
        /// performs no clamping.
        /// </summary>
        public void SetTimeRange(TimeSpan min, TimeSpan max)
        {
            var range = new TimeSpanRange(min, max);
            TimeVisibleRange = XZoomPlotAdjust(range);
        }



        /// <summary>
        /// Bias defaults to zero here, so callers get headroom and the minimum-span floor but no
        /// extra margin, unlike FitPlotToData.
        /// </summary>
        public void SetPressureRange(double min, double max, double bias = 0.00)
        {
            var range = new DoubleRange(min, max);
            PressureVisibleRange = YZoomPlotAdjust(range, Cfg.MinPressureRange, bias); 
        }

        protected abstract void SetMinMaxVisiblePressure(double min, double max);




        public void SetTemperatureRange(double min, double max, double bias = 0.00)
        {
            var range = new DoubleRange(min, max);
            TemperatureVisibleRange = YZoomPlotAdjust(range, Cfg.MinTemperatureRange, bias);
        }

        protected abstract void SetMinMaxVisibleTemperature(double min, double max);



        public void SetDepthRange(double min, double max, double bias = 0.00)
        {
            var range = new DoubleRange(min, max);
            DepthVisibleRange = XDZoomPlotAdjust(range);
        }

        /// <summary>
        /// ImageFilePath must be set before the protected overload runs, because that overload
        /// takes both the export path and the format from it.
        /// </summary>
        public void SaveImageFile(string filepath, int width, int height)
        {
            ImageFilePath = filepath;

            Info.Log.LogTrace("PTPlotBase.SaveImageFile(" + filepath + "," + width + "," + height + "), " + ID);
            SaveImageFile(width, height);
        }

        /// <summary>
        /// Each zoom handler passes the current range through a helper and back into the property,
        /// so the pressure and temperature limits apply to every click.
        /// </summary>
        protected void YPressureZoomIn_Click(object sender, RoutedEventArgs e)
        {
            PressureVisibleRange = YZoomPlotIn(PressureVisibleRange);
        }

        protected void YPressureZoomOut_Click(object sender, RoutedEventArgs e)
        {
            PressureVisibleRange = YZoomPlotOut(PressureVisibleRange);
        }

        /// <summary>
        /// Snaps to the axis's full data range with no headroom or bias, unlike FitPlotToData.
        /// </summary>
        protected void YPressureZoomAuto_Click(object sender, RoutedEventArgs e)
        {
            PressureVisibleRange = (DoubleRange)PAxis.GetMaximumRange(); 
        }

        protected void YTemperatureZoomIn_Click(object sender, RoutedEventArgs e)
        {
            TemperatureVisibleRange = YZoomPlotIn(TemperatureVisibleRange);
        }

        protected void YTemperatureZoomOut_Click(object sender, RoutedEventArgs e)
        {
            TemperatureVisibleRange = YZoomPlotOut(TemperatureVisibleRange);
        }

        protected void YTemperatureZoomAuto_Click(object sender, RoutedEventArgs e)
        {
            TemperatureVisibleRange = (DoubleRange)TAxis.GetMaximumRange();
        }

        /// <summary>
        /// Time zoom has no span limits, so repeated clicks keep shrinking or growing the range.
        /// </summary>
        protected void XTimeZoomIn_Click(object sender, RoutedEventArgs e)
        {
            TimeVisibleRange = XZoomPlotIn(TimeVisibleRange);
        }

        protected void XTimeZoomOut_Click(object sender, RoutedEventArgs e)
        {
            TimeVisibleRange = XZoomPlotOut(TimeVisibleRange);
        }

        protected void XTimeZoomAuto_Click(object sender, RoutedEventArgs e)
        {
            TimeVisibleRange = (TimeSpanRange)XAxis.GetMaximumRange();
        }

        protected void XDepthZoomIn_Click(object sender, RoutedEventArgs e)
        {
            DepthVisibleRange = XDZoomPlotIn(DepthVisibleRange);
        }

        protected void XDepthZoomOut_Click(object sender, RoutedEventArgs e)
        {
            DepthVisibleRange = XDZoomPlotOut(DepthVisibleRange);
        }

        protected void XDepthZoomAuto_Click(object sender, RoutedEventArgs e)
        {
            DepthVisibleRange = (DoubleRange)XDAxis.GetMaximumRange();
        }

        protected void PTPlotBase_Context_ExpandPlot_Click(object sender, RoutedEventArgs e)
        {
            FitPlotToData();
        }

        /// <summary>
        /// Does nothing until a derived class has assigned both PAxis and TAxis.
        /// </summary>
        protected virtual void FitPlotToData()
        {
            Info.Log.LogTrace("FitPlotToData(), " + ID);
            if( PAxis != null && TAxis != null )
            {

                var range = (DoubleRange)PAxis.GetMaximumRange();
                // The configured bias offsets the pressure data inside its range, and
                // YZoomPlotAdjust adds the headroom.
                PressureVisibleRange = YZoomPlotAdjust(range, Cfg.MinPressureRange, PressureBias);

                 range = (DoubleRange)TAxis.GetMaximumRange();
                // Temperature uses its own bias, which defaults to the opposite direction so the
                // two curves sit in different parts of the plot.
                TemperatureVisibleRange = YZoomPlotAdjust(range, Cfg.MinTemperatureRange, TemperatureBias);
            }
        }

        protected void Formats_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var name = e.PropertyName;
            switch (name)
            {
                // Only this property triggers a redraw; Chart must already be assigned by the
                // derived class when the event fires.
                case nameof(DateTimeFormats.TimeAxisFormat):
                    {
                        Chart.InvalidateElement();
                        break;
                    }
            }
        }

        protected virtual bool SaveImageFile(int width, int height)
        {
            Info.Log.LogTrace("PTPlotBase.SaveImageFile(" + width + "," + height + "), " + ID);
            // The export theme and export brushes stay applied only until ExportToFile returns;
            // the screen variants are put back immediately after.
            ThemeManager.SetTheme(Chart, PlotImageTheme);

            // Each event brush key is overwritten with its export counterpart so anything
            // resolving these keys draws with export colours in the image.
            Application.Current.Resources["DepthEventBrush"] = Application.Current.Resources["DepthEventExportBrush"];
            Application.Current.Resources["NoteEventBrush"] = Application.Current.Resources["NoteEventExportBrush"];
            Application.Current.Resources["StartRecordingEventBrush"] = Application.Current.Resources["StartRecordingEventExportBrush"];
            Application.Current.Resources["StopRecordingEventBrush"] = Application.Current.Resources["StopRecordingEventExportBrush"];
            Application.Current.Resources["PowerEventBrush"] = Application.Current.Resources["PowerEventExportBrush"];
            Application.Current.Resources["PressureGradientEventBrush"] = Application.Current.Resources["PressureGradientEventExportBrush"];
            Application.Current.Resources["TemperatureGradientEventBrush"] = Application.Current.Resources["TemperatureGradientEventExportBrush"];

            // ToLower lets .JPG and .BMP match. Every other extension, including .png and .jpeg,
            // falls through to PNG.
            string e = System.IO.Path.GetExtension(ImageFilePath).ToLower();
            SciChart.Core.ExportType type; 
            switch(e)
            {
                case ".bmp":
                    {
                        type = SciChart.Core.ExportType.Bmp;
                        break;
                    }
                case ".jpg":
                    {
                        type = SciChart.Core.ExportType.Jpeg;
                        break;
                    }
                default:
                    {
                        type = SciChart.Core.ExportType.Png;
                        break;
                    }

            }

            // The Size passed here sets the pixel dimensions of the saved image.
            Chart.ExportToFile(ImageFilePath, type, false, new Size(width, height) );
          
            // Restores the screen theme and brushes so the on-screen plot looks as it did before
            // the export.
            ThemeManager.SetTheme(Chart, PlotTheme);

            Application.Current.Resources["DepthEventBrush"] = Application.Current.Resources["DepthEventScreenBrush"];
            Application.Current.Resources["NoteEventBrush"] = Application.Current.Resources["NoteEventScreenBrush"];
            Application.Current.Resources["StartRecordingEventBrush"] = Application.Current.Resources["StartRecordingEventScreenBrush"];
            Application.Current.Resources["StopRecordingEventBrush"] = Application.Current.Resources["StopRecordingEventScreenBrush"];
            Application.Current.Resources["PowerEventBrush"] = Application.Current.Resources["PowerEventScreenBrush"];
            Application.Current.Resources["PressureGradientEventBrush"] = Application.Current.Resources["PressureGradientEventScreenBrush"];
            Application.Current.Resources["TemperatureGradientEventBrush"] = Application.Current.Resources["TemperatureGradientEventScreenBrush"];

            return true;

        }

        /// <summary>
        /// Turns a paper size, margin and dpi into pixel dimensions, then opens the save dialog
        /// with them.
        /// </summary>
        protected void BrowseImageFile( ReportPaper.PaperSizes pagesize, double margin = 0.5, double dpi = 200)
        {
            Info.Log.LogTrace("BrowsImageFile(" + pagesize.ToString() + "), " + ID);

            // US Letter in inches by default; only A4 changes the page size.
            double height = 11.0;
            double width  = 8.5;
            if (pagesize == ReportPaper.PaperSizes.A4)
            {
                height = 11.7;
                width  = 8.3;
            }

            // Margins are removed from both sides before scaling by dpi. For Letter at 0.5 inch
            // and 200 dpi: (11 - 1) x 200 = 2000 and (8.5 - 1) x 200 = 1500.
            height = (height - 2.00 * margin) * dpi;
            width  = (width - 2.00 * margin) * dpi;

            // The long side is capped at 2000 pixels and the short side scaled to keep the aspect
            // ratio. A4: (11.7 - 1) x 200 = 2140, scale 0.9346, width 1460 becomes about 1364.
            if (height > 2000)
            {
                var scale = 2000.00 / height;

                height = 2000.00;
                width *= scale;
            }

            // The page's height becomes the image's width: the plot is saved landscape, as the
            // report's half-page graph slots are.
            BrowseImageFile((int)height, (int)width);
        }

        protected void BrowseImageFile(int width, int height )
        {
            Info.Log.LogInfo("BrowseImageFile(" + width + "," + height + "), " + ID);

            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Title = Resx.Main.PTPlotBase_ImageFile;
            // FilterIndex 1 picks this single combined filter; the chosen extension then selects
            // the format in SaveImageFile.
            dlg.Filter = "Image files (*.png,*.jpg,*.bmp)|*.png;*.jpg;*.bmp";
            dlg.FilterIndex = 1;
            dlg.AutoUpgradeEnabled = true;
            // The dialog starts from the last saved file's folder and name, so repeated exports
            // default to the previous target.
            dlg.InitialDirectory = System.IO.Path.GetDirectoryName(ImageFilePath);
            dlg.FileName = System.IO.Path.GetFileName(ImageFilePath);
            dlg.CheckFileExists = false;
            // A name typed without an extension gets .png, which matches the PNG fallback in
            // SaveImageFile.
            dlg.DefaultExt = "png";

            // Only OK writes the file; a cancel logs and leaves ImageFilePath unchanged.
            if( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
            {
                SaveImageFile(dlg.FileName, width, height);
            }
            else
            {
                Info.Log.LogInfo("BrowseImageFile canceled");
            }
        }
    }
}
