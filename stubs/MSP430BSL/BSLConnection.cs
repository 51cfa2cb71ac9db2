// Stand-in for the MSP430BSL library (the MSP430 serial bootstrap loader, a device no registry serves).
// Nothing goes to a serial port: the loader answers from an in-memory image of the chip's 64 KiB address
// space (erased flash reads 0xFF), which WriteFlashMemory writes into and ReportInformationFlash reads back.
// As on the chip, the password is the interrupt vector table (0xFFE0-0xFFFF), and segment A of the
// information flash (0x10C0-0x10FF) is written only while its lock is toggled off.
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenrivel.Logger;

namespace MSP430BSL
{
    public class BSLConnection
    {
        private const int VectorTable = 0xFFE0;
        private const int SegmentA = 0x10C0;
        private const int SegmentAEnd = 0x1100;
        private const int BlockSize = 240;

        // The one device on the loader; it keeps its memory from one connection to the next.
        private static readonly byte[] Memory = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();

        private readonly ILogger _log;
        private bool _unlocked;
        // Set again each time the device enters the loader.
        private bool _segmentALocked = true;

        private BSLConnection(ILogger log)
        {
            _log = log;
            IsOpen = true;
        }

        public event EventHandler<TransferProgress> WriteFlashProgressEvent;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Opens the loader on a port; with invokeBsl the device is first reset into its loader (a device
        /// already in it needs no entry sequence).
        /// </summary>
        public static Task<BSLConnection> CreateFromPortName(ILogger log, string portName, bool invokeBsl)
        {
            log?.LogInfo("BSL opened on " + portName + (invokeBsl ? " (loader invoked)" : ""));
            return Task.FromResult(new BSLConnection(log));
        }

        public Task<bool> ExecuteCommand(BSLCommand cmd)
        {
            bool success = IsOpen && (_unlocked || cmd.Code == BSLCommand.CMD_Code.UploadPasswordAndCheckAccess);
            if (success)
            {
                switch (cmd.Code)
                {
                    case BSLCommand.CMD_Code.UploadPasswordAndCheckAccess:
                        // The vector table as it stands: all 0xFF while the image is erased.
                        _unlocked = cmd.Data != null && cmd.Data.SequenceEqual(Memory.Skip(VectorTable));
                        success = _unlocked;
                        break;
                    case BSLCommand.CMD_Code.ReportInformationFlash:
                        success = cmd.Address + cmd.Length <= Memory.Length;
                        cmd.Data = success ? Memory.Skip(cmd.Address).Take(cmd.Length).ToArray() : null;
                        break;
                    case BSLCommand.CMD_Code.ToggleInfoFlashLock:
                        _segmentALocked = !_segmentALocked;
                        break;
                    case BSLCommand.CMD_Code.LoadProgramCounter:
                        _log?.LogInfo("BSL program counter loaded with 0x" + cmd.Address.ToString("X4"));
                        break;
                }
            }
            if (!success)
            {
                _log?.LogWarn("BSL command " + cmd.Code + " refused");
            }
            return Task.FromResult(success);
        }

        /// <summary>Writes the bytes from the address on, in blocks, reporting the progress after each block.</summary>
        public Task<bool> WriteFlashMemory(ushort address, byte[] data)
        {
            int end = address + data.Length;
            bool writesSegmentA = address < SegmentAEnd && end > SegmentA;
            if (!IsOpen || !_unlocked || end > Memory.Length || (writesSegmentA && _segmentALocked))
            {
                _log?.LogWarn("BSL write of " + data.Length + " bytes at 0x" + address.ToString("X4") + " refused");
                return Task.FromResult(false);
            }
            for (int offset = 0; offset < data.Length; offset += BlockSize)
            {
                int count = Math.Min(BlockSize, data.Length - offset);
                Array.Copy(data, offset, Memory, address + offset, count);
                WriteFlashProgressEvent?.Invoke(this, new TransferProgress(address + offset + count - 1));
            }
            return Task.FromResult(true);
        }

        public void Disconnect()
        {
            IsOpen = false;
            _unlocked = false;
        }
    }
}
