using System;
using System.IO;
using System.IO.Compression;
using Fenrivel.Logger;
using Lorvarix.SmartBattery;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorvarix.SmartBattery.Model;
using System.Linq;
using Lorvarix.MemoryToolLib.Utils;
using System.Threading.Tasks;
using ProtoBuf;
using Newtonsoft.Json;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// Holds one recording read from a memory tool. While a transfer runs it fills its sample
    /// arrays from MemoryTool events. Afterwards it supports time searches, clipping and event
    /// editing, and it saves to and loads from a zip archive.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class MemoryToolRecording : ObservableProperties
    {
        /// <summary>
        /// Receives each batch of newly transferred samples together with its absolute start index
        /// in the recording.
        /// </summary>
        public delegate void DataSampleSubsetHandler(object sender, ArraySegment<DataSample> subset, int startIndex);
        /// <summary>
        /// Chooses which neighbour a search returns when no timestamp matches exactly: the lower
        /// one, the nearer one, or the higher one.
        /// </summary>
        public enum InterpMode
        {
            Low     = 0,
            Min     = 1,
            High    = 2
        }
        public delegate void EventModifiedHandler(object sender, MemoryToolEvent evt);

        #region Properties

        [JsonIgnore]
        public static DateTime MinimumStartTime = new DateTime(2016, 01,01);
        static ILogger _log;
        static string _defaultSavePath = string.Empty;

        [JsonProperty]
        [ProtoMember(1)]
        public Guid Guid { get; protected set; }

        [JsonProperty]
        [ProtoMember(2)]
        public byte[] Hash { get; protected set; }

        [JsonProperty]
        [ProtoMember(3)]
        public string SerialNumber { get; protected set; }

        [JsonProperty]
        [ProtoMember(4)]
        public string PartNumber { get; protected set; }

        [JsonProperty]
        [ProtoMember(5)]
        public MemoryTool.MemoryToolType ToolType { get; protected set; }

        public string DefaultSavePath
        {
            get { return _defaultSavePath; }
            set { SetValue(ref _defaultSavePath, value); }
        }

        [JsonIgnore]
        public string FullPath
        {
            get { return _DataFilePath; }
            protected set { SetValue(ref _DataFilePath, value); }
        }

        private string _DataFilePath;

        [JsonIgnore]
        public string Name
        {
            get { return _Name; }
            set { SetValue(ref _Name, value); }
        }
        private string _Name;

        [JsonProperty]
        [ProtoMember(6)]
        public string Description
        {
            get { return _Description; }
            set { SetValue(ref _Description, value); }
        }
        private string _Description = "";

        [JsonProperty]
        [ProtoMember(27)]
        public string PlotTitle
        {
            get { return _PlotTitle; }
            set { SetValue(ref _PlotTitle, value); }
        }
        private string _PlotTitle;

        [JsonProperty]
        [ProtoMember(25)]
        public MemoryToolHobbsMeter HobbsMeter { get; protected set; }

        [JsonProperty]
        public List<Job> BatteryJobs { get; protected set; }

        // The tool's smart batteries, stored with the battery jobs.
        private IEnumerable<Battery> _batteries = new List<Battery>();

        [JsonProperty]
        [ProtoMember(7)]
        public Calibration Calibration { get; protected set; }

        [JsonProperty]
        [ProtoMember(23)]
        public ProgramStep GlobalProgramStep { get; protected set; }

        [JsonProperty]
        [ProtoMember(8)]
        public IEnumerable<ProgramStep> ProgramSteps { get; protected set; }

        [JsonProperty]
        [ProtoMember(9)]
        public IEnumerable<RunRecord> RunRecords { get; protected set; }

        [JsonProperty]
        [ProtoMember(24)]
        public Dictionary<int, byte[]> RawMemoryZones { get; protected set; }

        [JsonIgnore]
        public IEnumerable<MemoryToolError> ErrorLog { get; protected set; }

        [JsonProperty]
        [ProtoMember(11)]
        public DateTime OriginalStartTime { get; protected set; }

        [JsonIgnore]
        public DateTime RecordingStartTime
        {
            get { return GetDateTimeValue(_recordingStartTime); }
            set
            {
                // Events are re-timed only when SetDateTimeValue reports true and Events has been
                // created.
                if (SetDateTimeValue(ref _recordingStartTime, value) && (Events != null))
                {
                    foreach (var evt in Events)
                    {
                        // Each event's absolute Time is derived from the recording start plus the
                        // event's own offset, so moving the start time shifts every event by the
                        // same amount.
                        evt.Time = _recordingStartTime + evt.TimeStamp;
                    }
                }
            }
        }

        [JsonIgnore]
        public DateTime RecordingEndTime
        {
            get { return RecordingStartTime + TotalSampleTime; }
         }

        [JsonProperty(PropertyName = "RecordingStartTime")]
        [ProtoMember(12)]
        private DateTime _recordingStartTime;

        [ProtoMember(13)]
        private DataSample[] _sampleSequence;

        [JsonIgnore]
        public IEnumerable<DataSample> SampleSequence { get { return _sampleSequence; } }

        private RawDataSample[] _rawSamples;

        [JsonIgnore]
        public IEnumerable<RawDataSample> RawSamples { get { return _rawSamples; } }

        [JsonProperty]
        [ProtoMember(14)]
        public int TotalSamples { get { return _totalSamples; } protected set { SetValue(ref _totalSamples, value); } }
        private int _totalSamples;
        private int _samplesAvailable;
        private int _sampleWriteIndex = 0;
        private int _sampleReadIndex = 0;
        private int _updateQuantum = 1024;

        [JsonProperty]
        [ProtoMember(15)]
        public TimeSpan TotalSampleTime { get; protected set; }

        [JsonProperty]
        [ProtoMember(16)]
        public int PowerInterrupts { get; protected set; }

        [JsonProperty]
        [ProtoMember(17)]
        public int SamplesAvailable { get { return _samplesAvailable; } protected set { SetValue(ref _samplesAvailable, value); } }

        private bool _complete;
        [JsonProperty]
        public bool Complete { get { return _complete; } protected set { SetValue(ref _complete, value); } }

        private double _maxRecordedPressure, _minRecordedPressure;

        [JsonProperty]
        [ProtoMember(18)]
        public double MaxRecordedPressure { get { return _maxRecordedPressure; } protected set { SetValue(ref _maxRecordedPressure, value); } }

        [JsonProperty]
        [ProtoMember(19)]
        public double MinRecordedPressure { get { return _minRecordedPressure; }  protected set { SetValue(ref _minRecordedPressure, value); } }

        private double _maxRecordedTemperature, _minRecordedTemperature;

        [JsonProperty]
        [ProtoMember(20)]
        public double MaxRecordedTemperature { get { return _maxRecordedTemperature; } protected set { SetValue(ref _maxRecordedTemperature, value); } }

        [JsonProperty]
        [ProtoMember(21)]
        public double MinRecordedTemperature { get { return _minRecordedTemperature; } protected set { SetValue(ref _minRecordedTemperature, value); } }

        private double _maxPressure, _minPressure, _maxTemperature, _minTemperature;

        [JsonIgnore]
        public int TotalErrors { get { return ErrorLog.Count(); } }

        [JsonIgnore]
        public bool HasErrors { get { return ErrorLog.Any(); } }

        [JsonIgnore]
        public int TotalEvents { get { return Events.Count; } }

        [JsonIgnore]
        public bool HasEvents { get { return TotalEvents > 0; } }

        [JsonIgnore]
        public MemoryToolEvent EventAdded { get { return _EventAdded; } set { SetValue(ref _EventAdded, value); } }
        [JsonIgnore]
        private MemoryToolEvent _EventAdded = null;

        [JsonIgnore]
        public MemoryToolEvent EventDeleted { get { return _EventDeleted; } set { SetValue(ref _EventDeleted, value); } }
        [JsonIgnore]
        private MemoryToolEvent _EventDeleted = null;

        [JsonIgnore]
        public MemoryToolEvent EventMoved { get { return _EventMoved; } set { SetValue(ref _EventMoved, value); } }
        [JsonIgnore]
        private MemoryToolEvent _EventMoved = null;

        [JsonProperty]
        [ProtoMember(22)]
        public MemoryTool.ToolVersion FWVersion { get; protected set; }

        [JsonProperty]
        [ProtoMember(26)]
        public string SWVersion { get; protected set; }

        [JsonIgnore]
        public string Summary
        {

            get
            {
                var summary = string.IsNullOrEmpty(SerialNumber)? "unknown" : SerialNumber;

                if (RecordingStartTime >= MinimumStartTime)
                {
                    summary = summary + "-" + RecordingStartTime.ToString();
                }

                return summary;
            }

        }

        [JsonProperty]
        [ProtoMember(10)]
        public ObservableCollection<MemoryToolEvent> Events;

        #endregion

        public MemoryToolRecording()
        {
            SerialNumber                    = string.Empty;
            PartNumber                      = string.Empty;
            Name                            = string.Empty;
            Description                     = string.Empty;
            PlotTitle                       = string.Empty;
            GlobalProgramStep               = new ProgramStep();
            ProgramSteps                    = new List<ProgramStep>();
            RunRecords                      = new List<RunRecord>();
            RawMemoryZones                  = new Dictionary<int, byte[]>();
            _sampleSequence                 = new DataSample[0];
            _rawSamples                     = new RawDataSample[0];
            _samplesAvailable               = 0;
            _sampleWriteIndex               = 0;
            _sampleReadIndex                = 0;
            _updateQuantum                  = 1024;
            PowerInterrupts                 = 0;
            HobbsMeter                      = new MemoryToolHobbsMeter();
            BatteryJobs                     = new List<Job>();
            Calibration                     = new Calibration((CalibrationFile)null);
            Guid                            = Guid.NewGuid();
            FWVersion                       = new MemoryTool.ToolVersion();
            SWVersion                       = string.Empty;
            ErrorLog                        = new List<MemoryToolError>();
            Events = new ObservableCollection<MemoryToolEvent>();
            _EventAdded = null; ;
            _EventDeleted = null;
            MaxRecordedPressure             = double.MinValue;
            MinRecordedPressure             = double.MaxValue;
            MaxRecordedTemperature          = double.MinValue;
            MinRecordedTemperature          = double.MaxValue;
            _maxPressure                    = double.MinValue;
            _minPressure                    = double.MaxValue;
            _maxTemperature                 = double.MinValue;
            _minTemperature                 = double.MaxValue;
            RecordingStartTime              = MinimumStartTime;
        }

        public MemoryToolRecording(MemoryTool tool)
        {
            // Descriptive data, calibration, program steps, run records and memory zones are taken
            // over from the tool by reference.
            SerialNumber                    = tool.SerialNumber;
            PartNumber                      = tool.PartNumber;
            ToolType                        = tool.ToolType;
            FWVersion                       = tool.FWVersion;
            // SWVersion records the version of the assembly doing the download, not the tool
            // firmware.
            SWVersion = System.Reflection.AssemblyName.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly().Location).Version.ToString();
            Name                            = string.Empty;
            Description                     = string.Empty;
            PlotTitle                       = string.Empty;
            HobbsMeter                      = tool.HobbsMeter;
            BatteryJobs                     = new List<Job>();
            _batteries                      = tool.Batteries;
            Calibration                     = tool.Calibration;
            GlobalProgramStep               = tool.GlobalProgamStep;
            ProgramSteps                    = tool.ProgramSteps;
            RunRecords                      = tool.RunRecords;
            RawMemoryZones                  = tool.RawMemoryZones;
            // RunGUID from the tool becomes the recording identity. An empty GUID is replaced with
            // a fresh one so every recording has a usable Guid.
            Guid                            = new Guid(tool.RunGUID);
            if (Guid == Guid.Empty) Guid    = Guid.NewGuid();
            Hash                            = tool.LatestRecordingHash;
            // The error log is decoded from memory zone 5, so the tool must have delivered more
            // than five zones.
            if (RawMemoryZones.Count > 5)
            {
                ErrorLog                    = MemoryToolError.DecodeErrorLog(RawMemoryZones[5], 0);
            }
            _EventAdded = null;
            _EventDeleted = null;
            Events = new ObservableCollection<MemoryToolEvent>();
            foreach (var evt in tool.NewEvents)
            {
                // Events already held by the tool are inserted in timestamp order and numbered.
                // Pressure and temperature are not filled in, because no samples exist yet.
                InsertEvent(evt, false);
            }

            MaxRecordedPressure             = double.MinValue;
            MinRecordedPressure             = double.MaxValue;
            MaxRecordedTemperature          = double.MinValue;
            MinRecordedTemperature          = double.MaxValue;
            _maxPressure                    = double.MinValue;
            _minPressure                    = double.MaxValue;
            _maxTemperature                 = double.MinValue;
            _minTemperature                 = double.MaxValue;

            var powerInterrupts             = 0;
            // Every run record flagged Interrupted counts as one power interrupt.
            for (int i = 0; i < RunRecords.Count(); i++)
            {
                if (RunRecords.ElementAt(i).Interrupted)
                {
                    powerInterrupts++;
                }
            }

            RecordingStartTime = MinimumStartTime;
            // Start times earlier than MinimumStartTime are treated as unset and clamped to it.
            if (tool.RecordingStartTime < MinimumStartTime)
            {
                OriginalStartTime           = MinimumStartTime;
                RecordingStartTime          = MinimumStartTime;
            }
            else
            {
                OriginalStartTime           = tool.RecordingStartTime;
                RecordingStartTime          = tool.RecordingStartTime;
            }
            TotalSampleTime                 = tool.TotalSampleTimeEstimate;
            TotalSamples                    = tool.TotalSamplesOnTool;
            PowerInterrupts                 = powerInterrupts;
            _sampleSequence                 = new DataSample[0];
            _rawSamples                     = new RawDataSample[0];
            _samplesAvailable               = 0;
            _sampleWriteIndex               = 0;
            _sampleReadIndex                = 0;
            // Fewer than 8192 samples are reported every 256 samples, larger recordings every
            // 1024. For example, 5000 samples give 19 reports during the transfer and one final
            // report at completion.
            _updateQuantum                  = (TotalSamples < 8192) ? 256 : 1024;

            // Transfer handlers are attached only for valid tool data. Without them the recording
            // stays empty and never becomes Complete through a transfer.
            if (!tool.InvalidData)
            {
                ListenTo(tool);
            }
        }

        private void ListenTo(MemoryTool tool)
        {
            tool.NextDataSampleEvent += MemoryTool_NextDataSample;
            tool.NextBatteryJob += MemoryTool_NextBatteryJob;
            tool.NextMemoryToolEventEvent += MemoryTool_NextMemoryToolEvent;
            tool.DataTransferCompleteEvent += MemoryTool_DataTransferComplete;
            tool.DataTransferAbortedEvent += MemoryTool_DataTransferAborted;
        }

        /// <summary>
        /// A saved recording takes the runs recorded since it was downloaded: it takes over the
        /// tool's run records, zones, Hobbs meter and batteries, its arrays grow to the new total,
        /// and it listens to the tool until the transfer ends and it is Complete again. Returns the
        /// first run record the transfer reads.
        /// </summary>
        public int ResumeTransfer(MemoryTool tool)
        {
            int firstRunRecord = RunRecords.Count();
            TotalSamples = SamplesAvailable + tool.RunRecords.Skip(firstRunRecord).Where(r => !r.Invalid).Sum(r => (int)r.NumberOfSamples);
            RunRecords = tool.RunRecords;
            RawMemoryZones = tool.RawMemoryZones;
            HobbsMeter = tool.HobbsMeter;
            _batteries = tool.Batteries;
            PowerInterrupts = RunRecords.Count(r => r.Interrupted);
            Array.Resize(ref _sampleSequence, TotalSamples);
            Array.Resize(ref _rawSamples, TotalSamples);
            _sampleWriteIndex = _sampleReadIndex = SamplesAvailable;
            _maxPressure = MaxRecordedPressure;
            _minPressure = MinRecordedPressure;
            _maxTemperature = MaxRecordedTemperature;
            _minTemperature = MinRecordedTemperature;
            Complete = false;
            ListenTo(tool);
            return firstRunRecord;
        }

        public MemoryToolRecording(MemoryToolRecording source)
        {
            SerialNumber                    = source.SerialNumber;
            PartNumber                      = source.PartNumber;
            ToolType                        = source.ToolType;
            FWVersion                       = source.FWVersion;
            SWVersion                       = source.SWVersion;
            Name                            = "Copy of " + source.Name;
            Description                     = source.Description;
            PlotTitle                       = source.PlotTitle;
            OriginalStartTime               = source.OriginalStartTime;
            // The copy's start time comes from the source's OriginalStartTime, not its current
            // RecordingStartTime.
            RecordingStartTime              = source.OriginalStartTime;
            HobbsMeter                      = source.HobbsMeter;
            // Battery jobs, calibration, program steps, run records, memory zones and the error
            // log are shared with the source, not duplicated.
            BatteryJobs                     = source.BatteryJobs;
            Calibration                     = source.Calibration;
            GlobalProgramStep               = source.GlobalProgramStep;
            ProgramSteps                    = source.ProgramSteps;
            RunRecords                      = source.RunRecords;
            RawMemoryZones                  = source.RawMemoryZones;
            Guid                            = source.Guid;
            if (Guid == Guid.Empty) Guid    = Guid.NewGuid();
            Hash                            = source.Hash;
            ErrorLog                        = source.ErrorLog;
            _EventAdded                     = null;
            _EventDeleted                   = null;
            Events = new ObservableCollection<MemoryToolEvent>();
            foreach (var evt in source.Events)
            {
                // Each event is copied, so clipping or editing the copy leaves the source's events
                // alone. The copies are not renumbered or subscribed here.
                Events.Add(JsonConvert.DeserializeObject<MemoryToolEvent>(JsonConvert.SerializeObject(evt)));
            }
            MaxRecordedPressure             = source.MaxRecordedPressure;
            MinRecordedPressure             = source.MinRecordedPressure;
            MaxRecordedTemperature          = source.MaxRecordedTemperature;
            MinRecordedTemperature          = source.MinRecordedTemperature;
            _maxPressure                    = MaxRecordedPressure;
            _minPressure                    = MinRecordedPressure;
            _maxTemperature                 = MaxRecordedTemperature;
            _minTemperature                 = MinRecordedTemperature;
            PowerInterrupts                 = source.PowerInterrupts;
            SamplesAvailable                = source.SamplesAvailable;
            TotalSamples                    = source.TotalSamples;
            TotalSampleTime                 = source.TotalSampleTime;
            // The array is sized to TotalSamples, and only the source's available samples are
            // copied into it, each as a sample of its own.
            _sampleSequence                 = new DataSample[TotalSamples];
            _rawSamples = new RawDataSample[0];
            source.CopyNSamples(0, _sampleSequence, 0, SamplesAvailable);
            for (int i = 0; i < SamplesAvailable; i++) _sampleSequence[i] = new DataSample(_sampleSequence[i]);
            _updateQuantum                  = (TotalSamples < 8192) ? 256 : 1024;
            // Both indices are at the end, so the copy behaves as a finished transfer and accepts
            // no further samples.
            _sampleWriteIndex               = TotalSamples;
            _sampleReadIndex                = TotalSamples;
        }

        public event DataSampleSubsetHandler DataSampleSubsetEvent;
        public event EventModifiedHandler EventModifiedEvent;

        public static void SetLogger(ILogger logger)
        {
            _log = logger;
        }

        public static void SetDefaultSavePath(string path)
        {
            _defaultSavePath = path;
        }

        /// <summary>
        /// Called by client after receiving PropertyChanged events signalling a sample or event update while transferring data.
        /// </summary>
        /// <param name="propertyName">Which property was updated</param>
        /// <param name="other">MemoryToolRecording data source</param>
        public void UpdateProperty(string propertyName, MemoryToolRecording other)
        {
            switch (propertyName)
            {
                case "Complete":
                    // Trimming happens before Complete is copied, so listeners reacting to
                    // Complete see the final array size.
                    PruneSampleArray();
                    Complete = other.Complete;
                    break;

                case "Events":
                    foreach (var evt in other.Events)
                    {
                        // An event from the other recording is added only if no event with the
                        // same Type and TimeStamp already exists, so repeated Events notifications
                        // do not duplicate entries.
                        if (!Events.Where(ev => ev.Type == evt.Type && ev.TimeStamp == evt.TimeStamp).Any())
                        {
                            InsertEvent(evt, false);
                        }
                    }
                    break;

                case "TotalSamples":
                    TotalSamples = other.TotalSamples;
                    PruneSampleArray();
                    break;

                case "SamplesAvailable":
                default:
                    break;
            }
        }

        public void UpdatePropertyFromMemoryTool(string propertyName, MemoryTool tool)
        {
            switch (propertyName)
            {
                case "RawMemoryZones":
                    RawMemoryZones = tool.RawMemoryZones;
                    // Update Error log
                    if (RawMemoryZones.Count > 5)
                        ErrorLog = MemoryToolError.DecodeErrorLog(RawMemoryZones[5], 0);
                    break;
                default:
                    break;
            }
        }      

        // Create list of jobs to represent which battery packs have been discharged.
        public void SaveBatteryJobs()
        {
            // If the tool didn't have any data restored from a recent battery, don't even try.
            if (!BatteryJobs.Any()) return;

            // Update all jobs with the recording filename
            foreach (var job in BatteryJobs) job.DataFile = Name;

            // Add all jobs to BatteryRepository
            SmartBattery.IBatteryRepository batteryRepository = new SmartBattery.BatteryRepository();
            batteryRepository.AddBatteries(_batteries);
            batteryRepository.AddJobs(BatteryJobs);
        }

        private void MemoryTool_NextDataSample(object sender, DataSample sample, ref RawDataSample rawSample)
        {
            // A write index of zero means nothing has been received yet. Both arrays are allocated
            // at the size announced by the tool, and this happens only once per transfer.
            if (_sampleWriteIndex == 0)
            {
                _sampleSequence = new DataSample[TotalSamples];
                _rawSamples = new RawDataSample[TotalSamples];
                if (TotalSamples < 8192)
                {
                    _updateQuantum = 256;
                }
            }
            // Samples beyond the announced TotalSamples are dropped and logged, so the arrays are
            // never written past their end.
            if (_sampleWriteIndex < TotalSamples)
            {
                _sampleSequence[_sampleWriteIndex] = sample;
                _rawSamples[_sampleWriteIndex] = rawSample;
                _sampleWriteIndex++;

                if (sample.Pressure != double.NaN)
                {
                    if (sample.Pressure > _maxPressure)
                    {
                        _maxPressure = sample.Pressure;
                    }
                    if (sample.Pressure < _minPressure)
                    {
                        _minPressure = sample.Pressure;
                    }
                }
                if (sample.Temperature != double.NaN)
                {
                    if (sample.Temperature > _maxTemperature)
                    {
                        _maxTemperature = sample.Temperature;
                    }
                    if (sample.Temperature < _minTemperature)
                    {
                        _minTemperature = sample.Temperature;
                    }
                }
                // Listeners get a batch each time the write index reaches a multiple of the
                // quantum. The samples left after the last full batch are handed off when the
                // transfer completes.
                if (_sampleWriteIndex % _updateQuantum == 0) { NotifyDataSubset(); }
            }
            else
            {
                _log.LogInfo("MemoryToolRecording.AddSample(): Ignoring extra sample.");
            }
        }

        public void AddSample(IEnumerable<DataSample> samples)
        {
            foreach (var sample in samples)
            {
                // This is the same first-write allocation as the transfer handler, without the raw
                // array.
                if (_sampleWriteIndex == 0)
                {
                    _sampleSequence = new DataSample[TotalSamples];
                }
                if (_sampleWriteIndex < TotalSamples)
                {
                    _sampleSequence[_sampleWriteIndex] = sample;
                    _sampleWriteIndex++;

                    if (sample.Pressure != double.NaN)
                    {
                        if (sample.Pressure > _maxPressure)
                        {
                            _maxPressure = sample.Pressure;
                        }
                        if (sample.Pressure < _minPressure)
                        {
                            _minPressure = sample.Pressure;
                        }
                    }
                    if (sample.Temperature != double.NaN)
                    {
                        if (sample.Temperature > _maxTemperature)
                        {
                            _maxTemperature = sample.Temperature;
                        }
                        if (sample.Temperature < _minTemperature)
                        {
                            _minTemperature = sample.Temperature;
                        }
                    }
                }
                else
                {
                    _log.LogInfo("MemoryToolRecording.AddSample(): Ignoring extra sample.");
                }
            }
            // Callers get one hand-off for the whole batch. The array is then trimmed if the batch
            // completed the recording.
            NotifyDataSubset();
            PruneSampleArray();
        }

        private void MemoryTool_NextBatteryJob(object sender, SmartBattery.Model.Job job)
        {
            BatteryJobs.Add(job);
        }

        private void MemoryTool_DataTransferComplete(object sender, System.EventArgs e)
        {
            (sender as MemoryTool).NextDataSampleEvent -= new MemoryTool.NextDataSampleHandler(MemoryTool_NextDataSample);
            (sender as MemoryTool).NextBatteryJob -= MemoryTool_NextBatteryJob;
            (sender as MemoryTool).NextMemoryToolEventEvent -= MemoryTool_NextMemoryToolEvent;
            (sender as MemoryTool).DataTransferCompleteEvent -= MemoryTool_DataTransferComplete;
            (sender as MemoryTool).DataTransferAbortedEvent -= MemoryTool_DataTransferAborted;

            // The tool may send fewer samples than it announced. TotalSamples is cut to the count
            // actually received, and any samples not yet handed off are flushed.
            if (TotalSamples > _sampleWriteIndex) TotalSamples = _sampleWriteIndex;
            if (_sampleWriteIndex > _sampleReadIndex) { NotifyDataSubset(); }

            if (_sampleWriteIndex == 0)
            {
                TotalSampleTime = TimeSpan.Zero;
            }
            else
            {
                // The total duration is the offset of the last received sample. It is zero when
                // nothing arrived.
                TotalSampleTime = _sampleSequence[_sampleWriteIndex - 1].Timestamp;
            }


            Task.Delay(500).Wait();

            // TotalSamples may have shrunk above, so the sample array can now be trimmed to it.
            PruneSampleArray();

            // Update Error log
            if (RawMemoryZones.Count > 5)
                ErrorLog = MemoryToolError.DecodeErrorLog(RawMemoryZones[5], 0);
            // Complete is raised last, so observers of Complete see the final sample count,
            // duration and error log.
            Complete = true;
        }

        private void NotifyDataSubset()
        {
            // The segment covers only the samples written since the previous hand-off. The start
            // index passed along is the segment's absolute position in the whole recording.
            var subset = new ArraySegment<DataSample>(_sampleSequence, _sampleReadIndex, _sampleWriteIndex - _sampleReadIndex);

            DataSampleSubsetEvent?.Invoke(this, subset, _sampleReadIndex);

            MaxRecordedPressure = _maxPressure;
            MinRecordedPressure = _minPressure;
            MaxRecordedTemperature = _maxTemperature;
            MinRecordedTemperature = _minTemperature;

            // Begin read index with upcoming write index value because handoff has already occurred.
            _sampleReadIndex = _sampleWriteIndex;
            // SamplesAvailable is the bound used by every reader (GetSample, CopyNSamples,
            // GetSampleIndex). Samples past it are not visible until the next hand-off.
            SamplesAvailable = _sampleWriteIndex;
            _log.LogInfo("MemoryToolRecording.NotifyDataSubset(): " + SamplesAvailable + " samples available, of " + TotalSamples);
        }

        private void PruneSampleArray()
        {
            // The array is shrunk only once every announced sample is available and the array is
            // still longer. While a transfer is running the array is left at its full size.
            if ((SamplesAvailable >= TotalSamples) && (_sampleSequence.Length > TotalSamples))
            {
                Array.Resize(ref _sampleSequence, TotalSamples);
            }
        }

        private void MemoryTool_DataTransferAborted(object sender, System.EventArgs e)
        {
            var tool = sender as MemoryTool;
            if (tool != null)
            {
                tool.NextDataSampleEvent -= new MemoryTool.NextDataSampleHandler(MemoryTool_NextDataSample);
                tool.NextBatteryJob -= MemoryTool_NextBatteryJob;
                tool.NextMemoryToolEventEvent -= MemoryTool_NextMemoryToolEvent;
                tool.DataTransferCompleteEvent -= MemoryTool_DataTransferComplete;
                tool.DataTransferAbortedEvent -= MemoryTool_DataTransferAborted;
            }
        }

        /// <summary>
        /// Get the DataSample value at or near the given timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider samples before this index.</param>
        /// <param name="maxindex">Don't consider samples after this index.</param>
        /// <returns>The best matched sample at or near the given timestamp</returns>
        public DataSample GetSample(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            var index = GetSampleIndex(timestamp, minindex, maxindex);
            return GetSample(index);
        }

        /// <summary>
        /// Get the next DataSample value after the given timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider samples before this index.</param>
        /// <param name="maxindex">Don't consider samples after this index.</param>
        /// <returns>The next sample value starting with the given timestamp</returns>
        public DataSample GetNextSample(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            var index = GetNextSampleIndex(timestamp, minindex, maxindex);
            return GetSample(index);
        }

        /// <summary>
        /// Get the DataSample value nearest to the given timestamp from below.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <returns>A sample with the highest timestamp less than or equal to the given timestamp</returns>
        public DataSample GetLowerSample(TimeSpan timestamp)
        {
            var index = GetSampleIndex(timestamp, 0, int.MaxValue, InterpMode.Low);
            return GetSample(index);
        }

        public int GetLowerSampleIndex(TimeSpan timestamp)
        {
            return GetSampleIndex(timestamp, 0, int.MaxValue, InterpMode.Low);
        }
        
        /// <summary>
        /// Get the DataSample value nearest to the given timestamp from above.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <returns>A sample with the lowest timestamp greater than or equal to the given timestamp</returns>
        public DataSample GetHigherSample(TimeSpan timestamp)
        {
            var index = GetSampleIndex(timestamp, 0, int.MaxValue, InterpMode.High);
            return GetSample(index);
        }

        public int GetHigherSampleIndex(TimeSpan timestamp)
        {
            return GetSampleIndex(timestamp, 0, int.MaxValue, InterpMode.High);
        }

        public DataSample GetSample(int index)
        {
            var count = SamplesAvailable;
            var sample = new DataSample();
            // An index outside the available samples yields a default-constructed sample instead
            // of throwing. Callers cannot tell this apart from a real sample by the return value
            // alone.
            if ((index >= 0) && (index < count))
            {
                // A new DataSample is built from the stored one, so the caller does not receive
                // the array element itself.
                sample = new DataSample(_sampleSequence[index]);
            }
            return sample;
        }

        /// <summary>
        /// Binary search the DataSample array for the closest sample to the timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider samples before this index.</param>
        /// <param name="maxindex">Don't consider samples after this index.</param>
        /// <returns>DataSample index with timestamp closest to the given timestamp parameter</returns>
        public int GetSampleIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue, InterpMode mode = InterpMode.Min)
        {
            // The search never goes past the last available sample. With 100 samples available and
            // the default maxindex, the range becomes 0..99.
            maxindex = Math.Min(maxindex, SamplesAvailable - 1);
            int index = minindex;

            // Check for invalid min/max index values or just empty array
            if ((_sampleSequence == null) || (maxindex < minindex) || (timestamp <= _sampleSequence[minindex].Timestamp))
            {
                // A timestamp at or before the first sample in range, or an inverted range,
                // returns minindex without searching.
                return minindex;
            }

            // Check for higher-than-range timestamp.
            if (timestamp >= _sampleSequence[maxindex].Timestamp)
            {
                // A timestamp at or after the last sample in range returns maxindex.
                return maxindex;
            }

            // At this point we have a range to search.  Find the lower and higher of the two closest matches (not exceeding
            // min and max indices), then determine which is closer to the given timestamp.

            var foundExact = false;
            var lo = minindex;
            var hi = maxindex;
            // This is a standard binary search that requires sample timestamps to be ascending. lo
            // and hi track the nearest samples below and above the timestamp.
            while ((foundExact == false) && (minindex <= maxindex))
            {
                var mid = (minindex + maxindex) / 2;
                DataSample ds = _sampleSequence[mid];
                if (timestamp < ds.Timestamp)
                {
                    hi = mid;
                    maxindex = mid - 1;
                }
                else if (timestamp > ds.Timestamp)
                {
                    lo = mid;
                    minindex = mid + 1;
                }
                else
                {
                    index = mid;
                    foundExact = true;
                }
            }

            if (foundExact == false)
            {
                var loDelta = timestamp - _sampleSequence[lo].Timestamp;
                var hiDelta = _sampleSequence[hi].Timestamp - timestamp;
                // Low always takes the sample below and High the sample above. Min takes the
                // nearer one, and a tie goes to the lower sample. For example, with samples at 0,
                // 10 and 20 ms, a request for 15 ms returns index 1 in Min mode and index 2 in
                // High mode.
                if ((mode == InterpMode.Low) || ((mode == InterpMode.Min) && (loDelta <= hiDelta)))
                {
                    index = lo;
                }
                else
                {
                    index = hi;
                }
            }
            return index;
        }

        /// <summary>
        /// Get the next DataSample index after the given timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider samples before this index.</param>
        /// <param name="maxindex">Don't consider samples after this index.</param>
        /// <returns>Index of next sample starting with the given timestamp</returns>
        public int GetNextSampleIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            return GetSampleIndex(timestamp, minindex, maxindex, InterpMode.Min);
        }

        public int CopyNSamples(int sourceIndex, DataSample[] destination, int destinationIndex, int length)
        {
            var sampleCount = SamplesAvailable;
            // The length is clipped to the samples available. For example, with 100 available, a
            // request at index 90 for 20 copies 10 and returns 10.
            if (sourceIndex + length > sampleCount)
            {
                length = (sampleCount - sourceIndex);
            }

            // Copy byte values from source to destination DataSample array.
            if (length > 0)
            {
                Array.Copy(_sampleSequence, sourceIndex, destination, destinationIndex, length);
            }
            else
            {
                // A source index at or past the available count gives a negative length, which is
                // reported as zero copied.
                length = 0;
            }
            return length;
        }

        public int CopyNRawSamples(int sourceIndex, RawDataSample[] destination, int destinationIndex, int length)
        {
            // Raw samples are copied only when the raw array has the same length as the sample
            // array. After a clip, or in a copy made with the copy constructor, this returns 0.
            if (_rawSamples.Length != _sampleSequence.Length)
                return 0;

            var sampleCount = SamplesAvailable;
            if (sourceIndex + length > sampleCount)
            {
                length = (sampleCount - sourceIndex);
            }

            // Copy byte values from source to destination DataSample array.
            if (length > 0)
            {
                Array.Copy(_rawSamples, sourceIndex, destination, destinationIndex, length);
            }
            else
            {
                length = 0;
            }
            return length;
        }

        public TimeSpan ClipSampleRange(TimeSpan startTimeStamp, TimeSpan endTimeStamp)
        {
            // Both ends snap to the nearest sample (Min mode), so the clip may start or end
            // slightly off the requested times.
            int startIndex = GetSampleIndex(startTimeStamp);
            int endIndex = GetSampleIndex(endTimeStamp);
            // Both ends are included. For example, with samples 1 s apart, clipping 10 s..20 s
            // keeps 11 samples.
            int sampleCount = endIndex - startIndex + 1;
            startTimeStamp = _sampleSequence[startIndex].Timestamp;
            endTimeStamp = _sampleSequence[endIndex].Timestamp;

            DataSample[] newData = new DataSample[sampleCount];
            Array.Copy(_sampleSequence, startIndex, newData, 0, sampleCount);

            // Adjust all the sample timestamps by the new start time.
            for (int i = 0; i < sampleCount; i++)
            {
                // Timestamps are rebased so the first kept sample sits at zero.
                newData[i].Timestamp -= startTimeStamp;
            }

            // Adjust event timestamps and numbers.
            RecordingStartTime += startTimeStamp;
            OriginalStartTime += startTimeStamp;
            // One millisecond is added to the span between the first and last kept samples. For
            // the 10 s..20 s example the duration is 10.001 s.
            TotalSampleTime = endTimeStamp - startTimeStamp + TimeSpan.FromMilliseconds(1);
            TotalSamples = sampleCount;
            SamplesAvailable = sampleCount;
            _sampleSequence = newData;

            var newEvents = new ObservableCollection<MemoryToolEvent>();
            
            for (int i = 0; i < Events.Count; i++)
            {
                var evt = Events[i];
                // Events outside the kept span are dropped. Kept events are rebased by the same
                // offset as the samples.
                if (evt.TimeStamp >= startTimeStamp &&
                    evt.TimeStamp <= endTimeStamp)
                {
                    evt.TimeStamp -= startTimeStamp;
                    newEvents.Add(evt);
                }
            }
            Events = newEvents;
            ReNumberEvents();

            // Regenerate new high and low min values.
            double minp = double.MaxValue;
            double maxp = double.MinValue;
            double mint = double.MaxValue;
            double maxt = double.MinValue;

            foreach (DataSample sample in _sampleSequence)
            {
                if (sample.Pressure != double.NaN)
                {
                    if (sample.Pressure > maxp)
                    {
                        maxp = sample.Pressure;
                    }
                    if (sample.Pressure < minp)
                    {
                        minp = sample.Pressure;
                    }
                }
                if (sample.Temperature != double.NaN)
                {
                    if (sample.Temperature > maxt)
                    {
                        maxt = sample.Temperature;
                    }
                    if (sample.Temperature < mint)
                    {
                        mint = sample.Temperature;
                    }
                }
            }
            MinRecordedPressure = minp;
            MaxRecordedPressure = maxp;
            MinRecordedTemperature = mint;
            MaxRecordedTemperature = maxt;

            // Clear hash
            Hash = new byte[4];

            return startTimeStamp;
        }

        #region Memory Tool Events

        public void MemoryTool_NextMemoryToolEvent(object sender, MemoryToolEvent mtEvent)
        {
            InsertEvent(mtEvent);
            OnPropertyChanged(nameof(Events));
        }

        /// <summary>
        /// Insert a MemoryToolEvent into the sorted list of Events.
        /// </summary>
        /// <param name="mtEvent">The MemoryToolEvent to be inserted</param>
        /// <param name="setPTValues">Set the pressure and temperature values from the nearest DataSample (for tool events only)</param>
        /// <returns>The event number of the inserted event</returns>
        public int InsertEvent(MemoryToolEvent mtEvent, bool setPTValues = false)
        {
            int eventNumber = 0;
            if (mtEvent != null)
            {
                if (setPTValues)
                    UpdateEventValues(mtEvent);

                int i = 0;
                // The new event goes after every event with a smaller timestamp and before any
                // with an equal one. This keeps Events sorted by TimeStamp, which GetEventIndex
                // relies on.
                while (i < Events.Count && Events[i].TimeStamp < mtEvent.TimeStamp)
                {
                    i++;
                }
                Events.Insert(i, mtEvent);
                // Only events from the insert point onward change position, so renumbering starts
                // there. EventNumber is always the 1-based position in Events.
                ReNumberEvents(i);

                eventNumber = mtEvent.EventNumber;
                // The subscription lets a later TimeStamp change re-sort the event through
                // EventChangeHandler. DeleteEvent removes it again.
                mtEvent.PropertyChanged += EventChangeHandler;
                OnPropertyChanged(nameof(TotalEvents));
                OnPropertyChanged(nameof(HasEvents));
                // The backing field is cleared before the property is set, so the property
                // assignment is not compared against the previously added event.
                _EventAdded = null;
                EventAdded = mtEvent;
            }
            return eventNumber;
        }

        /// <summary>
        /// After TimeStamp change.  Event must be fully initialized.
        /// </summary>
        /// <param name="mtEvent">The MemoryToolEvent to be moved</param>
        /// <param name="setValues">If True, copy pressure and temperature values from nearest DataSample (for tool events only)</param>
        public void MoveEvent(MemoryToolEvent mtEvent, bool setValues = false)
        {
            // EventNumber must still be the event's current 1-based position, because that number
            // is the only way the event is located for removal.
            if ((mtEvent != null) && (mtEvent.EventNumber > 0) && (mtEvent.EventNumber <= Events.Count))
            {
                int oldIndex = mtEvent.EventNumber - 1;
                int newIndex = 0;

                if (setValues)
                    UpdateEventValues(mtEvent);

                // The event is removed first, so the scan for its new slot does not compare the
                // event with itself.
                Events.RemoveAt(oldIndex);
                while (newIndex < Events.Count && Events[newIndex].TimeStamp < mtEvent.TimeStamp)
                {
                    newIndex++;
                }
                Events.Insert(newIndex, mtEvent);
                ReNumberEvents();
                mtEvent.EventNumber = newIndex + 1;

                _EventMoved = null;
                EventMoved = mtEvent;
            }
        }

        /// <summary>
        /// Delete the specified event.
        /// </summary>
        /// <param name="mtEvent">The event to delete.</param>
        /// <returns>The event number deleted</returns>
        public int DeleteEvent(MemoryToolEvent mtEvent)
        {
            var eventNumber = 0;
            if ((mtEvent != null) && (mtEvent.EventNumber > 0))
            {
                eventNumber = mtEvent.EventNumber;
                DeleteEvent(eventNumber);
            }
            return eventNumber;
        }

        public int DeleteEvent(int eventnumber)
        {
            int index = eventnumber - 1;
            if ((index >= 0) && (index < Events.Count))
            {
                MemoryToolEvent evt = Events[index];
                // The number is zeroed, so a later DeleteEvent(MemoryToolEvent) call with this
                // event does nothing.
                evt.EventNumber = 0;
                evt.PropertyChanged -= EventChangeHandler;
                Events.RemoveAt(index);
                ReNumberEvents(index);
                OnPropertyChanged(nameof(TotalEvents));
                OnPropertyChanged(nameof(HasEvents));
                _EventDeleted = null;
                EventDeleted = evt;
            }
            return eventnumber;
        }

        private void ReNumberEvents(int startIndex = 0)
        {
            for (int i = startIndex; i < Events.Count; i++)
            {
                Events[i].EventNumber = i + 1;
            }
        }

        private void UpdateEventValues(MemoryToolEvent mtEvent)
        {
            if (mtEvent != null)
            {
                // Pressure and temperature are taken from the sample nearest the event's offset.
                var sample = GetSample(mtEvent.TimeStamp);
                mtEvent.Pressure = sample.Pressure;
                mtEvent.Temperature = sample.Temperature;
            }
        }

        private void EventChangeHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var evt = sender as MemoryToolEvent;
            // Editing an event's TimeStamp moves it to keep Events sorted. Any other property
            // change is only forwarded to clients.
            if (e.PropertyName == "TimeStamp")
            {
                MoveEvent(evt);
            }

            // Notify client
            EventModifiedEvent?.Invoke(this, evt);
        }

        /// <summary>
        /// Get the MemoryToolEvent value at or near the given timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider events before this index.</param>
        /// <param name="maxindex">Don't consider events after this index.</param>
        /// <returns>The best matched event at or near the given timestamp</returns>
        public MemoryToolEvent GetEvent(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            var index = GetEventIndex(timestamp, minindex, maxindex);
            return GetEvent(index);
        }

        /// <summary>
        /// Get the next MemoryToolEvent value after the given timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider events before this index.</param>
        /// <param name="maxindex">Don't consider events after this index.</param>
        /// <returns>The next event value starting with the given timestamp</returns>
        public MemoryToolEvent GetNextEvent(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            var index = GetNextEventIndex(timestamp, minindex, maxindex);
            return GetEvent(index);
        }

        /// <summary>
        /// Get the MemoryToolEvent value nearest to the given timestamp from below.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <returns>An event with the highest timestamp less than or equal to the given timestamp</returns>
        public MemoryToolEvent GetLowerEvent(TimeSpan timestamp)
        {
            var index = GetEventIndex(timestamp, 0, int.MaxValue, InterpMode.Low);
            return GetEvent(index);
        }

        public int GetLowerEventIndex(TimeSpan timestamp)
        {
            return GetEventIndex(timestamp, 0, int.MaxValue, InterpMode.Low);
        }

        /// <summary>
        /// Get the MemoryToolEvent value nearest to the given timestamp from above.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <returns>An event with the lowest timestamp greater than or equal to the given timestamp</returns>
        public MemoryToolEvent GetHigherEvent(TimeSpan timestamp)
        {
            var index = GetEventIndex(timestamp, 0, int.MaxValue, InterpMode.High);
            return GetEvent(index);
        }

        public int GetHigherEventIndex(TimeSpan timestamp)
        {
            return GetEventIndex(timestamp, 0, int.MaxValue, InterpMode.High);
        }

        public MemoryToolEvent GetEvent(int index)
        {
            // An index outside Events yields a new, unlisted MemoryToolEvent rather than null.
            var count = Events.Count;
            var memoryToolEvent = new MemoryToolEvent();
            if ((index >= 0) && (index < count))
            {
                memoryToolEvent = Events[index];
            }
            return memoryToolEvent;
        }

        /// <summary>
        /// Binary search the MemoryToolEvent array for the closest Event index to the timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider events before this index.</param>
        /// <param name="maxindex">Don't consider events after this index.</param>
        /// <returns>Event index with timestamp closest to the given timestamp parameter</returns>
        public int GetEventIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue, InterpMode mode = InterpMode.Min)
        {
            maxindex = Math.Min(maxindex, Events.Count - 1);
            int index = minindex;

            // Check for invalid min/max index values or just empty array
            if ((Events == null) || (maxindex < minindex) || (timestamp <= Events[minindex].TimeStamp))
            {
                return minindex;
            }

            // Check for higher-than-range timestamp.
            if (timestamp >= Events[maxindex].TimeStamp)
            {
                return maxindex;
            }

            // At this point we have a range to search.  Find the lower and higher of the two closest matches (not exceeding
            // min and max indices), then determine which is closer to the given timestamp.

            var foundExact = false;
            var lo = minindex;
            var hi = maxindex;
            // This is the same binary search as GetSampleIndex and needs Events sorted by
            // TimeStamp, which InsertEvent and MoveEvent maintain.
            while ((foundExact == false) && (minindex <= maxindex))
            {
                var mid = (minindex + maxindex) / 2;
                MemoryToolEvent evt = Events[mid];
                if (timestamp < evt.TimeStamp)
                {
                    hi = mid;
                    maxindex = mid - 1;
                }
                else if (timestamp > evt.TimeStamp)
                {
                    lo = mid;
                    minindex = mid + 1;
                }
                else
                {
                    index = mid;
                    foundExact = true;
                }
            }

            if (foundExact == false)
            {
                var loDelta = timestamp - Events[lo].TimeStamp;
                var hiDelta = Events[hi].TimeStamp - timestamp;
                // The same tie rule applies as for samples: in Min mode an event exactly midway
                // resolves to the earlier one.
                if ((mode == InterpMode.Low) || ((mode == InterpMode.Min) && (loDelta <= hiDelta)))
                {
                    index = lo;
                }
                else
                {
                    index = hi;
                }
            }
            return index;
        }

        /// <summary>
        /// Get the next MemoryToolEvent index after the given timestamp.
        /// </summary>
        /// <param name="timestamp">Time since beginning of recording epoch</param>
        /// <param name="minindex">Don't consider events before this index.</param>
        /// <param name="maxindex">Don't consider events after this index.</param>
        /// <returns>Event index of the event starting with the given timestamp</returns>
        public int GetNextEventIndex(TimeSpan timestamp, int minindex = 0, int maxindex = int.MaxValue)
        {
            return GetEventIndex(timestamp, minindex, maxindex, InterpMode.Min);
        }
        #endregion

        public string CreateFileName()
        {
            string name;
            // Name is used as the file name only when it is non-blank and contains no invalid
            // file-name characters.
            if (!string.IsNullOrWhiteSpace(Name) && (Name.IndexOfAny(Path.GetInvalidFileNameChars()) == -1))
            {
                name = Name + ".qdd";
            }
            else
            {
                string startTimestring = OriginalStartTime.ToString("yyyyMMdd_HHmmss");
                string hashstring = string.Empty;
                foreach(byte b in Hash)
                {
                    hashstring += (b.ToString("X2"));
                }
                // The fallback form is serial_yyyyMMdd_HHmmss_HASH.qdd, with the hash written as
                // uppercase hex pairs. For example, a two-byte hash 0x0A 0xFF becomes "0AFF".
                name = SerialNumber + "_" + startTimestring + "_" + hashstring + ".qdd";
            }
            return name;
        }

        /// <summary>
        /// Serialize the MemoryToolRecording instance into a zip archive file.
        /// </summary>
        /// <param name="filepath">The name of the archive file to be written</param>
        public RecordingMetaData SerializeToFile(string filepath, bool overwrite = false, bool json = false)
        {
            // Delete file if it already exists (overwite == true) or stop if not allowed to overwrite
            if (File.Exists(filepath))
            {
                // An existing file is deleted only when overwrite is set. Otherwise the call
                // throws before anything is written.
                if (overwrite)
                {
                    File.Delete(filepath);
                }
                else
                {
                    throw new InvalidOperationException("File already exists");
                }
            }

            // Create a temporary directory for the serialized components
            string tempdir = Path.GetTempPath() + Path.GetRandomFileName();
            // Each part is written to a uniquely named temp folder, which is then zipped as a
            // whole. Entry names in the archive are therefore the bare file names.
            Directory.CreateDirectory(tempdir);

            // Trim RawSampleData array in case it's out of sync with DataSamples
            if (_rawSamples.Length > TotalSamples)
            {
                // The raw array is trimmed to TotalSamples before saving, so the saved raw data
                // never has more entries than the sample count.
                Array.Resize(ref _rawSamples, TotalSamples);
            }

            // Create a RecordingMetaData instance so the filepath gets stored in the metadata file
            RecordingMetaData metaData = new RecordingMetaData(this, filepath);
            JsonSerializer jsn = new JsonSerializer();
            jsn.Formatting = Formatting.Indented;

            // Serialize the metadata object into the temp directory
            using (StreamWriter sw = new StreamWriter(Path.Combine(tempdir, "metadata.jsn")))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                jsn.Serialize(writer, metaData);
            }

            // The JSON parts use the .jsn extension and the binary parts use .bin.
            // DeserializeFromFile tries .bin first.
            if (json)
            {
                // Serialize the recording object into the temp directory
                using (StreamWriter sw = new StreamWriter(Path.Combine(tempdir, "recording.jsn")))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    jsn.Serialize(writer, this);
                }

                // Serialize the raw sample object into the temp directory
                using (StreamWriter sw = new StreamWriter(Path.Combine(tempdir, "rawsampledata.jsn")))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    jsn.Serialize(writer, _rawSamples);
                }
            }
            else
            {
                // Serialize the recording object into the temp directory
                using (var fs = File.Create(Path.Combine(tempdir, "recording.bin")))
                {
                    Serializer.Serialize(fs, this);
                }
                // Serialize the raw sample object into the temp directory
                using (var fs = File.Create(Path.Combine(tempdir, "rawsampledata.bin")))
                {
                    Serializer.Serialize(fs, _rawSamples);
                }
            }

            // Update filename to serialization destination that was used
            FullPath = filepath;

            // Create a compressed archive file holding the serialized components
            ZipFile.CreateFromDirectory(tempdir, filepath, CompressionLevel.Optimal, false);

            // Clean up the temporary directory
            Directory.Delete(tempdir, true);

            return metaData;
        }

		public RecordingMetaData SerializeToFile(bool overwrite = false)
		{
            // The path combines the static default save folder with CreateFileName.
            var filepath = Path.Combine(DefaultSavePath, CreateFileName());
            return SerializeToFile(filepath, overwrite, json: false);
		}

        /// <summary>
        /// Create a new instance of MemoryToolRecording based on serialized components read from a filepath.
        /// </summary>
        /// <param name="filepath">The serialization archive file previously written by MemoryToolRecording.SerializeToFile()</param>
        /// <returns>A new MemoryToolRecording instance with deserialized data values from the serialization archive file</returns>
        public static MemoryToolRecording DeserializeFromFile(string filepath)
        {
            MemoryToolRecording recording = null;
            try
            {
                // Open the zip archive containing the serialized components
                using (ZipArchive archive = ZipFile.Open(filepath, ZipArchiveMode.Read))
                {
                    // Deserialize the recording object from the archive entry
                    ZipArchiveEntry entry = archive.GetEntry(@"recording.bin");
                    if (entry != null)
                    {
                    	// Binary archives take priority. The JSON entry is only read when
                    	// recording.bin is absent.
                    	recording = ProtoBuf.Serializer.Deserialize<MemoryToolRecording>(entry.Open());
                        recording.FullPath = filepath;

                        // If the deserialized recording doesn't have a name (old file format), update it to serialized file name w/o extension.
                        FileInfo file = new FileInfo(filepath);
                        var lastdot = file.Name.LastIndexOf('.');
                        if (lastdot > 0)                                                            // make sure dot not in first position
                        {
                            recording.Name = file.Name.Substring(0, lastdot);                       // trim "path/file.qas" -> "path/file"
                        }
                        else
                        {
                            recording.Name = file.Name; 
                        }
                    }
                    else
                    {
                        entry = archive.GetEntry(@"recording.jsn");
                        if (entry != null)
                        {
                            JsonSerializer jsn = new JsonSerializer();
                            using (StreamReader sr = new StreamReader(entry.Open()))
                            using (JsonReader jr = new JsonTextReader(sr))
                            {
                                recording = jsn.Deserialize<MemoryToolRecording>(jr);
                                recording.FullPath = filepath;

                                // If the deserialized recording doesn't have a name (old file format), update it to serialized file name w/o extension.
                                FileInfo file = new FileInfo(filepath);
                                var lastdot = file.Name.LastIndexOf('.');
                                if (lastdot > 0)                                                            // make sure dot not in first position
                                {
                                    recording.Name = file.Name.Substring(0, lastdot);                       // trim "path/file.qas" -> "path/file"
                                }
                                else
                                {
                                    recording.Name = file.Name;
                                }

                                // Reset min/max pressure and temperature recorded values, because old format
                                // min/max values could be misleading, e.g. large value due to entire transfer.
                                double minp = double.MaxValue;
                                double maxp = double.MinValue;
                                double mint = double.MaxValue;
                                double maxt = double.MinValue;
                                foreach (DataSample sample in recording.SampleSequence)
                                {
                                    if (sample.Pressure > maxp)
                                    {
                                        maxp = sample.Pressure;
                                    }
                                    if (sample.Pressure < minp)
                                    {
                                        minp = sample.Pressure;
                                    }
                                    if (sample.Temperature > maxt)
                                    {
                                        maxt = sample.Temperature;
                                    }
                                    if (sample.Temperature < mint)
                                    {
                                        mint = sample.Temperature;
                                    }
                                }
                                if (minp == 0.0) minp = double.MinValue;
                                if (mint == 0.0) mint = double.MinValue;
                                recording.MinRecordedPressure = minp;
                                recording.MaxRecordedPressure = maxp;
                                recording.MinRecordedTemperature = mint;
                                recording.MaxRecordedTemperature = maxt;
                            }
                        }
                    }

                    entry = archive.GetEntry(@"rawsampledata.bin");
                    if (entry != null)
                    {
                        var stream = entry.Open();
                        recording._rawSamples = ProtoBuf.Serializer.Deserialize<RawDataSample[]>(stream);
                    }
                    else
                    {
                        entry = archive.GetEntry(@"rawsampledata.jsn");
                        if (entry != null)
                        {
                            JsonSerializer jsn = new JsonSerializer();
                            using (StreamReader sr = new StreamReader(entry.Open()))
                            using (JsonReader jr = new JsonTextReader(sr))
                            {
                                recording._rawSamples = jsn.Deserialize<RawDataSample[]>(jr);
                            }
                        }
                    }

                    // Complete is derived from the sample counts, since its JSON value is ignored
                    // by the protobuf path.
                    recording.Complete = (recording.SamplesAvailable >= recording.TotalSamples);

                    if (recording.RecordingStartTime < MinimumStartTime)
                    {
                        recording.RecordingStartTime = MinimumStartTime;
                    }
                }
            }
            catch (Exception)
            {
                // Any Exception means we can't deserialize this archive file as a MemoryToolRecording instance
                recording = null;
            }
            if (recording != null)
            {
                // Update Error log
                if (recording.RawMemoryZones.Count > 5)
                    recording.ErrorLog = MemoryToolError.DecodeErrorLog(recording.RawMemoryZones[5], 0);

                // Event subscriptions are not saved, so they are re-attached here to keep
                // TimeStamp edits re-sorting the list.
                foreach (MemoryToolEvent evt in recording.Events)
                {
                    evt.PropertyChanged += recording.EventChangeHandler;
                }
                // Start times before this minimum are treated as unset and clamped.
                var minimumStartTime = new DateTime(2016, 1, 1);
                if (recording.RecordingStartTime < minimumStartTime)
                {
                    recording.RecordingStartTime = minimumStartTime;
                }
            }
            return recording;
        }

        public void DeserializeRawData()
        {
            // Without a saved archive on disk there is nothing to reload, and the raw samples are
            // left unchanged.
            if (string.IsNullOrEmpty(FullPath) || !File.Exists(FullPath))
                return;

            try
            {
                // Open the zip archive containing the serialized components
                using (ZipArchive archive = ZipFile.Open(FullPath, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry entry = archive.GetEntry(@"rawsampledata.bin");
                    if (entry != null)
                    {
                        var stream = entry.Open();
                        _rawSamples = ProtoBuf.Serializer.Deserialize<RawDataSample[]>(stream);
                    }
                    else
                    {
                        entry = archive.GetEntry(@"rawsampledata.jsn");
                        if (entry != null)
                        {
                            JsonSerializer jsn = new JsonSerializer();
                            using (StreamReader sr = new StreamReader(entry.Open()))
                            using (JsonReader jr = new JsonTextReader(sr))
                            {
                                _rawSamples = jsn.Deserialize<RawDataSample[]>(jr);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed reload leaves an empty raw array, so CopyNRawSamples then returns 0.
                _rawSamples = new RawDataSample[0];
            }
        }

        /// <summary>
        /// Get default filename part, helpful when automated recording move/archive/etc client code needs the file to be 
        /// given a specific name.
        /// </summary>
        /// <returns>Default name prefix of the form "serialnumber_starttimestamp[_hashcode]"</returns>
        public string GetDefaultBaseFileName(bool addHash = false)
        {
            // This uses the same timestamp form as CreateFileName. With addHash, "_" and the hex
            // hash are appended.
            string startTimestring = OriginalStartTime.ToString("yyyyMMdd_HHmmss");

            string hashstring = String.Empty;
            if (addHash)
            {
                hashstring += "_";
                foreach (byte b in Hash)
                {
                    hashstring += (b.ToString("X2"));
                }
            }

            return SerialNumber + "_" + startTimestring + hashstring;
        }

        /// <summary>
        /// This is the same filename logic used by the MemoryToolApp to automatically save the data file.  It can also be used
        /// by client code to predict what the file will be named.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="hash"></param>
        /// <param name="recordingStartTime"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetDefaultFileName(string serialNumber, byte[] hash, DateTime recordingStartTime, string extension)
        {
            string startTimestring = recordingStartTime.ToString("yyyyMMdd_HHmmss");
            string hashstring = string.Empty;
            foreach (byte b in hash)
            {
                hashstring += (b.ToString("X2"));
            }
            // The extension may be given with or without a leading dot. For example, "qdd" becomes
            // ".qdd", and null or empty adds none.
            if (string.IsNullOrEmpty(extension))
            {
                extension = string.Empty;
            }
            else if (extension[0] != '.')
            {
                extension = "." + extension;
            }
            var filename = serialNumber + "_" + startTimestring + "_" + hashstring + extension;
            return filename;
        }

        /// <summary>
        /// This is the same filename logic used by the MemoryToolApp to automatically save the data file.  It can also be used
        /// by client code to predict what the file will be named.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="hash"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetFileNamePattern(string serialNumber, byte[] hash, string extension)
        {
            string hashstring = string.Empty;
            foreach (byte b in hash)
            {
                hashstring += (b.ToString("X2"));
            }
            if (string.IsNullOrEmpty(extension))
            {
                extension = string.Empty;
            }
            else if (extension[0] != '.')
            {
                extension = "." + extension;
            }
            // The start-time part is replaced with "*", so the result can be used as a directory
            // search pattern for any recording with this serial and hash.
            var filename = serialNumber + "_*_" + hashstring + extension;
            return filename;
        }
    }
}
