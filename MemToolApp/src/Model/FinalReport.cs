/*
 * Keeps one final report in memory and converts it to and from its zip file. Property setters,
 * both graph collections and the report recordings' change events all set IsDirty. IsDirty and
 * SourceFilePath together then decide SaveEnabled. SerializeToFile writes each recording to a
 * numbered file and stores those names in RecordingFileNames. It then serializes the header, which
 * holds that list. Because of this, DeserializeFromFile can read the header first and then load
 * the recordings in their saved order. Recordings itself is no protobuf member; it is carried only
 * by those files.
 */
using Fenrivel.Mvvm;
using Lorvarix.MemoryToolLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace MemToolApp.Model
{
    /// <summary>
    /// The final report (.qrpt): the customer and well header, the summary, the report
    /// recordings and the gradient and difference graphs. The file is a zip holding the header
    /// (protobuf, final_report.bin) and one FinalReportRecording file per recording. Any change
    /// marks the report dirty; saving to SourceFilePath is possible once it has been saved or
    /// opened there.
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class FinalReport : ObservableProperties
    {
        /// <summary>
        /// DeserializeFromFile opens this fixed name at the zip's root. A zip without it fails
        /// there.
        /// </summary>
        private const string HeaderFileName = "final_report.bin";

        #region Private Variables

        private AppInfo Info;

        private string _Customer;
        private string _CustomerAddress1;
        private string _CustomerAddress2;
        private string _CustomerAddress3;
        private string _CustomerAddress4;
        private string _Summary;
        private string _Well;
        private string _Field;
        private string _FieldLocation;
        private DateTime _DateOfTest;
        private string _SourceFilePath;
        private bool _IsDirty;
        private bool _SaveEnabled;

        /// <summary>
        /// Names of the recording files in the zip, in report order.
        /// </summary>
        [ProtoBuf.ProtoMember(13)]
        private List<string> RecordingFileNames = new List<string>();

        #endregion

        /// <summary>
        /// protobuf-net also builds reports through this parameterless constructor. So the
        /// collections and their change handlers already exist when the saved graphs are added
        /// during deserialization.
        /// </summary>
        public FinalReport()
        {
            Info = AppInfo.Instance;

            ForcePropertyChange = true;

            Recordings = new ObservableCollection<FinalReportRecording>();
            // Subscribed before any item is added, so recordings added later by AddRecording,
            // CopyFrom or DeserializeFromFile get hooked by the handler.
            Recordings.CollectionChanged += Recordings_CollectionChanged;
            DiffGraphFiles = new ObservableCollection<ReportGraph>();
            DiffGraphFiles.CollectionChanged += Graphs_CollectionChanged;
            GradientGraphFiles = new ObservableCollection<ReportGraph>();
            GradientGraphFiles.CollectionChanged += Graphs_CollectionChanged;

            Customer = "";
            CustomerAddress1 = "";
            CustomerAddress2 = "";
            CustomerAddress3 = "";
            CustomerAddress4 = "";
            Summary = "";
            Well = "";
            Field = "";
            FieldLocation = "";
            DateOfTest = DateTime.Today;
            SourceFilePath = "";
            // The default assignments above can mark the report dirty through their setters.
            // Resetting here leaves a new report clean, with Save disabled.
            IsDirty = false;

            ForcePropertyChange = false;
        }

        #region Public Properties

        public ObservableCollection<FinalReportRecording> Recordings { get; private set; }

        /// <summary>
        /// The ProtoMember numbers are the field tags in final_report.bin. Reports already written
        /// are read by these numbers, so a number must keep its member.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public ObservableCollection<ReportGraph> DiffGraphFiles { get; private set; }

        [ProtoBuf.ProtoMember(2)]
        public ObservableCollection<ReportGraph> GradientGraphFiles { get; private set; }

        [ProtoBuf.ProtoMember(3)]
        public string Customer
        {
            get { return _Customer; }
            set { if (SetValue(ref _Customer, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(4)]
        public string CustomerAddress1
        {
            get { return _CustomerAddress1; }
            set { if (SetValue(ref _CustomerAddress1, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(5)]
        public string CustomerAddress2
        {
            get { return _CustomerAddress2; }
            set { if (SetValue(ref _CustomerAddress2, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(6)]
        public string CustomerAddress3
        {
            get { return _CustomerAddress3; }
            set { if (SetValue(ref _CustomerAddress3, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(7)]
        public string CustomerAddress4
        {
            get { return _CustomerAddress4; }
            set { if (SetValue(ref _CustomerAddress4, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(8)]
        public string Summary
        {
            get { return _Summary; }
            set { if (SetValue(ref _Summary, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(9)]
        public string Well
        {
            get { return _Well; }
            set { if (SetValue(ref _Well, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(10)]
        public string Field
        {
            get { return _Field; }
            set { if (SetValue(ref _Field, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(11)]
        public string FieldLocation
        {
            get { return _FieldLocation; }
            set { if (SetValue(ref _FieldLocation, value)) IsDirty = true; }
        }

        [ProtoBuf.ProtoMember(12)]
        public DateTime DateOfTest
        {
            get { return GetDateTimeValue(_DateOfTest); }
            set { if (SetDateTimeValue(ref _DateOfTest, value)) IsDirty = true; }
        }

        /// <summary>
        /// The file the report was last saved to or opened from; empty for a new report.
        /// </summary>
        public string SourceFilePath
        {
            get { return _SourceFilePath; }
            private set
            {
                SetValue(ref _SourceFilePath, value);
                // SaveEnabled is worked out again on every assignment, even when the path is the
                // same.
                UpdateSaveEnabled();
            }
        }

        public bool IsDirty
        {
            get { return _IsDirty; }
            set
            {
                // For example, a report that has been edited but never saved (SourceFilePath "")
                // gets IsDirty true but SaveEnabled false.
                SetValue(ref _IsDirty, value);
                UpdateSaveEnabled();
            }
        }

        public bool SaveEnabled
        {
            get { return _SaveEnabled; }
            private set { SetValue(ref _SaveEnabled, value); }
        }

        /// <summary>
        /// True when a report recording holds a depth event, from which gradients are made.
        /// </summary>
        public bool RecordingsHaveDepthEvents
        {
            get
            {
                // Computed on each read. Its change is only announced when the Recordings
                // collection changes, not when a recording's own events change.
                return Recordings.Any(r => (r.Recording != null) && r.Recording.Events.Any(e => e.Type == MemoryToolEvent.EventType.Depth));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws ArgumentException when the recording is already in the report.
        /// </summary>
        public void AddRecording(Recording recording)
        {
            // FindRecording matches by reference or by Guid, so another object with the same Guid
            // is also refused.
            if (FindRecording(recording) != null)
            {
                throw new ArgumentException("Recording already in the final report");
            }
            // Adding raises CollectionChanged, which subscribes to the new report recording and
            // marks the report dirty.
            Recordings.Add(new FinalReportRecording(recording));
        }

        public void DeleteRecording(Recording recording)
        {
            FinalReportRecording reportRecording = FindRecording(recording);
            // A recording that is not in the report is ignored, with no exception.
            if (reportRecording != null)
            {
                Recordings.Remove(reportRecording);
            }
        }

        /// <summary>
        /// Makes this report a copy of source; the report recordings and graphs are shared, not
        /// copied.
        /// </summary>
        public void CopyFrom(FinalReport source)
        {
            Info.Log.LogTrace("FinalReport.CopyFrom()");
            // Each setter can mark this report dirty. IsDirty is copied from the source last, so
            // the result takes the source's flag.
            Customer = source.Customer;
            CustomerAddress1 = source.CustomerAddress1;
            CustomerAddress2 = source.CustomerAddress2;
            CustomerAddress3 = source.CustomerAddress3;
            CustomerAddress4 = source.CustomerAddress4;
            Summary = source.Summary;
            Well = source.Well;
            Field = source.Field;
            FieldLocation = source.FieldLocation;
            DateOfTest = source.DateOfTest;
            // The same FinalReportRecording objects then sit in both reports, and both reports
            // subscribe to them, so an edit marks both reports dirty.
            CopyItems(source.Recordings, Recordings);
            CopyItems(source.DiffGraphFiles, DiffGraphFiles);
            CopyItems(source.GradientGraphFiles, GradientGraphFiles);
            SourceFilePath = source.SourceFilePath;
            IsDirty = source.IsDirty;
        }

        /// <summary>
        /// Throws InvalidOperationException when the file exists and overwrite is false. The
        /// report is built in the temp folder first, so a failed save leaves an existing file as
        /// it was.
        /// </summary>
        public void SerializeToFile(string filepath, bool overwrite = false)
        {
            Info.Log.LogTrace("FinalReport.SerializeToFile(" + filepath + ")");
            // Checked before any temporary files are made.
            if (File.Exists(filepath) && !overwrite)
            {
                throw new InvalidOperationException("File already exists");
            }

            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The zip is made beside the temp folder, not inside it, so it is not packed into
            // itself.
            string tempFile = tempDirectory + ".qrpt";
            Directory.CreateDirectory(tempDirectory);
            try
            {
                // Rebuilt on each save to match the current order of Recordings. It must be filled
                // before the header is serialized, because the header carries it.
                RecordingFileNames = new List<string>();
                for (int i = 0; i < Recordings.Count; i++)
                {
                    // For example, three recordings give recording_0.qrr, recording_1.qrr and
                    // recording_2.qrr.
                    string name = "recording_" + i + ".qrr";
                    Recordings[i].SerializeToFile(Path.Combine(tempDirectory, name), false);
                    RecordingFileNames.Add(name);
                }
                using (Stream header = File.Create(Path.Combine(tempDirectory, HeaderFileName)))
                {
                    // Writes this report's proto members, including RecordingFileNames and both
                    // graph lists, but not the recordings themselves.
                    ProtoBuf.Serializer.Serialize(header, this);
                }
                // With includeBaseDirectory false, the entries sit at the zip's root, where
                // DeserializeFromFile looks for them by their plain names.
                ZipFile.CreateFromDirectory(tempDirectory, tempFile, CompressionLevel.Optimal, false);
                // The target file is only touched once the zip is complete.
                File.Copy(tempFile, filepath, true);
            }
            finally
            {
                Directory.Delete(tempDirectory, true);
                // File.Delete does not throw when the zip was never made, so cleanup also runs
                // after an early failure.
                File.Delete(tempFile);
            }

            // Reached only after a successful copy, since an exception skips these lines.
            SourceFilePath = filepath;
            IsDirty = false;
        }

        /// <summary>
        /// Throws when the file is no final report or one of its recordings cannot be read.
        /// </summary>
        public static FinalReport DeserializeFromFile(string filepath)
        {
            AppInfo.Instance.Log.LogTrace("FinalReport.DeserializeFromFile(" + filepath + ")");
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            try
            {
                // A file that is not a zip throws here. The finally block still removes the temp
                // folder.
                ZipFile.ExtractToDirectory(filepath, tempDirectory);
                FinalReport report;
                using (Stream header = File.OpenRead(Path.Combine(tempDirectory, HeaderFileName)))
                {
                    // The new report's Recordings is empty at this point; the loop below fills it
                    // from the files listed in the header.
                    report = ProtoBuf.Serializer.Deserialize<FinalReport>(header);
                }

                foreach (string name in report.RecordingFileNames)
                {
                    FinalReportRecording reportRecording = FinalReportRecording.DeserializeFromFile(Path.Combine(tempDirectory, name));
                    if (reportRecording == null)
                    {
                        // A missing or unreadable recording makes the whole open fail rather than
                        // giving a report with fewer recordings.
                        throw new InvalidDataException("Cannot read report recording " + name);
                    }
                    // Each Add goes through Recordings_CollectionChanged, which subscribes to the
                    // recording and marks the report dirty.
                    report.Recordings.Add(reportRecording);
                }

                report.SourceFilePath = filepath;
                // Adding graphs and recordings while loading marked the report dirty. Resetting
                // here leaves a freshly opened report clean, with Save disabled until the first
                // edit.
                report.IsDirty = false;
                return report;
            }
            finally
            {
                Directory.Delete(tempDirectory, true);
            }
        }

        #endregion

        #region Private Methods

        private FinalReportRecording FindRecording(Recording recording)
        {
            // A match is the same object or the same Guid. A null argument only matches a report
            // recording whose Recording is also null.
            return Recordings.FirstOrDefault(r => (r.Recording == recording) || ((r.Recording != null) && (recording != null) && (r.Recording.Guid == recording.Guid)));
        }

        private static void CopyItems<T>(ObservableCollection<T> source, ObservableCollection<T> destination)
        {
            // The snapshot is taken first, so copying a collection onto itself still ends with its
            // items.
            T[] items = source.ToArray();
            // Removed one by one, so the change handlers see each old item go.
            while (destination.Count > 0)
            {
                // Clear would raise a Reset with no OldItems, and then
                // Recordings_CollectionChanged could not unsubscribe the removed recordings.
                destination.RemoveAt(destination.Count - 1);
            }
            foreach (T item in items)
            {
                destination.Add(item);
            }
        }

        private void UpdateSaveEnabled()
        {
            // For example, IsDirty true with SourceFilePath "" gives false, and IsDirty true with
            // a saved path gives true.
            SaveEnabled = IsDirty && !string.IsNullOrEmpty(SourceFilePath);
        }

        private void Recordings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FinalReportRecording item in e.OldItems)
                {
                    // Removed recordings are unsubscribed, so their later changes no longer mark
                    // this report dirty.
                    item.PropertyChanged -= Recording_PropertyChanged;
                    item.RecordingModifiedEvent -= Recording_Modified;
                }
            }
            if (e.NewItems != null)
            {
                foreach (FinalReportRecording item in e.NewItems)
                {
                    item.PropertyChanged += Recording_PropertyChanged;
                    item.RecordingModifiedEvent += Recording_Modified;
                }
            }
            // Any add, remove, move or replace marks the report dirty.
            IsDirty = true;
            OnPropertyChanged(nameof(RecordingsHaveDepthEvents));
        }

        private void Graphs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }

        // Only what the user sets on a report recording counts as a change.
        private void Recording_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Other property names from a report recording leave IsDirty as it is.
                case nameof(FinalReportRecording.ReportStartTime):
                case nameof(FinalReportRecording.ReportEndTime):
                case nameof(FinalReportRecording.SamplesToSkip):
                case nameof(FinalReportRecording.Location):
                    IsDirty = true;
                    break;
            }
        }

        private void Recording_Modified(object sender)
        {
            // Any modification the report recording signals marks the report dirty.
            IsDirty = true;
        }

        #endregion
    }
}
