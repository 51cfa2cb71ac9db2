/*
 * Holds one recorded sample: time offset, step and record numbers, and pressure and temperature,
 * which protobuf always writes because they are marked required.
 */
using System;
using ProtoBuf;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// ANS3 data sample. we used to refer to these as measurements
    /// </summary>
    [Serializable, ProtoContract()]
    public class DataSample
    {
        [ProtoMember(1)]
        public TimeSpan Timestamp { get; set; }
        [ProtoMember(2)]
        public uint ProgramStepNumber { get; set; }
        [ProtoMember(3)]
        public uint RunRecordNumber { get; set; }
        [ProtoMember(4, IsRequired = true)]
        public double Pressure { get; set; }
        [ProtoMember(5, IsRequired = true)]
        public double Temperature { get; set; }

        /// <summary>
        /// Copies every property from other; with null, all stay at their defaults, so Pressure and
        /// Temperature are 0, not NaN.
        /// </summary>
        public DataSample(DataSample other = null)
        {
            if (other != null)
            {
                this.Timestamp = other.Timestamp;
                this.ProgramStepNumber = other.ProgramStepNumber;
                this.RunRecordNumber = other.RunRecordNumber;
                this.Pressure = other.Pressure;
                this.Temperature = other.Temperature;
            }
        }

        /// <summary>
        /// A plain new DataSample() binds here, not to the copy constructor, because C# prefers the
        /// overload that needs no default arguments.
        /// </summary>
        public DataSample()
        {
            this.Pressure = Double.NaN;
            this.Temperature = Double.NaN;
        }
    }
}
