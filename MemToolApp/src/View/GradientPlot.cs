/*
 * Plots pressure and temperature against depth for the active recording's depth events, limited to
 * its active gradient sequence, and overlays markers for the computed gradient averages. The
 * constructor hands the chart and axes to the PTPlotBase base class, creates two empty series and
 * subscribes to changes in the recordings, the active recording and the screen unit settings. When
 * loaded, it takes its GradientDialog from DataContext and listens for that dialog's "UpdatePlot"
 * notification. LoadPlotData is the rebuild path: it clears the series and annotations, sets axis
 * ranges, appends converted points, rebuilds the annotations and rescales. Annotation edits go
 * through MvvmUtils.Invoke wrappers around the matching Do* methods.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace MemToolApp.View
{
    public partial class GradientPlot : PTPlotBase
    {
        /// <summary>
        /// These biases are passed to the range setters only when a recording has no stored visible
        /// range. Each is reset to zero when the other quantity is hidden.
        /// </summary>
        public const double DEFAULT_GRADIENT_PRESSURE_BIAS = -0.25;
        public const double DEFAULT_GRADIENT_TEMPERATURE_BIAS = 0.50;

        /// <summary>
        /// Both series use depth as X, so a single depth event yields one point in each series at
        /// the same X.
        /// </summary>
        private XyDataSeries<double, double> _PressureData;
        private XyDataSeries<double, double> _TemperatureData;
        /// <summary>
        /// Null until the Loaded event casts DataContext.
        /// </summary>
        private GradientDialog _Base;
        private AnnotationCollection _GradientAnnotations;

        /// <summary>
        /// InitializeComponent must run before the named chart and axes are handed to the base
        /// class. All four unit-setting subscriptions lead to a full reload, because plotted values
        /// are converted to screen units only when they are loaded.
        /// </summary>
        public GradientPlot()
        {
            ID = "Gradient";
            InitializeComponent();

            LayoutRoot.DataContext = this;
            Chart = GradientChart;
            PAxis = PressureAxis;
            TAxis = TemperatureAxis;
            XDAxis = DepthAxis;

            Recordings.PropertyChanged += RecordingsChangedHandler;
            ActiveRecording.PropertyChanged += ActiveRecordingChangeHandler;
            Cfg.Screen.Pressure.PropertyChanged += MeasurementUnits_PropertyChanged;
            Cfg.Screen.Temperature.PropertyChanged += MeasurementUnits_PropertyChanged;

            Cfg.Screen.PressureGradient.PropertyChanged += MeasurementUnits_PropertyChanged;
            Cfg.Screen.TemperatureGradient.PropertyChanged += MeasurementUnits_PropertyChanged;

            // The biases are set before any data loads, so the first automatic range uses the
            // defaults.
            PressureBias = DEFAULT_GRADIENT_PRESSURE_BIAS;
            TemperatureBias = DEFAULT_GRADIENT_TEMPERATURE_BIAS;

            InitializeDataSeries();
            PressureSeries.DataSeries = _PressureData;
            TemperatureSeries.DataSeries = _TemperatureData;

            GradientAnnotations = new AnnotationCollection();
            SciChart.Charting.ThemeManager.SetTheme(Chart, PlotTheme);

            Loaded += GradientPlot_Loaded;
        }

        /// <summary>
        /// The cast throws if DataContext is another type. A null DataContext leaves Base null, and
        /// the subscription on the next line then throws.
        /// </summary>
        private void GradientPlot_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("GradientPlot_Loaded()");
            Base = (GradientDialog)DataContext;
            Base.PropertyChanged += Base_PropertyChanged;
            AutoScalePlot();
        }

        private void InitializeDataSeries()
        {
            // Unsorted data is accepted because points are appended in event order, and depth need
            // not rise from one event to the next.
            _PressureData = new XyDataSeries<double, double>(0)
            {
                AcceptsUnsortedData = true,
                SeriesName = "Pressure"
            };

            _TemperatureData = new XyDataSeries<double, double>(0)
            {
                AcceptsUnsortedData = true,
                SeriesName = "Temperature"
            };
        }

        public GradientDialog Base { get { return _Base; } private set { SetValue(ref _Base, value); } }
        /// <summary>
        /// This is false when there are no recordings, so the message appears only when a recording
        /// exists but has no Depth event. Because it is computed, the handlers below raise its
        /// change notification by name.
        /// </summary>
        public bool ShowNoDepthsMessage
        {
            get
            {
                if (!Recordings.HasRecordings) return false;
                foreach (MemoryToolEvent e in ActiveRecording.Events)
                {
                    if (e.Type == MemoryToolEvent.EventType.Depth) return false;
                }
                return true;
            }
        }

        public AnnotationCollection GradientAnnotations { get { return _GradientAnnotations; } set { SetValue(ref _GradientAnnotations, value); } }

        /// <summary>
        /// The base class stores visible ranges in the recording's "2" slots. LoadPlotData reads
        /// its pressure and temperature ranges from the "1" slots.
        /// </summary>
        protected override void SetMinMaxVisibleTemperature(double min, double max)
        {
            ActiveRecording.MinVisibleEventTemperature2 = min;
            ActiveRecording.MaxVisibleEventTemperature2 = max;
        }

        protected override void SetMinMaxVisiblePressure(double min, double max)
        {
            ActiveRecording.MinVisibleEventPressure2 = min;
            ActiveRecording.MaxVisibleEventPressure2 = max;
        }

        /// <summary>
        /// Unlike the two overrides above, this is not called by the base class. Its values are the
        /// depth range LoadPlotData reads back.
        /// </summary>
        protected void SetMinMaxVisibleDepth(double min, double max)
        {
            ActiveRecording.MinVisibleEventDepth2 = min;
            ActiveRecording.MaxVisibleEventDepth2 = max;
        }

        /// <summary>
        /// Clearing happens before the null check. A null or event-free recording therefore leaves
        /// an empty plot with no rescale. Converted values start as NaN and are overwritten for
        /// each matching event.
        /// </summary>
        private void LoadPlotData(Recording recording)
        {
            double pressure = double.NaN;
            double temperature = double.NaN;
            double depth = double.NaN;
            ClearPlotData();
            if (recording != null && recording.TotalEvents > 0)
            {
                Info.Log.LogTrace("GradientPlot.LoadPlotData('" + recording.Summary + "')");

                SetDepthRange(recording.MinVisibleEventDepth2, recording.MaxVisibleEventDepth2, 0);

                // A NaN stored minimum means no visible range was saved. The range then comes from
                // the recorded extremes in PSIA, converted to screen units and offset by
                // PressureBias (default -0.25).
                if (double.IsNaN(recording.MinVisiblePressure1))
                {
                    double min = Cfg.Screen.Pressure.FromPSIA(recording.MinRecordedPressure);
                    double max = Cfg.Screen.Pressure.FromPSIA(recording.MaxRecordedPressure);
                    SetPressureRange(min, max, PressureBias);
                }
                else SetPressureRange(recording.MinVisiblePressure1, recording.MaxVisiblePressure1, 0);

                if (double.IsNaN(recording.MinVisibleTemperature1))
                {
                    double min = Cfg.Screen.Temperature.FromCelsius(recording.MinRecordedTemperature);
                    double max = Cfg.Screen.Temperature.FromCelsius(recording.MaxRecordedTemperature);
                    SetTemperatureRange(min, max, TemperatureBias);
                }
                else SetTemperatureRange(recording.MinVisibleTemperature1, recording.MaxVisibleTemperature1, 0);

                // Events are read from the recording argument, but the sequence bounds come from
                // ActiveRecording. Both bounds are inclusive, so with first 10 and last 20, events
                // 10 and 20 are both plotted if they are Depth events.
                foreach (MemoryToolEvent e in recording.Events)
                {
                    if (e.Type == MemoryToolEvent.EventType.Depth &&
                        e.EventNumber >= ActiveRecording.ActiveGradientSequence.FirstEventNumber &&
                        e.EventNumber <= ActiveRecording.ActiveGradientSequence.LastEventNumber)
                    {
                        pressure = Cfg.Screen.Pressure.FromPSIA(e.Pressure);
                        temperature = Cfg.Screen.Temperature.FromCelsius(e.Temperature);
                        depth = Cfg.Screen.Depth.FromMeters(e.Depth);
                        AppendPlotData(depth, pressure, temperature);
                    }
                }

                // The depth zoom is reset to the full extent of the newly appended data.
                DepthVisibleRange = (DoubleRange)XDAxis.GetMaximumRange();
                UpdateGradientAnnotations();
                AutoScalePlot();
            }
        }

        /// <summary>
        /// While pressure is shown, temperature uses a 0.50 bias. Otherwise its bias is 0. The plot
        /// is then refit, and annotation visibility is recomputed against the new flag.
        /// </summary>
        protected override void OnShowPressureChanged(bool value)
        {
            TemperatureBias = value ? DEFAULT_GRADIENT_TEMPERATURE_BIAS : 0;
            FitPlotToData();
            ShowGradientAnnotations();
        }

        protected override void OnShowTemperatureChanged(bool value)
        {
            PressureBias = value ? DEFAULT_GRADIENT_PRESSURE_BIAS : 0;
            FitPlotToData();
            ShowGradientAnnotations();
        }

        /// <summary>
        /// Returns null for a null event. A PressureGradient event is placed on the pressure axis,
        /// and every other type goes on the temperature axis. The axis IDs must match those
        /// declared for the chart.
        /// </summary>
        private IAnnotation CreateGradientAnnotation(MemoryToolEvent e)
        {
            EventAnnotation EventAnn = null;
            if (e != null)
            {
                Info.Log.LogTrace("GradientPlot.CreateGradientAnnotation(" + e.EventNumber + ")" + e.Type.ToString() + ")");
                EventAnn = new EventAnnotation(e);
                if (e.Type == MemoryToolEvent.EventType.PressureGradient)
                {
                    EventAnn.Y1 = Cfg.Screen.Pressure.FromPSIA(e.Pressure);
                    EventAnn.YAxisId = "PressureAxisId";
                }
                else
                {
                    EventAnn.Y1 = Cfg.Screen.Temperature.FromCelsius(e.Temperature);
                    EventAnn.YAxisId = "TemperatureAxisId";
                }

                EventAnn.XAxisId = "DepthAxisId";
                EventAnn.X1 = Cfg.Screen.Depth.FromMeters(e.Depth);
                EventAnn.IsHidden = false;
                EventAnn.IsSelected = false;
                EventAnn.Selected += GradientAnnotation_Selected;
                EventAnn.IsEditable = false;
                // Hovering a marker suspends the rollover cursor, and leaving the marker restores
                // it.
                EventAnn.MouseEnter += GradientAnnotation_MouseEnter;
                EventAnn.MouseLeave += GradientAnnotation_MouseLeave;
                EventAnn.MouseRightButtonDown += GradientAnnotation_MouseRightButtonDown;
            }
            return EventAnn;
        }

        private void AddGradientAnnotation(MemoryToolEvent e)
        {
            MvvmUtils.Invoke(() => { DoAddGradientAnnotation(e); });
        }

        /// <summary>
        /// The annotation is added only if creation returned one.
        /// </summary>
        private void DoAddGradientAnnotation(MemoryToolEvent e)
        {
            Info.Log.LogTrace("GradientPlot.DoAddGradientAnnotation(" + e.Depth + "," + e.Type.ToString() + ")");
            IAnnotation annotation = CreateGradientAnnotation(e);
            if (annotation != null) GradientAnnotations.Add(annotation);
        }

        private void DeleteAllGradientAnnotations()
        {
            MvvmUtils.Invoke(() => { DoDeleteAllGradientAnnotations(); });
        }

        private void DoDeleteAllGradientAnnotations()
        {
            Info.Log.LogTrace("GradientPlot.DoDeleteAllGradientAnnotations()");
            GradientAnnotations.Clear();
        }

        private void SelectEvent()
        {
            MvvmUtils.Invoke(() => { DoSelectEvent(); });
        }

        private void DoSelectEvent()
        {
        }

        private void UpdateGradientAnnotations()
        {
            MvvmUtils.Invoke(() => { DoUpdateGradientAnnotations(); });
        }

        /// <summary>
        /// Sequence index 0 means every gradient entry is shown. Otherwise only entries whose
        /// Sequence matches are shown. Each entry yields two synthetic events at its averaged
        /// values, one per gradient type, so three matching entries give six markers. The Do*
        /// methods are called directly because this method already runs inside an Invoke.
        /// </summary>
        private void DoUpdateGradientAnnotations()
        {
            Info.Log.LogTrace("GradientPlot.DoUpdateGradientAnnotations(), GradientIndex=" + ActiveRecording.ActiveGradientIndex);

            if (GradientAnnotations != null)
            {
                GradientAnnotations.Clear();
                foreach (GradientData grad in ActiveRecording.GradientDataList)
                {
                    if (ActiveRecording.ActiveGradientSequenceIndex == 0 || ActiveRecording.ActiveGradientSequenceIndex == grad.Sequence)
                    {
                        MemoryToolEvent me = new MemoryToolEvent(grad.AverageTimeStamp, MemoryToolEvent.EventType.PressureGradient, grad.AveragePressure, grad.AverageTemperature, grad.AverageDepth);
                        me.PressureGradient = grad.PressureGradient;
                        me.TemperatureGradient = grad.TemperatureGradient;
                        DoAddGradientAnnotation(me);
                        me = new MemoryToolEvent(grad.AverageTimeStamp, MemoryToolEvent.EventType.TemperatureGradient, grad.AveragePressure, grad.AverageTemperature, grad.AverageDepth);
                        me.PressureGradient = grad.PressureGradient;
                        me.TemperatureGradient = grad.TemperatureGradient;
                        DoAddGradientAnnotation(me);
                    }
                }
                DoSelectEvent();
                ShowGradientAnnotations();
                Info.Log.LogTrace("GradientPlot.DoUpdateGradientAnnotations() returning");
            }
        }

        /// <summary>
        /// Every item is cast to EventAnnotation during iteration. A marker is hidden when either
        /// its plot's show flag or the recording's gradient-event flag is off.
        /// </summary>
        private void ShowGradientAnnotations()
        {
            Info.Log.LogTrace("ShowGradientAnnotations()");
            if (GradientAnnotations != null)
            {
                foreach (EventAnnotation annotation in GradientAnnotations)
                {
                    if (annotation.MtEvent.Type == MemoryToolEvent.EventType.PressureGradient)
                    {
                        annotation.IsHidden = !ShowPressure1 || !ActiveRecording.ShowPressureGradientEvents;
                    }
                    else
                    {
                        annotation.IsHidden = !ShowTemperature1 || !ActiveRecording.ShowTemperatureGradientEvents;
                    }
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// Series and annotations are cleared together, so markers never outlive the points they
        /// belong to.
        /// </summary>
        public void ClearPlotData()
        {
            _PressureData.Clear();
            _TemperatureData.Clear();
            DeleteAllGradientAnnotations();
        }

        /// <summary>
        /// The same depth is appended to both series, which keeps them aligned point for point.
        /// </summary>
        public void AppendPlotData(double depth, double pressure, double temperature)
        {
            _PressureData.Append(depth, pressure);
            _TemperatureData.Append(depth, temperature);
        }

        /// <summary>
        /// Each series pairs the depths with the matching list element by element.
        /// </summary>
        public void AppendPlotData(System.Collections.Generic.List<double> depths, System.Collections.Generic.List<double> pressures, System.Collections.Generic.List<double> temperatures)
        {
            _PressureData.Append(depths, pressures);
            _TemperatureData.Append(depths, temperatures);
        }

        #endregion Public Methods

        #region Event Handlers

        private void GradientPlot_Context_ExpandPlot_Click(object sender, RoutedEventArgs e)
        {
            FitPlotToData();
        }

        private void GradientPlot_Context_ImageCapture_Click(object sender, RoutedEventArgs e)
        {
            // The file goes under the user images folder in a Gradient subfolder, named GRAD_, the
            // serial number, the current timestamp, and the paper size. The timestamp format
            // begins with an underscore, so two underscores follow the serial number.
            ImageFilePath = Info.UserImagesDir + "\\Gradient\\";
            ImageFilePath = ImageFilePath + "GRAD_" + ActiveRecording.SerialNumber + "_" + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + "_" + Cfg.Report.Paper.Size + ".png";
            BrowseImageFile(Cfg.Report.Paper.Size, 0.5, 200);
        }

        private void GradientAnnotation_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void GradientAnnotation_Selected(object sender, EventArgs e)
        {
        }

        private void GradientAnnotation_MouseLeave(object sender, MouseEventArgs e)
        {
            RolloverCursor.IsEnabled = true;
        }

        private void GradientAnnotation_MouseEnter(object sender, MouseEventArgs e)
        {
            RolloverCursor.IsEnabled = false;
        }

        private void GradientPlot_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// A double-click undoes any depth zoom by restoring the full axis range before
        /// autoscaling.
        /// </summary>
        private void GradientPlot_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DepthVisibleRange = (DoubleRange)XDAxis.GetMaximumRange();
            AutoScalePlot();
        }

        /// <summary>
        /// All plotted values and markers are rebuilt in the new units.
        /// </summary>
        private void MeasurementUnits_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Info.Log.LogInfo("Gradient Plot MeasurementUnits Changed");
            LoadPlotData(ActiveRecording);
            AutoScalePlot();
        }

        /// <summary>
        /// Only these two property names can change whether the no-depths message applies.
        /// </summary>
        private void RecordingsChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasRecordings":
                case "ActiveRecordingIndex":
                    OnPropertyChanged("ShowNoDepthsMessage");
                    break;
            }
        }

        /// <summary>
        /// Toggling a gradient-event flag only changes visibility, with no reload. Event edits
        /// refresh the message, and the plot is reloaded only while the recording still has events.
        /// </summary>
        private void ActiveRecordingChangeHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Recording":
                    OnPropertyChanged("ShowNoDepthsMessage");
                    break;

                case "ShowPressureGradientEvents":
                case "ShowTemperatureGradientEvents":
                    ShowGradientAnnotations();
                    break;

                case "TotalEvents": //fall thru
                case "EventMoved": //fall thru
                case "EventAdded": //fall thru
                case "EventDeleted":
                    OnPropertyChanged("ShowNoDepthsMessage");
                    if (ActiveRecording.TotalEvents > 0) LoadPlotData(ActiveRecording);
                    break;
            }
        }

        /// <summary>
        /// This is how the dialog asks for a rebuild from the current active recording.
        /// </summary>
        private void Base_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UpdatePlot":
                {
                    LoadPlotData(ActiveRecording);
                    break;
                }
            }
        }

        #endregion Event Handlers
    }
}
