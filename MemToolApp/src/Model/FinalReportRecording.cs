/*
 * Pairs a Recording with a report time window, a count of samples to skip, a location key and a
 * list of graph images, and stores all of it as one zip archive. Setting either window bound
 * recomputes the first, last and count of samples and events inside the window, and that in turn
 * refreshes the estimated page count. Saving writes the recording file and a protobuf copy of this
 * object into a temporary folder, then zips that folder. Loading reads the protobuf first and
 * attaches the recording afterwards, so the skip count and range are applied once the recording is
 * present. Adding or removing a graph, or changing one, raises RecordingModifiedEvent.
 */
using Fenrivel.Mvvm;
using Fenrivel.Logger;
using Lorvarix.MemoryToolLib;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace MemToolApp.Model
{
    /// <summary>
    /// A titled graph image held as raw bytes, serialized by protobuf as members 1 (bytes) and 2
    /// (title).
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class ReportGraph : ObservableProperties
    {
        #region Privat Variables

        private byte[] _GraphImageBytes;
        private string _GraphTitle;

        #endregion

        #region Public Properties

        public ReportGraph()
        {
            ForcePropertyChange = true;

            GraphImageBytes = null;
            GraphTitle = "";

            ForcePropertyChange = false;
        }

        public ReportGraph(string Title, MemoryStream imageStream)
        {
            ForcePropertyChange = true;

            // MemoryStream.ToArray copies the stream's whole contents whatever its current
            // Position, so the caller need not rewind first.
            GraphImageBytes = imageStream.ToArray();
            GraphTitle = Title;

            ForcePropertyChange = false;
        }

        [ProtoBuf.ProtoMember( 1 )]
        public Byte[] GraphImageBytes
        {
            get { return _GraphImageBytes; }
            set { SetValue( ref _GraphImageBytes, value ); }
        }

        [ProtoBuf.ProtoMember( 2 )]
        public string GraphTitle
        {
            get { return _GraphTitle; }
            set { SetValue( ref _GraphTitle, value ); }
        }

        #endregion

    }

    [ProtoBuf.ProtoContract()]
    public class FinalReportRecording : ObservableProperties
    {
        #region Private Variables

        private AppInfo Info;

        private Recording _Recording;

        private int _SamplesToSkip;
        /// <summary>
        /// Holds a skip count that was set while no recording was attached. DeserializeFromFile
        /// applies it once the recording is loaded.
        /// </summary>
        private int _PendingSamplesToSkip;
        /// <summary>
        /// These range fields are written only by UpdateSamplesAndEventsInRange. An empty range is
        /// stored as a count of 0 with first and last set to -1.
        /// </summary>
        private int _SamplesInRange;
        private int _FirstSampleInRange;
        private int _LastSampleInRange;
        private int _EventsInRange;
        private int _FirstEventInRange;
        private int _LastEventInRange;
        private int _EstimatedSamplePages;

        private DateTime _ReportStartTime;
        private DateTime _ReportEndTime;

        private DateTime _RecordingEndTime;
        
        private ObservableCollection<ReportGraph> _GraphFiles;

        private string _Location;

        #endregion

        #region Public Events

        public delegate void RecordingModifiedHandler(object sender);
        /// <summary>
        /// Raised when a graph is added or removed or a graph's property changes. It is not raised
        /// for window or skip changes.
        /// </summary>
        public event RecordingModifiedHandler RecordingModifiedEvent;
        
        #endregion

        #region Public Properties

        /// <summary>
        /// Keys that Location may hold. Both constructors start Location at the first entry.
        /// </summary>
        public static readonly string[] _LocationStrings =
        {
            "FinalReportRecording_Location_Unknown",
            "FinalReportRecording_Location_Top",
            "FinalReportRecording_Location_Bottom",
        };

        /// <summary>
        /// Parameterless constructor, which protobuf-net uses when loading. Recording stays null
        /// here, so the SamplesToSkip assignment only stores a pending value, and the window
        /// setters leave every range empty.
        /// </summary>
        public FinalReportRecording()
        {
            Info = AppInfo.Instance;

            ForcePropertyChange = true;

            Recording = null;

            RecordingEndTime = DateTime.Now;

            ReportStartTime = DateTime.Now;
            ReportEndTime = DateTime.Now;

            SamplesToSkip = 0;

            _GraphFiles = new ObservableCollection<ReportGraph>();
            // Subscribing here lets collectionChange hook each graph added later, including graphs
            // added while loading from protobuf.
            _GraphFiles.CollectionChanged += collectionChange;
            
            Location = "FinalReportRecording_Location_Unknown";

            ForcePropertyChange = false;
        }

        public FinalReportRecording(Recording TheRecording)
        {
            Info = AppInfo.Instance;

            ForcePropertyChange = true;

            Recording = TheRecording;

            // The recording end is the start time plus the last sample's timestamp offset. For
            // example, a start of 10:00:00 with a last offset of 00:05:30 gives 10:05:30. With no
            // samples, the end equals the start.
            DataSample lastSample = TheRecording.SampleSequence.LastOrDefault();
            if (lastSample == null)
            {
                RecordingEndTime = TheRecording.RecordingStartTime;
            }
            else
            {
                RecordingEndTime = TheRecording.RecordingStartTime.Add(lastSample.Timestamp);
            }

            ReportStartTime = TheRecording.RecordingStartTime;
            // The report window starts out covering the whole recording.
            ReportEndTime = RecordingEndTime;

            SamplesToSkip = 0;

            _GraphFiles = new ObservableCollection<ReportGraph>();
            _GraphFiles.CollectionChanged += collectionChange;

            // Called directly because the SamplesToSkip assignment above refreshes the estimate
            // only when SetValue reports a change.
            UpdateEstimatedSamplePages();
            
            Location = "FinalReportRecording_Location_Unknown";

            ForcePropertyChange = false;
        }

        public Recording Recording
        {
            get { return _Recording; }
            private set
            {
                // On a real change, the skip count is reset to 0 and the window is reset to the
                // full recording. Each window setter reruns the range calculation, so the last one
                // sees both new bounds.
                if (SetValue(ref _Recording, value))
                {
                    SamplesToSkip = 0;

                    if (value != null)
                    {
                        ReportStartTime = value.RecordingStartTime;

                        DataSample lastSample = value.SampleSequence.LastOrDefault();
                        if (lastSample == null)
                        {
                            RecordingEndTime = value.RecordingStartTime;
                        }
                        else
                        {
                            RecordingEndTime = value.RecordingStartTime.Add(lastSample.Timestamp);
                        }

                        ReportEndTime = RecordingEndTime;
                    }
                }
            }
        }

        [ProtoBuf.ProtoMember( 1 )]
        public int SamplesToSkip
        {
            get { return _SamplesToSkip; }
            set
            {
                int newValue = value;

                // On protobuf load the recording is not yet attached, so a stored skip count is
                // held here until the recording is attached.
                if (_Recording == null)
                {
                    _PendingSamplesToSkip = newValue;
                }

                // A value is accepted only with a recording attached and within 0 to TotalSamples
                // inclusive. For example, with 100 samples, 150 or -1 is silently ignored, while
                // 100 is stored and triggers a page re-estimate.
                if (_Recording != null && newValue >= 0 && newValue <= _Recording.TotalSamples)
                {
                    if (SetValue(ref _SamplesToSkip, value))
                    {
                        UpdateEstimatedSamplePages();
                    }
                }
            }
        }

        public int SamplesInRange
        {
            get { return _SamplesInRange; }
            private set { SetValue(ref _SamplesInRange, value); }
        }

        public int FirstSampleInRange
        {
            get { return _FirstSampleInRange; }
            private set { SetValue(ref _FirstSampleInRange, value); }
        }

        public int LastSampleInRange
        {
            get { return _LastSampleInRange; }
            private set { SetValue(ref _LastSampleInRange, value); }
        }

        public int EventsInRange
        {
            get { return _EventsInRange; }
            private set { SetValue(ref _EventsInRange, value); }
        }

        public int FirstEventInRange
        {
            get { return _FirstEventInRange; }
            private set { SetValue(ref _FirstEventInRange, value); }
        }

        public int LastEventInRange
        {
            get { return _LastEventInRange; }
            private set { SetValue(ref _LastEventInRange, value); }
        }

        public int EstimatedSamplePages
        {
            get { return _EstimatedSamplePages; }
            private set { SetValue(ref _EstimatedSamplePages, value); }
        }

        [ProtoBuf.ProtoMember( 2 )]
        public DateTime ReportStartTime
        {
            get { return GetDateTimeValue(_ReportStartTime); }
            // A change to either window bound recomputes the sample and event ranges, and through
            // them the page estimate.
            set
            {
                if( SetDateTimeValue(ref _ReportStartTime, value) )
                {
                    UpdateSamplesAndEventsInRange();
                }
            }
        }

        [ProtoBuf.ProtoMember( 3 )]
        public DateTime ReportEndTime
        {
            get { return GetDateTimeValue(_ReportEndTime); }
            set
            {
                if (SetDateTimeValue(ref _ReportEndTime, value))
                {
                    UpdateSamplesAndEventsInRange();
                }
            }
        }

        public DateTime RecordingEndTime
        {
            get { return GetDateTimeValue(_RecordingEndTime); }
            // Not a protobuf member, so it is set only when a recording is attached through a
            // constructor or the Recording setter.
            private set { SetDateTimeValue(ref _RecordingEndTime, value); }
        }

        /// <summary>
        /// There is no setter, so the collection created in the constructor is the only one. Graphs
        /// must be added or removed through it so that collectionChange can hook and unhook them.
        /// </summary>
        [ProtoBuf.ProtoMember( 4 )]
        public ObservableCollection<ReportGraph> GraphFiles
        {
            get { return _GraphFiles; }

        }

        [ProtoBuf.ProtoMember( 5 )]
        public string Location
        {
            get { return _Location; }
            set { SetValue(ref _Location, value); }
        }

        public string[] LocationStrings
        {
            get { return _LocationStrings; }
        }

        /// <summary>
        /// The name of the recording file inside the archive. SerializeToFile sets it and
        /// DeserializeFromFile uses it to find the recording.
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        private string ReportFileName = "";

        #endregion

        #region Public Methods

        public void DeleteGraph(int index)
        {
            // An index at or beyond Count is ignored.
            if (index < _GraphFiles.Count)
            {
                _GraphFiles.RemoveAt(index);
            }
        }

        /// <summary>
        /// Needs Recording to be non-null, because its file name and data are read below. An
        /// existing file at filepath is deleted when overwrite is true. Otherwise the method throws
        /// InvalidOperationException.
        /// </summary>
        public void SerializeToFile(string filepath, bool overwrite = false)
        {
            Info.Log.LogTrace("SerializeToFile() Enter - Saving to: " + filepath);

            if (File.Exists(filepath))
            {
                if (overwrite)
                {
                    File.Delete(filepath);
                }
                else
                {
                    throw new InvalidOperationException("File already exists");
                }
            }

            // A random name gives each save its own folder under the system temp path, so that
            // folder holds only the two files zipped below.
            string tempDirectory = Path.GetTempPath() + Path.GetRandomFileName();

            Directory.CreateDirectory(tempDirectory);

            if (string.IsNullOrEmpty(Recording.DestDataFilePath))
            {
                // We didn't record to a destination file
                ReportFileName = Recording.SerialNumber + "_" + Recording.RecordingStartTime.ToString("yyyyMMdd_HHmmss") + ".qdd";
            }
            else
            {
                // The recording's own destination file name is reused inside the archive.
                ReportFileName = Path.GetFileName(Recording.DestDataFilePath);
            }

            // ReportFileName is assigned before the protobuf write below, so the stored object
            // records which entry in the archive is the recording.
            Recording.SerializeToFile(tempDirectory + "\\" + ReportFileName, false);

            using (Stream fsPacked = File.Create(tempDirectory + "\\final_report_recording.bin"))
            {
                ProtoBuf.Serializer.Serialize(fsPacked, this);
            }

            // includeBaseDirectory is false, so both files sit at the archive root, which is where
            // DeserializeFromFile looks for them.
            ZipFile.CreateFromDirectory(tempDirectory, filepath, CompressionLevel.Optimal, false);

            Directory.Delete(tempDirectory, true);

            Info.Log.LogTrace("SerializeToFile() Exit");
        }

        /// <summary>
        /// Returns null if any step throws (the exception is logged) or if the named recording
        /// fails to load. When the stored ReportFileName is null or empty, it returns the
        /// deserialized object with no recording attached.
        /// </summary>
        public static FinalReportRecording DeserializeFromFile(string filepath)
        {
            AppInfo.Instance.Log.LogTrace("FinalReportRecording::DeserializeFromFile() Enter - Opening: " + filepath);

            FinalReportRecording deserializedRecording = null;

            try
            {
                string tempDirectory = Path.GetTempPath() + Path.GetRandomFileName();

                Directory.CreateDirectory(tempDirectory);

                ZipFile.ExtractToDirectory(filepath, tempDirectory);

                FileStream fsPacked = File.Open(tempDirectory + "\\final_report_recording.bin", FileMode.Open);
                deserializedRecording = ProtoBuf.Serializer.Deserialize<FinalReportRecording>(fsPacked);
                fsPacked.Close();

                // The recording is attached only if the stored object names a recording file.
                if (deserializedRecording != null && deserializedRecording.ReportFileName != null && deserializedRecording.ReportFileName != "")
                {
                    // GetFullPath resolves segments such as "..", so a stored name that climbs out
                    // of the folder fails the prefix test and throws. The trailing separator keeps
                    // a sibling folder whose name merely starts with the same text from matching.
                    string extractFolder = Path.GetFullPath(tempDirectory + "\\");
                    string recordingPath = Path.GetFullPath(tempDirectory + "\\" + deserializedRecording.ReportFileName);
                    if (!recordingPath.StartsWith(extractFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Recording file name points outside the report folder");
                    }

                    // Assigned to the field, not through the Recording setter, because the setter
                    // would reset the skip count to 0 and the window to the full recording,
                    // discarding the loaded ReportStartTime and ReportEndTime.
                    deserializedRecording._Recording = Model.Recording.DeserializeFromFile(recordingPath);

                    if (deserializedRecording._Recording != null)
                    {
                        // During protobuf loading the recording was absent, so the skip count went
                        // to the pending field and the window setters produced empty ranges. Both
                        // are redone here now that the recording is present.
                        deserializedRecording.SamplesToSkip = deserializedRecording._PendingSamplesToSkip;
                        deserializedRecording.UpdateSamplesAndEventsInRange();
                    }
                    else
                    {
                        // Failure to load the recording
                        deserializedRecording = null;
                    }
                }
            }
            catch (Exception e)
            {
                AppInfo.Instance.Log.LogEx(e, "Exception caught:");
                deserializedRecording = null;
            }

            AppInfo.Instance.Log.LogTrace("FinalReportRecording::DeserializeFromFile() Exit");

            return deserializedRecording;
        }

        #endregion

        #region Private Methods

        private void UpdateEstimatedSamplePages()
        {
            // The page count is worked out by FinalReportGenerator from this object's current
            // state.
            EstimatedSamplePages = View.FinalReportGenerator.EstimateNumberOfSamplePages( this );
        }

        /// <summary>
        /// Turns the window bounds into offsets from the recording start and gets a candidate first
        /// and last index for samples, then for events. The range counts as non-empty only if the
        /// first item's timestamp is at or after the start offset and the last item's timestamp is
        /// at or before the end offset. For example, with offsets of 2 s and 5 s and samples at 0,
        /// 1, 3, 4 and 6 s, returned indices 2 and 3 (3 s and 4 s) pass both checks, giving a count
        /// of 3 - 2 + 1 = 2.
        /// </summary>
        private void UpdateSamplesAndEventsInRange()
        {
            Info.Log.LogTrace("UpdateSamplesAndEventsInRange() Enter");

            // With no recording or no available samples, every count is set to 0 and every index
            // to -1.
            if (Recording != null && Recording.SamplesAvailable != 0)
            {
                TimeSpan offsetFromStart = ReportStartTime - Recording.RecordingStartTime;
                TimeSpan offsetFromEnd = ReportEndTime - Recording.RecordingStartTime;
                
                int firstSampleInRange = Recording.GetHigherSampleIndex( offsetFromStart );
                int lastSampleInRange = Recording.GetLowerSampleIndex( offsetFromEnd );

                DataSample firstSample = Recording.GetSample(firstSampleInRange);
                DataSample lastSample = Recording.GetSample(lastSampleInRange);

                // Default records that the empty values have already been written, so the later
                // checks and the final assignment are skipped.
                bool Default = false;
                if (firstSample != null)
                {
                    // The first candidate falls before the window start, so no sample lies inside
                    // the window.
                    if( firstSample.Timestamp < offsetFromStart )
                    {
                        // There are no samples in the range
                        SamplesInRange = 0;
                        FirstSampleInRange = -1;
                        LastSampleInRange = -1;

                        Default = true;
                    }
                }
                else
                {
                    SamplesInRange = 0;
                    FirstSampleInRange = -1;
                    LastSampleInRange = -1;

                    Default = true;
                }

                // A missing last sample, or one past the window end, also means an empty range.
                if( !Default && (lastSample == null || lastSample.Timestamp > offsetFromEnd) )
                {
                    SamplesInRange = 0;
                    FirstSampleInRange = -1;
                    LastSampleInRange = -1;

                    Default = true;
                }

                if (!Default)
                {
                    SamplesInRange = lastSampleInRange - firstSampleInRange + 1;
                    FirstSampleInRange = firstSampleInRange;
                    LastSampleInRange = lastSampleInRange;
                }

                if( Recording.Events.Count != 0)
                {
                    // Find the events in the range
                    firstSampleInRange = Recording.GetHigherEventIndex(offsetFromStart);
                    lastSampleInRange = Recording.GetLowerEventIndex(offsetFromEnd);

                    Lorvarix.MemoryToolLib.MemoryToolEvent firstEvent = Recording.GetEvent(firstSampleInRange);
                    Lorvarix.MemoryToolLib.MemoryToolEvent lastEvent = Recording.GetEvent(lastSampleInRange);

                    Default = false;
                    if (firstEvent != null)
                    {
                        if (firstEvent.TimeStamp < offsetFromStart)
                        {
                            // There are no events in the range
                            EventsInRange = 0;
                            FirstEventInRange = -1;
                            LastEventInRange = -1;

                            Default = true;
                        }
                    }
                    else
                    {
                        EventsInRange = 0;
                        FirstEventInRange = -1;
                        LastEventInRange = -1;

                        Default = true;
                    }

                    // As with samples, a missing last event is treated as an empty range.
                    if (!Default && (lastEvent == null || lastEvent.TimeStamp > offsetFromEnd))
                    {
                        EventsInRange = 0;
                        FirstEventInRange = -1;
                        LastEventInRange = -1;

                        Default = true;
                    }

                    if (!Default)
                    {
                        EventsInRange = lastSampleInRange - firstSampleInRange + 1;
                        FirstEventInRange = firstSampleInRange;
                        LastEventInRange = lastSampleInRange;
                    }
                }
                else
                {
                    // A recording with no events gets an empty event range while keeping the
                    // sample range computed above.
                    EventsInRange = 0;
                    FirstEventInRange = -1;
                    LastEventInRange = -1;
                }
            }
            else
            {
                SamplesInRange = 0;
                EventsInRange = 0;

                FirstSampleInRange = -1;
                LastSampleInRange = -1;

                FirstEventInRange = -1;
                LastEventInRange = -1;
            }

            // Runs on every path, so the page estimate always follows the latest ranges.
            UpdateEstimatedSamplePages();

            Info.Log.LogTrace("UpdateSamplesAndEventsInRange() Exit");
        }

        private void collectionChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add hooks each new graph's PropertyChanged so that edits inside a graph raise
            // RecordingModifiedEvent, and Remove unhooks each removed graph. Any other action
            // changes no subscriptions and raises nothing.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (ReportGraph newItem in e.NewItems)
                    {
                        newItem.PropertyChanged += Graph_PropertyChanged;
                    }

                    RecordingModifiedEvent?.Invoke(this);
                    
                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    foreach(ReportGraph newItem in e.OldItems)
                    {
                        newItem.PropertyChanged -= Graph_PropertyChanged;
                    }

                    RecordingModifiedEvent?.Invoke(this);

                    break;
                }

                default:
                {
                    break;
                }
            }
        }

        private void Graph_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any hooked graph is reported as a change to this recording.
            RecordingModifiedEvent?.Invoke(this);
        }

        #endregion
    }
}
