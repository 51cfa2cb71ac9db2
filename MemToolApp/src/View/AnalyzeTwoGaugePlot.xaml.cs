/*
 * Draws two recordings' pressure and temperature traces on one chart and lets the user line them
 * up in time with two draggable reference markers. The constructor builds one pressure and one
 * temperature series per recording, binds them to the chart and subscribes to recording,
 * configuration and unit events, most of which lead to StartNewPlot. StartNewPlot stops any
 * running load, clears that recording's series, sets the axes and calls LoadPlotData. LoadPlotData
 * reads samples in blocks, can keep only the stretches above a pressure threshold, and tracks the
 * peak that places the reference marker. The per-recording arrays use index 0 for the active
 * recording and 1 for the secondary one; the owning AnalyzeDialog holds the time offsets and
 * marker times used by alignment and reloads.
 */
using Fenrivel.Logger;
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MemToolApp.View
{
    /******************************************************************************
     *                       TWO GAUGE PLOT                                       *
     *----------------------------------------------------------------------------*/
    /// <summary>
    /// Interaction logic for AnalyzeTwoGaugePlot.xaml
    /// </summary>
    public partial class TwoGaugePlot : PTPlotBase
    {
        // The number of recordings are fixed for this plot.
        public const int NRecordings = 2;

        /// <summary>
        /// Pairs each recording with its pressure and temperature series; InitializeRecordingInfo
        /// fills it in index order, active recording first.
        /// </summary>
        private List<PTPlotInfo> PTInfo;
        /// <summary>
        /// One series per recording, indexed like the other per-recording arrays; the constructor
        /// binds them to the chart's renderable series, so ClearPlotData and AppendPlotData change
        /// what is drawn.
        /// </summary>
        private XyDataSeries<TimeSpan, double>[] _PressureData;
        private XyDataSeries<TimeSpan, double>[] _TemperatureData;

        // Reference Markers
        private ReferenceMarker[] Reference;

        // Loading data plot data and auto-scaling the plot
        private int[]      NextSampleIndex;
        /// <summary>
        /// Highest converted pressure seen so far for each recording, and the offset-adjusted time
        /// it occurred; ClearPlotData resets them to double.MinValue and zero so the first kept
        /// sample replaces them, and the time places the reference marker when the recording
        /// completes.
        /// </summary>
        private double[]   HighPressure;
        private TimeSpan[] HighTimeStamp;
        /// <summary>
        /// EnablePlotLoad is the request to keep loading and PlotLoading marks a load as underway;
        /// StartNewPlot sets both before LoadPlotData, StopPlotLoad clears the request, and
        /// LoadPlotData clears PlotLoading when it is stopped or the recording is complete.
        /// </summary>
        private bool[]     EnablePlotLoad;
        private bool[]     PlotLoading;

        // Owning AnalyzeDialog (data context of this plot)
        private AnalyzeDialog _Base;
        /// <summary>
        /// Null until the Loaded handler casts the DataContext; StartNewPlot and the axis-toggle
        /// overrides do nothing while it is null.
        /// </summary>
        public AnalyzeDialog Base
        {
            get { return _Base; }
            private set { SetValue(ref _Base, value, nameof(Base)); }
        }
        /***************************
         *    REFERENCE MARKERS    *
         ***************************/
        private AnnotationCollection _ReferenceMarkers;
        /// <summary>
        /// Holds the two reference markers built in the constructor; ShowRefMarkers hides or shows
        /// every annotation in it.
        /// </summary>
        public AnnotationCollection ReferenceMarkers
        {
            get { return _ReferenceMarkers; }
            set { SetValue(ref _ReferenceMarkers, value, nameof(ReferenceMarkers)); }
        }

        /// <summary>
        /// Reads and writes the owning dialog's range, so the visible time window is shared with
        /// it; it relies on Base, which is only set once the control has loaded.
        /// </summary>
        public override TimeSpanRange TimeVisibleRange
        {
            get { return Base.TimeVisibleRange; }
            set { Base.TimeVisibleRange = value; }
        }


        private bool _ShowReferenceMarkers;
        public bool ShowReferenceMarkers
        {
            get { return _ShowReferenceMarkers; }
            set
            {
                // ShowRefMarkers runs only when SetValue reports a change, which is why the Loaded
                // handler sets the property to true and then false rather than to false alone.
                if (SetValue(ref _ShowReferenceMarkers, value, nameof(ShowReferenceMarkers)))
                    ShowRefMarkers(value);
            }
        }

        /****************************
         *    TWO-GAUGE PLOT CODE   *
         ****************************/

        // Store the visible min/max in the active recording
        protected override void SetMinMaxVisibleTemperature(double min, double max)
        {
            // Stores the range in the active recording's second set of visible limits;
            // StartNewPlot reads them back for recording 0 in place of the recorded extremes once
            // they are no longer NaN.
            ActiveRecording.MinVisibleTemperature2 = min;
            ActiveRecording.MaxVisibleTemperature2 = max;
        }

        protected override void SetMinMaxVisiblePressure(double min, double max)
        {
            ActiveRecording.MinVisiblePressure2 = min;
            ActiveRecording.MaxVisiblePressure2 = max;
        }

        // Initialize data series
        private void InitializeDataSeries()
        {
            // Each series starts with zero capacity and accepts X values out of order, so appends
            // are not rejected when timestamps do not rise.
            _PressureData    = new XyDataSeries<TimeSpan, double>[NRecordings];
            _TemperatureData = new XyDataSeries<TimeSpan, double>[NRecordings];
            for (int index = 0; index < NRecordings; index++)
            {
                _PressureData[index] = new XyDataSeries<TimeSpan, double>(0);
                _TemperatureData[index] = new XyDataSeries<TimeSpan, double>(0);
                _PressureData[index].AcceptsUnsortedData = true;
                _TemperatureData[index].AcceptsUnsortedData = true;
            }
            _PressureData[0].SeriesName    = "Pressure1";
            _PressureData[1].SeriesName    = "Pressure2";
            _TemperatureData[0].SeriesName = "Temperature1";
            _TemperatureData[1].SeriesName = "Temperature2";
        }

        // Initialize RecordingsInfo with runtime references
        private void InitializeRecordingInfo()
        {
            // Built in index order so the first entry matches the active recording and the second
            // the secondary one; each entry's series names are replaced with localized labels.
            PTInfo = new List<PTPlotInfo>();

            PTPlotInfo Rec1 = new PTPlotInfo(ActiveRecording, Pressure1Series, Temperature1Series);
            Rec1.PressureData.SeriesName = Resx.Main.Parameter_Pressure1;
            Rec1.TemperatureData.SeriesName = Resx.Main.Parameter_Temperature1;
            PTInfo.Add(Rec1);

            PTPlotInfo Rec2 = new PTPlotInfo(SecondaryRecording, Pressure2Series, Temperature2Series);
            Rec2.PressureData.SeriesName = Resx.Main.Parameter_Pressure2;
            Rec2.TemperatureData.SeriesName = Resx.Main.Parameter_Temperature1;
            PTInfo.Add(Rec2);
        }
        // Constructor
        public TwoGaugePlot()
        {
            // The per-recording arrays are sized before any handler is subscribed, so every
            // handler below can index them.
            Reference = new ReferenceMarker[NRecordings];
            NextSampleIndex = new int[NRecordings];
            HighPressure    = new double[NRecordings];
            HighTimeStamp   = new TimeSpan[NRecordings];
            EnablePlotLoad  = new bool[NRecordings];
            PlotLoading     = new bool[NRecordings];

            ID = "TwoGauge";

            InitializeComponent();

            // Binds the layout to the plot itself, while the control's own DataContext stays the
            // owning AnalyzeDialog that the Loaded handler reads.
            LayoutRoot.DataContext = this;

            // Initialize superclass
            Chart = TwoGaugeChart;
            // PTPlotBase works on these axis fields in its range and scaling methods, so they must
            // be set before any plot is started.
            PAxis = PressureAxis;
            TAxis = TemperatureAxis;
            XAxis = TimeAxis;

            Info = AppInfo.Instance;
            Cfg  = AppConfig.Instance;

            // Subscribe to change events
            Recordings.PropertyChanging                 += RecordingsChangingHandler;
            // A recording index change stops that recording's load before the switch; completed
            // data restarts its plot; threshold and unit changes reload both recordings.
            ActiveRecording.PropertyChanged             += ActiveRecordingChangeHandler;
            ActiveRecording.DataSampleSubsetEvent       += ActiveRecording_DataSampleSubsetHandler;
            SecondaryRecording.PropertyChanged          += SecondaryRecordingChangeHandler;
            SecondaryRecording.DataSampleSubsetEvent    += SecondaryRecording_DataSampleSubsetHandler;
            Cfg.PropertyChanged                         += Cfg_PropertyChanged;
            Cfg.Screen.Pressure.PropertyChanged         += MeasurementUnits_PropertyChanged;
            Cfg.Screen.Temperature.PropertyChanged      += MeasurementUnits_PropertyChanged;

            ForcePropertyChange = true;
            InitializeDataSeries();

            ReferenceMarkers = new AnnotationCollection();
            // TryFindResource returns null for a missing key and the as cast gives null for a
            // non-Brush resource, so a marker can be built with a null brush.
            Brush refBrush = this.TryFindResource("Pressure1PlotBrush") as Brush;
            string refName = Resx.Main.TwoGaugePlot_Reference1_Description;
            Reference[0] = new ReferenceMarker(1, refName, refBrush);
            // Both markers share the drag handlers, which turn off the rollover cursor's vertical
            // line during a drag and turn it back on when the drag ends.
            Reference[0].DragStarted += Reference_DragStarted;
            Reference[0].DragEnded += Reference_DragEnded;

            ReferenceMarkers.Add(Reference[0]);

            refBrush = this.TryFindResource("Pressure2PlotBrush") as Brush;
            refName = Resx.Main.TwoGaugePlot_Reference2_Description;
            Reference[1] = new ReferenceMarker(2, refName, refBrush);

            Reference[1].DragStarted += Reference_DragStarted;
            Reference[1].DragEnded += Reference_DragEnded;

            ReferenceMarkers.Add(Reference[1]);

            // Index 0 goes to the "1" renderable series and index 1 to the "2" series; every
            // per-recording index in this class relies on this mapping.
            Pressure1Series.DataSeries      = _PressureData[0];
            Temperature1Series.DataSeries   = _TemperatureData[0];
            Pressure2Series.DataSeries      = _PressureData[1];
            Temperature2Series.DataSeries = _TemperatureData[1];

            // Markers start hidden; the Loaded handler briefly shows them.
            ShowReferenceMarkers = false;

            ForcePropertyChange = false;

            ThemeManager.SetTheme(Chart, PlotTheme);

            // Plot loading waits for Loaded because Base comes from the DataContext, and
            // StartNewPlot returns early until then.
            Loaded += TwoGaugePlot_Loaded;
        }

        private void TwoGaugePlot_Loaded(object sender, RoutedEventArgs args)
        {
            Info.Log.LogTrace("TwoGaugePlot_Loaded()");
            // The cast throws if the DataContext is anything other than an AnalyzeDialog.
            Base = (AnalyzeDialog)DataContext;

            // Removing before adding keeps a single subscription when Loaded fires more than once,
            // as WPF raises it again each time the control rejoins the visual tree.
            Base.PropertyChanged -= Base_PropertyChanged;
            Base.PropertyChanged += Base_PropertyChanged;

            // Recordings that are already complete are plotted here; later completions arrive
            // through the recording change handlers.
            if (ActiveRecording.DataComplete)
            {
                StartNewPlot(0, true);
            }
            if (SecondaryRecording.DataComplete)
            {
                StartNewPlot(1, true);
            }

            // Need to display ReferenceMarkers once in order to initialize their positions for mouse clicking, after that,
            //      keep them hidden
            ShowReferenceMarkers = true;
            ShowReferenceMarkers = false;
        }

        private void StartNewPlot(int recordingIndex, bool init)
        {
            Info.Log.LogTrace($"TwoGaugePlot.StartNewPlot({recordingIndex})");
            // Until the plot is first loaded there is no Base; TwoGaugePlot_Loaded starts the plots then.
            if (Base == null) return;

            // NOTE: Call these in the following order during initialization of new data
            StopPlotLoad(recordingIndex);

            // Clearing after the stop resets NextSampleIndex to 0, so the load below rereads the
            // recording from its first sample, and it resets the peak tracking.
            ClearPlotData(recordingIndex);

            // Only the handlers for a new or completed recording pass true; alignment, threshold
            // and unit reloads pass false, so the dialog's state is not reset for them.
            if (init)
                MvvmUtils.Invoke(() => { Base.InitState(recordingIndex); });

            // Applies the dialog's current time window first; for recording 0 it is replaced below
            // by the span from zero to the total sample time.
            SetTimeRange(Base.MinVisibleTimeStamp, Base.MaxVisibleTimeStamp);

            // Only recording 0 sets the y axes and the time window; recording 1 is drawn against
            // whatever scales recording 0 left.
            if (recordingIndex == 0)
            {
                if (ActiveRecording.HasData)
                {
                    Recording recording = ActiveRecording;

                    // Setup pressure and temperature axis using base class SetPressureRange() and SetTemperatureRange()
                    // Set the axis to match the larger recording (ActiveRecording for this plot)
                    if (double.IsNaN(recording.MinVisiblePressure2))
                    {
                        // NaN means no visible range is stored yet, so the axis spans the recorded
                        // extremes converted from psia to the screen unit and padded by
                        // PressureBias; a stored range is passed through unconverted and with no
                        // bias.
                        double minPressure1 = Cfg.Screen.Pressure.FromPSIA(recording.MinRecordedPressure);
                        double maxPressure1 = Cfg.Screen.Pressure.FromPSIA(recording.MaxRecordedPressure);
                        SetPressureRange(minPressure1, maxPressure1, PressureBias);
                    }
                    else
                    {
                        SetPressureRange(recording.MinVisiblePressure2, recording.MaxVisiblePressure2, 0.0);
                    }

                    if (double.IsNaN(recording.MinVisibleTemperature2))
                    {
                        // The same choice for temperature: recorded extremes converted from
                        // Celsius with TemperatureBias, or the stored range with no bias.
                        double minTemperature1 = Cfg.Screen.Temperature.FromCelsius(recording.MinRecordedTemperature);
                        double maxTemperature1 = Cfg.Screen.Temperature.FromCelsius(recording.MaxRecordedTemperature);
                        SetTemperatureRange(minTemperature1, maxTemperature1, TemperatureBias);
                    }
                    else
                    {
                        SetTemperatureRange(recording.MinVisibleTemperature2, recording.MaxVisibleTemperature2, 0.0);
                    }

                    // The window is reset to the whole recording; when the threshold is on,
                    // LoadPlotData narrows it to the first and last samples kept above it.
                    MinVisibleTimeStamp = TimeSpan.Zero;
                    MaxVisibleTimeStamp = ActiveRecording.TotalSampleTime;
                    SetTimeRange(MinVisibleTimeStamp, MaxVisibleTimeStamp);

                    // Load the plot data of the active recording
                    EnablePlotLoad[recordingIndex] = true;
                    // Both flags are set just before the call, because LoadPlotData does nothing
                    // unless both are true.
                    PlotLoading[recordingIndex] = true;
                    LoadPlotData(recordingIndex, ActiveRecording);
                }
            }
            else
            {
                if (SecondaryRecording.HasData)
                {
                    // Recording 1 only loads data; its axes and time window follow recording 0.
                    EnablePlotLoad[recordingIndex] = true;
                    PlotLoading[recordingIndex] = true;
                    LoadPlotData(recordingIndex, SecondaryRecording);
                }
            }
        }

        /// <summary>
        /// Reads the recording from NextSampleIndex onward in blocks of up to 1000, converts each
        /// sample to screen units and appends each block to the series, saving the read position so
        /// a later call resumes there. With the threshold on it keeps only samples above it, adding
        /// a NaN point where a stretch ends to break the line, and for recording 0 narrows the time
        /// window to the first and last kept sample. Once the recording is complete it places the
        /// reference marker at the peak and rescales.
        /// </summary>
        private void LoadPlotData(int recordingIndex, Recording recording)
        {
            // Arbitrary capacity for copying recordings, value can be anything greater than 0
            DataSample[] SampleData = new DataSample[1000];
            double pressure = double.NaN;
            double temperature = double.NaN;

            // Threshold state lives in base-class fields and is reset on every call, so each load
            // starts below the threshold; the comparison below uses the raw sample pressure, not
            // the converted value.
            EnableDisplayPressureThreshold  = AppConfig.Instance.EnableDisplayPressureThreshold;
            DisplayPressureThreshold        = AppConfig.Instance.DisplayPressureThreshold;
            FirstThresholdCrossing          = true;
            AbovePressureThreshold          = false;
            // A zero timestamp means no sample has been kept above the threshold yet; the
            // end-of-data check tests for it before moving MaxVisibleTimeStamp.
            LatestSampleAboveThreshold      = new DataSample() { Timestamp = TimeSpan.Zero };

            if (EnablePlotLoad[recordingIndex] && PlotLoading[recordingIndex] && recording != null && recording.SamplesAvailable > 0)
            {
                // Every plotted time for this recording is shifted by the dialog's offset for it,
                // so changing that offset moves the whole trace along the time axis.
                TimeSpan timestampOffset = Base.TimeStampOffset[recordingIndex];
                int index = NextSampleIndex[recordingIndex];    // Next index in the sample queue to read

                // SamplesAvailable is read again on each pass of the loop.
                while (index < recording.SamplesAvailable)
                {
                    // Copies up to 1000 samples starting at index into the front of the buffer;
                    // count is how many were copied and is how far index moves on.
                    int count = recording.CopyNSamples(index, SampleData, 0, 1000);

                    if (count > 0)
                    {
                        index += count;

                        // New lists for each block, so each AppendPlotData call adds exactly this
                        // block's points.
                        List<TimeSpan> times = new List<TimeSpan>();
                        List<double> pressures = new List<double>();
                        List<double> temperatures = new List<double>();
                        for (int i = 0; i < count; i++)
                        {
                            DataSample sample = SampleData[i];
                            pressure    = Cfg.Screen.Pressure.FromPSIA(sample.Pressure);
                            temperature = Cfg.Screen.Temperature.FromCelsius(sample.Temperature);
                            // Example with threshold 100 and raw pressures 50, 120, 130, 90, 140:
                            // 50 is skipped, 120 starts a stretch, 130 is added, 90 adds a NaN
                            // point at its time and drops below, and 140 starts a new stretch.
                            if (EnableDisplayPressureThreshold)
                            {
                                // Display pressures above the pressure threshold
                                if (AbovePressureThreshold)
                                {
                                    // Plot sample normally if above threshold
                                    if (sample.Pressure > DisplayPressureThreshold)
                                    {
                                        pressures.Add(pressure);
                                        temperatures.Add(temperature);
                                        times.Add(sample.Timestamp + timestampOffset);

                                        // Save value for detecting when to stop plotting when complete and normalizing time axis in plot
                                        LatestSampleAboveThreshold = sample;

                                        // Update the high pressure and high time values used for aligning paired windows
                                        if (pressure >= HighPressure[recordingIndex])
                                        {
                                            // The test is >=, so when two samples share the peak
                                            // pressure the later one's time is kept.
                                            HighPressure[recordingIndex]  = pressure;
                                            HighTimeStamp[recordingIndex] = sample.Timestamp + timestampOffset;
                                        }
                                    }
                                    else
                                    {
                                        // Add the NaN values last to prevent clipping last segment
                                        AbovePressureThreshold = false;
                                        // The NaN point takes the time of the sample that fell
                                        // below the threshold, which ends the stretch's line there
                                        // instead of joining it to the next stretch.
                                        times.Add(sample.Timestamp + timestampOffset);
                                        pressures.Add(double.NaN);
                                        temperatures.Add(double.NaN);
                                    }
                                }
                                else // Currently below threshold
                                {
                                    // Start new segment if above threshold
                                    if (sample.Pressure > DisplayPressureThreshold)
                                    {
                                        AbovePressureThreshold = true;
                                        pressures.Add(pressure);
                                        temperatures.Add(temperature);
                                        times.Add(sample.Timestamp + timestampOffset);

                                        // Save value for detecting when to stop plotting when complete and normalizing time axis in plot
                                        LatestSampleAboveThreshold = sample;

                                        // Update the high pressure and high time values used for aligning paired windows
                                        if (pressure >= HighPressure[recordingIndex])
                                        {
                                            HighPressure[recordingIndex] = pressure;
                                            HighTimeStamp[recordingIndex] = sample.Timestamp + timestampOffset;
                                        }

                                        // Base time variables on first recording plotted, and first sample above threshold
                                        if ((recordingIndex == 0) && FirstThresholdCrossing)
                                        {
                                            // Only the first crossing in this call for recording 0
                                            // sets the window start, and it uses the sample's own
                                            // timestamp without the offset.
                                            FirstThresholdCrossing = false;
                                            MinVisibleTimeStamp = sample.Timestamp;
                                            SetTimeRange(MinVisibleTimeStamp, MaxVisibleTimeStamp);
                                        }
                                    }
                                    // Else do nothing until first threshold crossing
                                }
                            }
                            else
                            {
                                // Not using pressure thresholds, just add sample
                                pressures.Add(pressure);
                                temperatures.Add(temperature);
                                times.Add(sample.Timestamp + timestampOffset);

                                // Update the high pressure and high time values used for aligning paired windows
                                if (pressure >= HighPressure[recordingIndex])
                                {
                                    HighPressure[recordingIndex] = pressure;
                                    HighTimeStamp[recordingIndex] = sample.Timestamp + timestampOffset;
                                }
                            }
                        }

                        // Append the collected pressure and temperature samples to the plot data
                        AppendPlotData(recordingIndex, times, pressures, temperatures);

                        // After recording 0's last block, the window end moves to the last sample
                        // kept above the threshold; with the threshold off that sample is never
                        // set, so the end stays at the total sample time.
                        if ((recordingIndex == 0) && (index >= recording.SamplesAvailable))
                        {
                            if (LatestSampleAboveThreshold.Timestamp != TimeSpan.Zero)
                            {
                                MaxVisibleTimeStamp = LatestSampleAboveThreshold.Timestamp;
                                SetTimeRange(MinVisibleTimeStamp, MaxVisibleTimeStamp);
                            }
                        }
                    }
                }

                // Save last read index for subsequent calls
                NextSampleIndex[recordingIndex] = index;

                // stop loading more data
                if (!EnablePlotLoad[recordingIndex])
                {
                    // A stop request during the load ends it here, clearing PlotLoading and
                    // skipping marker placement and rescaling.
                    PlotLoading[recordingIndex] = false;

                    return;
                }
                
                // If all data is read from this recording, auto-scale the y-axes to the full pressure and temperature ranges
                if (recording.Complete)
                {
                    // Place the reference marker at the peak pressure timestamp
                    //      Only set reference marker if one has not already been set
                    if (Base.MarkerTimeStamp[recordingIndex] == TimeSpan.MinValue)
                        SetReferenceMarker(recordingIndex, HighTimeStamp[recordingIndex]);

                    // Runs each time a complete recording finishes loading; the marker above is
                    // placed only when the dialog still holds TimeSpan.MinValue for it, so a
                    // marker the user has already set is kept.
                    AutoScalePlot();
                    PlotLoading[recordingIndex] = false;
                }
            }
        }
        private void StopPlotLoad(int recordingIndex)
        {
            // Only clears the request flag; a running load sees it after its read loop and returns
            // without rescaling.
            Info.Log.LogTrace($"TwoGaugePlot.StopPlotLoad({recordingIndex})");

            // Stop loading the plot and give a pending load a moment to finish
            EnablePlotLoad[recordingIndex] = false;
            // PlotLoading stays true after a load that ended while its recording was still
            // incomplete, so the pause also happens in that case.
            if (PlotLoading[recordingIndex])
            {
                Thread.Sleep(200);
            }
        }

        private void SetReferenceMarker(int index, TimeSpan timestamp)
        {
            Info.Log.LogTrace($"TwoGaugePlot.SetReferenceMarker({index})");
            // The dialog stores the marker time without the offset, and ResetReferenceMarkers adds
            // the current offset back; for example a timestamp of 00:05:00 with an offset of
            // 00:01:00 is stored as 00:04:00.
            Base.MarkerTimeStamp[index] = timestamp - Base.TimeStampOffset[index];
            MvvmUtils.Invoke(() => { Reference[index].X1 = timestamp; });
        }
        private void ResetReferenceMarkers()
        {
            Info.Log.LogTrace("TwoGaugePlot.ResetReferenceMarkers()");
            MvvmUtils.Invoke(() =>
            {
                // Re-applies each stored time with the dialog's current offset, so a marker
                // follows its trace after the offset changes.
                Reference[0].X1 = Base.MarkerTimeStamp[0] + Base.TimeStampOffset[0];
                Reference[1].X1 = Base.MarkerTimeStamp[1] + Base.TimeStampOffset[1];
            });
        }
        private void ShowRefMarkers(bool show = true)
        {
            MvvmUtils.Invoke(() =>
            {
                foreach (var ann in ReferenceMarkers)
                {
                    ann.IsHidden = !show;
                }
            });
        }
        #region Plot Override Events
        protected override void OnShowPressureChanged(bool value)
        {
            if (Base != null)
            {
                // The pressure axis shows when either gauge's pressure is on and the difference
                // only when both are; TemperatureBias becomes -1.0 with the pressure axis shown,
                // else 0.0, and StartNewPlot passes it when setting the temperature range from the
                // recorded extremes.
                Base.ShowPressureAxis = ShowPressure1 || ShowPressure2;
                Base.ShowPressureDiff = ShowPressure1 && ShowPressure2;
                TemperatureBias = Base.ShowPressureAxis ? -1.0 : 0.0;

                FitPlotToData();
            }
        }

        protected override void OnShowTemperatureChanged(bool value)
        {
            if (Base != null)
            {
                Base.ShowTemperatureAxis = ShowTemperature1 || ShowTemperature2;
                Base.ShowTemperatureDiff = ShowTemperature1 && ShowTemperature2;
                // PressureBias becomes 0.5 with the temperature axis shown, else 0.0, and is used
                // when the pressure range is set from the recorded extremes.
                PressureBias = Base.ShowTemperatureAxis ? 0.5 : 0.0;

                if (TemperatureAxis != null)
                    RightAxisWidth = TemperatureAxis.ActualWidth;
                else
                    RightAxisWidth = Base.ShowTemperatureAxis ? 70 : 0;  // will be overridden with actual width after initial load, use similar initial value

                FitPlotToData();
            }
        }
        #endregion

        #region Plot Data Handling
        public void ClearPlotData(int index)
        {
            // Clears one recording's series but blanks all four legend values; the read position
            // goes back to 0 and the peak to double.MinValue so any kept sample replaces it.
            _PressureData[index].Clear();
            _TemperatureData[index].Clear();
            Pressure1RolloverLegend.SeriesYValue = double.NaN;
            Temperature1RolloverLegend.SeriesYValue = double.NaN;
            Pressure2RolloverLegend.SeriesYValue = double.NaN;
            Temperature2RolloverLegend.SeriesYValue = double.NaN;
            NextSampleIndex[index] = 0;
            HighPressure[index]  = double.MinValue;
            HighTimeStamp[index] = TimeSpan.Zero;
        }

        public void AppendPlotData(int index, TimeSpan time, double pressure, double temperature)
        {
            // Appends the same time to both series so pressure and temperature points stay paired.
            _PressureData[index].Append(time, pressure);
            _TemperatureData[index].Append(time, temperature);
        }

        public void AppendPlotData(int index, List<TimeSpan> times, List<double> pressures, List<double> temperatures)
        {
            // The times list is shared by both series; LoadPlotData always adds to all three lists
            // together, so their lengths match.
            _PressureData[index].Append(times, pressures);
            _TemperatureData[index].Append(times, temperatures);
        }
        #endregion
        #region Plot UI Controls
        private void btnAlignRecordings_Click(object sender, RoutedEventArgs e)
        {
            // The offset is marker 0's time minus marker 1's; with markers at 00:10:00 and
            // 00:07:00 it is 00:03:00, which goes to the dialog through UpdateState before both
            // recordings are reloaded.
            TimeSpan timeStampOffset = (TimeSpan)Reference[0].X1 - (TimeSpan)Reference[1].X1;

            Info.Log.LogTrace($"btnAlignRecordings_Click(), Ref0={(TimeSpan)Reference[0].X1}, Ref1={(TimeSpan)Reference[1].X1}, Offset={timeStampOffset}");

            Base.UpdateState(timeStampOffset, false, 0);

            // Both reloads pass init false, so the dialog's state is kept and every point is
            // replotted with whatever offsets UpdateState left in the dialog.
            StartNewPlot(0, false);
            StartNewPlot(1, false);

            // Markers are moved from their stored times after the reload, then hidden again.
            ResetReferenceMarkers();
            ShowReferenceMarkers = false;
        }

        private void Reference_DragStarted(object sender, EventArgs e)
        {
            RolloverCursor.DrawVerticalLine = false;
        }
        private void Reference_DragEnded(object sender, EventArgs e)
        {
            RolloverCursor.DrawVerticalLine = true;
        }
        #region Base Application Context Menu Events
        private void TwoGaugePlot_Context_ExpandPlot_Click(object sender, RoutedEventArgs e)
        {
            FitPlotToData();
        }

        private void TwoGaugePlot_Context_ImageCapture_Click(object sender, RoutedEventArgs e)
        {
            // Builds a path under UserImagesDir in a TwoGauge folder, named DUAL_, the two serial
            // numbers, the current time and the paper size; the time format starts with an
            // underscore, so two underscores come before the time.
            ImageFilePath  = Info.UserImagesDir + @"\TwoGauge\";
            ImageFilePath += "DUAL_" + ActiveRecording.SerialNumber + "_" + SecondaryRecording.SerialNumber + "_";
            ImageFilePath += DateTime.Now.ToString("_yyyyMMdd_HHmmss");
            ImageFilePath += "_" + Cfg.Report.Paper.Size.ToString() + ".png";

            // The markers are hidden only for the capture and then returned to their previous
            // visibility.
            bool restoreReference = ShowReferenceMarkers;
            ShowReferenceMarkers = false;
            BrowseImageFile(Cfg.Report.Paper.Size, 0.50, 200);
            ShowReferenceMarkers = restoreReference;
        }
        #endregion
        #endregion
        #region Recording Event Handlers
        /**********************************************
         *    RECORDINGS AND RECORDINGINFO PROPERTIES *
         **********************************************/
        private void RecordingsChangingHandler(object sender, PropertyChangingEventArgs e)
        {
            // Runs on PropertyChanging, before the index switches, so the old recording's load is
            // stopped before a new one can begin.
            switch (e.PropertyName)
            {
                case nameof(RecordingManager.ActiveRecordingIndex):
                    StopPlotLoad(0);
                    break;
                case nameof(RecordingManager.SecondaryRecordingIndex):
                    StopPlotLoad(1);
                    break;
                default:
                    break;
            }
        }

        private void ActiveRecordingChangeHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A whole-recording change or a DataComplete change restarts the plot, but only
                // when the recording reports Complete; init true resets the dialog's state for it.
                case "Recording":
                case nameof(ActiveRecording.DataComplete):
                    if (ActiveRecording.Complete)
                        StartNewPlot(0, true);
                    break;
                default:
                    break;
            }
        }
        private void ActiveRecording_DataSampleSubsetHandler(object sender, ArraySegment<DataSample> subset, int startIndex)
        {
        }

        private void SecondaryRecordingChangeHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Same rule as for the active recording, applied to index 1.
                case "Recording":
                case nameof(SecondaryRecording.DataComplete):
                    if (SecondaryRecording.Complete)
                        StartNewPlot(1, true);
                    break;
                default:
                    break;
            }
        }
        private void SecondaryRecording_DataSampleSubsetHandler(object sender, ArraySegment<DataSample> subset, int startIndex)
        {
        }

        private void Base_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Each case only writes a log entry, and only when the validity of the two recordings
            // matches the plot named in the event.
            switch (args.PropertyName)
            {
                case "LoadPrimaryPlot":
                    if (Base.ActiveRecordingValid && !Base.SecondaryRecordingValid)
                        Info.Log.LogInfo("TwoGaugePlot LoadPrimaryPlot, no action");
                    break;
                case "LoadSecondaryPlot":
                    if (!Base.ActiveRecordingValid && Base.SecondaryRecordingValid)
                        Info.Log.LogInfo("TwoGaugePlot LoadSecondaryPlot, no action");
                    break;
                case "LoadDifferencePlot":
                    if (Base.ActiveRecordingValid && Base.SecondaryRecordingValid)
                        Info.Log.LogInfo("TwoGaugePlot LoadDifferencePlot, no action");
                    break;
                default:
                    break;
            }
        }

        private void Cfg_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A threshold change, or turning it on or off, reloads both recordings;
                // LoadPlotData reads both settings from AppConfig on each call.
                case nameof(AppConfig.EnableDisplayPressureThreshold):
                case nameof(AppConfig.DisplayPressureThreshold):
                    StartNewPlot(0, false);
                    StartNewPlot(1, false);
                    break;
                default:
                    break;
            }
        }
        private void MeasurementUnits_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change in either unit setting reloads both recordings, because samples
            // are converted to screen units as they are loaded.
            StartNewPlot(0, false);
            StartNewPlot(1, false);
        }

        #endregion

        #region Mouse Double Click Handler
        private void TwoGaugeChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click resets the time window to the time axis's full range and rescales the
            // plot.
            TimeVisibleRange = (TimeSpanRange)XAxis.GetMaximumRange();
            AutoScalePlot();
        }
        #endregion
    }
}
