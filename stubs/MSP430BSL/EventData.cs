// Stand-in for the MSP430BSL library (the MSP430 serial bootstrap loader, a device no registry serves):
// the data its events and MemoryToolManager's InfoFlashDataEvent carry.
using System;

namespace MSP430BSL
{
    /// <summary>Progress of a flash write: the highest address written so far.</summary>
    public class TransferProgress : EventArgs
    {
        public TransferProgress(int recentAddress)
        {
            RecentAddress = recentAddress;
        }

        public int RecentAddress { get; private set; }
    }

    /// <summary>The four 64-byte segments of the information flash; nothing reads them back.</summary>
    public class InfoFlashData : EventArgs
    {
        public InfoFlashData(byte[] segA, byte[] segB, byte[] segC, byte[] segD)
        {
        }
    }
}
