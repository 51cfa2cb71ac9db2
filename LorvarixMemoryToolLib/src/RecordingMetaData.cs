/*
 * Holds a summary of one recording: tool identity, versions, hash, titles, times and record
 * counts. A caller can build it from a MemoryToolRecording, or DeserializeFromFile can read it
 * from the JSON entry "metadata.jsn" inside a zip archive. Protobuf tags mark the fields that
 * binary serialization uses, and their numbers do not follow declaration order. FullPath and Name
 * never come from stored data; both the constructor and DeserializeFromFile derive them from a
 * file path.
 */
using System;
using System.Linq;
using System.IO.Compression;
using System.IO;
using ProtoBuf;
using Newtonsoft.Json;

namespace Lorvarix.MemoryToolLib
{
    [Serializable()]
    [ProtoContract()]
    public class RecordingMetaData
    {
        [ProtoMember(1)]
        public String SerialNumber {get; set;}

        [ProtoMember(12)]
        public String FWVersion { get; set; }

        [ProtoMember(13)]
        public String SWVersion { get; set; }

        [ProtoMember(2)]
        public Byte[] Hash { get; set; }

        [ProtoMember(3)]
        public MemoryTool.MemoryToolType ToolType { get; set; }

        /// <summary>
        /// Excluded from JSON and carrying no protobuf tag, so this value never comes from stored
        /// data. It is set from the file path after construction or loading.
        /// </summary>
        [JsonIgnore]
        public String FullPath { get; set; }

        [JsonIgnore]
        public String Name { get; set; }

        [ProtoMember(4)]
        public String Description { get; set; }
        [ProtoMember(14)]
        public String PlotTitle { get; set; }

        [ProtoMember(5)]
        public DateTime StartTime { get; set; }

        [ProtoMember(15)]
        public DateTime OriginalStartTime { get; set; }

        [ProtoMember(6)]
        public TimeSpan Duration { get; set; }

        [ProtoMember(7)]
        public DateTime LastModified { get; set; }
        [ProtoMember(8)]
        public Int32 TotalSamples { get; set; }

        [ProtoMember(9)]
        public Int32 TotalEvents { get; set; }

        [ProtoMember(10)]
        public Int32 TotalProgramSteps { get; set; }

        [ProtoMember(11)]
        public Int32 TotalRunRecords { get; set; }

        public RecordingMetaData()
        {
        }
        /// <summary>
        /// Copies the recording's fields and counts. An explicit fullPath wins unless it is null,
        /// empty or whitespace, in which case the recording's own FullPath is used. That path must
        /// be valid for the FileInfo constructor, or the constructor throws.
        /// </summary>
        public RecordingMetaData(MemoryToolRecording recording, String fullPath = null)
        {
            this.SerialNumber = recording.SerialNumber;
            this.FWVersion = recording.FWVersion.ToString();
            this.SWVersion = recording.SWVersion;
            this.Hash = recording.Hash;
            this.ToolType = recording.ToolType;
            this.FullPath = !String.IsNullOrWhiteSpace(fullPath) ? fullPath : recording.FullPath;
            FileInfo fileInfo = new FileInfo(this.FullPath);
            // Name is the file name without its last extension: "run.v2.zip" gives "run.v2".
            // Requiring lastDot > 0 keeps a name that starts with its only dot, such as ".zip",
            // whole rather than empty.
            int lastDot = fileInfo.Name.LastIndexOf('.');
            if (lastDot > 0)
            {
                this.Name = fileInfo.Name.Substring(0, lastDot);
            }
            else
            {
                this.Name = fileInfo.Name;
            }
            this.Description = recording.Description;
            this.PlotTitle = recording.PlotTitle;
            this.StartTime = recording.RecordingStartTime;
            this.OriginalStartTime = recording.OriginalStartTime;
            this.Duration = recording.TotalSampleTime;
            // LastModified records when this object was built, in local time, not when the
            // recording was made.
            this.LastModified = DateTime.Now;
            this.TotalSamples = recording.TotalSamples;
            this.TotalEvents = recording.TotalEvents;
            // Both counts enumerate the sequences through LINQ, so ProgramSteps and RunRecords
            // must not be null.
            this.TotalProgramSteps = recording.ProgramSteps.Count();
            this.TotalRunRecords = recording.RunRecords.Count();
        }

        /// <summary>
        /// Returns null in three cases: the archive lacks the metadata entry, the JSON fails the
        /// sanity check, or any step throws.
        /// </summary>
        static public RecordingMetaData DeserializeFromFile(String filepath)
        {
            RecordingMetaData recording = null;
            try
            {
                using (ZipArchive archive = ZipFile.Open(filepath, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry archiveEntry = archive.GetEntry("metadata.jsn");
                    if (archiveEntry != null)
                    {
                        Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();

                        using (StreamReader streamReader = new StreamReader(archiveEntry.Open()))
                        using (Newtonsoft.Json.JsonReader jsonReader = new JsonTextReader(streamReader))
                        {
                            // If the JSON holds only null, recording is null, and the check below
                            // then throws. The catch turns that into a null result.
                            recording = serializer.Deserialize<RecordingMetaData>(jsonReader);

                            // Make sure what we got back from metadata looks decent
                            // Just trying to make sure that this isn't something we didn't intend..
                            if (!String.IsNullOrEmpty(recording.SerialNumber) &&
                                recording.Hash != null)
                            {
                                // The entry is accepted only with a non-empty SerialNumber and a
                                // non-null Hash. Its location comes from the archive path, because
                                // the JSON never carries it.
                                recording.FullPath = filepath;
                                FileInfo fileInfo = new FileInfo(filepath);
                                int lastDot = fileInfo.Name.LastIndexOf('.');
                                if (lastDot > 0)
                                {
                                    recording.Name = fileInfo.Name.Substring(0, lastDot);
                                }
                                else
                                {
                                    recording.Name = fileInfo.Name;
                                }

                            }
                            else
                            {
                                recording = null;
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Every exception maps to null, including a missing file, a file that is not a
                // zip, and malformed JSON. Callers cannot tell these causes apart from a missing
                // entry.
                recording = null;
            }

            return recording;
        }
    }
}
