/*
 * Drives one connected memory tool over its ToolConnection. CreateFromConnectedTool asks for
 * firmware, hardware and status, reads the zone table and the identity fields, and returns a ready
 * session or null. ReadDetailedStatus reads the zone table and the five zones it locates, then
 * decodes them into identity, Hobbs meter, batteries, calibration, program steps and run records.
 * Write operations erase a zone, write it and replace the cached copy in RawMemoryZones.
 * TransferSampleData reads each run's flash data, turns counts into calibrated samples, events and
 * battery jobs, and then writes the updated Hobbs meter back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lorvarix.MemoryToolLib.Utils;
using Lorvarix.SmartBattery.Model;
using ProtoBuf;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// The session with one connected memory tool. Every operation runs through the tool's
    /// ToolConnection and the flash decoders and encoders of this library; a failed exchange closes the
    /// connection (IsConnected turns false) and is traced, so callers that do not await see no exception.
    /// </summary>
    public class MemoryTool : ObservableProperties
    {
        /// <summary>
        /// Decoded from the low nibble of the HW reply's first parameter: 0 is Quartz and 1 is
        /// Piezo by declaration order, and any other nibble still casts to an unnamed value.
        /// </summary>
        public enum MemoryToolType
        {
            Quartz,
            Piezo
        }

        /// <summary>
        /// Firmware version from the FW reply (MMmmpp).
        /// </summary>
        [ProtoContract]
        public class ToolVersion
        {
            /// <summary>
            /// The protobuf field numbers 1 to 3 are the serialized keys, so renumbering them would
            /// break data already serialized with this contract.
            /// </summary>
            [ProtoMember(1)]
            public uint Major { get; set; }
            [ProtoMember(2)]
            public uint Minor { get; set; }
            [ProtoMember(3)]
            public uint Patch { get; set; }

            /// <summary>
            /// Unpadded form: Major 3, Minor 2 and Patch 15 give 3.2.15.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}.{1}.{2}", Major, Minor, Patch);
            }

            /// <summary>
            /// Pads each part to at least two digits, so the same version gives 03.02.15; a part of
            /// 100 or more keeps all its digits.
            /// </summary>
            public string ToCanonicalString()
            {
                return string.Format("{0:00}.{1:00}.{2:00}", Major, Minor, Patch);
            }
        }

        /// <summary>
        /// The raw counts are passed by ref, so a handler may change the RawDataSample it gets;
        /// TransferSampleData builds a new one for each scan and does not read it back afterwards.
        /// </summary>
        public delegate void NextDataSampleHandler(object sender, DataSample sample, ref RawDataSample raw);

        #region Flash layout and command choices of the tool firmware
        /// <summary>
        /// Both creation and ReadDetailedStatus read these 36 bytes at address 0 first, because
        /// every other zone's start and length is taken from the decoded table.
        /// </summary>
        private const uint ZoneTableAddress = 0;
        private const uint ZoneTableSize = 36;
        /// <summary>
        /// Serial number at byte 0 and part number at byte 16 of the tool-parameters zone, 16 ASCII
        /// bytes each; creation reads just PartNumberOffset + IdentityFieldLength = 32 bytes to get
        /// both.
        /// </summary>
        private const int SerialNumberOffset = 0;
        private const int PartNumberOffset = 16;
        private const int IdentityFieldLength = 16;
        /// <summary>
        /// DecodeHobbsMeter and WriteHobbsMeter both place the Hobbs meter block at byte 64 of the
        /// tool-parameters zone, so the two must stay in step.
        /// </summary>
        private const int HobbsMeterOffset = 64;
        /// <summary>
        /// The battery table starts at byte 576 of the same zone: 16 slots of 38 bytes, with slot n
        /// at 576 + 38n (slot 2 at 652), ending at byte 1184.
        /// </summary>
        private const int BatteryTableOffset = 0x240;
        private const int BatteryTableSlots = 16;
        private const int BatteryRecordSize = 38;
        /// <summary>
        /// A pressure or temperature count is a 3-byte 24-bit value. A scan with both takes 6
        /// bytes, and that size is used for the capacity and transfer-time estimates even when
        /// temperatures are stored less often.
        /// </summary>
        private const int BytesPerCount = 3;
        private const int BytesPerScan = 6;
        /// <summary>
        /// Bit 0 of the ST reply means recording; SR is sent with this value to start and with 0 to
        /// stop.
        /// </summary>
        private const uint StatusRecording = 0x01;
        private const double LinkBytesPerSecond = 11520.0;   // 115200 baud, 10 bits a byte
        #endregion

        #region Statics
        /// <summary>
        /// Battery dates are decoded as seconds counted from this UTC epoch.
        /// </summary>
        public static readonly DateTime TimeZeroReference = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static readonly TimeSpan MinScanRate = TimeSpan.FromSeconds(1);
        /// <summary>
        /// 100 ms is the only rate accepted below MinScanRate; see isValidScanRate.
        /// </summary>
        public static readonly TimeSpan MSecScanRate = TimeSpan.FromMilliseconds(100);
        public static readonly TimeSpan MinStartDelay = TimeSpan.Zero;
        /// <summary>
        /// The last step always gets it: it records until the memory is full.
        /// </summary>
        public static readonly TimeSpan MaxDuration = TimeSpan.FromSeconds(uint.MaxValue);

        /// <summary>
        /// Scan rates are stored as a 24-bit count of tenths of a second.
        /// </summary>
        public static bool isValidScanRate(TimeSpan scanRate)
        {
            // 2.5 s gives 25 tenths and passes; 0.5 s fails, since it is neither 100 ms nor at
            // least 1 s. The upper bound is 16777215 tenths, about 19.4 days.
            return scanRate == MSecScanRate || (scanRate >= MinScanRate && Math.Round(scanRate.TotalSeconds * 10) <= 0xFFFFFF);
        }

        /// <summary>
        /// Start delays are stored as a 24-bit count of seconds.
        /// </summary>
        public static bool isValidStartDelay(TimeSpan startDelay)
        {
            // The delay is rounded to whole seconds, so 1.4 s counts as 1. The upper bound is
            // 16777215 s, about 194 days.
            return startDelay >= MinStartDelay && Math.Round(startDelay.TotalSeconds) <= 0xFFFFFF;
        }

        /// <summary>
        /// Durations are stored as a 32-bit count of seconds; zero is no duration.
        /// </summary>
        public static bool isValidDuration(TimeSpan duration)
        {
            // Rounding first means 0.4 s becomes 0 and is rejected, while 0.6 s becomes 1 and is
            // accepted.
            double seconds = Math.Round(duration.TotalSeconds);
            return seconds >= 1 && seconds <= uint.MaxValue;
        }

        /// <summary>
        /// The order is fixed: FW and HW identify the tool, ReadStatus sets IsRecording, HO 0 is
        /// sent, and then the zone table is read. Any exception is traced and null is returned, so
        /// callers must check for null. A zone table that does not decode is not an error; it only
        /// leaves serial and part number empty.
        /// </summary>
        public static async Task<MemoryTool> CreateFromConnectedTool(ToolConnection connection)
        {
            MemoryTool tool = new MemoryTool(connection);
            try
            {
                ToolMessage rsp = await connection.ExecuteCommand(new ToolMessage(MessageType.FW));
                tool.FWVersion = new ToolVersion { Major = rsp.Param1, Minor = rsp.Param2, Patch = rsp.Param3 };
                rsp = await connection.ExecuteCommand(new ToolMessage(MessageType.HW));
                // The HW reply packs the type in the low nibble and the generation in the high
                // nibble: 0x21 gives type 1 (Piezo) and "Gen 2".
                tool.ToolType = (MemoryToolType)(rsp.Param1 & 0x0F);
                tool.ToolGen = "Gen " + (rsp.Param1 >> 4);
                await tool.ReadStatus();
                await connection.ExecuteCommand(new ToolMessage(MessageType.HO, 0));

                // Only the zone table and the identity bytes are read here. The full zones come
                // later from ReadDetailedStatus, which EnsureZonesRead triggers before programming
                // or recording.
                byte[] zones = await tool.ReadFlash(ZoneTableAddress, ZoneTableSize);
                tool.ZoneTable = MemoryZoneTable.CreateFromFirmwareEncoding(zones);
                if (tool.ZoneTable != null)
                {
                    tool.ReadIdentity(await tool.ReadFlash(tool.ZoneTable.StartOfToolParameters, PartNumberOffset + IdentityFieldLength));
                }
            }
            catch (Exception ex)
            {
                Trace("CreateFromConnectedTool", ex);
                return null;
            }
            return tool;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The digits of SerialNumber parsed as a number, or 0 when there are none or they do not
        /// fit a long; see ReadIdentity.
        /// </summary>
        public long ID { get; private set; }
        public ToolConnection Connection { get; private set; }
        public string SerialNumber { get; private set; }
        public string PartNumber { get; private set; }
        public MemoryToolType ToolType { get; private set; }
        public string ToolGen { get; private set; }
        public ToolVersion FWVersion { get; private set; }
        public MemoryZoneTable ZoneTable { get; private set; }
        public MemoryToolHobbsMeter HobbsMeter { get; private set; }
        /// <summary>
        /// Step 0 of the program zone, which holds start mode and thresholds; ProgramSteps follow
        /// it and are numbered from 1.
        /// </summary>
        public ProgramStep GlobalProgamStep { get; private set; }
        /// <summary>
        /// DecodeZones assigns a new list on each decode rather than changing this one in place, so
        /// callers holding the old sequence keep it.
        /// </summary>
        public IEnumerable<ProgramStep> ProgramSteps { get; private set; }
        /// <summary>
        /// Decoded from the table of runs until the decoder returns null. It can include invalid
        /// runs, which ValidRuns skips.
        /// </summary>
        public IEnumerable<RunRecord> RunRecords { get; private set; }
        /// <summary>The smart batteries of the tool's battery table that have a serial number.</summary>
        public IEnumerable<Battery> Batteries { get; private set; } = new List<Battery>();

        /// <summary>
        /// Key 0 is the zone table, keys 1 to 5 the zones of tool parameters, coefficients, program,
        /// table of runs and error log. A new dictionary replaces it on each read, so recordings keep theirs.
        /// </summary>
        public Dictionary<int, byte[]> RawMemoryZones { get; private set; }

        private Calibration _calibration;
        public Calibration Calibration
        {
            get { return _calibration; }
            // SetValue returns a bool telling whether the value changed; NewSamplesRead uses that
            // result.
            private set { SetValue(ref _calibration, value); }
        }

        public bool IsConnected
        {
            // Read live from the connection. Connection_PropertyChanged re-announces this property
            // whenever the connection's IsOpen changes.
            get { return Connection.IsOpen; }
        }

        private bool _isRecording;
        public bool IsRecording
        {
            get { return _isRecording; }
            private set { SetValue(ref _isRecording, value); }
        }

        private bool _transferingData;
        public bool TransferingData
        {
            get { return _transferingData; }
            private set { SetValue(ref _transferingData, value); }
        }

        private bool _invalidData;
        public bool InvalidData
        {
            get { return _invalidData; }
            private set { SetValue(ref _invalidData, value); }
        }

        private bool _operationPending;
        public bool OperationPending
        {
            get { return _operationPending; }
            private set { SetValue(ref _operationPending, value); }
        }

        private DataSample _recentSample;
        public DataSample RecentSample
        {
            get { return _recentSample; }
            private set { SetValue(ref _recentSample, value); }
        }

        private int _newSamplesRead;
        public int NewSamplesRead
        {
            get { return _newSamplesRead; }
            // TransferTimeEstimate depends on NewSamplesRead, so it is re-announced only when
            // SetValue reports a change.
            private set { if (SetValue(ref _newSamplesRead, value)) OnPropertyChanged(nameof(TransferTimeEstimate)); }
        }

        private double _transferPercentComplete;
        public double TransferPercentComplete
        {
            get { return _transferPercentComplete; }
            private set { SetValue(ref _transferPercentComplete, value); }
        }

        /// <summary>
        /// All runs are downloaded: the Hobbs meter counts as many runs as the table holds.
        /// </summary>
        public bool Synchronized
        {
            // Counts every run record, valid or not, against LatestRunRecordCount. After a
            // complete transfer that count is set to the full table size, and ReplaceProgram
            // resets it to 0.
            get { return HobbsMeter.LatestRunRecordCount == RunRecords.Count(); }
        }

        public byte[] RunGUID
        {
            get { return HobbsMeter.LatestGuid; }
        }

        /// <summary>
        /// Set by programming (a new job GUID), so it stays the same while runs are appended.
        /// </summary>
        public byte[] LatestRecordingHash
        {
            get { return HobbsMeter.LatestGuid.Take(4).ToArray(); }
        }

        /// <summary>
        /// Run times count from the job start that the host writes into the Hobbs meter.
        /// </summary>
        public DateTime RecordingStartTime
        {
            get { return HobbsMeter.LatestJobStart; }
        }

        public TimeSpan TotalSampleTimeEstimate
        {
            // The latest stop time among valid runs, or zero when there are none. Run times are
            // offsets from the job start, so runs ending at 1 h and 3 h give 3 h.
            get { return ValidRuns(0).Select(r => r.StopTime).DefaultIfEmpty(TimeSpan.Zero).Max(); }
        }

        public int TotalSamplesOnTool
        {
            // Only valid runs count; invalid run records add no samples.
            get { return ValidRuns(0).Sum(r => (int)r.NumberOfSamples); }
        }

        public int NewSamplesOnTool
        {
            // LatestRunRecordCount serves as a skip count, so the runs below that table index are
            // treated as already downloaded.
            get { return ValidRuns(HobbsMeter.LatestRunRecordCount).Sum(r => (int)r.NumberOfSamples); }
        }

        public TimeSpan TransferTimeEstimate
        {
            // Remaining scans times 6 bytes, divided by 11520 bytes a second: 19200 scans left
            // gives 115200 bytes, which is 10 s. It is clamped at zero so that reading more than
            // the tool reports gives no negative time.
            get { return TimeSpan.FromSeconds(Math.Max(0, NewSamplesOnTool - NewSamplesRead) * BytesPerScan / LinkBytesPerSecond); }
        }

        public long SampleCapacity
        {
            // The data-zone length in whole 6-byte scans, e.g. 600000 bytes gives 100000 samples;
            // 0 before any zone table is decoded.
            get { return ZoneTable == null ? 0 : ZoneTable.LengthOfData / BytesPerScan; }
        }

        /// <summary>
        /// The tool's events known before any sample is read: the start of each run.
        /// </summary>
        public IEnumerable<MemoryToolEvent> NewEvents
        {
            // ToList makes each read a fixed snapshot of the current run records.
            get { return ValidRuns(0).Select(StartEvent).ToList(); }
        }

        public string Summary
        {
            get { return string.Format("{0} {1} ({2} {3}, FW {4})", SerialNumber, PartNumber, ToolType, ToolGen, FWVersion); }
        }
        #endregion

        #region Events
        public event NextDataSampleHandler NextDataSampleEvent;
        public event EventHandler<Job> NextBatteryJob;
        public event EventHandler<MemoryToolEvent> NextMemoryToolEventEvent;
        public event EventHandler DataTransferCompleteEvent;
        public event EventHandler DataTransferAbortedEvent;
        #endregion

        /// <summary>
        /// Written by AbortDataTransfer and read by the transfer loop and its read callback;
        /// volatile makes a write from another thread visible to those reads.
        /// </summary>
        private volatile bool _abortTransfer;

        /// <summary>
        /// Private: instances come from CreateFromConnectedTool. The collections and sub-objects
        /// start non-null and empty, so Summary, Synchronized and the sample counts work before any
        /// zone is read.
        /// </summary>
        private MemoryTool(ToolConnection connection)
        {
            Connection = connection;
            SerialNumber = string.Empty;
            PartNumber = string.Empty;
            ToolGen = string.Empty;
            FWVersion = new ToolVersion();
            HobbsMeter = new MemoryToolHobbsMeter();
            Calibration = new Calibration();
            GlobalProgamStep = new ProgramStep();
            ProgramSteps = new List<ProgramStep>();
            RunRecords = new List<RunRecord>();
            RawMemoryZones = new Dictionary<int, byte[]>();
            // Lets IsConnected announce changes when the connection opens or closes.
            connection.PropertyChanged += Connection_PropertyChanged;
        }

        public override string ToString()
        {
            return "MemoryTool " + Summary;
        }

        #region Operations
        public Task FetchDetailedStatus()
        {
            // Rereads the status, all zones and a live sample; errors are traced by RunOperation
            // rather than thrown.
            return RunOperation(nameof(FetchDetailedStatus), ReadDetailedStatus);
        }

        public Task ReplaceProgram(MemoryToolProgram program, bool startRecording)
        {
            // Zones are read first so that ZoneTable is set. The global step and then each program
            // step are serialized back to back, in the order DecodeZones reads them back. The
            // program zone is then erased with E3 and written, after which E4 0 and ED 0 are sent.
            return RunOperation(nameof(ReplaceProgram), async () =>
            {
                await EnsureZonesRead();
                MemoryStream ms = new MemoryStream();
                ProgramStep globalStep = new ProgramStep
                {
                    PressureStartMode = program.StartMode,
                    PressureThreshold = program.PressureThreshold,
                    PressureStop = program.PressureStop,
                    TemperatureThreshold = program.TemperatureThreshold
                };
                globalStep.SerializeToMT(ms);
                foreach (ProgramStep step in program.Steps)
                {
                    step.SerializeToMT(ms);
                }
                await EraseAndWrite(MessageType.E3, ZoneTable.StartOfProgramParameters, ms.ToArray());
                await Connection.ExecuteCommand(new ToolMessage(MessageType.E4, 0));
                await Connection.ExecuteCommand(new ToolMessage(MessageType.ED, 0));

                // This starts a new job. FirstJobStart is set only for the first job ever, the
                // GUID is renewed, and LatestRunRecordCount is reset to 0 so that no run of the
                // new job counts as downloaded. The same instant is used for both start fields.
                DateTime now = DateTime.UtcNow;
                await WriteHobbsMeter(hobbs =>
                {
                    if (hobbs.TotalJobsStarted == 0) hobbs.FirstJobStart = now;
                    hobbs.LatestJobStart = now;
                    hobbs.TotalJobsStarted++;
                    hobbs.LatestGuid = Guid.NewGuid().ToByteArray();
                    hobbs.LatestRunRecordCount = 0;
                });
                // Rereading after the writes brings ProgramSteps, RunRecords and HobbsMeter up to
                // date; SendStartRecording relies on RunRecords being current.
                await ReadDetailedStatus();
                if (startRecording)
                {
                    await SendStartRecording();
                }
            });
        }

        public Task ReplaceCalibration(CalibrationFile calibration)
        {
            // Uses ZoneTable as last decoded. The written zone is read back, and Calibration is
            // built from what the tool now holds, not from the input file.
            return RunOperation(nameof(ReplaceCalibration), async () =>
            {
                MemoryStream ms = new MemoryStream();
                CalibrationFile.SerializeToMT(calibration, ms);
                await EraseAndWrite(MessageType.E2, ZoneTable.StartOfCoefficients, ms.ToArray());
                byte[] zone = await ReadFlash(ZoneTable.StartOfCoefficients, ZoneTable.LengthOfCoefficients);
                // Key 2 is the coefficients zone; ReplaceZone swaps in a new dictionary rather
                // than changing the old one.
                ReplaceZone(2, zone);
                Calibration = new Calibration(new MemoryStream(zone));
            });
        }

        public Task StartRecording()
        {
            return RunOperation(nameof(StartRecording), async () =>
            {
                await EnsureZonesRead();
                await SendStartRecording();
            });
        }

        public Task StopRecording()
        {
            return RunOperation(nameof(StopRecording), async () =>
            {
                // SR 0 stops recording. The full reread that follows brings RunRecords and
                // IsRecording in line with the tool.
                await Connection.ExecuteCommand(new ToolMessage(MessageType.SR, 0));
                await ReadDetailedStatus();
            });
        }

        public Task EraseErrorLog()
        {
            return RunOperation(nameof(EraseErrorLog), async () =>
            {
                // E5 erases the log on the tool, and the zone is read back into key 5.
                // RawMemoryZones is a plain auto-property, so its change has to be announced by
                // hand.
                await Connection.ExecuteCommand(new ToolMessage(MessageType.E5, 0));
                ReplaceZone(5, await ReadFlash(ZoneTable.StartOfErrorLog, ZoneTable.LengthOfErrorLog));
                OnPropertyChanged(nameof(RawMemoryZones));
            });
        }

        /// <summary>
        /// An unanswered BL counts as done; the port is then released for the bootloader.
        /// </summary>
        public Task EnterBootLoader()
        {
            return RunOperation(nameof(EnterBootLoader), async () =>
            {
                await Connection.ExecuteCommand(new ToolMessage(MessageType.BL, true));
                Connection.Disconnect();
            });
        }

        public void AbortDataTransfer()
        {
            // Only raises the flag. TransferSampleData sees it at its next check: its read
            // callback returns false, the loop ends, and it finishes with DataTransferAbortedEvent
            // without writing the Hobbs meter.
            _abortTransfer = true;
        }

        /// <summary>
        /// Reads the data of the run records from firstRunRecord on, turns the counts into samples,
        /// raises the run end events and, once all is read, the battery jobs; then updates the Hobbs
        /// meter on the tool. A new recording got the start events through NewEvents; a resumed one
        /// gets them here.
        /// </summary>
        public async Task TransferSampleData(int firstRunRecord, bool newRecording)
        {
            // The abort flag and progress are reset first, so an abort requested before this call
            // is discarded.
            _abortTransfer = false;
            NewSamplesRead = 0;
            TransferPercentComplete = 0;
            TransferingData = true;

            // Works on a snapshot, so a reread during the transfer replaces RunRecords but not
            // this copy. total covers the valid runs from firstRunRecord on and is the denominator
            // of the percentage.
            List<RunRecord> runs = RunRecords.ToList();
            int total = ValidRuns(firstRunRecord).Sum(r => (int)r.NumberOfSamples);
            Dictionary<string, Job> jobs = new Dictionary<string, Job>();
            // Time spent in each temperature bucket during this transfer; it is added to the Hobbs
            // meter only if the transfer completes.
            Dictionary<int, TimeSpan> timesAtTemperature = new Dictionary<int, TimeSpan>();
            List<int> buckets = MemoryToolHobbsMeter.DefaultTemperatureBuckets().ToList();
            bool complete = false;
            try
            {
                for (int i = firstRunRecord; i < runs.Count && !_abortTransfer; i++)
                {
                    RunRecord run = runs[i];
                    // Invalid runs produce no samples, events or battery usage, in line with the
                    // ValidRuns call that computed total.
                    if (run.Invalid) continue;
                    if (!newRecording)
                    {
                        NextMemoryToolEventEvent?.Invoke(this, StartEvent(run));
                    }

                    // The run's step index selects the scan rate and how many pressure counts
                    // share one temperature count. Without a step, 1 s and one temperature per
                    // pressure are assumed. The high nibble of PressureTemperatureRatio is the
                    // ratio: 0x30 gives 3, and 0x0F gives 0, which is raised to 1.
                    ProgramStep step = ProgramSteps.ElementAtOrDefault(run.ProgramStepIndex);
                    TimeSpan scanRate = step != null ? step.ScanRate : MinScanRate;
                    int pressuresPerTemperature = step != null ? Math.Max(1, (int)step.PressureTemperatureRatio >> 4) : 1;
                    int readBefore = NewSamplesRead;

                    // StopAddress is inclusive, so a run from 0x1000 to 0x1005 is 6 bytes, which
                    // is one full scan.
                    uint length = run.StopAddress + 1 - run.StartAddress;
                    byte[] data = new byte[length];
                    if (length > 0)
                    {
                        // Progress is updated while the read runs: bytes done are scaled to
                        // samples, so 300 of 600 bytes in a 100-sample run adds 50. The callback
                        // returns false once an abort is requested. A CRC of 0 means a failed read
                        // and ends the whole transfer through the catch.
                        uint crc = await Connection.ReadFlashMemory(run.StartAddress, length, data, (chunk, done) =>
                        {
                            NewSamplesRead = readBefore + (int)(run.NumberOfSamples * (long)done / length);
                            TransferPercentComplete = 100.0 * NewSamplesRead / Math.Max(1, total);
                            return !_abortTransfer;
                        });
                        if (crc == 0) throw new ToolConnectionException("Failed to read the data of run " + (i + 1));
                    }

                    DataSample last = null;
                    double tCounts = double.NaN;
                    double peak = double.NaN;
                    int position = 0;
                    // Each scan takes a 3-byte pressure count, and a temperature count follows
                    // every pressuresPerTemperature scans; the scans in between reuse the last
                    // temperature. With a ratio of 3 the layout is P T P P P T. The loop also
                    // stops when fewer than 3 bytes remain, so a short buffer ends the run early
                    // without an error.
                    for (uint scan = 0; scan < run.NumberOfSamples && position + BytesPerCount <= data.Length && !_abortTransfer; scan++)
                    {
                        double pCounts = ToolEncoding.DecodeUInt24(data, position);
                        position += BytesPerCount;
                        // If the buffer ends right after a pressure count, the temperature is
                        // skipped and the previous tCounts is kept; for the first scan that is
                        // NaN.
                        if (scan % pressuresPerTemperature == 0 && position + BytesPerCount <= data.Length)
                        {
                            tCounts = ToolEncoding.DecodeUInt24(data, position);
                            position += BytesPerCount;
                        }
                        // The timestamp is the run start plus the scan index times the scan rate,
                        // so scan 10 at 2 s lies 20 s after the run start. Runs are numbered from
                        // 1 by their table index.
                        last = ToSample(pCounts, tCounts, run.StartTime + TimeSpan.FromTicks(scanRate.Ticks * scan), run.ProgramStepNumber, (uint)(i + 1));
                        RawDataSample raw = new RawDataSample { PCounts = pCounts, TCounts = tCounts };
                        NextDataSampleEvent?.Invoke(this, last, ref raw);

                        // Only decoded temperatures count; NaN adds no peak and no time. Each scan
                        // adds one scan interval to the first bucket at or above its temperature.
                        if (!double.IsNaN(last.Temperature))
                        {
                            peak = double.IsNaN(peak) ? last.Temperature : Math.Max(peak, last.Temperature);
                            int bucket = buckets.First(b => b >= last.Temperature);
                            TimeSpan time;
                            timesAtTemperature.TryGetValue(bucket, out time);
                            timesAtTemperature[bucket] = time + scanRate;
                        }
                    }
                    // An abort leaves this run's end event and battery job out.
                    if (_abortTransfer) break;
                    // Progress is set exactly at the end of each run, so rounding in the callback
                    // does not carry over to the next run.
                    NewSamplesRead = readBefore + (int)run.NumberOfSamples;
                    TransferPercentComplete = 100.0 * NewSamplesRead / Math.Max(1, total);

                    // Only interrupted or stopped runs get an end event. It carries the last
                    // sample's pressure and temperature, or NaN when no sample was decoded.
                    if (run.Interrupted || run.Stopped)
                    {
                        MemoryToolEvent end = new MemoryToolEvent(run.StopTime,
                            run.Interrupted ? MemoryToolEvent.EventType.PowerInterrupt : MemoryToolEvent.EventType.StopRecording,
                            last != null ? last.Pressure : double.NaN, last != null ? last.Temperature : double.NaN);
                        end.Description = run.Interrupted ? MemoryToolEvent.Description_Power_Interrupted : MemoryToolEvent.Description_Recording_Stopped;
                        NextMemoryToolEventEvent?.Invoke(this, end);
                    }
                    // Battery usage is summed per serial number across runs; the jobs are raised
                    // only after every run has been read.
                    AddBatteryJob(jobs, run, scanRate, peak);
                }
                // Set only when the loop ran to its end without an abort; an exception skips this
                // line and leaves complete false.
                complete = !_abortTransfer;
            }
            catch (Exception ex)
            {
                Trace(nameof(TransferSampleData), ex);
            }

            // On completion the battery jobs are raised first, then the Hobbs meter is written,
            // then the notifications and DataTransferCompleteEvent follow. A failed Hobbs write is
            // traced by RunOperation and does not change the outcome.
            if (complete)
            {
                foreach (Job job in jobs.Values)
                {
                    NextBatteryJob?.Invoke(this, job);
                }
                await RunOperation("UpdateHobbsMeter", () => WriteHobbsMeter(hobbs =>
                {
                    // Total time and interrupts count only the runs read in this transfer, while
                    // LongestJob is compared with the whole recording's span. LatestRunRecordCount
                    // becomes the full table size, invalid runs included, which marks everything
                    // as downloaded.
                    List<RunRecord> read = ValidRuns(firstRunRecord).ToList();
                    hobbs.TotalTime += TimeSpan.FromTicks(read.Sum(r => (r.StopTime - r.StartTime).Ticks));
                    if (TotalSampleTimeEstimate > hobbs.LongestJob) hobbs.LongestJob = TotalSampleTimeEstimate;
                    hobbs.TotalPowerInterrupts += read.Count(r => r.Interrupted);
                    foreach (KeyValuePair<int, TimeSpan> kvp in timesAtTemperature)
                    {
                        TimeSpan time;
                        hobbs.TimesAtTemperature.TryGetValue(kvp.Key, out time);
                        hobbs.TimesAtTemperature[kvp.Key] = time + kvp.Value;
                    }
                    hobbs.LatestRunRecordCount = runs.Count;
                }));
                OnPropertyChanged(nameof(Synchronized));
                OnPropertyChanged(nameof(NewSamplesOnTool));
            }

            // TransferingData turns false before either final event, so handlers see the transfer
            // as finished.
            TransferingData = false;
            if (complete)
            {
                DataTransferCompleteEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                DataTransferAbortedEvent?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// OperationPending is true for the whole operation. Any exception is traced and swallowed,
        /// so the returned task completes normally even when the operation failed.
        /// </summary>
        private async Task RunOperation(string name, Func<Task> operation)
        {
            OperationPending = true;
            try
            {
                await operation();
            }
            catch (Exception ex)
            {
                Trace(name, ex);
            }
            finally
            {
                OperationPending = false;
            }
        }

        private static void Trace(string operation, Exception ex)
        {
            // Only the exception message is logged, under the shared source's sequence number and
            // prefixed with the operation name.
            MemoryToolTraceSource.Tracer.TraceEvent(TraceEventType.Error, MemoryToolTraceSource.SeqNum, "MemoryTool." + operation + "(): " + ex.Message);
        }

        private void Connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ToolConnection.IsOpen))
            {
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        private async Task ReadStatus()
        {
            ToolMessage rsp = await Connection.ExecuteCommand(new ToolMessage(MessageType.ST));
            // Only bit 0 of the ST reply is used; the other bits are ignored.
            IsRecording = (rsp.Param1 & StatusRecording) != 0;
        }

        /// <summary>
        /// ReadFlashMemory reports a failed read (it then has closed the connection) with a CRC of 0.
        /// </summary>
        private async Task<byte[]> ReadFlash(uint address, uint length)
        {
            KeyValuePair<byte[], uint> result = await Connection.ReadFlashMemory(address, length);
            if (result.Value == 0) throw new ToolConnectionException("Failed to read flash at 0x" + address.ToString("X6"));
            return result.Key;
        }

        private async Task EraseAndWrite(MessageType erase, uint address, byte[] bytes)
        {
            // Erase first, then write. A failed write shows as a closed connection, so IsOpen is
            // checked afterwards and turned into an exception.
            await Connection.ExecuteCommand(new ToolMessage(erase, 0));
            await Connection.WriteFlashMemory(address, bytes);
            if (!Connection.IsOpen) throw new ToolConnectionException("Failed to write flash at 0x" + address.ToString("X6"));
        }

        private void ReplaceZone(int key, byte[] zone)
        {
            // Copies the dictionary, sets one key and swaps the reference, so anyone holding the
            // previous RawMemoryZones keeps an unchanged snapshot.
            Dictionary<int, byte[]> zones = new Dictionary<int, byte[]>(RawMemoryZones);
            zones[key] = zone;
            RawMemoryZones = zones;
        }

        private async Task EnsureZonesRead()
        {
            // Key 1 exists only after ReadDetailedStatus has decoded a zone table, so its absence
            // means no full read has been done yet.
            if (!RawMemoryZones.ContainsKey(1))
            {
                await ReadDetailedStatus();
            }
        }

        private void ReadIdentity(byte[] parameters)
        {
            SerialNumber = AsciiField(parameters, SerialNumberOffset, IdentityFieldLength);
            PartNumber = AsciiField(parameters, PartNumberOffset, IdentityFieldLength);
            long id;
            // Only digits are kept: "AB-1234-5" gives 12345, and a serial with no digits gives 0.
            ID = long.TryParse(new string(SerialNumber.Where(char.IsDigit).ToArray()), out id) ? id : 0;
        }

        /// <summary>
        /// A field ends at the first 0 or 0xFF byte, or after length bytes, so "SN42" followed by
        /// 0xFF gives "SN42". The loop reads the bytes from offset on, so offset + length must stay
        /// inside the array unless a terminator comes first.
        /// </summary>
        private static string AsciiField(byte[] bytes, int offset, int length)
        {
            int n = 0;
            while (n < length && bytes[offset + n] != 0 && bytes[offset + n] != 0xFF) n++;
            return Encoding.ASCII.GetString(bytes, offset, n);
        }

        /// <summary>
        /// The order is fixed: status, zone table, zones 1 to 5 at the table's addresses, then
        /// decoding. The new dictionary is assigned even when the table does not decode, so
        /// RawMemoryZones then holds only key 0. InvalidData is set when there is no zone table or,
        /// while not recording, when any run is invalid.
        /// </summary>
        private async Task ReadDetailedStatus()
        {
            await ReadStatus();
            Dictionary<int, byte[]> zones = new Dictionary<int, byte[]>();
            zones[0] = await ReadFlash(ZoneTableAddress, ZoneTableSize);
            ZoneTable = MemoryZoneTable.CreateFromFirmwareEncoding(zones[0]);
            if (ZoneTable != null)
            {
                zones[1] = await ReadFlash(ZoneTable.StartOfToolParameters, ZoneTable.LengthOfToolParameters);
                zones[2] = await ReadFlash(ZoneTable.StartOfCoefficients, ZoneTable.LengthOfCoefficients);
                zones[3] = await ReadFlash(ZoneTable.StartOfProgramParameters, ZoneTable.LengthOfProgramParameters);
                zones[4] = await ReadFlash(ZoneTable.StartOfTableOfRuns, ZoneTable.LengthOfTableOfRuns);
                zones[5] = await ReadFlash(ZoneTable.StartOfErrorLog, ZoneTable.LengthOfErrorLog);
                DecodeZones(zones);
            }
            RawMemoryZones = zones;
            InvalidData = ZoneTable == null || (!IsRecording && RunRecords.Any(r => r.Invalid));

            ToolMessage rsp = await Connection.ExecuteCommand(new ToolMessage(MessageType.PT));
            // The PT reply's two parameters are taken as pressure and temperature counts for a
            // live sample with a zero timestamp.
            RecentSample = ToSample(rsp.Param1, rsp.Param2, TimeSpan.Zero, 0, 0);

            OnPropertyChanged(nameof(RawMemoryZones));
            OnPropertyChanged(nameof(TotalSamplesOnTool));
            OnPropertyChanged(nameof(NewSamplesOnTool));
            OnPropertyChanged(nameof(TransferTimeEstimate));
            OnPropertyChanged(nameof(Synchronized));
            OnPropertyChanged(nameof(LatestRecordingHash));
        }

        /// <summary>
        /// Identity, Hobbs meter and battery table come from zone 1, calibration from zone 2, the
        /// program from zone 3 and the runs from zone 4. The zone-5 error log is kept only as raw
        /// bytes.
        /// </summary>
        private void DecodeZones(Dictionary<int, byte[]> zones)
        {
            ReadIdentity(zones[1]);
            HobbsMeter = DecodeHobbsMeter(zones[1]);
            Battery[] batteries = new Battery[BatteryTableSlots];
            for (int slot = 0; slot < BatteryTableSlots; slot++)
            {
                int offset = BatteryTableOffset + slot * BatteryRecordSize;
                batteries[slot] = new Battery
                {
                    SerialNumber = AsciiField(zones[1], offset + Battery._SMART_BATTERY_FRAM_OFFSET_SN, Battery._SMART_BATTERY_SN_MAX_LEN),
                    DateFirstUsed = TimeZeroReference.AddSeconds(ToolEncoding.DecodeUInt32(zones[1], offset + Battery._SMART_BATTERY_FRAM_OFFSET_DATE_FIRST_USED)),
                    DateOfManufacture = TimeZeroReference.AddSeconds(ToolEncoding.DecodeUInt32(zones[1], offset + Battery._SMART_BATTERY_FRAM_OFFSET_DATE_MFG)),
                    PartNumber = AsciiField(zones[1], offset + Battery._SMART_BATTERY_FRAM_OFFSET_PN, Battery._SMART_BATTERY_PN_LEN)
                };
            }
            // Only slots with a serial number are exposed, but the full 16-slot array goes to the
            // run decoder, so the slot indexes stay intact.
            Batteries = batteries.Where(b => b.SerialNumber.Length > 0).ToList();

            Calibration = new Calibration(new MemoryStream(zones[2]));

            GlobalProgamStep = ProgramStep.CreateFromFirmwareEncoding(zones[3], 0) ?? new ProgramStep();
            List<ProgramStep> steps = new List<ProgramStep>();
            // Steps start one step size after the global step and are read until the decoder
            // returns null; StepNumber counts from 1.
            for (ProgramStep step; (step = ProgramStep.CreateFromFirmwareEncoding(zones[3], (steps.Count + 1) * ProgramStep.PROG_STEP_FLASH_SIZE)) != null;)
            {
                step.StepNumber = steps.Count + 1;
                steps.Add(step);
            }
            ProgramSteps = steps;

            List<RunRecord> runs = new List<RunRecord>();
            // Records are read at multiples of RUN_REC_FLASH_SIZE until the decoder returns null.
            // The firmware major and minor versions and all 16 battery slots go to the decoder
            // with each record.
            for (RunRecord run; (run = RunRecord.CreateFromFirmwareEncoding(zones[4], runs.Count * RunRecord.RUN_REC_FLASH_SIZE, (byte)FWVersion.Major, (byte)FWVersion.Minor, batteries)) != null;)
            {
                runs.Add(run);
            }
            RunRecords = runs;
        }

        private static MemoryToolHobbsMeter DecodeHobbsMeter(byte[] parameters)
        {
            // Copies Size_HobbsMeter bytes starting at offset 64. A block that does not decode
            // gives a default meter rather than null.
            byte[] block = new byte[MemoryToolHobbsMeter.Size_HobbsMeter];
            Array.Copy(parameters, HobbsMeterOffset, block, 0, block.Length);
            return MemoryToolHobbsMeter.CreateFromFirmwareEncoding(block) ?? new MemoryToolHobbsMeter();
        }

        /// <summary>
        /// Updates a fresh copy of the Hobbs meter and rewrites the tool-parameters zone with it (the
        /// zone is erased as a whole). The copy then replaces HobbsMeter, so recordings keep theirs.
        /// </summary>
        private async Task WriteHobbsMeter(Action<MemoryToolHobbsMeter> update)
        {
            // Works on a clone of zone 1, so the cached zone changes only after the write
            // succeeded. The bytes after the serialized length are filled with 0xFF: a 40-byte
            // serialization in a 48-byte block leaves 8 bytes of 0xFF.
            byte[] zone = (byte[])RawMemoryZones[1].Clone();
            MemoryToolHobbsMeter hobbs = DecodeHobbsMeter(zone);
            update(hobbs);
            MemoryStream ms = new MemoryStream();
            hobbs.SerializeToMT(ms);
            for (int i = 0; i < MemoryToolHobbsMeter.Size_HobbsMeter; i++)
            {
                // GetBuffer can be longer than the data written, so the index is checked against
                // ms.Length rather than the buffer size.
                zone[HobbsMeterOffset + i] = i < ms.Length ? ms.GetBuffer()[i] : (byte)0xFF;
            }
            await EraseAndWrite(MessageType.E1, ZoneTable.StartOfToolParameters, zone);
            ReplaceZone(1, zone);
            HobbsMeter = hobbs;
        }

        /// <summary>
        /// A new job (empty table of runs) starts its clock now: run times count from LatestJobStart.
        /// </summary>
        private async Task SendStartRecording()
        {
            if (!RunRecords.Any())
            {
                await WriteHobbsMeter(hobbs => hobbs.LatestJobStart = DateTime.UtcNow);
            }
            // ReadStatus afterwards takes IsRecording from the tool's reply instead of assuming
            // that the command took effect.
            await Connection.ExecuteCommand(new ToolMessage(MessageType.SR, StatusRecording));
            await ReadStatus();
        }

        private IEnumerable<RunRecord> ValidRuns(int first)
        {
            // first counts table positions including invalid runs, so it matches the indexes i
            // used in TransferSampleData.
            return RunRecords.Skip(first).Where(r => !r.Invalid);
        }

        private static MemoryToolEvent StartEvent(RunRecord run)
        {
            MemoryToolEvent evt = new MemoryToolEvent(run.StartTime, MemoryToolEvent.EventType.StartRecording);
            evt.Description = MemoryToolEvent.Description_Recording_Started;
            return evt;
        }

        private DataSample ToSample(double pCounts, double tCounts, TimeSpan timestamp, uint step, uint run)
        {
            // Without a valid calibration, Pressure and Temperature keep whatever a new DataSample
            // starts with.
            DataSample sample = new DataSample { Timestamp = timestamp, ProgramStepNumber = step, RunRecordNumber = run };
            if (Calibration.IsValid)
            {
                sample.Pressure = Calibration.calculatePressure(pCounts, tCounts);
                sample.Temperature = Calibration.calculateTemperature(pCounts, tCounts);
            }
            return sample;
        }

        /// <summary>
        /// One job per battery: the tool's average current (nearest tabled scan rate and temperature)
        /// times the run's hours, in Ah like the battery capacities (the table is in mA).
        /// </summary>
        private void AddBatteryJob(Dictionary<string, Job> jobs, RunRecord run, TimeSpan scanRate, double peak)
        {
            // Runs without a battery serial number add nothing. A job's date is the job start plus
            // the start offset of the first run counted for that battery.
            if (string.IsNullOrEmpty(run.BatterySerialNumber)) return;
            Job job;
            if (!jobs.TryGetValue(run.BatterySerialNumber, out job))
            {
                job = new Job { SerialNumber = run.BatterySerialNumber, ToolSerialNumber = SerialNumber, Date = RecordingStartTime + run.StartTime };
                jobs[run.BatterySerialNumber] = job;
            }
            TimeSpan duration = run.StopTime - run.StartTime;
            // The nearest tabled scan rate and temperature are found by absolute difference, and
            // ties go to the earlier table entry. A NaN peak makes every difference NaN, so the
            // first tabled temperature is used.
            TimeSpan rate = MemoryToolCurrent.GetScanRates(ToolType).OrderBy(r => Math.Abs((r - scanRate).Ticks)).First();
            double temperature = MemoryToolCurrent.GetTemperatures(ToolType).OrderBy(t => Math.Abs(t - peak)).First();
            // mA divided by 1000 gives A, and A times hours gives Ah: 2 mA over a 5 h run adds
            // 0.01 Ah.
            job.Usage += MemoryToolCurrent.GetAverageCurrent(ToolType, temperature, rate) / 1000 * duration.TotalHours;
            job.SampleCount += (int)run.NumberOfSamples;
            job.Duration += duration;
            // PeakTemperature is nullable; the first non-NaN peak sets it, and later peaks only
            // raise it.
            if (!double.IsNaN(peak)) job.PeakTemperature = Math.Max(job.PeakTemperature ?? peak, peak);
        }
        #endregion
    }
}
