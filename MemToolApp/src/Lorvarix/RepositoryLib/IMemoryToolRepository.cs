using Lorvarix.MemoryToolLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorvarix.RepositoryLib
{
    /// <summary>
    /// Where the recordings downloaded from a memory tool are kept, found by the tool's serial
    /// number and the hash of its latest recording.
    /// </summary>
    public interface IMemoryToolRepository
    {
        /// <summary>
        /// Raised after a recording was saved.
        /// </summary>
        event EventHandler RecordingsChangedEvent;

        IEnumerable<RecordingMetaData> Recordings();

        bool RecordingExists(string serialNumber, byte[] hash);

        /// <summary>
        /// The saved recording with this serial number and hash, or null.
        /// </summary>
        MemoryToolRecording TryGetRecording(string serialNumber, byte[] hash);

        Task SaveRecording(MemoryToolRecording recording);
    }
}
