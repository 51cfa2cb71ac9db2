using Fenrivel.Mvvm;
using Lorvarix.MemoryToolLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MemToolApp.Model
{
    /// <summary>
    /// Keeps the open recordings, and which of them is the active one and which the secondary one
    /// (the second gauge of a comparison). ActiveRecording and SecondaryRecording are fixed
    /// objects, read once by the views: selecting another recording copies it into them (a
    /// shallow copy, so edits and the dirty flag reach the open recording), and their view state
    /// is copied back when another one is selected. An index of -1 selects none.
    /// </summary>
    public sealed class RecordingManager : ObservableProperties
    {
        private static volatile RecordingManager _instance;
        private static object syncRoot = new Object();

        private AppInfo Info;
        private int _ActiveRecordingIndex;
        private int _SecondaryRecordingIndex;
        private bool _HasRecordings;
        // The open recordings now copied into ActiveRecording and SecondaryRecording.
        private Recording _ActiveSource;
        private Recording _SecondarySource;

        private RecordingManager()
        {
            Info = AppInfo.Instance;
            Recordings = new ObservableCollection<Recording>();
            ActiveRecording = new Recording();
            SecondaryRecording = new Recording();
            _ActiveRecordingIndex = -1;
            _SecondaryRecordingIndex = -1;

            MemoryToolManager mtManager = MemoryToolManager.Instance;
            mtManager.RecordingCreatedEvent += MtManager_RecordingCreatedEvent;
            mtManager.RecordingSavedEvent += MtManager_RecordingSavedEvent;
            mtManager.MemoryToolRemoved += MtManager_MemoryToolRemoved;
        }

        public static RecordingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new RecordingManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public ObservableCollection<Recording> Recordings { get; private set; }

        public Recording ActiveRecording { get; private set; }

        public Recording SecondaryRecording { get; private set; }

        public bool HasRecordings
        {
            get { return _HasRecordings; }
            private set { SetValue(ref _HasRecordings, value); }
        }

        /// <summary>
        /// PropertyChanging is raised before the contents are swapped, so a view can stop loading
        /// the old recording; PropertyChanged after, when ActiveRecording holds the new one.
        /// </summary>
        public int ActiveRecordingIndex
        {
            get { return _ActiveRecordingIndex; }
            set
            {
                if ((value < 0) || (value >= Recordings.Count)) value = -1;
                if (value != _ActiveRecordingIndex)
                {
                    OnPropertyChanging();
                    _ActiveRecordingIndex = value;
                    _ActiveSource = Select(ActiveRecording, _ActiveSource, value);
                    OnPropertyChanged();
                }
            }
        }

        public int SecondaryRecordingIndex
        {
            get { return _SecondaryRecordingIndex; }
            set
            {
                if ((value < 0) || (value >= Recordings.Count)) value = -1;
                if (value != _SecondaryRecordingIndex)
                {
                    OnPropertyChanging();
                    _SecondaryRecordingIndex = value;
                    _SecondarySource = Select(SecondaryRecording, _SecondarySource, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A recording added as not active becomes the secondary recording. Adding one that is
        /// already open only selects it.
        /// </summary>
        public void AddRecording(Recording rec, bool makeActive)
        {
            Info.Log.LogTrace("RecordingManager.AddRecording(" + rec.Summary + ", " + makeActive + ")");
            int index = Recordings.IndexOf(rec);
            if (index < 0)
            {
                Recordings.Add(rec);
                index = Recordings.Count - 1;
                HasRecordings = true;
            }
            if (makeActive)
            {
                ActiveRecordingIndex = index;
            }
            else
            {
                SecondaryRecordingIndex = index;
            }
        }

        /// <summary>
        /// Closes the active recording. The one that takes its place in the list, else the one
        /// before it, becomes active.
        /// </summary>
        public void DeleteActiveRecording()
        {
            int index = ActiveRecordingIndex;
            if (index < 0) return;
            Info.Log.LogTrace("RecordingManager.DeleteActiveRecording(" + Recordings[index].Summary + ")");

            Recording secondary = _SecondarySource;
            if (index == SecondaryRecordingIndex)
            {
                SecondaryRecordingIndex = -1;
                secondary = null;
            }
            ActiveRecordingIndex = -1;
            Recordings.RemoveAt(index);
            HasRecordings = Recordings.Count > 0;

            // The secondary recording may have moved up one place.
            if (secondary != null)
            {
                SecondaryRecordingIndex = Recordings.IndexOf(secondary);
            }
            ActiveRecordingIndex = Math.Min(index, Recordings.Count - 1);
        }

        /// <summary>
        /// Keeps the view state of the recording left, then copies the selected one into the fixed
        /// object (or empties it). Returns the open recording now shown.
        /// </summary>
        private Recording Select(Recording shown, Recording oldSource, int index)
        {
            if (oldSource != null)
            {
                shown.CopyStateTo(oldSource);
                oldSource.IsActive = false;
            }
            if (index < 0)
            {
                shown.Initialize();
                return null;
            }
            Recording source = Recordings[index];
            shown.CopyFrom(source, false, false);
            source.IsActive = true;
            return source;
        }

        /// <summary>
        /// The open recording of the same gauge and recording hash, or null.
        /// </summary>
        public Recording OpenRecording(MemoryToolRecording mtRecording)
        {
            return Recordings.FirstOrDefault(r => IsSame(r, mtRecording));
        }

        /// <summary>
        /// A download from a gauge has started, or a gauge's saved recording was found: its
        /// recording opens as a Gauge recording and becomes active. One already open (the manager
        /// hands on its recording) is used again.
        /// </summary>
        private void MtManager_RecordingCreatedEvent(object sender, RecordingArgs e)
        {
            MvvmUtils.Invoke(() =>
            {
                AddRecording(Recordings.FirstOrDefault(r => r.MTRecording == e.Recording) ?? new Recording(e.Recording, Recording.RecordingType.Gauge), true);
            });
        }

        private void MtManager_RecordingSavedEvent(object sender, RecordingArgs e)
        {
            MvvmUtils.Invoke(() =>
            {
                foreach (Recording rec in Shown().Where(r => (r.Type == Recording.RecordingType.Gauge) && IsSame(r, e.Recording)))
                {
                    rec.SavedToRepository();
                }
            });
        }

        private void MtManager_MemoryToolRemoved(object sender, ToolArgs e)
        {
            MvvmUtils.Invoke(() =>
            {
                foreach (Recording rec in Shown().Where(r => (r.Type == Recording.RecordingType.Gauge) && (r.SerialNumber == e.Tool.SerialNumber)))
                {
                    rec.GaugeDisconnected();
                }
            });
        }

        // The open recordings together with the two copies of them.
        private Recording[] Shown()
        {
            return Recordings.Concat(new[] { ActiveRecording, SecondaryRecording }).ToArray();
        }

        private static bool IsSame(Recording rec, MemoryToolRecording mtRecording)
        {
            return (rec.SerialNumber == mtRecording.SerialNumber) && (rec.Hash != null) && (mtRecording.Hash != null) && rec.Hash.SequenceEqual(mtRecording.Hash);
        }
    }
}
