/*
 * Keeps a tool's lifetime usage counters and converts them to and from a packed firmware byte
 * layout. SerializeToMT writes the fields in a fixed order and CreateFromFirmwareEncoding reads
 * them back in the same order, so the two must change together. Durations travel as whole minutes
 * and timestamps as whole seconds past MemoryTool.TimeZeroReference, so sub-unit parts are lost on
 * a round trip. The fixed header is 38 bytes (3+4+4+3+2+2+16+2+2), followed by 5 bytes per
 * temperature entry; for example, 3 entries give 53 bytes.
 */
using Newtonsoft.Json;
using ProtoBuf;
using Lorvarix.MemoryToolLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// The ProtoMember tags on each property identify fields in protobuf data, so renumbering a tag
    /// breaks reading of data already stored.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class MemoryToolHobbsMeter : ObservableProperties
    {
        /// <summary>
        /// Matches the minimum buffer length that CreateFromFirmwareEncoding demands before it
        /// decodes anything.
        /// </summary>
        public static int Size_HobbsMeter = 512;
        private TimeSpan _TotalTime;
        private DateTime _FirstJobStart;
        private DateTime _LatestJobStart;
        private TimeSpan  _LongestJob;
        private int _TotalPowerInterrupts;
        private int _TotalJobsStarted;
        private byte[] _LatestGuid;
        private int _LatestRunRecordCount;
        private Dictionary<int, TimeSpan> _TimesAtTemperature;

        /// <summary>
        /// With these bounds and step, DefaultTemperatureBuckets yields 47 stepped keys: (210 -
        /// (-20)) / 5 + 1.
        /// </summary>
        private const int LowTemperature = -20;
        private const int HighTemperature = 210;
        private const int TemperatureStep = 5;

        [ProtoMember(1)]
        public TimeSpan TotalTime
        {
            get => _TotalTime;
            set => SetValue(ref _TotalTime, value);
        }

        [ProtoMember(2)]
        public DateTime FirstJobStart
        {
            get => _FirstJobStart;
            set => SetValue(ref _FirstJobStart, value);
        }

        [ProtoMember(3)]
        public DateTime LatestJobStart
        {
            get => _LatestJobStart;
            set => SetValue(ref _LatestJobStart, value);
        }

        [ProtoMember(4)]
        public TimeSpan LongestJob
        {
            get => _LongestJob;
            set => SetValue(ref _LongestJob, value);
        }

        [ProtoMember(5)]
        public int TotalPowerInterrupts
        {
            get => _TotalPowerInterrupts;
            set => SetValue(ref _TotalPowerInterrupts, value);
        }

        [ProtoMember(6)]
        public int TotalJobsStarted
        {
            get => _TotalJobsStarted;
            set => SetValue(ref _TotalJobsStarted, value);
        }

        [ProtoMember(7)]
        public byte[] LatestGuid
        {
            get => _LatestGuid;
            set => SetValue(ref _LatestGuid, value);
        }

        [ProtoMember(8)]
        public int LatestRunRecordCount
        {
            get => _LatestRunRecordCount;
            set => SetValue(ref _LatestRunRecordCount, value);
        }

        [ProtoMember(9)]
        public Dictionary<int, TimeSpan> TimesAtTemperature
        {
            get => _TimesAtTemperature;
            set => SetValue(ref _TimesAtTemperature, value);
        }

        /// <summary>
        /// A new meter serializes its two timestamps as 0 seconds, because both start at the
        /// reference time.
        /// </summary>
        public MemoryToolHobbsMeter() : base()
        {
            FirstJobStart = MemoryTool.TimeZeroReference;
            LatestJobStart = MemoryTool.TimeZeroReference;
            LatestGuid = new byte[16];
            TimesAtTemperature = new Dictionary<int, TimeSpan>();
        }


        /// <summary>
        /// Returns 48 keys: -20, -15, … 210, then the catch-all key, which sorts after every
        /// stepped key and still fits the signed 16-bit key encoding.
        /// </summary>
        public static IEnumerable<int> DefaultTemperatureBuckets()
        {
            var list = new List<int>();
            for (int temp = LowTemperature; temp <= HighTemperature; temp += TemperatureStep)
            {
                list.Add(temp);
            }
            // Add the "rest" bucket.
            list.Add(0x7FFF);
            return list;
        }


        /// <summary>
        /// Writes only the meter fields into the stream at its current position; an empty
        /// temperature map still writes a zero count.
        /// </summary>
        public void SerializeToMT(System.IO.MemoryStream ms)
        {
            // Fill bytes used to pad a short LatestGuid so the field always takes exactly 16
            // bytes.
            var bytes = new byte[] 
            { 
                             0xff, 0xff, 0xff, 0xff,
                             0xff, 0xff, 0xff, 0xff,
                             0xff, 0xff, 0xff, 0xff,
                             0xff, 0xff, 0xff, 0xff
            };

            // Rounds to the nearest minute before narrowing; for example, 90.6 minutes is stored
            // as 91.
            ms.Write(ToolEncoding.EncodeUInt24((uint)Math.Round(TotalTime.TotalMinutes)), 0, 3);
            ms.Write(ToolEncoding.EncodeUInt32((uint)Math.Round((FirstJobStart - MemoryTool.TimeZeroReference).TotalSeconds)), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt32((uint)Math.Round((LatestJobStart - MemoryTool.TimeZeroReference).TotalSeconds)), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt24((uint)Math.Round(LongestJob.TotalMinutes)), 0, 3);
            ms.Write(ToolEncoding.EncodeUInt16((ushort)TotalPowerInterrupts), 0, 2);
            ms.Write(ToolEncoding.EncodeUInt16((ushort)TotalJobsStarted), 0, 2);
            // Pads or truncates to 16 bytes; for example, a 10-byte array is followed by 6 fill
            // bytes, and any bytes past 16 are dropped.
            if (LatestGuid.Length < 16)
            {
                int n = LatestGuid.Length;
                ms.Write(LatestGuid, 0, n);
                ms.Write(bytes, 0, 16 - n);
            }
            else
            {
                ms.Write(LatestGuid, 0, 16);
            }
            ms.Write(ToolEncoding.EncodeUInt16((ushort)LatestRunRecordCount), 0, 2);
            // The count tells the reader how many 5-byte key/minutes pairs follow.
            ms.Write(ToolEncoding.EncodeUInt16((ushort)TimesAtTemperature.Count), 0, 2);
            // Sorting by key gives the same byte output for the same contents, whatever order the
            // entries were added in.
            foreach (var kvp in TimesAtTemperature.OrderBy(e => e.Key))
            {
                ms.Write(ToolEncoding.EncodeInt16((short)kvp.Key), 0, 2);
                ms.Write(ToolEncoding.EncodeUInt24((uint)Math.Round(kvp.Value.TotalMinutes)), 0, 3);
            }
        }

        /// <summary>
        /// Returns null when the buffer is shorter than 512 bytes or looks unprogrammed; otherwise
        /// it decodes from offset, moving offset forward by each field's encoded width.
        /// </summary>
        public static MemoryToolHobbsMeter CreateFromFirmwareEncoding(byte[] byteArray, int offset = 0)
        {
            if (byteArray.Length < 512)
            {
                return null;
            }

            // If the first 7 bytes are 0xff, the Hobbs meter hasn't been programmed.
            bool allFF = true;
            // This check reads from offset.
            for(int i = 0; i < 7; i++)
            {
                // The first 7 bytes cover TotalTime (3 bytes) and FirstJobStart (4 bytes).
                if(byteArray[offset + i] != 0xff)
                {
                    allFF = false;
                    break;
                }
            }
            if(allFF)
            {
                return null;
            }

            MemoryToolHobbsMeter mtHobbsMeter = new MemoryToolHobbsMeter();

            uint temp;
            temp = ToolEncoding.DecodeUInt24(byteArray, offset);
            offset += 3;
            mtHobbsMeter.TotalTime = TimeSpan.FromMinutes(temp);
            temp = ToolEncoding.DecodeUInt32(byteArray, offset);
            offset += 4;
            mtHobbsMeter.FirstJobStart = MemoryTool.TimeZeroReference.Add(TimeSpan.FromSeconds(temp));
            temp = ToolEncoding.DecodeUInt32(byteArray, offset);
            offset += 4;
            mtHobbsMeter.LatestJobStart = MemoryTool.TimeZeroReference.Add(TimeSpan.FromSeconds(temp));
            temp = ToolEncoding.DecodeUInt24(byteArray, offset);
            offset += 3;
            mtHobbsMeter.LongestJob = TimeSpan.FromMinutes(temp);
            mtHobbsMeter.TotalPowerInterrupts = ToolEncoding.DecodeUInt16(byteArray, offset);
            offset += 2;
            mtHobbsMeter.TotalJobsStarted = ToolEncoding.DecodeUInt16(byteArray, offset);
            offset += 2;
            // Copies into the 16-byte array that the constructor created, so no new array is
            // allocated here.
            Array.Copy(byteArray, offset, mtHobbsMeter.LatestGuid, 0, 16);
            offset += 16;
            mtHobbsMeter.LatestRunRecordCount = ToolEncoding.DecodeUInt16(byteArray, offset);
            offset += 2;
            int count = ToolEncoding.DecodeUInt16(byteArray, offset);
            offset += 2;
            mtHobbsMeter.TimesAtTemperature = new Dictionary<int, TimeSpan>();
            // A repeated key in the data makes Dictionary.Add throw ArgumentException, and no
            // meter is returned.
            while(count-- > 0)
            {
                int key;
                key = ToolEncoding.DecodeInt16(byteArray, offset);
                offset += 2;
                temp = ToolEncoding.DecodeUInt24(byteArray, offset);
                offset += 3;
                mtHobbsMeter.TimesAtTemperature.Add(key, TimeSpan.FromMinutes(temp));
            }

            return mtHobbsMeter;
        }
    }
}
