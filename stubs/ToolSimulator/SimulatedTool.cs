// Stand-in for the memory tool (the downhole pressure/temperature gauge, a device). It is no model of the real
// firmware: it keeps a flash image and a status, answers the requests that ToolMessage writes, and while recording
// makes samples for the programmed steps from its clock. The flash layout and command meanings are the ones
// MemoryTool uses (zone table at 0, zones 1..6, run times in seconds from the job's first SR=0X01).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lorvarix.MemoryToolLib;
using Lorvarix.MemoryToolLib.Utils;

namespace ToolSimulator
{
    public class SimulatedTool
    {
        private const uint Block = 0x1000;
        private const uint DataLength = 0x100000;
        private const int HobbsOffset = 64;
        private const int BatteryTableOffset = 0x240;

        // The sensor: counts = offset + value * scale, which the factory calibration turns back into psi and degC.
        private const int PressureOffset = 1000000;
        private const int PressureScale = 500;
        private const int TemperatureOffset = 2000000;
        private const int TemperatureScale = 1000;

        private readonly object _lock = new object();
        private readonly byte[] _flash = new byte[6 * Block + DataLength];
        private readonly List<byte> _request = new List<byte>();
        private readonly Queue<byte> _reply = new Queue<byte>();
        private readonly Stopwatch _realClock = Stopwatch.StartNew();
        private double _lastReal;
        private double _toolSeconds;
        private uint _pointer;
        private bool _binary;
        private bool _inBootLoader;

        // Recording: step and run times are tool seconds from _jobStart, the job's first SR=0X01.
        private bool _recording;
        private double _jobStart;
        private MemoryZoneTable _zones;
        private List<ProgramStep> _steps;
        private int _stepIndex;
        private bool _stepBegun;
        private double _stepStart;
        private uint _scan;
        private uint _runSlot;
        private uint _runStart;
        private uint _writeAddress;

        /// <summary>Tool seconds per real second (1 = real time); raise it to make recordings fast.</summary>
        public double TimeScale { get; set; }

        /// <summary>While set, the tool reads requests and answers nothing.</summary>
        public bool Unresponsive { get; set; }

        /// <summary>The next this-many PA read replies carry a wrong CRC16.</summary>
        public int CorruptCrcCount { get; set; }

        /// <summary>A factory-fresh tool: zone table, identity, empty Hobbs meter, one battery, calibration.</summary>
        public SimulatedTool(string serialNumber, string partNumber)
        {
            TimeScale = 1;
            Array.Fill(_flash, (byte)0xFF);
            MemoryZoneTable zones = new MemoryZoneTable()
            {
                StartOfToolParameters = Block, LengthOfToolParameters = Block,
                StartOfCoefficients = 2 * Block, LengthOfCoefficients = Block,
                StartOfProgramParameters = 3 * Block, LengthOfProgramParameters = Block,
                StartOfTableOfRuns = 4 * Block, LengthOfTableOfRuns = Block,
                StartOfErrorLog = 5 * Block, LengthOfErrorLog = Block,
                StartOfData = 6 * Block, LengthOfData = DataLength
            };
            MemoryStream ms = new MemoryStream();
            zones.SerializeToMT(ms);
            Store(0, ms.ToArray());

            Store(Block, Ascii(serialNumber, 16, '\0'));
            Store(Block + 16, Ascii(partNumber, 16, '\0'));
            MemoryToolHobbsMeter hobbs = new MemoryToolHobbsMeter();
            foreach (int bucket in MemoryToolHobbsMeter.DefaultTemperatureBuckets())
            {
                hobbs.TimesAtTemperature[bucket] = TimeSpan.Zero;
            }
            ms = new MemoryStream();
            hobbs.SerializeToMT(ms);
            Store(Block + HobbsOffset, ms.ToArray());

            // One smart battery in slot 0 of the battery table (Battery.cs layout): SN, first used, made, PN.
            uint made = (uint)(new DateTime(2024, 1, 15, 0, 0, 0, DateTimeKind.Utc) - MemoryTool.TimeZeroReference).TotalSeconds;
            string batterySerial = "BT" + new string(serialNumber.Where(char.IsDigit).ToArray()).PadLeft(7, '0');
            Store(Block + BatteryTableOffset, Join(Ascii(batterySerial, 16, '\0'), ToolEncoding.EncodeUInt32(made + 86400),
                ToolEncoding.EncodeUInt32(made), Ascii("D22457-150", 14, '\0')));

            ms = new MemoryStream();
            CalibrationFile.SerializeToMT(FactoryCalibration(serialNumber, partNumber), ms);
            Store(2 * Block, ms.ToArray());
        }

        /// <summary>Writes an entry into the first free slot of the error log, as the firmware does when something fails.</summary>
        public void LogError(MemoryToolErrorCode code)
        {
            lock (_lock)
            {
                MemoryZoneTable zones = ReadZoneTable();
                for (uint a = zones.StartOfErrorLog; a + 16 <= zones.StartOfErrorLog + zones.LengthOfErrorLog; a += 16)
                {
                    if (_flash[a] == 0xFF)
                    {
                        double now = Now();
                        Store(a, Join(new byte[] { (byte)code }, ToolEncoding.EncodeUInt32((uint)now),
                            ToolEncoding.EncodeUInt24(PressureCounts(now)), ToolEncoding.EncodeUInt24(TemperatureCounts(now)), new byte[5]));
                        return;
                    }
                }
            }
        }

        /// <summary>Bytes the host wrote. A request ends at ';'; its reply is queued at once.</summary>
        public void Receive(byte[] buffer, int count)
        {
            lock (_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    byte b = buffer[i];
                    if (_request.Count == 0 && b == '*')
                    {
                        if (Answering)
                        {
                            _reply.Enqueue((byte)'q');
                        }
                    }
                    else if (b == '#' || _request.Count > 0)
                    {
                        if (b == '#')
                        {
                            _request.Clear();
                        }
                        _request.Add(b);
                        if (b == ';')
                        {
                            string request = Encoding.ASCII.GetString(_request.ToArray());
                            _request.Clear();
                            Execute(request);
                        }
                    }
                }
            }
        }

        /// <summary>Moves up to count queued reply bytes into buffer at offset; returns how many.</summary>
        public int Take(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                int n = 0;
                while (n < count && _reply.Count > 0)
                {
                    buffer[offset + n++] = _reply.Dequeue();
                }
                return n;
            }
        }

        private bool Answering
        {
            get { return !Unresponsive && !_inBootLoader; }
        }

        /// <summary>One request, "#TT[=arg][?];".</summary>
        private void Execute(string request)
        {
            Advance(Now());
            if (!Answering)
            {
                return;
            }
            string body = request.Substring(1, request.Length - 2);
            bool read = body.EndsWith("?");
            body = body.TrimEnd('?');
            string arg = body.Length > 3 && body[2] == '=' ? body.Substring(3) : string.Empty;
            arg = arg.StartsWith("0X") ? arg.Substring(2) : arg;
            MessageType type;
            if (body.Length < 2 || !Enum.TryParse(body.Substring(0, 2), out type))
            {
                Reply("ER", "0X01");
                return;
            }
            string name = type.ToString();

            switch (type)
            {
                case MessageType.FW:
                    Reply(name, "010600");
                    break;
                case MessageType.HW:
                    Reply(name, "0X20");                  // Quartz (low nibble 0), generation 2
                    break;
                case MessageType.ST:
                    Reply(name, "0X" + (_recording ? 1 : 0).ToString("X8"));
                    break;
                case MessageType.SR:
                    if (Hex(arg) == 1)
                    {
                        StartRecording();
                    }
                    else
                    {
                        StopRecording();
                    }
                    Reply(name, "0X" + (_recording ? 1 : 0).ToString("X2"));
                    break;
                case MessageType.HO:
                    _binary = Hex(arg) != 1;
                    Reply(name, "0X" + Hex(arg).ToString("X2"));
                    break;
                case MessageType.PX:
                    _pointer = Hex(arg);
                    Reply(name, "1");
                    break;
                case MessageType.PA:
                    if (read)
                    {
                        ReplyBlock();
                        break;
                    }
                    byte[] bytes = new byte[arg.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = byte.Parse(arg.Substring(2 * i, 2), NumberStyles.HexNumber);
                    }
                    Store(_pointer, bytes);
                    _pointer += (uint)bytes.Length;
                    Reply(name, "1");
                    break;
                case MessageType.CR:
                    uint start = Hex(arg.Substring(0, 8));
                    Reply(name, "0X" + Crc32(Load(start, (int)(Hex(arg.Substring(8)) - start + 1))).ToString("X8"));
                    break;
                case MessageType.PT:
                    Reply(name, "0X" + PressureCounts(Now()).ToString("X6") + TemperatureCounts(Now()).ToString("X6"));
                    break;
                case MessageType.ED:
                case MessageType erase when erase >= MessageType.E1 && erase <= MessageType.E6:
                    EraseZone(type == MessageType.ED ? 6 : type - MessageType.E0);
                    Reply(name, "1");
                    break;
                case MessageType.BL:
                    _inBootLoader = true;                 // the bootloader does not speak this protocol
                    break;
                default:
                    Reply("ER", "0X01");
                    break;
            }
        }

        private void Reply(string type, string payload)
        {
            Enqueue(Encoding.ASCII.GetBytes(type + "=" + payload + "\r\n\0"));
        }

        /// <summary>PA?: 256 bytes at the pointer and their CRC16 (low byte first); the pointer advances.</summary>
        private void ReplyBlock()
        {
            byte[] block = Load(_pointer, 256);
            _pointer += 256;
            uint crc = CRC.crc16(0, block, 0, 256);
            if (CorruptCrcCount > 0)
            {
                CorruptCrcCount--;
                crc ^= 0x5A5A;
            }
            byte[] crcBytes = { (byte)(crc & 0xFF), (byte)((crc >> 8) & 0xFF) };
            if (_binary)
            {
                Enqueue(Join(Encoding.ASCII.GetBytes("PA="), block, crcBytes));
            }
            else
            {
                Reply("PA", "0X" + string.Concat(block.Concat(crcBytes).Select(b => b.ToString("X2"))));
            }
        }

        private void Enqueue(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                _reply.Enqueue(b);
            }
        }

        private void EraseZone(int zone)
        {
            MemoryZoneTable z = ReadZoneTable();
            uint[] starts = { z.StartOfToolParameters, z.StartOfCoefficients, z.StartOfProgramParameters, z.StartOfTableOfRuns, z.StartOfErrorLog, z.StartOfData };
            uint[] lengths = { z.LengthOfToolParameters, z.LengthOfCoefficients, z.LengthOfProgramParameters, z.LengthOfTableOfRuns, z.LengthOfErrorLog, z.LengthOfData };
            Store(starts[zone - 1], Enumerable.Repeat((byte)0xFF, (int)lengths[zone - 1]).ToArray());
        }

        /// <summary>SR=0X01: runs the steps of the program zone, appending run records to the table of runs.</summary>
        private void StartRecording()
        {
            if (_recording)
            {
                return;
            }
            _zones = ReadZoneTable();
            byte[] program = Load(_zones.StartOfProgramParameters, (int)_zones.LengthOfProgramParameters);
            _steps = new List<ProgramStep>();
            for (ProgramStep step; _steps.Count < MemoryToolProgram.MaxStepCount &&
                (step = ProgramStep.CreateFromFirmwareEncoding(program, (_steps.Count + 1) * ProgramStep.PROG_STEP_FLASH_SIZE)) != null;)
            {
                _steps.Add(step);
            }
            if (_steps.Count == 0)
            {
                return;
            }

            // New runs follow those already in the table; their data follows the data already written.
            _runSlot = 0;
            _writeAddress = _zones.StartOfData;
            while (RunAddress(_runSlot) < RunTableEnd && _flash[RunAddress(_runSlot)] != 0xFF)
            {
                uint stop = ToolEncoding.DecodeUInt32(_flash, (int)RunAddress(_runSlot) + 9);
                _writeAddress = stop != 0xFFFFFFFF ? Math.Max(_writeAddress, stop + 1) : _writeAddress;
                _runSlot++;
            }
            if (_runSlot == 0)
            {
                _jobStart = Now();
            }
            _recording = true;
            _stepIndex = 0;
            _stepBegun = false;
            _stepStart = Now() - _jobStart;
        }

        /// <summary>SR=0X00: the run of the current step ends as stopped.</summary>
        private void StopRecording()
        {
            if (_recording && _stepBegun)
            {
                CloseRun(Now() - _jobStart, false, true);
            }
            _recording = false;
        }

        /// <summary>Takes every scan that is due by tool time now, and begins and ends steps on the way.</summary>
        private void Advance(double now)
        {
            double t = now - _jobStart;
            while (_recording)
            {
                if (_stepIndex >= _steps.Count)
                {
                    _recording = false;
                    return;
                }
                ProgramStep step = _steps[_stepIndex];
                if (!_stepBegun)
                {
                    // A step begins its start delay after the previous one ended; its run record's start half is written.
                    double begin = _stepStart + step.StartDelay.TotalSeconds;
                    if (t < begin)
                    {
                        return;
                    }
                    if (RunAddress(_runSlot) + RunRecord.RUN_REC_FLASH_SIZE > RunTableEnd)
                    {
                        _recording = false;
                        return;
                    }
                    _stepBegun = true;
                    _stepStart = begin;
                    _scan = 0;
                    _runStart = _writeAddress;
                    Store(RunAddress(_runSlot), Join(new byte[] { (byte)(_stepIndex + 1) }, ToolEncoding.EncodeUInt32(_runStart), ToolEncoding.EncodeUInt32((uint)begin)));
                }

                double rate = Math.Max(step.ScanRate.TotalSeconds, 0.1);
                double duration = step.Duration.TotalSeconds;
                for (; _scan * rate < duration && _stepStart + _scan * rate <= t; _scan++)
                {
                    if (!TakeScan(step, _jobStart + _stepStart + _scan * rate))
                    {
                        // The data zone is full: the job ends with this run.
                        CloseRun(_stepStart + _scan * rate, true, false);
                        _recording = false;
                        return;
                    }
                }
                if (t < _stepStart + duration)
                {
                    return;
                }
                CloseRun(_stepStart + duration, true, false);
                _stepStart += duration;
                _stepIndex++;
            }
        }

        /// <summary>One scan: P counts, then T counts on the scans that carry T (the step's P:T ratio).</summary>
        private bool TakeScan(ProgramStep step, double when)
        {
            bool withT = _scan % Math.Max(1, (int)step.PressureTemperatureRatio >> 4) == 0;
            byte[] scan = withT ? Join(ToolEncoding.EncodeUInt24(PressureCounts(when)), ToolEncoding.EncodeUInt24(TemperatureCounts(when)))
                                : ToolEncoding.EncodeUInt24(PressureCounts(when));
            if (_writeAddress + scan.Length > _zones.StartOfData + _zones.LengthOfData)
            {
                return false;
            }
            Store(_writeAddress, scan);
            _writeAddress += (uint)scan.Length;
            return true;
        }

        /// <summary>Writes the stop half of the current run record. Flag bits are active-low for done (bit 0) and
        /// stopped (bit 2), active-high for interrupted (bit 1, never set here). Battery: slot 0 if it holds one.</summary>
        private void CloseRun(double stopTime, bool done, bool stopped)
        {
            byte flag = (byte)(0xFD & (done ? 0xFE : 0xFF) & (stopped ? 0xFB : 0xFF));
            byte battery = (byte)(_flash[_zones.StartOfToolParameters + BatteryTableOffset] == 0xFF ? 0xFF : 0);
            Store(RunAddress(_runSlot) + 9, Join(ToolEncoding.EncodeUInt32(_writeAddress - 1), ToolEncoding.EncodeUInt32((uint)stopTime),
                ToolEncoding.EncodeUInt24(_scan), ToolEncoding.EncodeUInt24(0),
                ToolEncoding.EncodeUInt32(Crc32(Load(_runStart, (int)(_writeAddress - _runStart)))), new byte[] { flag, battery }));
            _runSlot++;
            _stepBegun = false;
        }

        private uint RunAddress(uint slot)
        {
            return _zones.StartOfTableOfRuns + slot * RunRecord.RUN_REC_FLASH_SIZE;
        }

        private uint RunTableEnd
        {
            get { return _zones.StartOfTableOfRuns + _zones.LengthOfTableOfRuns; }
        }

        /// <summary>Tool seconds since power-up, running TimeScale times faster than real time.</summary>
        private double Now()
        {
            double real = _realClock.Elapsed.TotalSeconds;
            _toolSeconds += (real - _lastReal) * TimeScale;
            _lastReal = real;
            return _toolSeconds;
        }

        // A gauge run into a well: pressure and temperature rise towards the bottom-hole values, with a small ripple.
        private static uint PressureCounts(double seconds)
        {
            double psi = 14.7 + 3000 * (1 - Math.Exp(-seconds / 300)) + 5 * Math.Sin(seconds / 7);
            return (uint)Math.Round(PressureOffset + psi * PressureScale);
        }

        private static uint TemperatureCounts(double seconds)
        {
            double degC = 25 + 60 * (1 - Math.Exp(-seconds / 400)) + 0.2 * Math.Sin(seconds / 11);
            return (uint)Math.Round(TemperatureOffset + degC * TemperatureScale);
        }

        private static CalibrationFile FactoryCalibration(string serialNumber, string partNumber)
        {
            return new CalibrationFile()
            {
                FileType = new byte[] { 0x03, 0x01 },
                FileVersion = new byte[] { 0x00, 0x38 },
                SerialNumber = Encoding.ASCII.GetString(Ascii(serialNumber, 10, ' ')),
                PartNumber = Encoding.ASCII.GetString(Ascii(partNumber, 20, ' ')),
                CalibrationNumber = new byte[] { 0x00, 0x00, 0x01 },
                CalibrationDate = new byte[] { 0x20, 0x24, 0x01, 0x15 },
                MinPressure = 0, MaxPressure = 20000, MinTemperature = -20, MaxTemperature = 177,
                Xp0 = PressureOffset, Xt0 = TemperatureOffset,
                CalibrationData = new CalibrationCoefficients[] { LinearFit(1, 0), LinearFit(0, 1) },
                Reserved = new byte[5],
                EndOfFile = Encoding.ASCII.GetBytes("EOF")
            };
        }

        /// <summary>value = normalised P (orders 1,0) or normalised T (orders 0,1): coefficient 1 is 1, coefficient 0 is 0.</summary>
        private static CalibrationCoefficients LinearFit(byte pressureOrder, byte temperatureOrder)
        {
            CalibrationCoefficients cc = new CalibrationCoefficients()
            {
                CalibrationType = CalibrationType.POLYNOMIAL,
                MaxError = 0.02,
                PressureFitOrder = pressureOrder, TemperatureFitOrder = temperatureOrder,
                PressureScaleFactor = PressureScale, PressureOffset = PressureOffset,
                TemperatureScaleFactor = TemperatureScale, TemperatureOffset = TemperatureOffset,
                Span = 1, Zero = 0, AlternateSpan = 1, AlternateZero = 0,
                Coefficients = new int[46]
            };
            cc.Coefficients[1] = 1;
            return cc;
        }

        private MemoryZoneTable ReadZoneTable()
        {
            return MemoryZoneTable.CreateFromFirmwareEncoding(Load(0, 36));
        }

        /// <summary>Flash bytes; past the end of the image they read as erased.</summary>
        private byte[] Load(uint address, int length)
        {
            byte[] bytes = new byte[Math.Max(length, 0)];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (long)address + i < _flash.Length ? _flash[address + i] : (byte)0xFF;
            }
            return bytes;
        }

        private void Store(uint address, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length && (long)address + i < _flash.Length; i++)
            {
                _flash[address + i] = bytes[i];
            }
        }

        private static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }

        private static byte[] Ascii(string text, int length, char pad)
        {
            return Encoding.ASCII.GetBytes((text ?? string.Empty).PadRight(length, pad).Substring(0, length));
        }

        private static uint Hex(string text)
        {
            return text.Length == 0 ? 0 : uint.Parse(text, NumberStyles.HexNumber);
        }

        /// <summary>CRC-32 (IEEE 802.3, reflected 0xEDB88320): the CR reply and the run records' CRC field.</summary>
        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
