/*
 * Wraps a MemoryToolRecording as an observable model for the UI, passing most data, search and
 * copy calls straight through to it and adding its own view state: event-type filters, two sets of
 * visible ranges, the active event and gradient selection, file paths, and dirty and save-enabled
 * flags. Every change of the wrapped instance goes through SetMemoryToolRecording, which swaps it
 * under a lock, moves the property, sample-subset and event-modified subscriptions to the new
 * instance, and recomputes the derived flags and gradient lists. Edits made through the setters
 * and the event methods call SetDirty, which also marks the Reference recording when this one is a
 * shallow copy made by CopyFrom or CopyTo. Gradient data is rebuilt from depth events into
 * GradientDataList and grouped into GradientSequenceList, whose entry 0 is an empty placeholder
 * sequence. Saving writes back to the source file for File recordings and to the repository
 * otherwise, then clears the dirty flag.
 */
using Fenrivel.Mvvm;
using Lorvarix.MemoryToolLib;
using Lorvarix.RepositoryLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MemToolApp.Model
{
    public class Recording : ObservableProperties
    {
        // Constructor
        public Recording(MemoryToolRecording mtRecording = null, RecordingType type = RecordingType.Unknown)
        {
            // The log name falls back to "null", so a recording built with no MemoryToolRecording
            // can still be logged without dereferencing the argument.
            string name = ( mtRecording == null ) ? "null" : mtRecording.Summary;
            Info.Log.LogTrace("Recording(" + name + ", " + type.ToString() + ")");
            // Both collections must exist before InitRecording runs, because
            // SetMemoryToolRecording calls UpdateGradientData, which clears and refills them;
            // without them construction would fail on a null reference.
            GradientSequenceList = new ObservableCollection<GradientSequence>();
            GradientDataList = new ObservableCollection<GradientData>();
            // Both selection indices start at -1, meaning nothing is selected; UpdateGradientData
            // then moves them onto the rebuilt lists.
            ActiveGradientIndex = -1;
            ActiveGradientSequenceIndex = -1;
            HasGradients = false;
            OneGradientSequence = false;
            // InitRecording installs mtRecording, or an empty MemoryToolRecording when it is null,
            // runs InitState, builds the gradient lists and sets the default event filters.
            InitRecording(mtRecording, type);
        }

        // Copy constructor
        public Recording(Recording source, TimeSpan startTimeStamp, TimeSpan endTimeStamp) 
        {
            // This constructor must also create the collections first, because CopyFrom reaches
            // UpdateGradientData through SetMemoryToolRecording and CopyStateFrom.
            GradientSequenceList = new ObservableCollection<GradientSequence>();
            GradientDataList = new ObservableCollection<GradientData>();
            ActiveGradientIndex = -1;
            ActiveGradientSequenceIndex = -1;
            HasGradients = false;
            OneGradientSequence = false;
            // With no source, the copy behaves like the default constructor and ignores the time
            // range.
            if ( source == null ) {
                Info.Log.LogTrace("Recording(copy from null)");
                InitRecording(null, RecordingType.Unknown);
                return;
            }
            Info.Log.LogTrace("Recording(copy from"+source.Summary+", start="+startTimeStamp+", end="+endTimeStamp+")");
            // The source's dirty flag is captured before copying and written back afterwards, so
            // the source ends with the flag it had no matter what the copy steps do to it.
            bool sourceDirty = source.IsDirty;      
            // With deep set, SetMemoryToolRecording builds a new MemoryToolRecording from the
            // source's instance, and CopyFrom leaves Reference null, so later edits of this copy
            // do not mark the source dirty.
            CopyFrom(source, true, true); // copy state, deep copy
            // Clipping acts on the MemoryToolRecording created for this copy, not on the source's
            // instance. It must come before InitState so that MaxVisibleTimeStamp1 and
            // MaxVisibleTimeStamp2 take the clipped TotalSampleTime.
            startTimeStamp = _MTRecording.ClipSampleRange(startTimeStamp, endTimeStamp);
            source.SetDirty(sourceDirty);      
            // InitState replaces the view state that CopyFrom copied, resetting the ranges to the
            // clipped recording and clearing IsDirty, so the clipped copy starts clean.
            InitState();
            // The gradients are rebuilt from the events of the clipped copy, after the clip has
            // taken effect.
            UpdateGradientData();
            // The clip gets no file paths of its own, so it does not point at the source's files.
            // IsGauge is cleared even though Type is still the value CopyStateFrom copied from the
            // source.
            IsGauge = false;
            DestDataFilePath = "";
            SourceDataFilePath = "";
            ExportFilePath = "";
            GradientExportFilePath = "";
            // PercentComplete and HasData are recomputed from the clipped sample counts.
            UpdatePercentComplete();
        }

        // Init this recording with mtRecording
        private void InitRecording(MemoryToolRecording mtRecording = null, RecordingType type = RecordingType.Unknown) 
        {          
            // The handler is added once per construction. It is removed only for the temporary
            // recording in Initialize; every other Recording stays subscribed to the AppConfig
            // instance for as long as that instance lives.
            Cfg.PropertyChanged += Cfg_PropertyChanged;
            // ForcePropertyChange is on only while the defaults below are assigned and is turned
            // off again at the end of this method.
            ForcePropertyChange = true;
            Reference = null;
            // With initstate true and deep false, the given instance is shared rather than copied,
            // InitState runs on it, and SourceDataFilePath follows its FullPath.
            SetMemoryToolRecording(mtRecording, true, false); // init state
            // Type is set only after the swap because InitState does not touch it; IsGauge is
            // derived from Type here, and CopyStateFrom derives it the same way.
            Type = type;
            IsGauge = (type == RecordingType.Gauge);
            // default state:
            ShowNoteEvents = true;
            ShowDepthEvents = true;
            ShowStartStopEvents = true;
            ShowThresholdEvents = true;
            ShowPowerEvents = true;
            ShowPressureGradientEvents = true;
            ShowTemperatureGradientEvents = true;
            ForcePropertyChange = false;
        }

        // Properties of MemoryToolRecording, some read-only, others read/write
        // changes to read/write properties will set IsDirty
        public string Summary { get { return _MTRecording.Summary; } }
        /// <summary>
        /// This field is never null once a constructor has finished. Both constructors reach
        /// SetMemoryToolRecording, which substitutes an empty MemoryToolRecording for null, and
        /// every pass-through member relies on that.
        /// </summary>
        private MemoryToolRecording _MTRecording;
        public MemoryToolRecording MTRecording { get { return _MTRecording; } }

        /// <summary>
        /// Reference is set only by a shallow CopyFrom. SetDirty mirrors this recording's dirty
        /// flag onto it, so edits made on a shallow working copy also mark the original.
        /// </summary>
        public Recording Reference { get; set; }

        /// <summary>
        /// Type selects the path SaveChanges takes: File writes to SourceDataFilePath, and every
        /// other value saves to the repository. It is changed by the constructors, CopyStateFrom,
        /// SavedToRepository and GaugeDisconnected.
        /// </summary>
        public RecordingType Type { get; protected set; }

        public Guid Guid { get { return _MTRecording.Guid; } }
        public byte[] Hash { get { return _MTRecording.Hash; } }
        public string SerialNumber { get { return _MTRecording.SerialNumber; } }
        public string PartNumber { get { return _MTRecording.PartNumber; } }
        public MemoryTool.MemoryToolType ToolType { get { return _MTRecording.ToolType; } }
        public MemoryTool.ToolVersion FWVersion { get { return _MTRecording.FWVersion; } }
        public string SWVersion { get { return _MTRecording.SWVersion; } }
        /// <summary>
        /// Unlike Name, Description and PlotTitle, writing DefaultSavePath does not mark the
        /// recording dirty.
        /// </summary>
        public string DefaultSavePath   {
            get { return _MTRecording.DefaultSavePath; }
            set { _MTRecording.DefaultSavePath = value; }
        }
        public string DataFilePath { get { return _MTRecording.FullPath; } }
        public string Name {
            get { return _MTRecording.Name; }
            set { 
                // The value is compared before it is written, so assigning the current name again
                // leaves the dirty flag alone; the same holds for Description and PlotTitle.
                if ( !_MTRecording.Name.Equals(value) ) {
                    _MTRecording.Name = value;
                    SetDirty(true);
                }
            }
        }
        public string Description {
            get { return _MTRecording.Description; }
            set { 
                if ( !_MTRecording.Description.Equals(value) ) {
                    _MTRecording.Description = value;
                    SetDirty(true);
                }
            }
        }
        public string PlotTitle {
            get { return _MTRecording.PlotTitle; }
            set { 
                if ( !_MTRecording.PlotTitle.Equals(value) ) {
                    _MTRecording.PlotTitle = value;
                    SetDirty(true);
                }
            }
        }
        public ProgramStep GlobalProgramStep { get { return _MTRecording.GlobalProgramStep; } }
        public IEnumerable<ProgramStep> ProgramSteps { get { return _MTRecording.ProgramSteps; } }
        public MemoryToolHobbsMeter HobbsMeter { get { return _MTRecording.HobbsMeter; } }
        public Calibration Calibration { get { return _MTRecording.Calibration; } }
        public IEnumerable<RunRecord> RunRecords { get { return _MTRecording.RunRecords; } }
        public Dictionary<int, byte[]> RawMemoryZones { get { return _MTRecording.RawMemoryZones; } }
        public IEnumerable<MemoryToolError> ErrorLog { get { return _MTRecording.ErrorLog; } }
        public ObservableCollection<MemoryToolEvent> Events { get { return _MTRecording.Events; } }
        public DateTime OriginalStartTime { get { return _MTRecording.OriginalStartTime; } }
        public DateTime RecordingStartTime {
            get { return _MTRecording.RecordingStartTime; }
            set { 
                // Each event's summary embeds its Time, so every summary is rebuilt after the
                // start time moves. Each rebuild passes dirty=false, and a single SetDirty follows
                // at the end.
                if ( _MTRecording.RecordingStartTime != value ) {
                    Info.Log.LogInfo("Recording start time set to " + value.ToString());
                    _MTRecording.RecordingStartTime = value;
                    foreach ( var evt in Events ) {
                        UpdateEvent(evt, false); // without forcing dirty flag
                    }
                    SetDirty(true);
                }
            }
        }
        public DateTime RecordingEndTime { get { return _MTRecording.RecordingEndTime; } }
        public IEnumerable<DataSample> SampleSequence { get { return _MTRecording.SampleSequence; } }
        public int TotalSamples { get { return _MTRecording.TotalSamples; } }
        public TimeSpan TotalSampleTime { get { return _MTRecording.TotalSampleTime; } }
        public int PowerInterrupts { get { return _MTRecording.PowerInterrupts; } }
        public int SamplesAvailable { get { return _MTRecording.SamplesAvailable; } }
        public bool Complete { get { return _MTRecording.Complete; } }
        public double MinRecordedPressure { get { return _MTRecording.MinRecordedPressure; } }
        public double MaxRecordedPressure { get { return _MTRecording.MaxRecordedPressure; } }
        public double MinRecordedTemperature { get { return _MTRecording.MinRecordedTemperature; } }
        public double MaxRecordedTemperature { get { return _MTRecording.MaxRecordedTemperature; } }
        public int TotalErrors { get { return _MTRecording.TotalErrors; } }
        public bool HasErrors { get { return _MTRecording.HasErrors; } }
        public int TotalEvents { get { return _MTRecording.TotalEvents; } }
        public bool HasEvents { get { return _MTRecording.HasEvents; } }
        public MemoryToolEvent EventAdded { get { return _MTRecording.EventAdded; } }
        public MemoryToolEvent EventDeleted { get { return _MTRecording.EventDeleted; } }
        public MemoryToolEvent EventMoved { get { return _MTRecording.EventMoved; } }
        // derived properties not in MemoryToolRecording
        public bool IsValid {
            // The setter stores _IsValid and raises the change notice, and the getter returns
            // _IsValid.
            get { return _IsValid; }
            set { SetValue(ref _IsValid, value); }
        }
        public bool IsActive {
            get { return _IsActive; }
            set { SetValue(ref _IsActive, value); }
        }
        public bool HasData {
            get { return _HasData; }
            protected set { SetValue(ref _HasData, value); }
        }
        public bool DataComplete {
            // DataComplete is true only when samples exist and the wrapped recording reports
            // Complete. It has no backing field, so its change notice is raised by
            // SetMemoryToolRecording and the sample-count handler.
            get { return HasData && Complete; }
        }
        public bool IsDirty {
            get { return _IsDirty; }
            // UpdateEnables runs only when the value actually changes. Assigning IsDirty directly
            // does not reach Reference; SetDirty does.
            set { if ( SetValue(ref _IsDirty, value) ) UpdateEnables(); }
        }
        /// <summary>
        /// SaveEnabled is written by UpdateEnables as IsDirty &amp;&amp; IsComplete. For example, a
        /// dirty recording whose download is not yet Complete keeps Save disabled.
        /// </summary>
        public bool SaveEnabled { get { return _SaveEnabled; } set { SetValue(ref _SaveEnabled, value); } }
        public bool IsGauge {
            get { return _IsGauge; }
            set { SetValue(ref _IsGauge, value); }
        }
        public bool IsNamed {
            get { return _IsNamed; }
            set { SetValue(ref _IsNamed, value); }
        }
        public bool IsComplete {
            get { return _IsComplete; }
            protected set { SetValue(ref _IsComplete, value); }
        }
        public double PercentComplete {
            get { return _percentComplete; }
            // Every change of the percentage re-evaluates IsComplete and SaveEnabled through
            // UpdateEnables.
            protected set { if ( SetValue(ref _percentComplete, value) ) UpdateEnables(); }
        }

        public int ActiveIndex {
            get { return _ActiveIndex; }
            set { SetValue(ref _ActiveIndex, value); }
        }

        public int ActiveEventNumber {
            get { return _ActiveEventNumber; }
            // ActiveEventNumber is 1-based, with 0 meaning no active event. ActiveEventIndex is
            // computed from it, so its change notice is raised here whenever the number changes.
            set { if ( SetValue(ref _ActiveEventNumber,value) ) OnPropertyChanged("ActiveEventIndex"); }
        }
        public int ActiveEventIndex {
            // Here ActiveEventNumber 3 reads as index 2, and writing index 2 stores number 3. With
            // number 0 the index is -1, and UpdateEvent() then does nothing.
            get { return ActiveEventNumber - 1; }
            set { ActiveEventNumber = value + 1; }
        }

        public bool ShowNoteEvents {
            get { return _ShowNoteEvents; } 
            set { SetValue(ref _ShowNoteEvents, value); }
        }
        public bool ShowDepthEvents {
            get { return _ShowDepthEvents; } 
            set { SetValue(ref _ShowDepthEvents, value); }
        }
        public bool ShowStartStopEvents {
            get { return _ShowStartStopEvents; } 
            set { SetValue(ref _ShowStartStopEvents, value); }
        }
        public bool ShowThresholdEvents {
            get { return _ShowThresholdEvents; } 
            set { SetValue(ref _ShowThresholdEvents, value); }
        }
        public bool ShowPowerEvents {
            get { return _ShowPowerEvents; } 
            set { SetValue(ref _ShowPowerEvents, value); }
        }
        public bool ShowPressureGradientEvents {
            get { return _ShowPressureGradientEvents; } 
            set { SetValue(ref _ShowPressureGradientEvents, value); }
        }
        public bool ShowTemperatureGradientEvents {
            get { return _ShowTemperatureGradientEvents; } 
            set { SetValue(ref _ShowTemperatureGradientEvents, value); }
        }

        /// <summary>
        /// Two independent view ranges, 1 and 2, are kept, and set 2 also carries event pressure,
        /// temperature and depth ranges. InitState sets every double to NaN and the times to zero
        /// through TotalSampleTime, and CopyStateFrom copies all of them.
        /// </summary>
        public TimeSpan MinVisibleTimeStamp1 {
            get { return _MinVisibleTimeStamp1; } 
            set { SetValue(ref _MinVisibleTimeStamp1, value); }
        }
        public TimeSpan MaxVisibleTimeStamp1 {
            get { return _MaxVisibleTimeStamp1; } 
            set { SetValue(ref _MaxVisibleTimeStamp1, value); }
        }

        public double MinVisiblePressure1 { 
            get { return _MinVisiblePressure1; } 
            set { SetValue(ref _MinVisiblePressure1, value); }
        }
        public double MaxVisiblePressure1 { 
            get { return _MaxVisiblePressure1; } 
            set { SetValue(ref _MaxVisiblePressure1, value); }
        }
        public double MinVisibleTemperature1 { 
            get { return _MinVisibleTemperature1; } 
            set { SetValue(ref _MinVisibleTemperature1, value); }
        }
        public double MaxVisibleTemperature1 { 
            get { return _MaxVisibleTemperature1; } 
            set { SetValue(ref _MaxVisibleTemperature1, value); }
        }

        public TimeSpan MinVisibleTimeStamp2 {
            get { return _MinVisibleTimeStamp2; } 
            set { SetValue(ref _MinVisibleTimeStamp2, value); }
        }
        public TimeSpan MaxVisibleTimeStamp2 {
            get { return _MaxVisibleTimeStamp2; } 
            set { SetValue(ref _MaxVisibleTimeStamp2, value); }
        }

        public double MinVisiblePressure2 { 
            get { return _MinVisiblePressure2; } 
            set { SetValue(ref _MinVisiblePressure2, value); }
        }
        public double MaxVisiblePressure2 { 
            get { return _MaxVisiblePressure2; } 
            set { SetValue(ref _MaxVisiblePressure2, value); }
        }
        public double MinVisibleTemperature2 { 
            get { return _MinVisibleTemperature2; } 
            set { SetValue(ref _MinVisibleTemperature2, value); }
        }
        public double MaxVisibleTemperature2 { 
            get { return _MaxVisibleTemperature2; } 
            set { SetValue(ref _MaxVisibleTemperature2, value); }
        }
        public double MinVisibleEventPressure2 { 
            get { return _MinVisibleEventPressure2; } 
            set { SetValue(ref _MinVisibleEventPressure2, value); }
        }
        public double MaxVisibleEventPressure2 { 
            get { return _MaxVisibleEventPressure2; } 
            set { SetValue(ref _MaxVisibleEventPressure2, value); }
        }
        public double MinVisibleEventTemperature2 { 
            get { return _MinVisibleEventTemperature2; } 
            set { SetValue(ref _MinVisibleEventTemperature2, value); }
        }
        public double MaxVisibleEventTemperature2 { 
            get { return _MaxVisibleEventTemperature2; } 
            set { SetValue(ref _MaxVisibleEventTemperature2, value); }
        }
        public double MinVisibleEventDepth2 { 
            get { return _MinVisibleEventDepth2; } 
            set { SetValue(ref _MinVisibleEventDepth2, value); }
        }
        public double MaxVisibleEventDepth2 { 
            get { return _MaxVisibleEventDepth2; } 
            set { SetValue(ref _MaxVisibleEventDepth2, value); }
        }

        public string SourceDataFilePath {
            get { return _SourceDataFilePath; }
            // SourceDataFilePath is the file that SaveChanges overwrites for File recordings. Only
            // this class sets it: from FullPath in SetMemoryToolRecording and the FullPath
            // handler, or from the path read in DeserializeFromFile.
            protected set { if (SetValue(ref _SourceDataFilePath, value)) UpdateEnables(); }
        }

        public string DestDataFilePath {
            get { return _DestDataFilePath; }
            set { SetValue(ref _DestDataFilePath, value); }
        }

        public string ExportFilePath {
            get { return _ExportFilePath; }
            set { SetValue(ref _ExportFilePath, value); }
        }

        public DateTime SavedStartTime { 
            // SavedStartTime records the start time at the last InitState or SaveChanges, and is
            // stored through the base helpers GetDateTimeValue and SetDateTimeValue.
            get { return GetDateTimeValue(_SavedStartTime); } 
            private set { SetDateTimeValue(ref _SavedStartTime, value, "SavedStartTime"); } 
        }

        /// <summary>
        /// UpdateGradientData clears and refills both lists in place. Entry 0 of
        /// GradientSequenceList is always an empty placeholder, so real sequences start at index 1.
        /// </summary>
        public ObservableCollection<GradientData> GradientDataList { get; set; }
        public ObservableCollection<GradientSequence> GradientSequenceList { get; set; }

        public bool HasGradients {
            get { return _HasGradients; } 
            private set { SetValue(ref _HasGradients, value); }
        }
        public bool OneGradientSequence {
            get { return _OneGradientSequence; } 
            private set { SetValue(ref _OneGradientSequence, value); }
        }
        public GradientSequence ActiveGradientSequence {
            get { return _ActiveGradientSequence; } 
            private set { SetValue(ref _ActiveGradientSequence, value); }
        }
        public int ActiveGradientIndex {
            get { return _ActiveGradientIndex; } 
            // ActiveGradientIndex indexes GradientDataList, and -1 means no gradient is selected.
            set { SetValue(ref _ActiveGradientIndex, value); }
        }
        public int ActiveGradientSequenceIndex {
            get { return _ActiveGradientSequenceIndex; } 
            set { 
                // Out-of-range values collapse to -1; with three sequences, writing 5 or -2 stores
                // -1.
                if ( ( value < 0 ) || ( value >= GradientSequenceList.Count ) ) value = -1;
                if ( SetValue(ref _ActiveGradientSequenceIndex, value) ) {
                    if ( value >= 0 ) {
                        // Selecting a sequence also moves ActiveGradientIndex to that sequence's
                        // first gradient and raises an "UpdateGradients" notice. This happens only
                        // when the stored index actually changes.
                        ActiveGradientSequence = GradientSequenceList[value];
                        ActiveGradientIndex = ActiveGradientSequence.FirstGradientIndex;
                        OnPropertyChanged("UpdateGradients");
                    } else {
                        // Deselecting installs a fresh empty GradientSequence rather than null, so
                        // ActiveGradientSequence stays a usable object.
                        ActiveGradientSequence = new GradientSequence();
                        ActiveGradientIndex = -1;
                    }
                }
            }
        }

        public string GradientExportFilePath {
            get { return _GradientExportFilePath; }
            set { SetValue(ref _GradientExportFilePath, value); }
        }

        // Delegate Methods

        // Copies a subset of samples to destination array
        public int CopyNSamples(int sourceIndex, DataSample[] destination, int destinationIndex, int length) {
            // These search and copy helpers hand their arguments unchanged to the wrapped
            // MemoryToolRecording. Range checks, interpolation and return values for misses are
            // its behaviour.
            return _MTRecording.CopyNSamples(sourceIndex, destination, destinationIndex, length);
        }
        // Copies a subset of raw samples to destination array
        public int CopyNRawSamples(int sourceIndex, RawDataSample[] destination, int destinationIndex, int length) {
            return _MTRecording.CopyNRawSamples(sourceIndex, destination, destinationIndex, length);
        }
        // Find the DataSample that corresponds exactly with the requested time, linear interp if not found
        public DataSample GetSample(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            // The default maxindex of int.MaxValue is passed through as is; any limiting to the
            // real sample count happens in the wrapped recording.
            return _MTRecording.GetSample(timestamp, minindex, maxindex);
        }
        // Get the sample at index
        public DataSample GetSample(int index) {
            return _MTRecording.GetSample(index);
        }
        // Find sample index that corresponds nearest the specified time
        public int GetSampleIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetSampleIndex(timestamp, minindex, maxindex);
        }
        // Get the sample with a time equal to or less than the specified time
        public DataSample GetLowerSample(TimeSpan timestamp) {
            return _MTRecording.GetLowerSample(timestamp);
        }
        // Get the sample with a time equal to or greater than the specified time
        public DataSample GetHigherSample(TimeSpan timestamp) {
            return _MTRecording.GetHigherSample(timestamp);
        }
        // Find sample with a time equal to or less than the specified time
        public int GetLowerSampleIndex(TimeSpan timestamp) {
            return _MTRecording.GetLowerSampleIndex(timestamp);
        }
        // Find sample with a time equal to or greater than the specified time
        public int GetHigherSampleIndex(TimeSpan timestamp) {
            return _MTRecording.GetHigherSampleIndex(timestamp);
        }
        // Find sample with time greater than the specified time
        public DataSample GetNextSample(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetNextSample(timestamp, minindex, maxindex);
        }
        // Find sample index with time greater than the specified time
        public int GetNextSampleIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetNextSampleIndex(timestamp, minindex, maxindex);
        }
        // Find the MemoryToolEvent that corresponds exactly with the requested time, linear interp if not found
        public MemoryToolEvent GetEvent(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetEvent(timestamp, minindex, maxindex);
        }
        // Get the event at index
        public MemoryToolEvent GetEvent(int index) {
            return _MTRecording.GetEvent(index);
        }
        // Find event index that corresponds nearest the specified time
        public int GetEventIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetEventIndex(timestamp, minindex, maxindex);
        }
        // Get the event with a time equal to or less than the specified time
        public MemoryToolEvent GetLowerEvent(TimeSpan timestamp) {
            return _MTRecording.GetLowerEvent(timestamp);
        }
        // Get the event with a time equal to or greater than the specified time
        public MemoryToolEvent GetHigherEvent(TimeSpan timestamp) {
            return _MTRecording.GetHigherEvent(timestamp);
        }
        // Find event with a time equal to or less than the specified time
        public int GetLowerEventIndex(TimeSpan timestamp) {
            return _MTRecording.GetLowerEventIndex(timestamp);
        }
        // Find event with a time equal to or greater than the specified time
        public int GetHigherEventIndex(TimeSpan timestamp) {
            return _MTRecording.GetHigherEventIndex(timestamp);
        }
        // Find event with time greater than the specified time
        public MemoryToolEvent GetNextEvent(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetNextEvent(timestamp, minindex, maxindex);
        }
        // Find event index with time greater than the specified time
        public int GetNextEventIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue) {
            return _MTRecording.GetNextEventIndex(timestamp, minindex, maxindex);
        }

        // Create a default rawbase filename
        public string GetDefaultBaseFileName(bool addHash = false) {
            return _MTRecording.GetDefaultBaseFileName(addHash);
        }

        // Return metadata for path
        public RecordingMetaData GetMetaData(string fullPath)
        {
            // Builds metadata from the in-memory recording and the given path; no file is read
            // here.
            return new RecordingMetaData(_MTRecording, fullPath);
        }

        public string CreateFileName()
        {
            return _MTRecording.CreateFileName();
        }

        // Save copy changes directly to source data file if file type, otherwise serialize to repository, and return fullpath                  
        public string SaveChanges()
        {
            Info.Log.LogTrace("Recording.SaveChanges() : " + _MTRecording.Summary);
            string retval;
            // A File recording is written back over its own source file, and the metadata returned
            // by that write is added to the recent-recordings list. SerializeToFile also clears
            // dirty, because the paths match.
            if ( Type == RecordingType.File ) {
                RecordingMetaData metaData = SerializeToFile(SourceDataFilePath, true); // overwrite
                AppConfig.Instance.AddToRecentRecordings(metaData);
                retval = SourceDataFilePath;
            } 
            else {
                // Other types are saved through the repository singleton, and the returned path is
                // the wrapped recording's FullPath after that save.
                FileSystemRepository.Instance.SaveRecording(_MTRecording);
                retval = _MTRecording.FullPath;                
            }
            // The current start time becomes the new saved baseline, and SetDirty(false) also
            // clears the linked Reference.
            SavedStartTime = RecordingStartTime;
            SetDirty(false);
            return retval;
        }
        // Serialize to file, overwrite optional, and return metadata or null
        public RecordingMetaData SerializeToFile(string filepath, bool overwrite = false)
        {
            Info.Log.LogTrace("Recording.SerializeToFile(" + filepath + ") :  " + _MTRecording.Summary);
            RecordingMetaData retval = null;
            // A null or empty path writes nothing, returns null and leaves the dirty flag
            // untouched.
            if ( !string.IsNullOrEmpty(filepath) ) {
                retval = _MTRecording.SerializeToFile(filepath, overwrite, false);
                // Writing to the source file clears dirty. Writing anywhere else is recorded as
                // DestDataFilePath, and dirty stays as it was because the source file was not
                // updated.
                if ( filepath == SourceDataFilePath )
                    SetDirty(false);
                else
                    DestDataFilePath = filepath;
            }
            return retval;
        }
        // Deserialize from file and return Recording or null
        public static Recording DeserializeFromFile(string filepath)
        {
            // The method is static, so it logs through AppInfo.Instance instead of the Info field.
            // A null result from the library is reported as a warning and returned as null.
            Recording retval = null;
            MemoryToolRecording mtrecording = MemoryToolRecording.DeserializeFromFile(filepath);
            if ( mtrecording != null ) {
                retval = new Recording(mtrecording, RecordingType.File);
                // The path the recording was read from is stored as SourceDataFilePath, replacing
                // the value that SetMemoryToolRecording took from FullPath, so SaveChanges writes
                // back to this file.
                retval.SourceDataFilePath = filepath;
                AppInfo.Instance.Log.LogTrace("Recording.DeserializeToFile(" + filepath + ") : " + retval.Summary);
            }
            else
                AppInfo.Instance.Log.LogWarn("Recording.DeserializeToFile(" + filepath + ") : null recording");
            return retval;
        }

        // Inserts event and returns result of insertion, affects dirty
        public int InsertEvent(MemoryToolEvent mtEvent, bool setPTValues = false) {
            int eventnumber;
            if ( mtEvent != null ) {
                // The event number is read only for the trace line, and -1 stands in when the
                // event is null.
                eventnumber = mtEvent.EventNumber;
                Info.Log.LogTrace("Recording.InsertEvent("+eventnumber+"): type="+mtEvent.Type);
            }
            else {
                eventnumber = -1;
                Info.Log.LogTrace("Recording.InsertEvent("+eventnumber+")");
            }
            // The result of the wrapped InsertEvent is returned unchanged. The event's summary is
            // then rebuilt and the recording is forced dirty.
            int retval = _MTRecording.InsertEvent(mtEvent, setPTValues);
            UpdateEvent(mtEvent, true); // force dirty
            return retval;
        }

        // Deletes event, affects dirty
        public int DeleteEvent(MemoryToolEvent mtEvent) {
            int eventnumber = ( mtEvent == null ) ? -1 : mtEvent.EventNumber;
            Info.Log.LogTrace("Recording.DeleteEvent1("+eventnumber+")");
            // The recording is marked dirty before the delete, whatever the delete returns; the
            // numeric overload below does the same.
            SetDirty(true);
            return _MTRecording.DeleteEvent(mtEvent);
        }

        // Deletes event by event number, affects dirty
        public int DeleteEvent(int eventnumber) {
            Info.Log.LogTrace("Recording.DeleteEvent("+eventnumber+")");
            SetDirty(true);
            return _MTRecording.DeleteEvent(eventnumber);
        }

        // Move event, affects dirty
        public void MoveEvent(MemoryToolEvent mtEvent, bool setValues = false) {
            int eventnumber = ( mtEvent == null ) ? -1 : mtEvent.EventNumber;
            Info.Log.LogTrace("Recording.MoveEvent("+eventnumber+")");
            // After the wrapped recording moves the event, its summary is rebuilt and the
            // recording is forced dirty.
            _MTRecording.MoveEvent(mtEvent, setValues);
            UpdateEvent(mtEvent, true); // force dirty
        }

        // Called after successful save to repository
        public void SavedToRepository() {
            Info.Log.LogTrace("Recording.SavedToRepository()");
            // As History, later SaveChanges calls go to the repository instead of a file, and the
            // recording stops being treated as a gauge.
            Type = RecordingType.History;
            IsGauge = false;
        }

        public void UpdateEvent(int eventnumber = 0) {
            Info.Log.LogTrace("UpdateEvent(" + eventnumber + ")");
            // Zero or a negative number means the active event, refreshed only if ActiveEventIndex
            // is inside Events. A number from 1 to Count picks Events[number-1], so 3 refreshes
            // Events[2], and larger numbers are ignored.
            if ( eventnumber <= 0 ) {
                if ( ( ActiveEventIndex >= 0 ) && ( ActiveEventIndex < Events.Count ) )
                    UpdateEvent(Events[ActiveEventIndex], true);
            }
            else if ( ( eventnumber >= 1 ) && ( eventnumber <= Events.Count ) ) {
                UpdateEvent(Events[eventnumber-1], true);
            }           
        }

        // Update event summary, optionally set dirty
        public void UpdateEvent(MemoryToolEvent mtEvent, bool dirty = true) {
            // The summary is the type, Time, depth when it is not NaN, duration when positive,
            // then the description, each followed by a comma. A Depth event at depth 1500.6 gets
            // the depth as "1501" plus units from the screen config, because of the "#0" format.
            string summary = mtEvent.Type.ToString() + ":";
            summary += mtEvent.Time.ToString() +",";
            if ( !double.IsNaN(mtEvent.Depth) )
                summary += Cfg.Screen.Depth.ToStringWithUnits(mtEvent.Depth, "#0") +",";
            if ( mtEvent.EventDuration > TimeSpan.Zero )
                summary += mtEvent.EventDuration.ToString() +",";
            summary += mtEvent.Description + ", ";
            mtEvent.Summary = summary;
            if ( dirty )
                SetDirty(true);
        }

        // Copy source into this recording
        public void CopyFrom(Recording source, bool initstate = false, bool deep = false) {
            // CopyFrom does nothing for a null source. Otherwise it swaps the MemoryToolRecording,
            // copies the view state and validity flags, then sets the Reference link.
            if ( source != null ) {
                string sourcename = ( source == null ) ? "null" : source.Summary;
                Info.Log.LogTrace("Recording.CopyFrom(\'" + sourcename + "\')");
                // Reference is cleared before the swap and set again only at the end, so no
                // earlier link remains while the new state is copied in.
                Reference = null;
                // A shallow copy shares the source's MemoryToolRecording instance. A deep copy
                // gets a new one built from it, and its file paths are blanked.
                SetMemoryToolRecording(source._MTRecording, initstate, deep);
                CopyStateFrom(source);
                IsValid = source.IsValid;
                HasData = source.HasData;
                PercentComplete = source.PercentComplete;
                // A deep copy ends unlinked. A shallow copy links back to the source, so SetDirty
                // on this copy also marks the source.
                if ( deep )
                    Reference = null;
                else
                    Reference = source;
            }
        }

        // Copy this recording TO destination, without state init and without deep copy
        public void CopyTo(Recording destination) {
            // The destination ends up sharing this recording's MemoryToolRecording and linked back
            // to this one, with no InitState.
            if ( destination != null ) {
                Info.Log.LogTrace("Recording.CopyTo(\'" + destination.Summary + "\')");
                destination.CopyFrom(this, false, false); // don't init state, no deep copy               
            }
        }

        // Copy state of source into this
        public void CopyStateFrom(Recording source) {
            // CopyStateFrom copies view state, paths, Type and the dirty flag, but not the
            // MemoryToolRecording itself.
            if ( source != null ) {
                ShowNoteEvents = source.ShowNoteEvents;
                ShowDepthEvents = source.ShowDepthEvents;
                ShowStartStopEvents = source.ShowStartStopEvents;
                ShowThresholdEvents = source.ShowThresholdEvents;
                ShowPowerEvents = source.ShowPowerEvents;

                MinVisibleTimeStamp1 = source.MinVisibleTimeStamp1;
                MaxVisibleTimeStamp1 = source.MaxVisibleTimeStamp1;
                MinVisiblePressure1 = source.MinVisiblePressure1;
                MaxVisiblePressure1 = source.MaxVisiblePressure1;
                MinVisibleTemperature1 = source.MinVisibleTemperature1;
                MaxVisibleTemperature1 = source.MaxVisibleTemperature1;

                MinVisibleTimeStamp2 = source.MinVisibleTimeStamp2;
                MaxVisibleTimeStamp2 = source.MaxVisibleTimeStamp2;
                MinVisiblePressure2 = source.MinVisiblePressure2;
                MaxVisiblePressure2 = source.MaxVisiblePressure2;
                MinVisibleTemperature2 = source.MinVisibleTemperature2;
                MaxVisibleTemperature2 = source.MaxVisibleTemperature2;
                MinVisibleEventPressure2 = source.MinVisibleEventPressure2;
                MaxVisibleEventPressure2 = source.MaxVisibleEventPressure2;
                MinVisibleEventTemperature2 = source.MinVisibleEventTemperature2;
                MaxVisibleEventTemperature2 = source.MaxVisibleEventTemperature2;
                MinVisibleEventDepth2 = source.MinVisibleEventDepth2;
                MaxVisibleEventDepth2 = source.MaxVisibleEventDepth2;

                ActiveEventNumber = source.ActiveEventNumber;

                SourceDataFilePath = source.SourceDataFilePath;
                DestDataFilePath = source.DestDataFilePath;
                ExportFilePath = source.ExportFilePath;
                GradientExportFilePath = source.GradientExportFilePath;
                // IsGauge is derived from the copied Type rather than copied from the source.
                Type = source.Type;
                IsGauge = ( Type == RecordingType.Gauge );
                // IsDirty is assigned directly, not through SetDirty, so Reference is not touched
                // here.
                IsDirty = source.IsDirty;
                SavedStartTime = source.SavedStartTime;
                GradientExportFilePath = source.GradientExportFilePath;
                // The gradient lists must be rebuilt before the indices are copied, because
                // UpdateGradientData resets both indices and the sequence setter checks against
                // the rebuilt list.
                UpdateGradientData();
                ActiveGradientIndex = source.ActiveGradientIndex;
                // If the source's sequence index equals the one UpdateGradientData just chose, the
                // setter sees no change, and the copied ActiveGradientIndex survives. If it
                // differs, the setter overrides ActiveGradientIndex with that sequence's
                // FirstGradientIndex, and an out-of-range value becomes -1.
                ActiveGradientSequenceIndex = source.ActiveGradientSequenceIndex;
            }
        }

        // Copy state of this into destination
        public void CopyStateTo(Recording destination) {
            if ( destination != null )
                destination.CopyStateFrom(this);
        }

        // Called by constructor
        private void InitState() {
            // InitState requires _MTRecording to be set, because the maximum visible times read
            // its TotalSampleTime. Both callers run UpdateGradientData right after it to choose
            // the gradient sequence.
            MinVisiblePressure1 = double.NaN;
            MaxVisiblePressure1 = double.NaN;
            MinVisibleTemperature1 = double.NaN;
            MaxVisibleTemperature1 = double.NaN;
            MinVisibleTimeStamp1 = TimeSpan.Zero;
            MaxVisibleTimeStamp1 = _MTRecording.TotalSampleTime;
            MinVisiblePressure2 = double.NaN;
            MaxVisiblePressure2 = double.NaN;
            MinVisibleTemperature2 = double.NaN;
            MaxVisibleTemperature2 = double.NaN;
            MinVisibleTimeStamp2 = TimeSpan.Zero;
            MaxVisibleTimeStamp2 = _MTRecording.TotalSampleTime;
            MinVisibleEventPressure2 = double.NaN;
            MaxVisibleEventPressure2 = double.NaN;
            MinVisibleEventTemperature2 = double.NaN;
            MaxVisibleEventTemperature2 = double.NaN;
            MinVisibleEventDepth2 = double.NaN;
            MaxVisibleEventDepth2 = double.NaN;
            ActiveGradientIndex = -1;
            HasGradients = false;
            OneGradientSequence = false;
            ActiveEventNumber = 0;
            DestDataFilePath = "";
            ExportFilePath = "";
            GradientExportFilePath = "";
            // IsDirty is cleared directly, and the current start time becomes the saved baseline.
            IsDirty = false;
            SavedStartTime = RecordingStartTime;
            Reference = null;
        }

        // Works with default constructor to create a new empty recording
        public void Initialize() {
            // A blank Recording wraps an empty MemoryToolRecording, and the shallow copy makes
            // this recording share that instance and its state.
            Recording blank = new Recording(null, RecordingType.Unknown);
            CopyFrom(blank, false, false);
            // The shallow copy linked this recording to the temporary blank, so the link is
            // dropped to keep SetDirty from reaching it.
            Reference = null;
            blank.Cfg.PropertyChanged -= blank.Cfg_PropertyChanged;
        }

        // Called when gauge is disconnected - converts recording from Gauge to History
        public void GaugeDisconnected() {
            // This has the same effect as SavedToRepository: the type becomes History and the
            // gauge flag is cleared.
            Type = RecordingType.History;
            IsGauge = false;
        }

        // Refresh all properties - so GUI is updated when config changes
        public void Refresh() {
            // A null property name tells INotifyPropertyChanged listeners that every property may
            // have changed.
            OnPropertyChanged(null);
        }

        // Create list of gradient data from MTEvents
        public List<GradientData> GetGradientData() {
            // The full range is zero to TimeSpan.MaxValue, and both bounds are inclusive.
            return GetGradientData(TimeSpan.Zero, TimeSpan.MaxValue);
        }
        public List<GradientData> GetGradientData(TimeSpan minTimeStamp, TimeSpan maxTimeStamp) {
            List<GradientData> gradientDataList = new List<GradientData>();
            GradientData last = null;
            MemoryToolEvent evtLast = null;
            // Events are walked in stored order, and only Depth events inside the time range
            // count. Each counted event is paired with the previous counted one.
            foreach ( MemoryToolEvent evt in Events ) {
                if ( evt.Type == MemoryToolEvent.EventType.Depth ) {
                    if ( ( evt.TimeStamp >= minTimeStamp ) && ( evt.TimeStamp <= maxTimeStamp ) ) {
                        // A gradient is made only when the depth differs by more than 0.1, but
                        // evtLast moves on every counted event. Depths 100, 100.05 and 200 give
                        // one gradient, between 100.05 and 200; the pair 100 and 100.05 is
                        // skipped.
                        if ( ( evtLast != null ) && ( Math.Abs(evt.Depth - evtLast.Depth) > 0.1 ) ) {
                            GradientData gradData = new GradientData(evt, evtLast, last);
                            gradientDataList.Add(gradData);                            
                            last = gradData; // for link to next                           
                        }
                        evtLast = evt;
                    }
                }
            }
            // Only the final gradient of the list is flagged IsLast and IsFinal here, which closes
            // the last sequence in UpdateGradientData.
            if ( last != null ) { // Mark last one as final
                last.IsLast = true;
                last.IsFinal = true;
            }
            return gradientDataList;
        }


        /// <summary>
        /// _Lock is taken only by SetMemoryToolRecording, so it serializes swaps of the wrapped
        /// instance and nothing else.
        /// </summary>
        private object _Lock = new Object();
        private AppInfo Info = AppInfo.Instance;
        /// <summary>
        /// Both singletons are captured when the instance is created, and the constructors log and
        /// subscribe through them.
        /// </summary>
        private AppConfig Cfg = AppConfig.Instance;

        private bool _IsValid;
        private bool _IsActive;
        private bool _HasData;
        private bool _IsDirty;
        private bool _SaveEnabled;
        private bool _IsGauge;
        private bool _IsNamed;
        private bool _IsComplete;
        private double _percentComplete;
        private int _ActiveIndex;
        private int _ActiveEventNumber;

        private bool _ShowNoteEvents;
        private bool _ShowDepthEvents;
        private bool _ShowStartStopEvents;
        private bool _ShowThresholdEvents;
        private bool _ShowPowerEvents;
        private bool _ShowPressureGradientEvents;
        private bool _ShowTemperatureGradientEvents;

        private TimeSpan _MinVisibleTimeStamp1 = TimeSpan.Zero;
        private TimeSpan _MaxVisibleTimeStamp1 = TimeSpan.Zero;
        private double _MinVisiblePressure1;
        private double _MaxVisiblePressure1;
        private double _MinVisibleTemperature1;
        private double _MaxVisibleTemperature1;

        private TimeSpan _MinVisibleTimeStamp2 = TimeSpan.Zero;
        private TimeSpan _MaxVisibleTimeStamp2 = TimeSpan.Zero;
        private double _MinVisiblePressure2;
        private double _MaxVisiblePressure2;
        private double _MinVisibleTemperature2;
        private double _MaxVisibleTemperature2;
        private double _MinVisibleEventPressure2;
        private double _MaxVisibleEventPressure2;
        private double _MinVisibleEventTemperature2;
        private double _MaxVisibleEventTemperature2;
        private double _MinVisibleEventDepth2;
        private double _MaxVisibleEventDepth2;

        private string _SourceDataFilePath;
        private string _DestDataFilePath;
        private string _ExportFilePath;

        private DateTime _SavedStartTime;

        private bool _HasGradients;
        private bool _OneGradientSequence;

        private GradientSequence _ActiveGradientSequence;
        private int _ActiveGradientIndex;
        private int _ActiveGradientSequenceIndex;

        private string _GradientExportFilePath;

        /// <summary>
        /// Gauge makes IsGauge true, File makes SaveChanges write to SourceDataFilePath, and
        /// History and Unknown save to the repository.
        /// </summary>
        public enum RecordingType {
            Unknown = 0,
            Gauge = 1,
            File = 2,
            History = 3
        }

        public delegate void DataSampleSubsetHandler(object sender, ArraySegment<DataSample> subset, int startIndex);
        /// <summary>
        /// Raised with the MemoryToolRecording as sender, not this Recording, because the handler
        /// forwards the original sender.
        /// </summary>
        public event DataSampleSubsetHandler DataSampleSubsetEvent;

        public delegate void EventModifiedHandler(object sender, MemoryToolEvent evt);
        /// <summary>
        /// Raised with this Recording as sender, after the recording has been marked dirty and the
        /// gradients rebuilt.
        /// </summary>
        public event EventModifiedHandler EventModifiedEvent;

        // Changes MTRecording and subscribes to new property changes
        protected void SetMemoryToolRecording(MemoryToolRecording recording, bool initstate = false, bool deep = false) {
            // SetMemoryToolRecording replaces the wrapped recording, resets the derived flags and
            // the optional view state, raises the change notices, and moves the subscriptions to
            // the new instance.
            lock (_Lock) {
                // The three handlers are detached from the old instance, so it no longer drives
                // this recording after the swap.
                if ( _MTRecording != null ) { // reset
                    _MTRecording.PropertyChanged -= MTRecording_PropertyChangeHandler;
                    _MTRecording.DataSampleSubsetEvent -= _MTRecording_DataSampleSubsetHandler;
                    _MTRecording.EventModifiedEvent -= _MTRecording_EventModifiedEvent;
                    IsValid = false;
                    IsActive = false;
                }
                if ( recording != null ) {
                    if ( deep ) {
                        // A deep swap builds a new MemoryToolRecording from the given one. It
                        // clears both paths and the active flag, because the copy has no file of
                        // its own here.
                        _MTRecording = new MemoryToolRecording(recording);
                        SourceDataFilePath = "";
                        DestDataFilePath = "";
                        IsActive = false;
                    }
                    else {
                        // A shallow swap shares the instance, and SourceDataFilePath follows its
                        // FullPath, or is blank when FullPath is null.
                        _MTRecording = recording;
                        if ( recording.FullPath != null ) {
                            SourceDataFilePath = recording.FullPath;
                        }
                        else {
                            SourceDataFilePath = "";
                        }
                    }
                    IsValid = true;
                }
                else {
                    // A null recording is replaced by an empty instance marked invalid, so the
                    // pass-through members never see null.
                    _MTRecording = new MemoryToolRecording(); // empty constructor
                    SourceDataFilePath = "";
                    DestDataFilePath = "";
                    IsValid = false;
                    IsActive = false;
                }
                PercentComplete = 0.0;
                // HasData and IsNamed are derived from the new instance. For example, a name of
                // only spaces counts as unnamed.
                HasData = ( _MTRecording.TotalSamples > 0 );
                IsNamed = !string.IsNullOrWhiteSpace(_MTRecording.Name);
                // Optional view reset, which must come after _MTRecording is assigned because
                // InitState reads TotalSampleTime.
                if ( initstate ) InitState();
                UpdateGradientData();
                // The named notices are followed by a notice for every property, so any binding to
                // a pass-through value re-reads it from the new instance.
                OnPropertyChanged("Recording");
                OnPropertyChanged("TotalSamples");             
                OnPropertyChanged("SamplesAvailable");
                OnPropertyChanged("RecordingStartTime");
                OnPropertyChanged("DataFilePath");
                OnPropertyChanged("DataComplete");          
                OnPropertyChanged("ShowNoteEvents");            
                OnPropertyChanged("ShowDepthEvents");           
                OnPropertyChanged("ShowStartStopEvents");          
                OnPropertyChanged("ShowThresholdEvents");
                OnPropertyChanged("ShowPowerEvents");
                UpdatePercentComplete();
                OnPropertyChanged(null); // update all
                // The subscriptions are attached only after all updates, and each call first
                // removes them from the old instance, so one subscription of each handler is
                // active at a time.
                _MTRecording.PropertyChanged += MTRecording_PropertyChangeHandler;
                _MTRecording.DataSampleSubsetEvent += _MTRecording_DataSampleSubsetHandler;
                _MTRecording.EventModifiedEvent += _MTRecording_EventModifiedEvent;
            }
        }

        private void _MTRecording_EventModifiedEvent(object sender, MemoryToolEvent evt) {
            // Any change the library reports on an event marks this recording dirty, with
            // Reference included, and rebuilds the gradient lists before listeners are told.
            SetDirty(true);
            UpdateGradientData();
            if ( EventModifiedEvent != null )
                EventModifiedEvent(this, evt);
        }

        
        // Also sets IsDirty, and Recording.IsDirty if reference != null
        public void SetDirty(bool dirty) {
            // SetDirty sets this recording's flag, mirrors it to Reference for shallow copies,
            // then recomputes IsComplete and SaveEnabled.
            IsDirty = dirty;
            if ( Reference != null )
                Reference.IsDirty = dirty;
            UpdateEnables();
        }
        

        protected void UpdateEnables() {
            // IsComplete mirrors the wrapped Complete flag, and SaveEnabled requires both dirty
            // and complete.
            IsComplete = Complete;
            SaveEnabled = IsDirty && IsComplete;
        }

        protected void UpdatePercentComplete() {
            // With 250 of 1000 samples available, this gives 25.0. With no samples it gives 0.0,
            // which avoids dividing by zero.
            HasData = TotalSamples > 0;
            if ( HasData ) {
                PercentComplete = 100.0 * SamplesAvailable / TotalSamples;
            }
            else {
                PercentComplete = 0.0;
            }
            UpdateEnables();
        }

        // Clip the sample range to time range
        protected void ClipSampleRange(TimeSpan startTimeStamp, TimeSpan endTimeStamp) {
            // Clips the wrapped recording to the time range. The copy constructor calls the
            // wrapped method directly rather than this one.
            _MTRecording.ClipSampleRange(startTimeStamp, endTimeStamp);
        }

        protected void UpdateGradientData() {
            // The previous selection is kept, and the backing field is forced to -1 so the setter
            // later sees a change and re-reads the sequence from the rebuilt list.
            int previndex = _ActiveGradientSequenceIndex;
            _ActiveGradientSequenceIndex = -1;
            ActiveGradientIndex = -1;
            GradientDataList.Clear();
            GradientSequenceList.Clear();
            // Entry 0 is a placeholder sequence with no gradients, so sequence index 0 means no
            // gradient sequence is shown.
            GradientSequence gradSeq = new GradientSequence(); // create dummy no-gradient sequence
            GradientSequenceList.Add(gradSeq);
            List<GradientData> gradData;
            gradData = GetGradientData(); // call base function to create gradient list
            // A flagged first entry starts a sequence, and a flagged last entry closes it and adds
            // it to the list. Three gradients, first at 0 and last at 2, give a sequence covering
            // gradient indices 0 to 2.
            for (int i = 0; i < gradData.Count; i++)  {
                GradientData gradDat = gradData[i];
                if ( gradDat.IsFirst ) {
                    gradSeq = new GradientSequence();
                    gradSeq.Id = gradDat.Id;
                    gradSeq.FirstGradientIndex = i;
                    gradSeq.FirstEventNumber = gradDat.EventNumber1;
                }
                if ( gradDat.IsLast ) {
                    gradSeq.LastGradientIndex = i;
                    gradSeq.LastEventNumber = gradDat.EventNumber2;
                    GradientSequenceList.Add(gradSeq);
                }
                GradientDataList.Add(gradDat);
            }
            if ( GradientDataList.Count >= 0 )
                ActiveGradientIndex = 0;
            // The previous sequence stays selected if its index still exists; otherwise the
            // placeholder at 0 is selected.
            if ( ( previndex < 0 ) || ( previndex >= GradientSequenceList.Count ) )
                ActiveGradientSequenceIndex = 0;
            else
                ActiveGradientSequenceIndex = previndex;
            // One real sequence gives a count of 2, so HasGradients and OneGradientSequence are
            // both true. With no gradients, only the placeholder remains and both are false.
            HasGradients = ( GradientSequenceList.Count > 1 ); // first seq is a dummy
            OneGradientSequence = ( 2 == GradientSequenceList.Count );
        }

        // If recording start time change elsewhere
        private void Cfg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only "ConfigChanged" matters: it re-raises RecordingStartTime so bindings re-read
            // it, and every other config property is ignored.
            switch ( e.PropertyName ) {
                case "ConfigChanged":
                    OnPropertyChanged("RecordingStartTime");
                    break;
            }
        }

        // Forwards MemoryToolRecording.DataSampleSubsetHandler
        private void _MTRecording_DataSampleSubsetHandler(object sender, ArraySegment<DataSample> subset, int startIndex) {
            // The library's sender is passed through unchanged, and nothing is raised when there
            // are no listeners.
            if ( DataSampleSubsetEvent != null )
                DataSampleSubsetEvent(sender, subset, startIndex);
        }

        // Forwards MemoryToolRecording property changes and updates derived properties
        private void MTRecording_PropertyChangeHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Every library property name is forwarded as is, and the cases below also refresh the
            // values this class derives from it.
            OnPropertyChanged(e.PropertyName);
            switch ( e.PropertyName ) {
                case "TotalSamples":
                case "SamplesAvailable":
                    UpdatePercentComplete();
                    OnPropertyChanged("DataComplete");
                    break;
                case "FullPath":
                    OnPropertyChanged("DataFilePath");
                    // A null FullPath keeps the previous SourceDataFilePath instead of blanking
                    // it.
                    if ( _MTRecording.FullPath != null ) {
                        SourceDataFilePath = _MTRecording.FullPath;
                    }
                    break;
                case "RecordingStartTime":
                    OnPropertyChanged("RecordingEndTime");
                    break;
                case "Name":
                    IsNamed = !string.IsNullOrWhiteSpace(_MTRecording.Name);
                    break; 
            }
        }
    }
}
