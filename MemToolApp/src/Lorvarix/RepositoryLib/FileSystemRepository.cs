using Lorvarix.MemoryToolLib;
using MemToolApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvarix.RepositoryLib
{
    /// <summary>
    /// Keeps the recordings as .qdd files in the user's recordings folder, named by
    /// MemoryToolRecording.CreateFileName: the recording's name, else serial_start_hash. The
    /// metadata of each file is read once and kept until the file changes.
    /// </summary>
    public class FileSystemRepository : IMemoryToolRepository
    {
        private const string Extension = ".qdd";

        private static volatile FileSystemRepository _instance;
        private static object syncRoot = new Object();

        private object _lock = new Object();
        private Dictionary<string, Tuple<DateTime, RecordingMetaData>> _metaData;

        public event EventHandler RecordingsChangedEvent;

        private FileSystemRepository()
        {
            _metaData = new Dictionary<string, Tuple<DateTime, RecordingMetaData>>();
        }

        public static FileSystemRepository Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new FileSystemRepository();
                        }
                    }
                }
                return _instance;
            }
        }

        private string Folder
        {
            get { return AppInfo.Instance.UserRecordingsDir; }
        }

        /// <summary>
        /// Files that are no readable recording are left out. FullPath is where the file is now.
        /// </summary>
        public IEnumerable<RecordingMetaData> Recordings()
        {
            lock (_lock)
            {
                var metaData = new Dictionary<string, Tuple<DateTime, RecordingMetaData>>();
                string[] files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*" + Extension) : new string[0];
                foreach (string file in files)
                {
                    DateTime written = File.GetLastWriteTimeUtc(file);
                    Tuple<DateTime, RecordingMetaData> entry;
                    if (!_metaData.TryGetValue(file, out entry) || (entry.Item1 != written))
                    {
                        RecordingMetaData meta = RecordingMetaData.DeserializeFromFile(file);
                        if (meta != null) meta.FullPath = file;
                        entry = Tuple.Create(written, meta);
                    }
                    metaData[file] = entry;
                }
                _metaData = metaData;
                return metaData.Values.Select(e => e.Item2).Where(m => m != null).ToList();
            }
        }

        public bool RecordingExists(string serialNumber, byte[] hash)
        {
            return FindRecording(serialNumber, hash) != null;
        }

        /// <summary>
        /// True when a recording is saved under this name (the file name without extension).
        /// </summary>
        public bool RecordingExists(string name)
        {
            return File.Exists(Path.Combine(Folder, name + Extension));
        }

        public MemoryToolRecording TryGetRecording(string serialNumber, byte[] hash)
        {
            RecordingMetaData meta = FindRecording(serialNumber, hash);
            return (meta == null) ? null : MemoryToolRecording.DeserializeFromFile(meta.FullPath);
        }

        /// <summary>
        /// Writes the recording, replacing its earlier file in the folder when its name changed,
        /// and sets its FullPath and Name. The work is done before returning, so a caller that
        /// does not await may read FullPath at once.
        /// </summary>
        public Task SaveRecording(MemoryToolRecording recording)
        {
            string path = Path.Combine(Folder, recording.CreateFileName());
            string oldPath = recording.FullPath;
            lock (_lock)
            {
                Directory.CreateDirectory(Folder);
                recording.SerializeToFile(path, true);
                if (!string.IsNullOrEmpty(oldPath) && (oldPath != path) && (Path.GetDirectoryName(oldPath) == Folder) && File.Exists(oldPath))
                {
                    File.Delete(oldPath);
                }
            }
            recording.Name = Path.GetFileNameWithoutExtension(path);
            RecordingsChangedEvent?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        private RecordingMetaData FindRecording(string serialNumber, byte[] hash)
        {
            if (string.IsNullOrEmpty(serialNumber) || (hash == null)) return null;
            return Recordings().FirstOrDefault(m => (m.SerialNumber == serialNumber) && (m.Hash != null) && m.Hash.SequenceEqual(hash));
        }
    }
}
