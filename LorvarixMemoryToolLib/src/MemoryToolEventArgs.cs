/*
 * Defines the EventArgs payloads handed to event handlers, built on four bases. The bases carry a
 * MemoryTool, a tool ID, a MemoryToolRecording or a recording hash. Derived classes add one or two
 * values, such as a property name, program, calibration file, event list, sample count or serial
 * number. All of these are fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace Lorvarix.MemoryToolLib
{
    public class ToolArgs : EventArgs
    {
        public readonly MemoryTool Tool;
        public ToolArgs(MemoryTool tool)
        {
            this.Tool = tool;
        }
    }

    public class ToolPropertyArgs: ToolArgs
    {
        public readonly string Property;
        public ToolPropertyArgs(MemoryTool tool, string property) : base(tool)
        {
            this.Property = property;
        }
    }

    public class ToolIdArgs : EventArgs
    {
        public readonly long ToolID;
        public ToolIdArgs(long id)
        {
            this.ToolID = id;
        }
    }

    public class ToolProgramArgs : ToolIdArgs
    {
        public readonly MemoryToolProgram Program;
        /// <summary>
        /// Tells the handler whether recording should begin along with the program.
        /// </summary>
        public readonly bool StartRecording;
        public ToolProgramArgs(long id, MemoryToolProgram program, bool startRecording) : base(id)
        {
            this.Program = program;
            this.StartRecording = startRecording;
        }
    }

    public class CalibrationFileArgs : ToolIdArgs
    {
        public readonly CalibrationFile Calibration;
        public CalibrationFileArgs(long id, CalibrationFile calib) : base(id)
        {
            this.Calibration = calib;
        }
    }

    public class RecordingArgs : EventArgs
    {
        public readonly MemoryToolRecording Recording;
        public RecordingArgs(MemoryToolRecording recording)
        {
            this.Recording = recording;
        }
    }

    public class RecordingPropertyArgs : RecordingArgs
    {
        public readonly string Property;
        public RecordingPropertyArgs(MemoryToolRecording recording, string property) : base(recording)
        {
            this.Property = property;
        }
    }

    public class RecordingHashArgs : EventArgs
    {
        /// <summary>
        /// The array is stored by reference, not copied, so a later change to it by the raiser is
        /// seen by handlers.
        /// </summary>
        public readonly byte[] Hash;
        public RecordingHashArgs(byte[] hash)
        {
            this.Hash = hash;
        }
    }

    public class RecordingEventsArgs : RecordingHashArgs
    {
        /// <summary>
        /// The sequence is kept as given, so if it is a deferred query it runs again each time a
        /// handler enumerates it.
        /// </summary>
        public readonly IEnumerable<MemoryToolEvent> Events;
        public RecordingEventsArgs(byte[] hash, IEnumerable<MemoryToolEvent> events) : base(hash)
        {
            this.Events = events;
        }
    }

    public class SamplesAvailableArgs : RecordingHashArgs
    {
        public readonly int SamplesAvailable;
        public SamplesAvailableArgs(byte[] hash, int samplesAvailable) : base(hash)
        {
            this.SamplesAvailable = samplesAvailable;
        }
    }

    public class LatestRecordingIdArgs : RecordingHashArgs
    {
        public readonly string SerialNumber;
        /// <summary>
        /// The only member settable after construction, starting false. A handler can set it, and
        /// the raiser can read it once the handlers return.
        /// </summary>
        public bool DoNotReadRecordingFromTool { get; set; }
        public LatestRecordingIdArgs(byte[] hash, string serialNumber) : base(hash)
        {
            SerialNumber = serialNumber;
            DoNotReadRecordingFromTool = false;
        }
    }
}
