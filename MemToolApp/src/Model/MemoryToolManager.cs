/*
 * Manages one process-wide set of connected memory tools and routes their commands, sample-data
 * transfers and firmware flashing. A ToolHub reports new connections, which become MemoryTool
 * objects in ConnectedTools. Each tool's property changes then drive its removal, the resumption
 * of saved recordings and the saving of invalid data. Transfers are tracked per tool in
 * _activeRecordingsByTool until the tool reports completion or abort. A recording that turns
 * Complete is saved to the repository, listed as recent and copied to the backup path if one is
 * set. Firmware is written through a bootstrap loader connection while the hub is stopped, with
 * progress reported through FWUpdatePercentComplete.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Lorvarix.MemoryToolLib;
using Lorvarix.RepositoryLib;
using Fenrivel.Logger;
using Lorvarix.MemoryToolLib.Utils;
using System.IO;
using IntelHexFormatReader;
using MSP430BSL;
using IntelHexFormatReader.Model;

namespace MemToolApp.Model
{
    public sealed class MemoryToolManager : ObservableProperties
    {
        /// <summary>
        /// Published through Instance with double-checked locking; volatile makes the fully built
        /// object visible to threads that skip the lock.
        /// </summary>
        private static volatile MemoryToolManager _instance;
        private static object syncRoot = new Object();
        private static Logger log = Logger.Instance;

        /// <summary>
        /// RecordingCreated fires from TransferSampleData and DiscoverRecording; Complete, Saved
        /// and Aborted fire from the recording and transfer handlers further down.
        /// </summary>
        public event EventHandler<RecordingArgs> RecordingCreatedEvent;
        public event EventHandler<RecordingArgs> RecordingCompleteEvent;
        public event EventHandler<RecordingArgs> RecordingSavedEvent;
        public event EventHandler<RecordingArgs> RecordingAbortedEvent;
        public event EventHandler<ToolArgs> MemoryToolAdded;
        public event EventHandler<ToolArgs> MemoryToolRemoved;
        /// <summary>
        /// Carries the four information flash segments that ReportInfoFlash reads during a firmware
        /// write.
        /// </summary>
        public event EventHandler<InfoFlashData> InfoFlashDataEvent;

        private bool _stopped;

        private MemoryToolManager()
        {
            // The manager begins stopped, so no tools are discovered until Start runs the hub.
            _stopped = true;
            ConnectedTools = new List<MemoryTool>();
            _activeRecordingsByTool = new Dictionary<MemoryTool, MemoryToolRecording>();
            _repository = FileSystemRepository.Instance;
            _backupPath = null;

            _toolHub = new ToolHub(log);
            // Subscribing here routes every connection the hub adds to
            // Connections_CollectionChanged; Shutdown removes this handler.
            _toolHub.Connections.CollectionChanged += Connections_CollectionChanged;
        }

        /// <summary>
        /// Changed only under lock(this); code that iterates it outside the lock takes a copy
        /// first, as Shutdown does.
        /// </summary>
        public ICollection<MemoryTool> ConnectedTools { get; private set; }

        public bool Stopped
        {
            get { return _stopped; }
            private set { SetValue(ref _stopped, value, nameof(Stopped)); }
        }

        private int _ConnectedToolCount;
        /// <summary>
        /// Kept beside ConnectedTools so bindings get change notices; it is incremented and
        /// decremented in the same locked blocks that add and remove tools.
        /// </summary>
        public int ConnectedToolCount
        {
            get { return _ConnectedToolCount; }
            set { SetValue(ref _ConnectedToolCount, value, nameof(ConnectedToolCount)); }
        }

        private MemoryTool _LastConnectedTool;
        public MemoryTool LastConnectedTool
        {
            get { return _LastConnectedTool; }
            set { SetValue(ref _LastConnectedTool, value, nameof(LastConnectedTool)); }
        }

        private double _FWUpdatePrecentComplete;
        /// <summary>
        /// Runs from 0 to 100 during a firmware write; the progress handler sets it, and it is
        /// forced to 100 before the reset vector is loaded.
        /// </summary>
        public double FWUpdatePercentComplete
        {
            get { return _FWUpdatePrecentComplete; }
            set { SetValue(ref _FWUpdatePrecentComplete, value, nameof(FWUpdatePercentComplete)); }
        }

        /// <summary>
        /// Looks up the tool under the lock and replaces its program outside it. Single throws
        /// InvalidOperationException when no connected tool, or more than one, has this ID; the
        /// other per-tool commands use the same lookup.
        /// </summary>
        public void ProgramTool(long toolId, MemoryToolProgram program, bool startRecording = true)
        {
            MemoryTool tool = null;

            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                tool.ReplaceProgram(program, startRecording);
            }
        }

        public void WriteCalibration(long toolId, CalibrationFile calib)
        {
            MemoryTool tool = null;

            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                tool.ReplaceCalibration(calib);
            }
        }

        /// <summary>
        /// Flashes a device that BSLHub discovery finds already in bootstrap-loader mode, not one
        /// from ConnectedTools, and returns false at once while any tool is connected. The steps
        /// are: unlock with a password, read info flash, toggle the info flash lock, write the
        /// image, then load the reset vector into the program counter. The hub is restarted at the
        /// end whether or not a BSL was found and whether or not any step failed.
        /// </summary>
        public async Task<bool> ProgramFirmware(IEnumerable<string> newFwHexContent)
        {
            bool success = false;

            if (ConnectedToolCount != 0)
            {
                return success;
            }

            // A 32-byte password filled with 0xFF; UpdateFirmware builds its password from the
            // current image instead.
            byte[] password = new byte[32];
            for (int i = 0; i < password.Length; i++)
            {
                password[i] = 0xFF;
            }

            // parse new firmware's int file
            HexFileReader newFwParser = new HexFileReader(newFwHexContent, 122880);
            MemoryBlock newBlock = newFwParser.Parse();

            // Progress is measured against the highest modified address of the new image; see
            // BslConnection_WriteFlashProgressEvent.
            _fwUpdateLatestAddress = 0;
            _fwUpdateEndAddress = newBlock.HighestModifiedOffset;
            FWUpdatePercentComplete = 0;

            /*
                The int vector table occupies addresses FFE0h to FFFFh. The table is for both the PU1 and PU2 cores. The reset vector is at the highest address, 
                    (FFFE) for the PU1 core and (FFFC) for the PU2 core. The reserved vectors reside within the table for use by the TI-provided software programs.
             */
            MemoryCell[] resetVectorCells = newBlock.Cells.Where(c => (c.Address >= 65534) && (c.Address <= 65535)).OrderBy(c => c.Address).ToArray();
            // The reset vector is the little-endian word at 65534 and 65535: the higher-address
            // byte is shifted up 8 bits and the lower one is added. For example, 0x00 at 65534 and
            // 0xC0 at 65535 give 0xC000. Both cells must be in the parsed image, or the indexing
            // throws.
            ushort resetVector = resetVectorCells[1].Value;
            resetVector <<= 8;
            resetVector += resetVectorCells[0].Value;

            // Stopped stays true until Start at the end, so any tool that reports Synchronized in
            // the meantime is disconnected by Tool_PropertyChanged.
            Stop();

            BSLConnection bslConnection = await BSLHub.DiscoverBSL(true);
            if ((bslConnection != null) && bslConnection.IsOpen)
            {
                // Unlock Firmware
                BSLCommand cmd = new BSLCommand(BSLCommand.CMD_Code.UploadPasswordAndCheckAccess);
                cmd.Data = password;
                // Each later step runs only if every earlier one succeeded and the connection is
                // still open, so the first failure skips the rest and its false is returned.
                success = await bslConnection.ExecuteCommand(cmd);

                if (success && bslConnection.IsOpen)
                {
                    // Info flash is read and reported before the lock is toggled and before
                    // anything is written.
                    success = await ReportInfoFlash(bslConnection);
                }

                if (success && bslConnection.IsOpen)
                {
                    /*
                        The BSL operations are executed from segment D of flash memory (1E00h to 1FFFh). Modifications can be performed 
                        after the device is unlocked by executing the desired operations using the BSL UPLOAD and DOWNLOAD commands.
                    */
                    cmd = new BSLCommand(BSLCommand.CMD_Code.ToggleInfoFlashLock);
                    cmd.Address = 0x2100;
                    success = await bslConnection.ExecuteCommand(cmd);
                }

                if (success && bslConnection.IsOpen)
                {
                    // The progress handler is attached only around the writes and is removed
                    // before the reset vector is loaded.
                    bslConnection.WriteFlashProgressEvent += BslConnection_WriteFlashProgressEvent;
                    int rangeStartAddress = 0;
                    // Because this starts far above any 16-bit address, the first modified cell
                    // never counts as contiguous; the buffer is empty then, so nothing is flushed.
                    int priorCellAddress = 0xFFFFFF;
                    List<byte> bytesToWrite = new List<byte>();
                    // Contiguous modified cells are gathered into one write, and an unmodified
                    // cell or an address gap flushes the buffer. For example, modified cells at
                    // 0x8000 to 0x8002, an unmodified 0x8003 and a modified 0x8010 give a 3-byte
                    // write at 0x8000, then a 1-byte write at 0x8010 after the loop.
                    foreach (MemoryCell cell in newBlock.Cells)
                    {
                        if (!cell.Modified || (cell.Address != (priorCellAddress + 1)))
                        {
                            // Write outstanding bytes
                            if (bytesToWrite.Any())
                            {
                                // The start address is passed as a 16-bit value. A failed write or
                                // a closed connection ends the loop, and the rest of the image is
                                // not written.
                                success = await bslConnection.WriteFlashMemory((ushort)rangeStartAddress, bytesToWrite.ToArray());
                                bytesToWrite = new List<byte>();

                                if (!success || !bslConnection.IsOpen)
                                {
                                    break;
                                }
                            }
                        }

                        if (cell.Modified)
                        {
                            if (!bytesToWrite.Any())
                            {
                                rangeStartAddress = cell.Address;
                            }
                            bytesToWrite.Add(cell.Value);
                            priorCellAddress = cell.Address;
                        }
                    }

                    // Flushes the last range, which the loop leaves in the buffer when the image
                    // ends on a modified cell.
                    if ((bytesToWrite.Any()) && (success && bslConnection.IsOpen))
                    {
                        success = await bslConnection.WriteFlashMemory((ushort)rangeStartAddress, bytesToWrite.ToArray());
                        bytesToWrite = null;
                    }

                    bslConnection.WriteFlashProgressEvent -= BslConnection_WriteFlashProgressEvent;

                    // Set Reset Vector
                    if (success && bslConnection.IsOpen)
                    {
                        FWUpdatePercentComplete = 100.0;
                        cmd = new BSLCommand(BSLCommand.CMD_Code.LoadProgramCounter);
                        cmd.Address = resetVector;
                        success = await bslConnection.ExecuteCommand(cmd);
                    }
                }

                // The connection is closed here after success or failure alike, before Start
                // restarts the hub.
                if (bslConnection.IsOpen)
                {
                    bslConnection.Disconnect();
                }
            }

            Start();

            return success;
        }


        /// <summary>
        /// Updates the firmware on an USB-i2c connected tool 
        /// </summary>
        /// <param name="toolId">The memory tool's serial number</param>
        /// <param name="currentFwHexContent">The hex file content representing the firmware that is currently on the tool</param>
        /// <param name="newFwHexContent">The hex file content storing the intended firmware</param>
        /// <returns>True for success, otherwise False.</returns>
        public async Task<bool> UpdateFirmware(long toolId, IEnumerable<string> currentFwHexContent, IEnumerable<string> newFwHexContent)
        {
            // The tool must be connected, not recording and not transferring; otherwise false is
            // returned before the hub is touched. This lookup uses First, so an unknown ID gives
            // false rather than an exception.
            bool success = false;
            MemoryTool tool = null;
            lock (this)
            {
                var tools = ConnectedTools.Where(e => e.ID == toolId);
                if (tools.Any())
                {
                    tool = tools.First();
                }
            }

            if ((tool == null) || !tool.IsConnected || tool.IsRecording || tool.TransferingData)
            {
                return success;
            }

            // The password is the bytes at 65504 through 65535 of the firmware now on the tool,
            // packed in address order. A missing cell shifts the later bytes down and leaves zeros
            // at the end.
            IOrderedEnumerable<MemoryCell> currentVectorTableCells = from c in new HexFileReader(currentFwHexContent, 122880).Parse().Cells where ((c.Address >= 65504) && (c.Address <= 65535)) orderby c.Address select c;
            byte[] password = new byte[32];
            int idx = 0;
            foreach (var c in currentVectorTableCells)
            {
                password[idx++] = c.Value;
            }

            // parse new firmware's int file
            HexFileReader newFwParser = new HexFileReader(newFwHexContent, 122880);
            MemoryBlock newBlock = newFwParser.Parse();

            _fwUpdateLatestAddress = 0;
            _fwUpdateEndAddress = newBlock.HighestModifiedOffset;
            FWUpdatePercentComplete = 0;

            /*
                The int vector table occupies addresses FFE0h to FFFFh. The table is for both the PU1 and PU2 cores. The reset vector is at the highest address, 
                    (FFFE) for the PU1 core and (FFFC) for the PU2 core. The reserved vectors reside within the table for use by the TI-provided software programs.
             */
            MemoryCell[] resetVectorCells = newBlock.Cells.Where(cell => (cell.Address >= 65534) && (cell.Address <= 65535)).OrderBy(cell => cell.Address).ToArray();
            ushort resetVector = resetVectorCells[1].Value;
            resetVector <<= 8;
            resetVector += resetVectorCells[0].Value;
                        
            // The port name is read while the tool is still connected, because it is the key used
            // to reopen the same port as a BSL connection.
            string sn = tool.SerialNumber;
            string port = tool.Connection.Key;
            Stop();

            BSLConnection bslConnection;
            // Firmware 1.6 or later, for example 1.6 or 2.0, is told to enter the bootloader over
            // its own connection; 1.5 and older are simply disconnected. Either path waits 250 ms
            // before opening the port, and each passes a different flag to CreateFromPortName.
            if (tool.FWVersion.Major > 1 || (tool.FWVersion.Major == 1 && tool.FWVersion.Minor >= 6))
            {
                await tool.EnterBootLoader();
                await Task.Delay(TimeSpan.FromMilliseconds(250));

                bslConnection = await BSLConnection.CreateFromPortName(log, port, false);
            }
            else
            {
                tool.Connection.Disconnect();
                await Task.Delay(TimeSpan.FromMilliseconds(250));

                bslConnection = await BSLConnection.CreateFromPortName(log, port, true);
            }

            // From here, the unlock, info flash, lock toggle, write and reset vector steps match
            // ProgramFirmware step for step.
            if ((bslConnection != null) && bslConnection.IsOpen)
            {
                // Unlock Firmware
                BSLCommand cmd = new BSLCommand(BSLCommand.CMD_Code.UploadPasswordAndCheckAccess);
                cmd.Data = password;
                success = await bslConnection.ExecuteCommand(cmd);

                if (success && bslConnection.IsOpen)
                {
                    success = await ReportInfoFlash(bslConnection);
                }

                if (success && bslConnection.IsOpen)
                {
                    /*
                        The BSL operations are executed from segment D of flash memory (1E00h to 1FFFh). Modifications can be performed 
                        after the device is unlocked by executing the desired operations using the BSL UPLOAD and DOWNLOAD commands.
                    */
                    cmd = new BSLCommand(BSLCommand.CMD_Code.ToggleInfoFlashLock);
                    cmd.Address = 0x2100;
                    success = await bslConnection.ExecuteCommand(cmd);
                }

                if (success && bslConnection.IsOpen)
                {
                    bslConnection.WriteFlashProgressEvent += BslConnection_WriteFlashProgressEvent;
                    int rangeStartAddress = 0;
                    int priorCellAddress = 0xFFFFFF;
                    List<byte> bytesToWrite = new List<byte>();
                    foreach (MemoryCell cell in newBlock.Cells)
                    {
                        if (!cell.Modified || (cell.Address != (priorCellAddress + 1)))
                        {
                            // Write outstanding bytes
                            if (bytesToWrite.Any())
                            {
                                success = await bslConnection.WriteFlashMemory((ushort)rangeStartAddress, bytesToWrite.ToArray());
                                bytesToWrite = new List<byte>();

                                if (!success || !bslConnection.IsOpen)
                                {
                                    break;
                                }
                            }
                        }

                        if (cell.Modified)
                        {
                            if (!bytesToWrite.Any())
                            {
                                rangeStartAddress = cell.Address;
                            }
                            bytesToWrite.Add(cell.Value);
                            priorCellAddress = cell.Address;
                        }
                    }

                    if ((bytesToWrite.Any()) && (success && bslConnection.IsOpen))
                    {
                        success = await bslConnection.WriteFlashMemory((ushort)rangeStartAddress, bytesToWrite.ToArray());
                        bytesToWrite = null;
                    }

                    bslConnection.WriteFlashProgressEvent -= BslConnection_WriteFlashProgressEvent;

                    // Set Reset Vector
                    if (success && bslConnection.IsOpen)
                    {
                        FWUpdatePercentComplete = 100.0;
                        cmd = new BSLCommand(BSLCommand.CMD_Code.LoadProgramCounter);
                        cmd.Address = resetVector;
                        success = await bslConnection.ExecuteCommand(cmd);
                    }
                }

                if (bslConnection.IsOpen)
                {
                    bslConnection.Disconnect();
                }
            }

            // Start runs even when no BSL connection opened or a step failed.
            Start();

            return success;
        }

        public void StartRecording(long toolId)
        {
            MemoryTool tool = null;

            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                tool.StartRecording();
            }
        }

        public void StopRecording(long toolId)
        {
            MemoryTool tool = null;
            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                tool.StopRecording();
            }
        }

        /// <summary>
        /// Starts a fresh download from run record 0 into a new recording. If the repository
        /// already holds a recording for this serial number and latest hash, MemoryToolException is
        /// thrown instead. The recording is registered and announced before the transfer is
        /// awaited, so the completion and abort handlers find it in _activeRecordingsByTool.
        /// </summary>
        public async Task TransferSampleData(long toolId)
        {
            MemoryTool tool = null;
            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                if (!_repository.RecordingExists(tool.SerialNumber, tool.LatestRecordingHash))
                {
                    log.LogInfo("MemoryToolManager.TransferSampleData() Creating new Recording and transfering data.");
                    MemoryToolRecording recording = new MemoryToolRecording(tool);
                    recording.PropertyChanged += Recording_PropertyChanged;
                    // Dictionary.Add throws if this tool already has a tracked recording, so a
                    // second transfer cannot start while one is tracked.
                    _activeRecordingsByTool.Add(tool, recording);
                    OnRecordingCreated(recording);
                    await tool.TransferSampleData(0, true);
                }
                else
                {
                    throw new MemoryToolException("Data already saved to recording.");
                }
            }
        }

        public void AbortDataTransfer(long toolId)
        {
            MemoryTool tool = null;

            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                tool.AbortDataTransfer();
            }
        }

        public void EraseErrorLog(long toolId)
        {
            MemoryTool tool = null;

            lock (this)
            {
                tool = ConnectedTools.Where(e => e.ID == toolId).Single();
            }

            if (tool != null)
            {
                tool.EraseErrorLog();
            }
        }

        /// <summary>
        /// Searches only recordings whose transfer is still tracked, comparing hashes byte for
        /// byte; the first match is returned, and recording is null when nothing matches.
        /// </summary>
        public bool TryGetActiveRecording(byte[] hash, out MemoryToolRecording recording)
        {
            bool found = false;
            var recordings = _activeRecordingsByTool.Values.Where(r => r.Hash.SequenceEqual(hash));
            if (recordings.Any())
            {
                recording = recordings.First();
                found = true;
            }
            else
            {
                recording = null;
            }

            return found;
        }

        public void Start()
        {
            // Stopped is cleared before the hub starts, so a tool found and synchronized right
            // away is not disconnected by the Synchronized check.
            Stopped = false;
            _toolHub.Start();
        }

        public void Stop()
        {
            _toolHub.Stop();
            Stopped = true;
        }

        public void Shutdown()
        {
            // The hub is stopped and unhooked first, so no new tools are added while the rest are
            // closed.
            Stop();
            _toolHub.Connections.CollectionChanged -= Connections_CollectionChanged;

            List<MemoryTool> tools = null;
            lock (this)
            {
                // The copy is taken because each disconnect raises an IsConnected change that
                // removes the tool from ConnectedTools. Tools in the middle of a data transfer are
                // left connected.
                tools = new List<MemoryTool>(ConnectedTools);
            }

            foreach (var tool in tools)
            {
                if (tool.IsConnected && !tool.TransferingData)
                {
                    tool.Connection.Disconnect();
                }
            }
        }

        public void SetBackupPath(string path)
        {
            log.LogTrace("MemoryToolManager.SetBackupPath(" + path + ")");
            // Null or empty input throws ArgumentException. Otherwise the folder is created if
            // needed and a trailing backslash is ensured, so BackupRecording can append a file
            // name; for example, Backups becomes Backups\.
            if (string.IsNullOrEmpty(path))
            {
                log.LogError("MemoryToolManager.SetBackupPath: Invalid path: " + path);
                throw new ArgumentException("bad path");
            }

            if (!Directory.Exists(path))
            {
                log.LogInfo("MemoryToolManager.SetBackupPath: Creating " + path);
                Directory.CreateDirectory(path);
            }

            if (path.Last() != '\\')
            {
                path += "\\";
            }

            _backupPath = path;
            log.LogInfo("Repository backup path: " + path);
        }

        public static MemoryToolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new MemoryToolManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private async Task<MemoryToolRecording> DiscoverRecording(MemoryTool tool)
        {
            // The repository lookup runs on the thread pool. A null result means there is no saved
            // recording for this serial number and latest hash, and then no created event is
            // raised.
            var recording = await Task.Run(() =>
            {
                MemoryToolRecording r = _repository.TryGetRecording(tool.SerialNumber, tool.LatestRecordingHash);

                return r;
            });

            // A saved recording that is open already is used again, not opened twice.
            recording = (recording == null) ? null : RecordingManager.Instance.OpenRecording(recording)?.MTRecording ?? recording;

            if (recording != null)
            {
                OnRecordingCreated(recording);
            }

            return recording;
        }

        private void OnRecordingCreated(MemoryToolRecording recording)
        {
            log.LogDebug("MemoryToolManager.OnRecordingCreated()");
            RecordingCreatedEvent?.Invoke(this, new RecordingArgs(recording));
        }

        /// <summary>
        /// Reads info flash in two 0x80-byte reads that reuse one command object. The read at
        /// 0x1080 holds SegB in its first half and SegA in its second; the read at 0x1000 holds
        /// SegD, then SegC. InfoFlashDataEvent is raised only when both reads succeed, and false is
        /// returned for a null or closed connection.
        /// </summary>
        private async Task<bool> ReportInfoFlash(BSLConnection bslConnection)
        {
            bool success = false;
            if ((bslConnection != null) && bslConnection.IsOpen)
            {
                BSLCommand cmd = new BSLCommand(BSLCommand.CMD_Code.ReportInformationFlash);
                cmd.Address = 0x1080;
                cmd.Length = 0x80;
                success = await bslConnection.ExecuteCommand(cmd);

                if (success)
                {
                    byte[] SegA = new byte[0x40];
                    byte[] SegB = new byte[0x40];
                    Array.Copy(cmd.Data, 0x40, SegA, 0, 0x40);
                    Array.Copy(cmd.Data, 0, SegB, 0, 0x40);

                    cmd.Address = 0x1000;
                    cmd.Length = 0x80;
                    success = await bslConnection.ExecuteCommand(cmd);

                    if (success)
                    {
                        byte[] SegC = new byte[0x40];
                        byte[] SegD = new byte[0x40];
                        Array.Copy(cmd.Data, 0x40, SegC, 0, 0x40);
                        Array.Copy(cmd.Data, 0, SegD, 0, 0x40);

                        InfoFlashDataEvent?.Invoke(this, new InfoFlashData(SegA, SegB, SegC, SegD));
                    }
                }
            }

            return success;
        }

        private async void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled here; a tool is removed when its IsConnected turns false
            // in Tool_PropertyChanged. A new connection whose MemoryTool comes back null or not
            // connected is ignored.
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    MemoryTool newTool = await MemoryTool.CreateFromConnectedTool(newItem as ToolConnection);
                    if (newTool != null && newTool.IsConnected)
                    {
                        // Handlers are attached before the tool joins ConnectedTools;
                        // Tool_PropertyChanged detaches them again when it removes the tool.
                        newTool.PropertyChanged += Tool_PropertyChanged;
                        newTool.DataTransferCompleteEvent += Tool_DataTransferComplete;
                        newTool.DataTransferAbortedEvent += Tool_DataTransferAborted;
                        lock (this)
                        {
                            ConnectedTools.Add(newTool);
                            LastConnectedTool = newTool;
                            ConnectedToolCount++;
                        }

                        MemoryToolAdded?.Invoke(this, new ToolArgs(newTool));

                        if (!newTool.IsRecording)
                        {
                            await newTool.FetchDetailedStatus();
                        }
                    }
                }
            }
        }

        private async void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any property not listed below are ignored.
            MemoryTool tool = sender as MemoryTool;
            switch (e.PropertyName)
            {
                case nameof(MemoryTool.IsConnected):
                    if (!tool.IsConnected)
                    {
                        bool bRemoved = false;
                        lock (this)
                        {
                            // The Contains check keeps a repeated disconnect notice from
                            // decrementing the count or raising MemoryToolRemoved a second time.
                            if (ConnectedTools.Contains(tool))
                            {
                                tool.PropertyChanged -= Tool_PropertyChanged;
                                tool.DataTransferCompleteEvent -= Tool_DataTransferComplete;
                                tool.DataTransferAbortedEvent -= Tool_DataTransferAborted;
                                ConnectedTools.Remove(tool);
                                ConnectedToolCount--;
                                bRemoved = true;
                            }
                        }

                        if (bRemoved)
                        {
                            MemoryToolRemoved?.Invoke(this, new ToolArgs(tool));
                        }
                    }
                    break;

                case nameof(MemoryTool.Synchronized):
                    if (Stopped && tool.Synchronized)
                    {
                        tool.Connection.Disconnect();
                    }
                    break;

                case nameof(MemoryTool.LatestRecordingHash):
                    // The transfer resumes after the run records already saved for this hash, so
                    // the sample data is not downloaded twice; the saved recording takes the new
                    // runs and is saved again when it is complete.
                    var recording = await DiscoverRecording(tool);
                    // A transfer resumes only for a tool that is not recording, not synchronized
                    // and free of invalid data; otherwise the found recording is only announced by
                    // DiscoverRecording.
                    if ((recording != null) && !tool.IsRecording && !tool.Synchronized && !tool.InvalidData)
                    {
                        int firstRunRecord = recording.ResumeTransfer(tool);
                        recording.PropertyChanged += Recording_PropertyChanged;
                        _activeRecordingsByTool.Add(tool, recording);
                        await tool.TransferSampleData(firstRunRecord, false);
                    }
                    break;

                case nameof(MemoryTool.InvalidData):
                    // Saves at most one invalid-data recording per serial number and hash, named
                    // after the default base file name plus _invalid_data. No sample transfer is
                    // started for it.
                    if (tool.InvalidData && !_repository.RecordingExists(tool.SerialNumber, tool.LatestRecordingHash))
                    {
                        log.LogInfo("MemoryToolManager.Tool_PropertyChanged() Creating and Saving new Recording for invalid data.");
                        MemoryToolRecording invalidRecording = new MemoryToolRecording(tool);
                        invalidRecording.Description = "Invalid Data from " + tool.SerialNumber;
                        invalidRecording.Name = invalidRecording.GetDefaultBaseFileName(false) + "_invalid_data";
                        await _repository.SaveRecording(invalidRecording);
                    }
                    break;
            }
        }


        private void Tool_DataTransferComplete(object sender, EventArgs e)
        {
            MemoryTool tool = sender as MemoryTool;
            log.LogInfo("MemoryToolManager.Tool_DataTransferComplete(" + tool.SerialNumber + ")");

            MemoryToolRecording recording;
            // This only drops the tool from the active set. The recording keeps its
            // Recording_PropertyChanged subscription, so it is still saved when it reports
            // Complete.
            if (_activeRecordingsByTool.TryGetValue(tool, out recording))
            {
                _activeRecordingsByTool.Remove(tool);
            }
        }

        private void Tool_DataTransferAborted(object sender, EventArgs e)
        {
            MemoryTool tool = sender as MemoryTool;
            log.LogInfo("MemoryToolManager.Tool_DataTransferAborted(" + tool.SerialNumber + ")");

            MemoryToolRecording recording;
            // Unlike completion, an abort also detaches Recording_PropertyChanged, so the partial
            // recording is not saved by that handler, and it is announced through
            // RecordingAbortedEvent.
            if (_activeRecordingsByTool.TryGetValue(tool, out recording))
            {
                recording.PropertyChanged -= Recording_PropertyChanged;
                _activeRecordingsByTool.Remove(tool);
                RecordingAbortedEvent?.Invoke(this, new RecordingArgs(recording));
            }
        }

        private async void Recording_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MemoryToolRecording recording = sender as MemoryToolRecording;
            switch (e.PropertyName)
            {
                case nameof(MemoryToolRecording.Complete):
                    if (recording.Complete)
                    {
                        // Detaching first makes the save happen once per recording, even if
                        // Complete changes again. AddToRecentRecordings and BackupRecording both
                        // read FullPath, so they come after the repository save.
                        recording.PropertyChanged -= Recording_PropertyChanged;
                        log.LogVerbose("    Saving " + recording.Summary);

                        RecordingCompleteEvent?.Invoke(this, new RecordingArgs(recording));

                        await _repository.SaveRecording(recording);
                        recording.SaveBatteryJobs();
                        AppConfig.Instance.AddToRecentRecordings(recording, recording.FullPath);
                        RecordingSavedEvent?.Invoke(this, new RecordingArgs(recording));
                        await BackupRecording(recording);
                    }
                    break;
            }
        }

        /// <summary>
        /// No backup is made without a backup path or a saved file. The backup of a resumed
        /// recording replaces the earlier one.
        /// </summary>
        private async Task BackupRecording(MemoryToolRecording recording)
        {
            if (!string.IsNullOrEmpty(_backupPath) && !string.IsNullOrEmpty(recording.FullPath))
            {
                // The copy runs on the thread pool. The target is the backup folder, which
                // SetBackupPath ends with a backslash, plus the recording's own file name.
                string backupFullName = _backupPath + recording.CreateFileName();
                await Task.Run(() =>
                {
                    log.LogVerbose("MemoryToolManager.BackupRecording() to " + backupFullName);
                    System.IO.File.Copy(recording.FullPath, backupFullName, true);
                });
            }
        }

        /// <summary>
        /// Null until SetBackupPath succeeds.
        /// </summary>
        private string _backupPath;

        private int _fwUpdateEndAddress;
        private int _fwUpdateLatestAddress;
        /// <summary>
        /// The percentage is the last written address divided by the image's highest modified
        /// address. For example, an end of 0x9FFF and a recent address of 0x5000 give about 50. It
        /// is recomputed on each progress event during a firmware write.
        /// </summary>
        private void BslConnection_WriteFlashProgressEvent(object sender, TransferProgress e)
        {
            _fwUpdateLatestAddress = e.RecentAddress;
            FWUpdatePercentComplete = ((double)_fwUpdateLatestAddress / _fwUpdateEndAddress) * 100.0;
        }

        private ToolHub _toolHub;
        private IMemoryToolRepository _repository;
        /// <summary>
        /// Maps each tool to the recording its current transfer fills. Entries are added in
        /// TransferSampleData and on resume, and removed when the transfer completes or aborts.
        /// </summary>
        private Dictionary<MemoryTool, MemoryToolRecording> _activeRecordingsByTool;
    }
}
