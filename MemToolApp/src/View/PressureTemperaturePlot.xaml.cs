/*
 * Plots a recording's pressure and temperature against elapsed time on a SciChart chart, and keeps
 * event markers on the chart in step with the ActiveRecording model. StartNewPlot resets the
 * series and the per-plot state, sets the axes, and precomputes where the line must break.
 * LoadPlotData then pulls samples from ActiveRecording in blocks of up to 1000 and converts them
 * to the configured screen units. It inserts NaN points to break the line at stop events, start
 * delays and threshold crossings, and appends each block to both series. Each change to
 * SamplesAvailable resumes the load from NextSampleIndex; once every sample is in, SampleIndexList
 * is frozen into SampleIndexLUT, which maps a plot point back to its sample for the rollover
 * cursor, and the markers are rebuilt. Property-change handlers on the recording, the
 * configuration and the unit settings restart or refresh the plot, while mouse, context-menu and
 * marker callbacks add, edit, drag or select events and set the axis ranges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using Fenrivel.Mvvm;
using SciChart.Charting.ChartModifiers;
using SciChart.Data.Model;
using Lorvarix.MemoryToolLib;

namespace MemToolApp.View
{   
    /// <summary>
    /// Interaction logic for PressureTemperaturePlot.xaml
    /// </summary>
    public partial class PressureTemperaturePlot : PTPlotBase
    {
        /// <summary>
        /// Both series hold values already converted to the screen's pressure and temperature
        /// units, which is why a unit change reloads the plot rather than rescaling it. The two
        /// series are only ever cleared together and appended together with the same X values, so
        /// an index into one is valid for the other, which EventAnnotation_DragEnded relies on.
        /// </summary>
        private XyDataSeries<TimeSpan, double> _PressureData;
        private XyDataSeries<TimeSpan, double> _TemperatureData;
        /// <summary>
        /// MousePoint is the last right-click position relative to LayoutRoot and is used to place
        /// the new-event dialog. PlotPoint is the same click relative to the chart's grid-lines
        /// panel and is used to hit-test the series. Both are captured in
        /// PTChart_MouseRightButtonDown before a context-menu item uses them.
        /// </summary>
        private Point MousePoint;
        private Point PlotPoint;

        /// <summary>
        /// PlotLoading stays true from StartNewPlot until LoadPlotData has taken every sample or
        /// has been stopped, and while it is true the config and unit handlers do not restart the
        /// plot. EnablePlotLoad is the stop request that LoadPlotData's block loop checks before
        /// each block.
        /// </summary>
        private bool PlotLoading = false;
        private bool EnablePlotLoad = false;

        /// <summary>
        /// Recording index of the next sample to fetch; LoadPlotData advances it by each block's
        /// count, so a later call continues where the previous one stopped.
        /// </summary>
        private int NextSampleIndex = 0;

        /// <summary>
        /// SampleIndexList gets exactly one entry for each point appended to the series: the
        /// recording sample index for a real point and -1 for a NaN gap point. After a complete
        /// load it is copied into SampleIndexLUT, so that SampleIndexLUT[plotIndex] gives the
        /// sample index; the LUT stays null until then.
        /// </summary>
        private int[] SampleIndexLUT = null;
        private List<int> SampleIndexList = null;

        /// <summary>
        /// Recorded extremes, in PSIA and Celsius, that the current axis scales were computed from;
        /// LoadPlotData refits an axis when the recording's extremes move outside them.
        /// </summary>
        private double MinPlotPressure = 0.0;
        private double MaxPlotPressure = 0.0;
        private double MinPlotTemperature = 0.0;
        private double MaxPlotTemperature = 0.0;

        /// <summary>
        /// Stop-type event times, each shifted by 0.1 ms and consumed in list order by
        /// LoadPlotData. NextStopEventTimeStamp is the next one not yet passed and becomes
        /// TimeSpan.MaxValue once the list is used up.
        /// </summary>
        private List<TimeSpan> StopEventTimeStamps = null;
        private TimeSpan NextStopEventTimeStamp = TimeSpan.Zero;
        private int NextStopEventIndex = 0;
        /// <summary>
        /// StartDelaySteps holds the step numbers (position plus one) of delayed program steps.
        /// NextStartDelayStep is the next of these to match against sample.ProgramStepNumber, or -1
        /// when none remain. PrevSampleTimeStamp is the last sample seen and sets where a
        /// start-delay gap goes.
        /// </summary>
        private List<int> StartDelaySteps;
        private int NextStartDelayStep;
        private int NextStartDelayIndex;
        private TimeSpan PrevSampleTimeStamp;

        public PressureTemperaturePlot()
        {
            ID = "PT";
            InitializeComponent();
            // Bindings inside LayoutRoot resolve against this control, while the control's own
            // DataContext stays inherited from its host and is read as a DataDialog in the Loaded
            // handler.
            LayoutRoot.DataContext = this;

            // Hands the chart and its three axes to the PTPlotBase properties; this has to follow
            // InitializeComponent, which creates these named elements.
            this.Chart = PTChart;
            this.PAxis = PressureAxis;
            this.TAxis = TemperatureAxis;
            this.XAxis = TimeAxis;

            // These subscriptions drive the plot: recording property changes (samples, events,
            // completion), configuration changes, this control's own PlotActiveIndex changes, and
            // unit changes on the pressure and temperature screen settings.
            ActiveRecording.PropertyChanged += new PropertyChangedEventHandler(ActiveRecordingChangeHandler);
            ActiveRecording.DataSampleSubsetEvent += new Model.Recording.DataSampleSubsetHandler(ActiveRecording_DataSampleSubsetHandler);
            Cfg.PropertyChanged += Cfg_PropertyChanged;
            PropertyChanged += This_PropertyChanged;

            Cfg.Screen.Pressure.PropertyChanged += Pressure_PropertyChanged;
            Cfg.Screen.Temperature.PropertyChanged += Temperature_PropertyChanged;

            _PressureData = new XyDataSeries<TimeSpan, double>() { SeriesName = "Pressure" };
            _TemperatureData = new XyDataSeries<TimeSpan, double>() { SeriesName = "Temperature" };
            // Gap points can carry an X that is not after the previous point. For example, a
            // start-delay gap sits 100 ms after the previous sample, which may be later than the
            // sample that follows it. The series therefore have to accept unsorted appends.
            _PressureData.AcceptsUnsortedData = true;
            _TemperatureData.AcceptsUnsortedData = true;
            PressureSeries.DataSeries = _PressureData;
            TemperatureSeries.DataSeries = _TemperatureData;

            // Created before the first StartNewPlot below, because ClearPlotData empties this
            // collection through DeleteAllEventAnnotations.
            this.EventAnnotations = new AnnotationCollection();

            ThemeManager.SetTheme(PTChart, this.PlotTheme);

            // A recording that already has samples is plotted at once; this must come after the
            // series and the annotation collection are created, because StartNewPlot calls
            // ClearPlotData first.
            if (ActiveRecording.SamplesAvailable > 0)
            {
                StartNewPlot();
                LoadPlotData();
            }
            Loaded += PressureTemperaturePlot_Loaded;
        }

        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree, so each handler is
        /// removed before it is added, which keeps exactly one subscription.
        /// </summary>
        private void PressureTemperaturePlot_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("PressureTemperaturePlot_Loaded()");

            // The inherited DataContext of the control itself is used here, not LayoutRoot's,
            // which was pointed at this control in the constructor.
            Base = (DataDialog)this.DataContext;
            Base.PropertyChanged -= Base_PropertyChanged;
            Base.PropertyChanged += Base_PropertyChanged;

            RolloverCursor.PropertyChanged -= RolloverCursor_PropertyChanged;
            RolloverCursor.PropertyChanged += RolloverCursor_PropertyChanged;
            RolloverCursor.SeriesData.SeriesInfo.CollectionChanged -= SeriesInfo_CollectionChanged;
            RolloverCursor.SeriesData.SeriesInfo.CollectionChanged += SeriesInfo_CollectionChanged;
        }

        private void SeriesInfo_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        private void RolloverCursor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region PROPERTIES
        private DataDialog _Base;
        public DataDialog Base
        {
            get { return _Base; }
            private set { SetValue(ref _Base, value, nameof(Base)); }
        }


        private DateTime _DataStartTime;
        /// <summary>
        /// Absolute start of the visible window, the recording start time plus the time-axis
        /// minimum; when the setter reports a change, the display string is rebuilt with the
        /// configured date-time format.
        /// </summary>
        public DateTime DataStartTime
        {
            get
            {
                return GetDateTimeValue(_DataStartTime);
            }
            set
            {
                if (SetDateTimeValue(ref _DataStartTime, value, nameof(DataStartTime)))
                    DataStartTimeStr = _DataStartTime.ToString(Cfg.Screen.Formats.DateTimeFormat);
            }
        }

        private string _DataStartTimeStr;
        public string DataStartTimeStr
        {
            get { return _DataStartTimeStr; }
            set { SetValue(ref _DataStartTimeStr, value, nameof(DataStartTimeStr)); }
        }

        private DateTime _DataEndTime;
        /// <summary>
        /// Absolute end of the visible window; it mirrors DataStartTime and is formatted the same
        /// way.
        /// </summary>
        public DateTime DataEndTime
        {
            get
            {
                return GetDateTimeValue(_DataEndTime);
            }
            set
            {
                if (SetDateTimeValue(ref _DataEndTime, value, nameof(DataEndTime)))
                    DataEndTimeStr = _DataEndTime.ToString(Cfg.Screen.Formats.DateTimeFormat);
            }
        }

        private string _DataEndTimeStr;
        public string DataEndTimeStr
        {
            get { return _DataEndTimeStr; }
            set { SetValue(ref _DataEndTimeStr, value, nameof(DataEndTimeStr)); }
        }

        private TimeSpanRange _TimeVisibleRange;
        /// <summary>
        /// Visible time-axis range. The setter ignores undefined or unchanged ranges and widens a
        /// window narrower than Cfg.MinTimeRange about its center. A window wider than
        /// Cfg.MaxTimeRange is dropped entirely, which leaves the previous range in place.
        /// </summary>
        public override TimeSpanRange TimeVisibleRange
        {
            get
            {
                return _TimeVisibleRange;
            }
            set
            {
                if (value.IsDefined && _TimeVisibleRange != value)
                {
                    TimeSpan timeRange = value.Max - value.Min;
                    if (timeRange < Cfg.MinTimeRange)
                    {
                        // Example with a MinTimeRange of 10 s: a request for 100 s..102 s gives a
                        // center of 101 s and a half-width of 5 s, so the range becomes 96 s..106
                        // s.
                        long add = Cfg.MinTimeRange.Ticks / 2;
                        long center = (value.Max.Ticks + value.Min.Ticks) / 2;
                        value.Max = TimeSpan.FromTicks(center + add);
                        value.Min = TimeSpan.FromTicks(center - add);
                    }
                    else if (timeRange > Cfg.MaxTimeRange)
                    {
                        return;
                    }

                    // Only an actual change is pushed to ActiveRecording's visible time stamps and
                    // to the displayed start and end times.
                    if (SetValue(ref _TimeVisibleRange, value, nameof(TimeVisibleRange)))
                    {
                        ActiveRecording.MinVisibleTimeStamp1 = value.Min;
                        ActiveRecording.MaxVisibleTimeStamp1 = value.Max;
                        DataStartTime = ActiveRecording.RecordingStartTime + value.Min;
                        DataEndTime = ActiveRecording.RecordingStartTime + value.Max;
                    }
                }
            }
        }

        private AnnotationCollection _EventAnnotations;
        public AnnotationCollection EventAnnotations
        {
            get { return _EventAnnotations; }
            set { SetValue(ref _EventAnnotations, value, nameof(EventAnnotations)); }
        }

        private MemoryToolEvent _ActiveEvent;
        public MemoryToolEvent ActiveEvent
        {
            get { return _ActiveEvent; }
            set { SetValue(ref _ActiveEvent, value, nameof(ActiveEvent)); }
        }

        #endregion PROPERTIES

        #region METHODS



        /// <summary>
        /// Both overrides forward the y-axis visible range they receive to ActiveRecording,
        /// unchanged.
        /// </summary>
        protected override void SetMinMaxVisibleTemperature(double min, double max)
        {
            ActiveRecording.MinVisibleTemperature1 = min;
            ActiveRecording.MaxVisibleTemperature1 = max;
        }

        protected override void SetMinMaxVisiblePressure(double min, double max)
        {
            ActiveRecording.MinVisiblePressure1 = min;
            ActiveRecording.MaxVisiblePressure1 = max;
        }

        /// <summary>
        /// Recomputes both displayed times from ActiveRecording's visible time stamps. The backing
        /// fields are set to DateTime.MinValue first, so each new value differs from the stored one
        /// and passes the setter's change test. The strings are then rebuilt even when the time is
        /// the same, as after a format change or a new RecordingStartTime.
        /// </summary>
        private void UpdateDataStartEndTimes()
        {
            _DataStartTime = DateTime.MinValue;
            DataStartTime = ActiveRecording.RecordingStartTime + ActiveRecording.MinVisibleTimeStamp1;
            _DataEndTime = DateTime.MinValue;
            DataEndTime = ActiveRecording.RecordingStartTime + ActiveRecording.MaxVisibleTimeStamp1;
        }

        /// <summary>
        /// Resets everything for a fresh load. It stops any load, clears the series and markers,
        /// rewinds the sample cursor, and sets the visible window to the whole recording. It also
        /// refits both y-axes, copies the threshold settings, and precomputes the stop-event and
        /// start-delay break points. It ends with both load flags set; the plot is filled by the
        /// LoadPlotData calls that follow it or that later SamplesAvailable changes trigger.
        /// </summary>
        private void StartNewPlot()
        {
            Info.Log.LogTrace("PressureTemperaturePlot.StartNewPlot()");
            StopPlotLoad();
            ClearPlotData();

            this.NextSampleIndex = 0;
            // The list starts empty, in step with the cleared series; dropping the LUT makes
            // PlotActiveIndex lookups do nothing until the new load completes.
            this.SampleIndexList = new List<int>();
            this.SampleIndexLUT = null;
            TimeSpan totalSampleTime = ActiveRecording.TotalSampleTime;
            ActiveRecording.MinVisibleTimeStamp1 = TimeSpan.Zero;
            ActiveRecording.MaxVisibleTimeStamp1 = totalSampleTime;
            this.MinVisibleTimeStamp = TimeSpan.Zero;
            this.MaxVisibleTimeStamp = totalSampleTime;
            SetTimeRange(this.MinVisibleTimeStamp, this.MaxVisibleTimeStamp);
            SetPressurePlotScale();
            SetTemperaturePlotScale();
            // The threshold settings are copied here once per plot, and LoadPlotData reads only
            // these copies.
            this.EnableDisplayPressureThreshold = AppConfig.Instance.EnableDisplayPressureThreshold;
            this.DisplayPressureThreshold = AppConfig.Instance.DisplayPressureThreshold;
            // FirstThresholdCrossing lets LoadPlotData move the window start to the first sample
            // above the threshold. A LatestSampleAboveThreshold with a zero timestamp means no
            // sample has been above it yet.
            this.FirstThresholdCrossing = true;
            this.AbovePressureThreshold = false;
            this.LatestSampleAboveThreshold = new DataSample() { Timestamp = TimeSpan.Zero };

            // A blank or whitespace title is shown as no title rather than as an empty one.
            PTChart.ChartTitle = string.IsNullOrWhiteSpace(ActiveRecording.PlotTitle) ? null : ActiveRecording.PlotTitle;

            // Power interrupts, stop-recording and below-threshold events each end a stretch of
            // data. Each time is shifted 0.1 ms later, so a sample stamped exactly at the event
            // fails LoadPlotData's strict greater-than test, and the break goes before the first
            // sample after it.
            StopEventTimeStamps = new List<TimeSpan>();
            NextStopEventIndex = 0;
            int e = 0;
            foreach (MemoryToolEvent ev in ActiveRecording.Events)
            {
                switch(ev.Type)
                {
                    case MemoryToolEvent.EventType.PowerInterrupt:
                    case MemoryToolEvent.EventType.StopRecording:
                    case MemoryToolEvent.EventType.BelowThreshold:
                        Info.Log.LogVerbose("PressureTemperaturePlotStartNewPlot(): " + ev.Type + " Event " + e + " found: " + ev.TimeStamp);
                        StopEventTimeStamps.Add(ev.TimeStamp + TimeSpan.FromMilliseconds(0.1));
                        e++;
                        break;
                    default:
                        break;
                }
            }

            // With no stop events the marker is zero, so the first sample stamped after zero still
            // gets one NaN point at time zero; after that the marker becomes TimeSpan.MaxValue and
            // no further stop breaks occur.
            if (StopEventTimeStamps.Count > 0)
            {
                NextStopEventTimeStamp = StopEventTimeStamps[0];
            }
            else
            {
                NextStopEventTimeStamp = TimeSpan.Zero;
            }


            // For each program step after the first that has a positive StartDelay, records its
            // position plus one, which is the number compared with sample.ProgramStepNumber.
            // Example: steps with delays 0, 5 s, 0 and 3 s give positions 1 and 3, so
            // StartDelaySteps is [2, 4]; a delay on the first step never causes a break.
            StartDelaySteps = new List<int>();
            NextStartDelayIndex = 0;
            PrevSampleTimeStamp = TimeSpan.Zero;
            int psCount = 0;
            foreach (ProgramStep programStep in ActiveRecording.ProgramSteps)
            {
                if (programStep.StartDelay > TimeSpan.Zero)
                {
                    if(psCount > 0)
                    {
                        StartDelaySteps.Add(psCount + 1);
                    }
                }
                ++psCount;
            }
            if(StartDelaySteps.Count > 0)
            {
                NextStartDelayStep = StartDelaySteps[0];
            }
            else
            {
                NextStartDelayStep = -1;
            }

            // Both flags are needed for LoadPlotData to do anything; StopPlotLoad clears the
            // first, and LoadPlotData clears the second when it finishes or is stopped.
            EnablePlotLoad = true;
            PlotLoading = true;
        }

        /// <summary>
        /// Stores the recorded extremes in PSIA as the basis for the scale, converts them to screen
        /// units, and passes that range with Cfg.MinPressureRange and the current PressureBias to
        /// YZoomPlotAdjust, whose result becomes the visible pressure range.
        /// </summary>
        private void SetPressurePlotScale()
        {
            MinPlotPressure = ActiveRecording.MinRecordedPressure;
            MaxPlotPressure = ActiveRecording.MaxRecordedPressure;

            double min = Cfg.Screen.Pressure.FromPSIA(MinPlotPressure);
            double max = Cfg.Screen.Pressure.FromPSIA(MaxPlotPressure);
            DoubleRange autoVisibleRange = new DoubleRange(min, max);

            PressureVisibleRange = YZoomPlotAdjust(autoVisibleRange, Cfg.MinPressureRange, this.PressureBias);
        }

        /// <summary>
        /// Same as SetPressurePlotScale for temperature: the Celsius extremes become the basis, and
        /// the converted range goes through YZoomPlotAdjust with Cfg.MinTemperatureRange and
        /// TemperatureBias.
        /// </summary>
        private void SetTemperaturePlotScale()
        {
            MinPlotTemperature = ActiveRecording.MinRecordedTemperature;
            MaxPlotTemperature = ActiveRecording.MaxRecordedTemperature;

            double min = Cfg.Screen.Temperature.FromCelsius(MinPlotTemperature);
            double max = Cfg.Screen.Temperature.FromCelsius(MaxPlotTemperature);
            DoubleRange autoVisibleRange = new DoubleRange(min, max);

            TemperatureVisibleRange = YZoomPlotAdjust(autoVisibleRange, Cfg.MinTemperatureRange, this.TemperatureBias);
        }

        /// <summary>
        /// Incremental loader. Each call converts and appends every sample that is available but
        /// not yet plotted. If all TotalSamples are then available, it builds the LUT and the
        /// markers and clears PlotLoading; otherwise it leaves PlotLoading true, so the next
        /// SamplesAvailable change resumes at NextSampleIndex.
        /// </summary>
        private void LoadPlotData()
        {
            if (EnablePlotLoad && PlotLoading)
            {
                if (NextSampleIndex < ActiveRecording.TotalSamples)
                {
                    const int DataSampleSize = 1000;
                    // One buffer is reused for every block; after each copy only its first count
                    // entries belong to the current block.
                    DataSample[] dataSamples = new DataSample[DataSampleSize];

                    // Only fetch min of total samples or the next block of samples
                    while (EnablePlotLoad && NextSampleIndex < ActiveRecording.SamplesAvailable)
                    {
                        // startIndex + i is the recording index of buffer entry i, which
                        // SampleIndexList records for real points.
                        int startIndex = NextSampleIndex;
                        // Fetch next n samples
                        int count = ActiveRecording.CopyNSamples(NextSampleIndex, dataSamples, 0, DataSampleSize);
                        if (count > 0)
                        {
                            NextSampleIndex += count;

                            // Points for the block are gathered into lists, so each series gets
                            // one Append call per block.
                            List<TimeSpan> times = new List<TimeSpan>();
                            List<double> pressures = new List<double>();
                            List<double> temperatures = new List<double>();
                            for (int i = 0; i < count; i++)
                            {
                                DataSample sample = dataSamples[i];
                                double pressure = Cfg.Screen.Pressure.FromPSIA(sample.Pressure);
                                double temperature = Cfg.Screen.Temperature.FromCelsius(sample.Temperature);

                                // Add a NaN to break the lines where a "Stop" occurs
                                if (sample.Timestamp > NextStopEventTimeStamp)
                                {
                                    // Insert intentional gap before this sample
                                    times.Add(NextStopEventTimeStamp);
                                    pressures.Add(Double.NaN);
                                    temperatures.Add(Double.NaN);
                                    // -1 keeps SampleIndexList aligned with the series by marking
                                    // a point that has no recording sample.
                                    SampleIndexList.Add(-1);

                                    // Skips every stop time at or before this sample, so several
                                    // stops inside one sample interval produce a single break.
                                    // Example: for stops at 10, 20 and 30 s and a sample at 25 s,
                                    // the gap goes at 10 s; 20 s is not after 25 s, but 30 s is,
                                    // so the next marker becomes 30 s.
                                    TimeSpan timeStamp = TimeSpan.MaxValue;
                                    while (++NextStopEventIndex < StopEventTimeStamps.Count)
                                    {
                                        timeStamp = StopEventTimeStamps[NextStopEventIndex];
                                        if (timeStamp > sample.Timestamp)
                                        {
                                            break;
                                        }
                                    }
                                    if (NextStopEventIndex < StopEventTimeStamps.Count)
                                    {
                                        NextStopEventTimeStamp = timeStamp;
                                    }
                                    else
                                    {
                                        NextStopEventTimeStamp = TimeSpan.MaxValue;
                                    }
                                }
                                // The first sample of a delayed step gets a break 100 ms after the
                                // previous sample, so the line does not bridge the delay; each
                                // delayed step is consumed once, in list order.
                                if (sample.ProgramStepNumber == NextStartDelayStep)
                                {
                                    // Insert intentional gap before this sample
                                    times.Add(PrevSampleTimeStamp + TimeSpan.FromMilliseconds(100.0));
                                    pressures.Add(Double.NaN);
                                    temperatures.Add(Double.NaN);
                                    SampleIndexList.Add(-1);

                                    if (++NextStartDelayIndex < StartDelaySteps.Count)
                                    {
                                        NextStartDelayStep = StartDelaySteps[NextStartDelayIndex];
                                    }
                                    else
                                    {
                                        NextStartDelayStep = -1;
                                    }
                                }

                                // With the threshold display on, only samples whose converted
                                // pressure is above DisplayPressureThreshold become points. The
                                // first sample at or below it after a run above adds one NaN point
                                // that ends that run's line, and the other samples below the
                                // threshold add nothing.
                                if (EnableDisplayPressureThreshold)
                                {
                                    if (AbovePressureThreshold)
                                    {
                                        // We are currently above the pressure threshold, keep adding new points
                                        // If we go below the threshold, reset flag and add a NaN
                                        if (pressure > DisplayPressureThreshold)
                                        {
                                            times.Add(sample.Timestamp);
                                            pressures.Add(pressure);
                                            temperatures.Add(temperature);
                                            SampleIndexList.Add(startIndex + i);
                                            LatestSampleAboveThreshold = sample;
                                        }
                                        else
                                        {
                                            AbovePressureThreshold = false;
                                            times.Add(sample.Timestamp);
                                            pressures.Add(Double.NaN);
                                            temperatures.Add(Double.NaN);
                                            SampleIndexList.Add(-1);
                                        }
                                    }
                                    else if (pressure > DisplayPressureThreshold)
                                    {
                                        // The pressure just exceeded the threshold, start adding points
                                        AbovePressureThreshold = true;
                                        times.Add(sample.Timestamp);
                                        pressures.Add(pressure);
                                        temperatures.Add(temperature);
                                        SampleIndexList.Add(startIndex + i);
                                        LatestSampleAboveThreshold = sample;

                                        // The first crossing moves the window start to that
                                        // sample, which takes the lead-in below the threshold out
                                        // of view.
                                        if (FirstThresholdCrossing)
                                        {
                                            FirstThresholdCrossing = false;
                                            MinVisibleTimeStamp = sample.Timestamp;
                                            SetTimeRange(MinVisibleTimeStamp, MaxVisibleTimeStamp);
                                        }
                                    }
                                }
                                else
                                {
                                    // With the threshold display off, every sample becomes a
                                    // point.
                                    times.Add(sample.Timestamp);
                                    pressures.Add(pressure);
                                    temperatures.Add(temperature);
                                    SampleIndexList.Add(startIndex + i);
                                }

                                // Updated for every sample, including those the threshold left off
                                // the plot, so a start-delay gap follows the last recorded sample.
                                PrevSampleTimeStamp = sample.Timestamp;
                            }
                            // Both series get the same X list, which keeps them index-aligned.
                            AppendPlotData(times, pressures, temperatures);

                            // The recording's extremes, in PSIA and Celsius, are compared with
                            // those the current scale came from; an axis is refit only when the
                            // data has moved past them in either direction.
                            if (ActiveRecording.MinRecordedPressure < MinPlotPressure || ActiveRecording.MaxRecordedPressure > MaxPlotPressure)
                            {
                                // Reset the perssure plot scale, ceiling went up
                                SetPressurePlotScale();
                            }
                            if (ActiveRecording.MinRecordedTemperature < MinPlotTemperature || ActiveRecording.MaxRecordedTemperature > MaxPlotTemperature)
                            {
                                // Reset the temperature plot scale, ceiling went up
                                SetTemperaturePlotScale();
                            }

                            // After the last sample, the window end is pulled back to the latest
                            // sample above the threshold, so the view spans the data above the
                            // threshold. A zero timestamp skips this, including the case where the
                            // only such sample is stamped exactly zero.
                            if (NextSampleIndex >= ActiveRecording.TotalSamples &&
                                LatestSampleAboveThreshold.Timestamp != TimeSpan.Zero)
                            {
                                MaxVisibleTimeStamp = LatestSampleAboveThreshold.Timestamp;
                                SetTimeRange(MinVisibleTimeStamp, MaxVisibleTimeStamp);
                            }
                        }
                    }
                }

                // EnablePlotLoad being false here means StopPlotLoad asked the load to quit; the
                // partial plot is kept and PlotLoading is cleared.
                if(!EnablePlotLoad)
                {
                    Info.Log.LogTrace("LoadPLotData complete");
                    this.PlotLoading = false;
                    return;
                }

                // With fewer samples available than TotalSamples, PlotLoading stays true and a
                // later SamplesAvailable change calls back in; the LUT and the markers are built
                // only once all samples are in.
                if(ActiveRecording.SamplesAvailable >= ActiveRecording.TotalSamples)
                {
                    // Set LUT for plot index to actual sample index (sampleIndexLUT[plotIndex] => sample index)
                    SampleIndexLUT = SampleIndexList.ToArray();

                    UpdateEventAnnotations();
                    this.PlotLoading = false;
                }
            }
        }

        /// <summary>
        /// Asks LoadPlotData to stop by clearing EnablePlotLoad, which the block loop checks before
        /// each block. If a load is marked in progress, it waits one 200 ms interval and then
        /// returns whether or not PlotLoading has cleared.
        /// </summary>
        private void StopPlotLoad()
        {
            Info.Log.LogTrace("PressureTemperaturePlot.StopPlotLoad()");
            EnablePlotLoad = false;
            while (PlotLoading)
            {
                System.Threading.Thread.Sleep(200);
                break;
            }
        }
        #region EVENTS

        /// <summary>
        /// Builds a marker for one event, or returns null for a null event or one whose EventNumber
        /// is zero or less. The marker sits on the pressure axis when ShowPressure1 is set and on
        /// the temperature axis otherwise, at the time axis position of the event's TimeStamp.
        /// </summary>
        private IAnnotation CreateEventAnnotation(MemoryToolEvent e)
        {
            EventAnnotation annotation = null;
            if (e != null && e.EventNumber > 0)
            {
                Info.Log.LogTrace("CreateEventAnnotation(" + e.EventNumber + ") type=" + e.Type);
                bool pointEvent = false;
                // An event with a depth value is always turned into a Depth event, which changes the
                // event's own type and not just the marker.
                if (!Double.IsNaN(e.Depth))
                {
                    e.Type = MemoryToolEvent.EventType.Depth;
                }
                if (e.Type == MemoryToolEvent.EventType.StopRecording ||
                    e.Type == MemoryToolEvent.EventType.StartRecording ||
                    e.Type == MemoryToolEvent.EventType.PowerInterrupt ||
                    e.Type == MemoryToolEvent.EventType.AboveThreshold ||
                    e.Type == MemoryToolEvent.EventType.BelowThreshold)
                {
                    // Point events (start, stop, power interrupt and threshold crossings) take
                    // their Y from the sample that ActiveRecording.GetLowerSample returns for the
                    // event time, rather than from the stored value; the same lookup is used
                    // whenever the stored value is NaN.
                    pointEvent = true;
                }
                annotation = new EventAnnotation(e);
                if (ShowPressure1)
                {
                    double y = e.Pressure;
                    if (Double.IsNaN(y) || pointEvent)
                    {
                        y = ActiveRecording.GetLowerSample(e.TimeStamp).Pressure;
                    }
                    annotation.Y1 = Cfg.Screen.Pressure.FromPSIA(y);
                    annotation.YAxisId = "PressureAxisId";
                }
                else
                {
                    double y = e.Temperature;
                    if (Double.IsNaN(y) || pointEvent)
                    {
                        y = ActiveRecording.GetLowerSample(e.TimeStamp).Temperature;
                    }
                    annotation.Y1 = Cfg.Screen.Temperature.FromCelsius(y);
                    annotation.YAxisId = "TemperatureAxisId";
                }
                annotation.XAxisId = "TimeAxisId";
                annotation.X1 = e.TimeStamp;
                annotation.IsHidden = false;
                // Selection and hover handlers go on every marker, while right-click editing and
                // drag handling go only on editable ones.
                annotation.Selected += EventAnnotation_Selected;
                annotation.IsEditable = e.IsEditable;
                annotation.MouseEnter += EventAnnotation_MouseEnter;
                annotation.MouseLeave += EventAnnotation_MouseLeave;
                if (annotation.IsEditable)
                {
                    annotation.MouseRightButtonDown += EventAnnotation_MouseRightButtonDown;
                    annotation.DragEnded += EventAnnotation_DragEnded;
                }
            }

            return annotation;
        }

        /// <summary>
        /// Each marker action comes as a pair: the plain method runs the work through
        /// MvvmUtils.Invoke, and the Do method does it. With no event given, the one in
        /// ActiveRecording.EventAdded is used.
        /// </summary>
        private void AddEventAnnotation(MemoryToolEvent e = null) 
        { 
            MvvmUtils.Invoke(() => { DoAddEventAnnotation(e); }); 
        }
        private void DoAddEventAnnotation(MemoryToolEvent e = null) 
        {
            if(e == null)
            {
                e = ActiveRecording.EventAdded;
            }
            Info.Log.LogTrace("DoAddEventAnnotation(" + e.EventNumber + ")");
            IAnnotation annotation = CreateEventAnnotation(e);
            if(annotation != null)
            {
                EventAnnotations.Add(annotation);
            }
        }

        /// <summary>
        /// Removes every marker whose event number is zero or less; the loop runs backwards so that
        /// RemoveAt does not shift entries not yet visited.
        /// </summary>
        private void DeleteEventAnnotation() 
        { 
            MvvmUtils.Invoke(() => { DoDeleteEventAnnotation(); }); 
        }
        private void DoDeleteEventAnnotation() 
        {
            Info.Log.LogTrace("DoDeleteEventAnnotation()");
            for(int i = EventAnnotations.Count-1; i >= 0; --i)
            {
                EventAnnotation annotation = EventAnnotations[i] as EventAnnotation;
                if(annotation != null)
                {
                    if(annotation.MtEvent.EventNumber <= 0)
                    {
                        EventAnnotations.RemoveAt(i);
                    }
                }
            }
        }

        private void DeleteAllEventAnnotations()
        {
            MvvmUtils.Invoke(() => { DoDeleteAllEventAnnotations(); });
        }
        /// <summary>
        /// Empties the marker collection; ClearPlotData calls this through
        /// DeleteAllEventAnnotations whenever a new plot starts.
        /// </summary>
        private void DoDeleteAllEventAnnotations()
        {
            Info.Log.LogTrace("DoDeleteAllEventAnnotations()");
            EventAnnotations.Clear();
        }

        private void MoveEventAnnotation() 
        { 
            MvvmUtils.Invoke(() => { DoMoveEventAnnotation(); }); 
        }
        private void DoMoveEventAnnotation() 
        {
            Info.Log.LogTrace("DoMoveEventAnnotation()");
            MemoryToolEvent e = ActiveRecording.EventMoved;
        }

        private void SelectEvent()
        {
            MvvmUtils.Invoke(() => { DoSelectEvent(); });
        }
        /// <summary>
        /// Marks as selected exactly the markers whose event number equals
        /// ActiveRecording.ActiveEventNumber and deselects the rest.
        /// </summary>
        private void DoSelectEvent()
        {
            int evn = ActiveRecording.ActiveEventNumber;
            foreach (IAnnotation ann in EventAnnotations)
            {
                EventAnnotation annotation = ann as EventAnnotation;
                annotation.IsSelected = annotation.MtEvent.EventNumber == evn;
            }
        }


        /// <summary>
        /// Rebuilds all markers from ActiveRecording.Events when either curve is shown, calling the
        /// Do methods directly because DoUpdateEventAnnotations runs through MvvmUtils.Invoke. With
        /// both curves hidden, the collection is simply emptied.
        /// </summary>
        private void UpdateEventAnnotations() 
        {
            MvvmUtils.Invoke(() => { DoUpdateEventAnnotations(); });
        }
        private void DoUpdateEventAnnotations() 
        { 
            Info.Log.LogTrace("DoUpdateEventAnnotations()");
            if(EventAnnotations != null)
            {
                EventAnnotations.Clear();
                if (ShowPressure1 || ShowTemperature1)
                {
                    foreach (MemoryToolEvent event1 in ActiveRecording.Events)
                    {
                        DoAddEventAnnotation(event1);
                    }
                    DoSelectEvent();
                }
            }
        }

        /// <summary>
        /// Sets IsHidden on every marker whose event has the given type; each item in
        /// EventAnnotations is cast to EventAnnotation.
        /// </summary>
        private void ShowEventAnnotations(MemoryToolEvent.EventType etype, bool show = true)
        {
            Info.Log.LogTrace("ShowEventAnnotations(" + etype + "," + show.ToString() + ")");
            foreach (EventAnnotation annotation in EventAnnotations)
            {
                if (annotation.MtEvent.Type == etype)
                {
                    annotation.IsHidden = !show;
                }
            }
        }
        #endregion EVENTS
        #endregion METHODS

        #region CALLBACKS
        /// <summary>
        /// Markers change axis with the pressure curve (see CreateEventAnnotation), so they are
        /// rebuilt; TemperatureBias is -1 while pressure is shown and 0 otherwise, and the plot is
        /// refit.
        /// </summary>
        protected override void OnShowPressureChanged(bool value)
        {
            UpdateEventAnnotations();

            TemperatureBias = value ? -1 : 0;

            FitPlotToData();
        }

        /// <summary>
        /// The right axis width follows the rendered width of the temperature axis when that axis
        /// exists, with 70 or 0 as the fallback; PressureBias is 0.5 while temperature is shown.
        /// </summary>
        protected override void OnShowTemperatureChanged(bool value)
        {
            if (TemperatureAxis != null)
            {
                RightAxisWidth = TemperatureAxis.ActualWidth;
            }
            else
            {
                RightAxisWidth = value ? 70 : 0;
            }

            UpdateEventAnnotations();

            PressureBias = value ? 0.5 : 0;

            FitPlotToData();
        }
        #endregion

        #region OUTPUT
        /// <summary>
        /// Empties both series, blanks the rollover legends, removes all markers, and sets
        /// ActiveRecording.ActiveIndex to -1 so that no sample stays active.
        /// </summary>
        public void ClearPlotData()
        {
            _PressureData.Clear();
            _TemperatureData.Clear();

            PressureRolloverLegend.SeriesYValue = Double.NaN;
            TemperatureRolloverLegend.SeriesYValue = Double.NaN;

            DeleteAllEventAnnotations();

            ActiveRecording.ActiveIndex = -1;
        }

        /// <summary>
        /// Both overloads append the same X to both series, which keeps them index-aligned.
        /// </summary>
        public void AppendPlotData(TimeSpan time, double pressure, double temperature)
        {
            _PressureData.Append(time, pressure);
            _TemperatureData.Append(time, temperature);
        }

        public void AppendPlotData(IEnumerable<TimeSpan> times, IEnumerable<double> pressures, IEnumerable<double> temperatures)
        {
            _PressureData.Append(times, pressures);
            _TemperatureData.Append(times, temperatures);
        }



        /// <summary>
        /// Opens the add-event dialog for the point last right-clicked. Both series are hit-tested
        /// at PlotPoint, and only a pressure hit with an X value opens the dialog. The hit Y values
        /// are converted back to PSIA and Celsius, with 0 for a missing value, and become a new
        /// Note event in ActiveEvent before the dialog is shown.
        /// </summary>
        private void ShowEventEditDialog()
        {
            Info.Log.LogTrace("ShowEventEditDialog()");
            var pressureHitInfo = PressureSeries.HitTest(PlotPoint, true);
            var temperatureHitInfo = TemperatureSeries.HitTest(PlotPoint, true);

            TimeSpan timeStamp = TimeSpan.Zero;
            double pressure = 0.0;
            double temperature = 0.0;
            bool success = false;

            if (pressureHitInfo.XValue != null)
            {
                timeStamp = (TimeSpan)pressureHitInfo.XValue;
                if(pressureHitInfo.YValue != null)
                {
                    pressure = Cfg.Screen.Pressure.ToPSIA((double)pressureHitInfo.YValue);
                }
                else
                {
                    pressure = 0.0;
                }
                if (temperatureHitInfo.YValue != null)
                {
                    temperature = Cfg.Screen.Temperature.ToCelsius((double)temperatureHitInfo.YValue);
                }
                else
                {
                    temperature = 0.0;
                }
                success = true;
            }

            if (success)
            {
                // PointToScreen gives device pixels, and TransformFromDevice turns them into the
                // device-independent units that Window.Left and Top use.
                Point ptWindow = LayoutRoot.PointToScreen(new Point(0, 0));
                Point location = System.Windows.PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(ptWindow);

                EventEditWindow dlg = new EventEditWindow(this);
                dlg.IsEdit = false;
                ActiveEvent = new MemoryToolEvent(timeStamp, MemoryToolEvent.EventType.Note, pressure, temperature, Double.NaN);
                ActiveEvent.Time = ActiveRecording.RecordingStartTime + timeStamp;
                ActiveEvent.Description = "";

                // Position the window near the edit location but not off screen
                int maxx = (int)(LayoutRoot.ActualWidth - dlg.MaxWidth - 20);
                int maxy = (int)(LayoutRoot.ActualHeight - dlg.MaxHeight - 20);
                // Example: LayoutRoot 900 wide and a dialog MaxWidth of 400 give a maxx of 480; a
                // click at x 600 is clamped to 480, a click at 300 stays at 300, and the screen
                // origin of LayoutRoot is then added.
                int x = (MousePoint.X >= maxx) ? maxx : (int)MousePoint.X;
                int y = (MousePoint.Y >= maxy) ? maxy : (int)MousePoint.Y;
                x += (int)location.X;
                y += (int)location.Y;

                dlg.Left = (double)x;
                dlg.Top = (double)y;
                dlg.ShowDialog();
            }
        }

        private void PTChart_Context_AddEvent_Click(object sender, RoutedEventArgs e)
        {
            ShowEventEditDialog();
        }

        /// <summary>
        /// For a complete recording, restores the window kept in MinVisibleTimeStamp and
        /// MaxVisibleTimeStamp, which LoadPlotData may have narrowed to the span above the
        /// threshold. Otherwise it shows the whole recorded duration; both cases then autoscale.
        /// </summary>
        private void PTChart_Context_ExpandPlot_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRecording.Complete)
            {
                SetTimeRange(this.MinVisibleTimeStamp, this.MaxVisibleTimeStamp);
            }
            else
            {
                SetTimeRange(TimeSpan.Zero, ActiveRecording.TotalSampleTime);
            }
            AutoScalePlot();
        }

        /// <summary>
        /// Fills the customization view model from the current ranges and title, and on OK applies
        /// the values back. Times are shown as absolute times and are turned back into offsets from
        /// RecordingStartTime.
        /// </summary>
        private void PTChart_Context_Customization_Click(object sender, RoutedEventArgs e)
        {
            MemToolApp.ViewModel.PlotCustomizationViewModel vm = new MemToolApp.ViewModel.PlotCustomizationViewModel();
            vm.Cfg = this.Cfg;
            vm.PlotTitle = ActiveRecording.PlotTitle;
            vm.MaxPressure = PressureVisibleRange.Max;
            vm.MinPressure = PressureVisibleRange.Min;
            vm.MaxTemperature = TemperatureVisibleRange.Max;
            vm.MinTemperature = TemperatureVisibleRange.Min;
            vm.StartTime = ActiveRecording.RecordingStartTime + TimeVisibleRange.Min;
            vm.EndTime = ActiveRecording.RecordingStartTime + TimeVisibleRange.Max;
            PlotCustomization PlotCustomizations = new PlotCustomization(vm);
            var result = PlotCustomizations.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                // Reversed entries are swapped; for example, a min of 5000 with a max of 1000 sets
                // the range 1000..5000.
                if (vm.MaxPressure > vm.MinPressure)
                {
                    PressureVisibleRange.SetMinMax(vm.MinPressure, vm.MaxPressure);
                }
                else
                {
                    PressureVisibleRange.SetMinMax(vm.MaxPressure, vm.MinPressure);
                }
                if (vm.MaxTemperature > vm.MinTemperature)
                {
                    TemperatureVisibleRange.SetMinMax(vm.MinTemperature, vm.MaxTemperature);
                }
                else
                {
                    TemperatureVisibleRange.SetMinMax(vm.MaxTemperature, vm.MinTemperature);
                }
                if (vm.EndTime > vm.StartTime)
                {
                    SetTimeRange(vm.StartTime - ActiveRecording.RecordingStartTime, vm.EndTime - ActiveRecording.RecordingStartTime);
                }
                else
                {
                    SetTimeRange(vm.EndTime - ActiveRecording.RecordingStartTime, vm.StartTime - ActiveRecording.RecordingStartTime);
                }
                ActiveRecording.PlotTitle = vm.PlotTitle;
                if (!String.Equals(ActiveRecording.PlotTitle, PTChart.ChartTitle))
                {
                    PTChart.ChartTitle = string.IsNullOrWhiteSpace(ActiveRecording.PlotTitle) ? null : ActiveRecording.PlotTitle;
                }
            }
        }
        #endregion
        #region IMAGE CAPTURE

        private void PTChart_Context_ImageCapture_Click(object sender, RoutedEventArgs e)
        {
            // Builds a default file name in the Gauge folder under the user images directory from
            // the serial number, the current local time and the paper size, then passes the paper
            // size to BrowseImageFile.
            ImageFilePath = Info.UserImagesDir + "\\Gauge\\";
            ImageFilePath = ImageFilePath + "PT_" + ActiveRecording.SerialNumber + 
                '_' + System.DateTime.Now.ToString("_yyyyMMdd_HHmmss") + '_' +
                Cfg.Report.Paper.Size.ToString() + ".png";
            BrowseImageFile(Cfg.Report.Paper.Size, 0.5, 200.0);
        }
        #endregion IMAGE CAPTURE
        #region ANNOTATION_CALLBACKS

        /// <summary>
        /// Right-clicking a marker selects it and, when it is editable, opens the edit dialog on
        /// that marker's event, placed with the same clamping as in ShowEventEditDialog. Setting
        /// Handled stops the routed event here.
        /// </summary>
        private void EventAnnotation_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(LayoutRoot);
            Point ptWindow = LayoutRoot.PointToScreen(new Point(0, 0));
            Point location = System.Windows.PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(ptWindow);
            EventAnnotation annotation = sender as EventAnnotation;
            annotation.IsSelected = true;
            if (annotation.IsEditable)
            {
                EventEditWindow dlg = new EventEditWindow(this);
                dlg.IsEdit = true;
                ActiveEvent = annotation.MtEvent;

                // Position the window near the edit location but not off screen
                int maxx = (int)(LayoutRoot.ActualWidth - dlg.MaxWidth - 20);
                int maxy = (int)(LayoutRoot.ActualHeight - dlg.MaxHeight - 20);
                int x = (pt.X >= maxx) ? maxx : (int)pt.X;
                int y = (pt.Y >= maxy) ? maxy : (int)pt.Y;
                x += (int)location.X;
                y += (int)location.Y;
                dlg.Left = (double)x;
                dlg.Top = (double)y;
                dlg.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// After a drag, snaps the marker to the pressure point nearest its new X and copies that
        /// point's pressure and temperature, converted back to PSIA and Celsius, into the event.
        /// This relies on the two series sharing indices. The timestamp is clamped to the X range
        /// of the series before the absolute time is set and the event goes to
        /// ActiveRecording.UpdateEvent.
        /// </summary>
        private void EventAnnotation_DragEnded(object sender, EventArgs e)
        {
            EventAnnotation annotation = sender as EventAnnotation;
            if (annotation.IsEditable)
            {
                int evNumber = annotation.MtEvent == null ? -1 : annotation.MtEvent.EventNumber;
                Info.Log.LogTrace("EventAnnotation_DragEnded(" + evNumber + ")");
                int index = _PressureData.FindIndex(annotation.X1, SearchMode.Nearest);
                annotation.Y1 = _PressureData.YValues[index];
                annotation.MtEvent.Pressure = Cfg.Screen.Pressure.ToPSIA(_PressureData.YValues[index]);
                annotation.MtEvent.Temperature = Cfg.Screen.Temperature.ToCelsius(_TemperatureData.YValues[index]);
                TimeSpan timeStamp = (TimeSpan)annotation.X1;
                if (timeStamp > (TimeSpan)_PressureData.XMax)
                {
                    timeStamp = (TimeSpan)_PressureData.XMax;
                }
                else if (timeStamp < (TimeSpan)_PressureData.XMin)
                {
                    timeStamp = (TimeSpan)_PressureData.XMin;
                }
                annotation.MtEvent.Time = ActiveRecording.RecordingStartTime + timeStamp;
                annotation.MtEvent.TimeStamp = timeStamp;
                ActiveRecording.UpdateEvent(annotation.MtEvent, true);
            }
        }

        /// <summary>
        /// Keeps a single selected marker and publishes its event number as ActiveEventNumber; when
        /// the recording raises that change, ActiveRecordingChangeHandler routes it to SelectEvent.
        /// </summary>
        private void EventAnnotation_Selected(object sender, EventArgs e)
        {
            EventAnnotation annotation = sender as EventAnnotation;
            foreach (IAnnotation ann in EventAnnotations)
            {
                if(!ReferenceEquals(ann, annotation))
                {
                    ann.IsSelected = false;
                }
            }
            ActiveRecording.ActiveEventNumber = annotation.MtEvent.EventNumber;
        }

        private void EventAnnotation_MouseLeave(object sender, MouseEventArgs e)
        {
            // The rollover cursor is off while the pointer is over a marker and comes back on when
            // the pointer leaves it.
            RolloverCursor.IsEnabled = true;
        }

        private void EventAnnotation_MouseEnter(object sender, MouseEventArgs e)
        {
            RolloverCursor.IsEnabled = false;
        }

        private void PTChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only records the click positions; ShowEventEditDialog uses them when the
            // context-menu item runs.
            MousePoint = e.GetPosition(LayoutRoot);
            PlotPoint = e.GetPosition(PTChart.GridLinesPanel as UIElement);
        }

        #endregion
        #region DATAUPDATE_CALLBACKS
        private void Cfg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // ConfigChanged refreshes the time strings and the markers without a reload. Threshold
            // changes need a full reload, because the threshold decides which samples become
            // points, but they are ignored while a load is running.
            switch (e.PropertyName)
            {
                case "ConfigChanged":
                    UpdateDataStartEndTimes();
                    UpdateEventAnnotations();
                    PTChart.InvalidateElement();
                    break;
                case "EnableDisplayPressureThreshold":
                case "DisplayPressureThreshold":
                    if (!PlotLoading)
                    {
                        StartNewPlot();
                        LoadPlotData();
                    }
                    PTChart.InvalidateElement();
                    break;
                default:
                    break;
            }
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PlotActiveIndex":
                    if (SampleIndexLUT != null && PlotActiveIndex >= 0)
                    {
                        // RolloverValueControl stores the point's DataSeriesIndex less one, so adding
                        // one back gives the plot index of the hovered point.
                        int index = PlotActiveIndex + 1; // The PlotActiveIndex comes from the ROlloverModifier, which starts at 0, when it should be 1
                        int n = SampleIndexLUT[index];

                        // Gap points hold -1 in the LUT and leave ActiveIndex unchanged.
                        if (n >= 0)
                        {
                            ActiveRecording.ActiveIndex = n;
                        }
                    }
                    break;
            }
        }

        private void Base_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The series hold converted values, so a unit change reloads the whole plot from the
        /// recording; this is skipped while a load is running.
        /// </summary>
        private void Temperature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!PlotLoading)
            {
                StartNewPlot();
                LoadPlotData();
            }
            PTChart.InvalidateElement();
        }

        private void Pressure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!PlotLoading)
            {
                StartNewPlot();
                LoadPlotData();
            }
            PTChart.InvalidateElement();
        }
        #endregion DATAUPDATE_CALLBACKS

        #region ACTIVERECORDING_CALLBACKS
        private void ActiveRecording_DataSampleSubsetHandler(object sender, ArraySegment<DataSample> subset, int startIndex)
        { 
        }

        private void ActiveRecordingChangeHandler(object sender, PropertyChangedEventArgs e)
        {
            // Complete rebuilds and reloads the plot. Recording only resets it, so later
            // SamplesAvailable changes fill it in as data arrives. RecordingStartTime changes only
            // the displayed absolute times.
            switch (e.PropertyName)
            {
                case "Complete":
                    StartNewPlot();
                    if (ActiveRecording.SamplesAvailable > 0)
                    {
                        LoadPlotData();
                    }
                    break;
                case "Recording":
                    StartNewPlot();
                    break;
                case "RecordingStartTime":
                    UpdateDataStartEndTimes();
                    PTChart.InvalidateElement();
                    break;
                case "SamplesAvailable":
                    if (ActiveRecording.SamplesAvailable > 0)
                    {
                        LoadPlotData();
                    }
                    break;
                case "TotalEvents":
                    break;
                case "EventAdded":
                    AddEventAnnotation();
                    break;
                case "EventDeleted":
                    DeleteEventAnnotation();
                    break;
                case "EventMoved":
                    MoveEventAnnotation();
                    break;
                case "ActiveEventNumber":
                    SelectEvent();
                    break;
                case "ShowNoteEvents":
                    // The visibility toggles only set IsHidden on existing markers of the matching
                    // types.
                    ShowEventAnnotations(MemoryToolEvent.EventType.Note, ActiveRecording.ShowNoteEvents);
                    break;
                case "ShowDepthEvents":
                    ShowEventAnnotations(MemoryToolEvent.EventType.Depth, ActiveRecording.ShowDepthEvents);
                    break;
                case "ShowStartStopEvents":
                    ShowEventAnnotations(MemoryToolEvent.EventType.StartRecording, ActiveRecording.ShowStartStopEvents);
                    ShowEventAnnotations(MemoryToolEvent.EventType.StopRecording, ActiveRecording.ShowStartStopEvents);
                    break;
                case "ShowThresholdEvents":
                    ShowEventAnnotations(MemoryToolEvent.EventType.AboveThreshold, ActiveRecording.ShowThresholdEvents);
                    ShowEventAnnotations(MemoryToolEvent.EventType.BelowThreshold, ActiveRecording.ShowThresholdEvents);
                    break;
                case "ShowPowerEvents":
                    ShowEventAnnotations(MemoryToolEvent.EventType.PowerInterrupt, ActiveRecording.ShowPowerEvents);
                    break;
            }
        }
        #endregion
        #region EVENTS
        private void PTChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same as the Expand Plot menu item: restores the kept window for a complete
            // recording, otherwise shows the whole duration, then autoscales.
            if (ActiveRecording.Complete)
            {
                SetTimeRange(this.MinVisibleTimeStamp, this.MaxVisibleTimeStamp);
            }
            else
            {
                SetTimeRange(TimeSpan.Zero, ActiveRecording.TotalSampleTime);
            }
            AutoScalePlot();
        }
        #endregion EVENTS
    }
}
