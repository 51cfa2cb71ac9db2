using System;
using System.Linq;
using System.IO;
using Lorvarix.SmartBattery;
using Lorvarix.MemoryToolLib.Utils;
using Lorvarix.MemoryToolLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// The ProgramStep class represents a single step within a Program which can be downloaded to a Tool.
/// </summary>
namespace Lorvarix.MemoryToolLib
{
    [Serializable()]
    [ProtoBuf.ProtoContract()]
    public class ProgramStep : ObservableProperties
    {

        [JsonConverter(typeof(StringEnumConverter))]
        public enum PressureStartModeType
        {
            None,               // This Step does not use Pressure Triggering (i.e. - Start/Stop are immediate)
            Trigger,            // Pressure Triggering is enabled (i.e. - Step is delayed based on Pressure Threshold)
            Threshold
                // Where Pressure Threshold is an absolute pressure (i.e. - Step is terminated based on PressureStop)
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum PressureTemperatureRatioType
        {
            /// <summary>
            /// Both and Ratio_1to1 are separate values, 0x00 and 0x11, and each survives a round
            /// trip through flash unchanged.
            /// </summary>
            Both = 0x00,             // Record both at ratio of 1:1
            Ratio_1to1 = 0x11,
            Ratio_2to1 = 0x21,
            Ratio_3to1 = 0x31,
            Ratio_4to1 = 0x41,
            Ratio_5to1 = 0x51,
            Ratio_6to1 = 0x61,
            Ratio_7to1 = 0x71,       // Record both at ratio of 7:1
            Ratio_8to1 = 0x81,
            Ratio_9to1 = 0x91,
            Ratio_10to1 = 0xA1,
            Ratio_11to1 = 0xB1,
            Ratio_12to1 = 0xC1,
            Ratio_13to1 = 0xD1,
            Ratio_14to1 = 0xE1,
            Ratio_15to1 = 0xF1,      // Record both at ratio of 15:1
        }

        private TimeSpan _scanRate;
        private TimeSpan _startDelay;
        private TimeSpan _duration;
        private PressureStartModeType _pressureStartMode;
        private Double _pressureThreshold;
        private Double _pressureStop;
        private Double _temperatureThreshold;
        private PressureTemperatureRatioType _pressureTemperatureRatio;
        private Int32 _stepNumber;
        private bool _IsDurationValid;

        // These offset definitions are from the Program Step flash data definition (byte offsets)
        public const int PROG_STEP_FLASH_SIZE = 32;
        private const int PROG_STEP_OFFSET_SCAN_RATE = 0;
        private const int PROG_STEP_OFFSET_START_DELAY = 3;
        private const int PROG_STEP_OFFSET_MODE = 6;
        private const int PROG_STEP_OFFSET_P_THRESHOLD = 7;
        private const int PROG_STEP_OFFSET_T_THRESHOLD = 10;
        private const int PROG_STEP_OFFSET_DURATION = 13;
        private const int PROG_STEP_OFFSET_PT_RATIO = 17;
        private const int PROG_STEP_OFFSET_P_STOP = 18;
        private const int PROG_STEP_OFFSET_RESERVED = 21;
        /// <summary>
        /// This Scan Rate to use during this Program Step
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(1)]
        public TimeSpan ScanRate
        {
            get
            {
                return _scanRate;
            }
            set
            {
                SetValue<TimeSpan>(ref _scanRate, value, "ScanRate");
            }
        }
        /// <summary>
        /// How long to delay before beginning this Program Step (from the start of the
        /// previous Program (Step or Trigger)
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(2)]
        public TimeSpan StartDelay
        {
            get
            {
                return _startDelay;
            }
            set
            {
                SetValue<TimeSpan>(ref _startDelay, value, "StartDelay");
            }
        }
        /// <summary>
        /// How long this Program Step should last
        /// </summary>
        [JsonProperty(PropertyName = "StepDuration")]
        [ProtoBuf.ProtoMember(3)]
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                SetValue<TimeSpan>(ref _duration, value, "Duration");
                // IsDurationValid is refreshed only through this setter. Assigning _duration
                // directly leaves the flag stale.
                this.IsDurationValid = MemoryTool.isValidDuration(_duration);
            }
        }
        /// <summary>
        /// How should (or shouldn't) pressure be used to affect this Program Step's start or termination.
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(4)]
        public PressureStartModeType PressureStartMode
        {
            get
            {
                return _pressureStartMode;
            }
            set
            {
                SetValue<PressureStartModeType>(ref _pressureStartMode, value, "PressureStartMode");
            }
        }
        /// <summary>
        /// The pressure required to implement whatever the PressureStartMode is configured to.
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(5)]
        public Double PressureThreshold
        {
            get
            {
                return _pressureThreshold;
            }
            set
            {
                SetValue<Double>(ref _pressureThreshold, value, "PressureThreshold");
            }
        }
        /// <summary>
        /// The valued used to stop sampling when the PressureStartMode is Pressure Trigger.
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(8)]
        public Double PressureStop
        {
            get
            {
                return _pressureStop;
            }
            set
            {
                SetValue<Double>(ref _pressureStop, value, "PressureStop");
            }
        }
        /// <summary>
        /// Sets the Temperature Threshold at which the new Program Step will begin.
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(6)]
        public Double TemperatureThreshold
        {
            get
            {
                return _temperatureThreshold;
            }
            set
            {
                SetValue<Double>(ref _temperatureThreshold, value, "TemperatureThreshold");
            }
        }
        /// <summary>
        /// Sets the ratio between sampled pressure and temperature data during execution of this Program Step.
        /// </summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(7)]
        public PressureTemperatureRatioType PressureTemperatureRatio
        {
            get
            {
                return _pressureTemperatureRatio;
            }
            set
            {
                SetValue<PressureTemperatureRatioType>(ref _pressureTemperatureRatio, value, "PressureTemperatureRatio");
            }
        }
        /// <summary>
        /// Denotes where this step falls within order of steps in a Downloaded Program
        /// </summary>
        [JsonIgnore]
        public Int32 StepNumber
        {
            get
            {
                return _stepNumber;
            }
            set
            {
                SetValue<Int32>(ref _stepNumber, value, "StepNumber");
            }
        }
        /// <summary>
        /// Denotes whether this represents a valid uploadable step
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Only scan rate, start delay and duration are checked; thresholds, mode and ratio
                // play no part.
                if (MemoryTool.isValidScanRate(this._scanRate) &&
                    MemoryTool.isValidStartDelay(this._startDelay) &&
                    MemoryTool.isValidDuration(this._duration))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Denotes whether the _duration is valid or not, which is used for utilities serialization
        /// </summary>
        [JsonIgnore]
        public bool IsDurationValid
        {
            get
            {
                return _IsDurationValid;
            }
            // The setter is private so the flag can only follow Duration.
            private set
            {
                SetValue<bool>(ref _IsDurationValid, value, "IsDurationValid");
            }
        }
        /// <summary>
        /// This function writes a binary encoded version of this Program Step to a caller-supplied MemoryStream (ms)
        /// </summary>
        public void SerializeToMT(MemoryStream ms)
        {         
            // Fourteen 0xFF bytes pad the record out to 32 bytes. Up to 14 are written here, more
            // than the 11 reserved bytes, because the stop-pressure field at 18 is padded when it
            // is not used.
            byte[] reservedBytes = {0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff};

            // Write the encoded scan rate using 100 ms resolution
            ms.Write(ToolEncoding.EncodeUInt24((UInt32)Math.Round(_scanRate.TotalSeconds*10), false), 0, 3);

            // Write the encoded start delay to the buffer in SECONDS
            ms.Write(ToolEncoding.EncodeUInt24((UInt32)Math.Round(_startDelay.TotalSeconds), false), 0, 3);

            // Write the PressureStartMode
            byte pressureStartModeByte;
            // Unknown enum values are written as 0, the same as None.
            switch (_pressureStartMode)
            {
                case PressureStartModeType.None:
                    {
                        pressureStartModeByte = 0;
                        break;
                    }
                case PressureStartModeType.Trigger:
                    {
                        pressureStartModeByte = 1;
                        break;
                    }
                case PressureStartModeType.Threshold:
                    {
                        pressureStartModeByte = 2;
                        break;
                    }
                default:
                    {
                        pressureStartModeByte = 0;
                        break;
                    }
            }
            ms.WriteByte(pressureStartModeByte);

            // Write the encoded pressure threshold value
            ms.Write(ToolEncoding.EncodeInt24((Int32)this._pressureThreshold, false), 0, 3);

            // Write the temperature threshold
            ms.Write(ToolEncoding.EncodeInt24((Int32)this._temperatureThreshold, false), 0, 3);

            // Duration is rounded to whole seconds and stored in 4 bytes at offset 13.
            ms.Write(ToolEncoding.EncodeUInt32((UInt32)Math.Round(_duration.TotalSeconds), false), 0, 4);

            // The enum's numeric value is the byte written to flash; for example Ratio_3to1 is
            // stored as 0x31.
            ms.WriteByte((byte)this._pressureTemperatureRatio);

            // The stop pressure is written only in Threshold mode; otherwise bytes 18 to 20 stay
            // 0xFF. In both cases the record comes to 32 bytes.
            if (_pressureStartMode == PressureStartModeType.Threshold)
            {
                ms.Write(ToolEncoding.EncodeInt24((Int32)this._pressureStop, false), 0, 3);
                ms.Write(reservedBytes, 0, 11);
            }
            else
            {
                ms.Write(reservedBytes, 0, 14);
            }
        }
        /// <summary>
        /// This function is meant to parse a part of the data flash memory map that defines a program step.  It
        /// is typically used when reading programs from the tool.
        /// </summary>
        static public ProgramStep CreateFromFirmwareEncoding(byte[] byteArray, int offset = 0)
        {
            if ((byteArray.Length - offset) < PROG_STEP_FLASH_SIZE)
            {
                return null;
            }

            // Check to make sure we have something..
            {
                bool isEmptyStep = true;
                for (int byteCounter = 0; byteCounter < PROG_STEP_FLASH_SIZE; byteCounter++)
                {
                    if (byteArray[offset + byteCounter] != 0xFF)
                    {
                        isEmptyStep = false;
                        break;
                    }
                }

                if (isEmptyStep == true)
                {
                    return null;
                }
            }

            // Values are set through the properties so that IsDurationValid is recomputed from the
            // decoded duration.
            ProgramStep newStep = new ProgramStep();
            UInt32 fieldValue;

            // Grab the scan rate and start delay (not sure if we care)
            fieldValue = ToolEncoding.DecodeUInt24(byteArray, offset + PROG_STEP_OFFSET_SCAN_RATE, false);
            // Tenths of a second are converted back to milliseconds; 25 gives 2500 ms.
            newStep.ScanRate = TimeSpan.FromMilliseconds((double)(fieldValue*100));

            fieldValue = ToolEncoding.DecodeUInt24(byteArray, offset + PROG_STEP_OFFSET_START_DELAY, false);
            newStep.StartDelay = TimeSpan.FromSeconds((double)fieldValue);

            fieldValue = ToolEncoding.DecodeUInt32(byteArray, offset + PROG_STEP_OFFSET_DURATION, false);
            newStep.Duration = TimeSpan.FromSeconds((double)fieldValue);

            newStep.PressureThreshold = ToolEncoding.DecodeInt24(byteArray, offset + PROG_STEP_OFFSET_P_THRESHOLD, false);
            
            newStep.TemperatureThreshold = ToolEncoding.DecodeInt24(byteArray, offset + PROG_STEP_OFFSET_T_THRESHOLD, false);

            // Unrecognised mode bytes fall back to None. PressureStop is read only for mode 2,
            // matching how SerializeToMT writes it.
            fieldValue = byteArray[offset + PROG_STEP_OFFSET_MODE];
            switch (fieldValue)
            {
                case 0:
                    {
                        newStep.PressureStartMode = PressureStartModeType.None;
                        break;
                    }
                case 1:
                    {
                        newStep.PressureStartMode = PressureStartModeType.Trigger;
                        break;
                    }
                case 2:
                    {
                        newStep.PressureStartMode = PressureStartModeType.Threshold;
                        newStep.PressureStop = ToolEncoding.DecodeInt24(byteArray, offset + PROG_STEP_OFFSET_P_STOP, false);
                        break;
                    }
                default:
                    {
                        newStep.PressureStartMode = PressureStartModeType.None;
                        break;
                    }
            }
            
            fieldValue = byteArray[offset + PROG_STEP_OFFSET_PT_RATIO];
            // Unrecognised ratio bytes fall back to Both.
            switch (fieldValue)
            {
                case 0x00:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Both;
                        break;
                    }
                case 0x11:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_1to1;
                        break;
                    }
                case 0x21:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_2to1;
                        break;
                    }
                case 0x31:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_3to1;
                        break;
                    }
                case 0x41:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_4to1;
                        break;
                    }
                case 0x51:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_5to1;
                        break;
                    }
                case 0x61:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_6to1;
                        break;
                    }
                case 0x71:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_7to1;
                        break;
                    }
                case 0x81:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_8to1;
                        break;
                    }
                case 0x91:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_9to1;
                        break;
                    }
                case 0xA1:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_10to1;
                        break;
                    }
                case 0xB1:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_11to1;
                        break;
                    }
                case 0xC1:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_12to1;
                        break;
                    }
                case 0xD1:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_13to1;
                        break;
                    }
                case 0xE1:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_14to1;
                        break;
                    }
                case 0xF1:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Ratio_15to1;
                        break;
                    }
                default:
                    {
                        newStep.PressureTemperatureRatio = PressureTemperatureRatioType.Both;
                        break;
                    }
            }

            return newStep;

        }

        public ProgramStep()
        {
            // ForcePropertyChange is raised only while the constructor sets the initial values,
            // and lowered again at the end.
            ForcePropertyChange = true;
            _scanRate = MemoryTool.MinScanRate;
            _duration = TimeSpan.FromSeconds(0);
            this.IsDurationValid = false;
			_pressureStartMode = PressureStartModeType.None;
            _pressureTemperatureRatio = PressureTemperatureRatioType.Both;
            StepNumber = 0;
            ForcePropertyChange = false;
        }

        /// <summary>
        /// A copy constructor. It assigns the fields directly, so the copy's IsDurationValid is
        /// worked out again from the copied duration.
        /// </summary>
        public ProgramStep(ProgramStep other)
        {
            ForcePropertyChange = true;
            this._stepNumber = other.StepNumber;
            this._scanRate = other.ScanRate;
            this._startDelay = other.StartDelay;
            this._duration = other.Duration;
            this.IsDurationValid = MemoryTool.isValidDuration(_duration);
            this._pressureStartMode = other.PressureStartMode;
            this._pressureThreshold = other.PressureThreshold;
            this._pressureStop = other.PressureStop;
            this._pressureTemperatureRatio = other.PressureTemperatureRatio;
            this._temperatureThreshold = other.TemperatureThreshold;
            ForcePropertyChange = false;
        }
    }
}
