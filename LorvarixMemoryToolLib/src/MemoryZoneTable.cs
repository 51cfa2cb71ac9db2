/*
 * Describes six memory zones, each with a start and a length: tool parameters, coefficients,
 * program parameters, table of runs, error log and data. Callers can fill the zones through
 * range-checked properties, which protobuf also uses. Alternatively, CreateFromFirmwareEncoding
 * decodes them from a 36-byte block. SerializeToMT writes the same 36-byte layout: for each zone,
 * in the order listed, a 4-byte start followed by a 2-byte length counted in 4096-byte units. The
 * encoder and the decoder must agree on zone order, field widths and the 4096 scale, or tables
 * read back will not match those written.
 */
using System;
using System.IO;
using Lorvarix.SmartBattery;
using Lorvarix.MemoryToolLib.Utils;
using Lorvarix.MemoryToolLib;
using Fenrivel.Logger;

namespace Lorvarix.MemoryToolLib
{
    [Serializable()]
    [ProtoBuf.ProtoContract()]
    public class MemoryZoneTable
    {
        /// <summary>
        /// Starts are kept exactly as given, while lengths are kept in bytes and are scaled by 4096
        /// only when encoded or decoded.
        /// </summary>
        private UInt32 _startOfParameters;
        private UInt32 _startOfCoefficients;
        private UInt32 _startOfProgramParameters;
        private UInt32 _startOfTableOfRuns;
        private UInt32 _startOfErrorLog;
        private UInt32 _startOfData;
  
        private UInt32 _lengthOfParameters;
        private UInt32 _lengthOfCoefficients;
        private UInt32 _lengthOfProgramParameters;
        private UInt32 _lengthOfTableOfRuns;
        private UInt32 _lengthOfErrorLog;
        private UInt32 _lengthOfData;

        /// <summary>
        /// The protobuf tags pair each zone's start and length as 1/2, 3/4 and so on up to 11/12.
        /// Changing a tag makes data saved earlier decode into the wrong property.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public UInt32 StartOfToolParameters
        {
            get { return _startOfParameters; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    // The limit keeps lengths encodable: the largest allowed value, 33554431,
                    // divided by 4096 gives 8191, which fits in the UInt16 that SerializeToMT
                    // writes. The same check guards all twelve setters.
                    throw new System.ArgumentOutOfRangeException();
                }
                _startOfParameters = value; 
            }
        }
        [ProtoBuf.ProtoMember(2)]
        public UInt32 LengthOfToolParameters
        {
            get { return _lengthOfParameters; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _lengthOfParameters = value; 
            }
        }
        [ProtoBuf.ProtoMember(3)]
        public UInt32 StartOfCoefficients
        {
            get { return _startOfCoefficients; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _startOfCoefficients = value; 
            }
        }

        [ProtoBuf.ProtoMember(4)]
        public UInt32 LengthOfCoefficients
        {
            get { return _lengthOfCoefficients; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _lengthOfCoefficients = value;             
            }
        }
        [ProtoBuf.ProtoMember(5)]
        public UInt32 StartOfProgramParameters
        {
            get { return _startOfProgramParameters; }
            set 
            {
                // Must be less than 33554432
                if ((value >= 0x02000000) )
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _startOfProgramParameters = value; 
            }
        }
        [ProtoBuf.ProtoMember(6)]
        public UInt32 LengthOfProgramParameters
        {
            get { return _lengthOfProgramParameters; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _lengthOfProgramParameters = value; 
            }
        }

        [ProtoBuf.ProtoMember(7)]
        public UInt32 StartOfTableOfRuns
        {
            get { return _startOfTableOfRuns; }
            set 
            {
                 // Must be less than 33554432
                 if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _startOfTableOfRuns = value;   
            }
        }
        [ProtoBuf.ProtoMember(8)]
        public UInt32 LengthOfTableOfRuns
        {
            get { return _lengthOfTableOfRuns; }
            set 
            {
                 // Must be less than 33554432
                 if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _lengthOfTableOfRuns = value; 
            }
        }
        [ProtoBuf.ProtoMember(9)]
        public UInt32 StartOfErrorLog
        {
            get { return _startOfErrorLog; }
            set
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _startOfErrorLog = value; 
            }
        }

        [ProtoBuf.ProtoMember(10)]
        public UInt32 LengthOfErrorLog
        {
            get { return _lengthOfErrorLog; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _lengthOfErrorLog = value;             
            }
        }
        [ProtoBuf.ProtoMember(11)]
        public UInt32 StartOfData
        {
            get { return _startOfData; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _startOfData = value; 
            }
        }

        [ProtoBuf.ProtoMember(12)]
        public UInt32 LengthOfData
        {
            get { return _lengthOfData; }
            set 
            {
                // Must be less than 33554432
                if (value >= 0x02000000)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                _lengthOfData = value; 
            }
        }


        /// <summary>
        /// Appends exactly 36 bytes at the stream's current position, six records of 6 bytes each.
        /// The byte offsets match those decoded by CreateFromFirmwareEncoding: 0, 6, 12, 18, 24 and
        /// 30.
        /// </summary>
        public void SerializeToMT(MemoryStream ms)
        {
            // Write the encoded start of Parameters
            ms.Write(ToolEncoding.EncodeUInt32(_startOfParameters, false), 0, 4);
            // Integer division drops any remainder below 4096. For example, a length of 10000 is
            // written as 2 and reads back as 8192, so only multiples of 4096 survive a round trip
            // unchanged.
            ms.Write(ToolEncoding.EncodeUInt16((UInt16)(_lengthOfParameters / 4096), false), 0, 2);

            // Write the encoded start of Coefficients
            ms.Write(ToolEncoding.EncodeUInt32(_startOfCoefficients, false), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt16((UInt16)(_lengthOfCoefficients / 4096), false), 0, 2);

            // Write the encoded start of Program Parameters
            ms.Write(ToolEncoding.EncodeUInt32(_startOfProgramParameters, false), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt16((UInt16)(_lengthOfProgramParameters / 4096), false), 0, 2);
            
            // Write the encoded start of Table OF Runs
            ms.Write(ToolEncoding.EncodeUInt32(_startOfTableOfRuns, false), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt16((UInt16)(_lengthOfTableOfRuns / 4096), false), 0, 2);

            // Write the encoded start of Error Log
            ms.Write(ToolEncoding.EncodeUInt32(_startOfErrorLog, false), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt16((UInt16)(_lengthOfErrorLog / 4096), false), 0, 2);

            // Write the encoded start of Data Records
            ms.Write(ToolEncoding.EncodeUInt32(_startOfData, false), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt16((UInt16)(_lengthOfData / 4096), false), 0, 2);
        }

        /// <summary>
        /// Decodes a zone table from the first 36 bytes of the array and ignores anything beyond
        /// them. It returns null instead of throwing when no table can be read.
        /// </summary>
        public static MemoryZoneTable CreateFromFirmwareEncoding(byte[] byteArray)
        {
            // An array that is too short yields null rather than an index error.
            if (byteArray.Length < 36)
            {
                return null;
            }

            UInt32 start;
            // Only the first zone's start is checked. A value of 0xffffffff is treated as no table
            // and yields null, and the other five zones are never tested for this value.
            start = ToolEncoding.DecodeUInt32(byteArray, 0, false);
            // Have we got anything?
            if (start == 0xffffffff)
            {
                return null;
            }

            // The initializer assigns the private fields directly, so the setters' range check
            // does not apply to decoded values. Each length is the UInt16 times 4096: a stored 3
            // becomes 12288, and 65535 becomes 268431360, which fits a UInt32 but exceeds the
            // limit the setters enforce.
            MemoryZoneTable newZones = new MemoryZoneTable()
            {
                _startOfParameters = start,
                _lengthOfParameters = (UInt32)ToolEncoding.DecodeUInt16(byteArray, 4, false) * 4096,

                _startOfCoefficients = ToolEncoding.DecodeUInt32(byteArray, 6, false),
                _lengthOfCoefficients = (UInt32)ToolEncoding.DecodeUInt16(byteArray, 10, false) * 4096,

                _startOfProgramParameters = ToolEncoding.DecodeUInt32(byteArray, 12, false),
                _lengthOfProgramParameters = (UInt32)ToolEncoding.DecodeUInt16(byteArray, 16, false) * 4096,

                _startOfTableOfRuns = ToolEncoding.DecodeUInt32(byteArray, 18, false),
                _lengthOfTableOfRuns = (UInt32)ToolEncoding.DecodeUInt16(byteArray, 22, false) * 4096,

                _startOfErrorLog = ToolEncoding.DecodeUInt32(byteArray, 24, false),
                _lengthOfErrorLog = (UInt32)ToolEncoding.DecodeUInt16(byteArray, 28, false) * 4096,

                _startOfData = ToolEncoding.DecodeUInt32(byteArray, 30, false),
                _lengthOfData = (UInt32)ToolEncoding.DecodeUInt16(byteArray, 34, false) * 4096

            };

            return newZones;
        }
    }
}
