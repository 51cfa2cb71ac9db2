// Stand-in for the MSP430BSL library (the MSP430 serial bootstrap loader, a device no registry serves):
// a loader command as MemoryToolManager builds it.
namespace MSP430BSL
{
    public class BSLCommand
    {
        public enum CMD_Code
        {
            UploadPasswordAndCheckAccess,
            ReportInformationFlash,
            ToggleInfoFlashLock,
            LoadProgramCounter
        }

        public BSLCommand(CMD_Code code)
        {
            Code = code;
        }

        public CMD_Code Code { get; private set; }

        /// <summary>Data sent with the command (the password), or read back by it.</summary>
        public byte[] Data { get; set; }

        public ushort Address { get; set; }

        public ushort Length { get; set; }
    }
}
