/*
 * Decodes a firmware error log made of 16-byte entries into MemoryToolError objects.
 * CreateFromFirmwareEncoding turns one entry into an object, and builds a readable ErrorDataString
 * for some code ranges. It returns null when the slot is empty (code byte 0xFF) or the code is not
 * a defined MemoryToolErrorCode. DecodeErrorLog treats the buffer as a ring of entries and finds
 * where the filled run starts. It then calls CreateFromFirmwareEncoding slot by slot, stops at the
 * first null, and numbers the results from 1 in the order read.
 */
using System;
using System.Collections.Generic;
using Lorvarix.MemoryToolLib.Utils;

namespace Lorvarix.MemoryToolLib
{
    public class MemoryToolError
    {
        private const int ErrorLogEntrySize = 16;  // error encoding size in firmware

        public int Ordinal { get; set; }
        public MemoryToolErrorCode ErrorCode { get; set; }
        public TimeSpan UpTime { get; set; }
        public UInt32 PCounts { get; set; }
        public UInt32 TCounts { get; set; }
        public byte[] ErrorData { get; set; }
        public string ErrorDataString { get; set; }


        /// <summary>
        /// Entry layout from offset: 1 code byte, 4 bytes of uptime in seconds, 3 bytes PCounts, 3
        /// bytes TCounts and 5 bytes ErrorData, 16 bytes in all.
        /// </summary>
        public static MemoryToolError CreateFromFirmwareEncoding(byte[] byteArray, int offset = 0)
        {
            if (byteArray.Length < ErrorLogEntrySize)
            {
                return null;
            }
            // A 0xFF code byte marks an unused slot. Both that and an unknown code yield null,
            // which DecodeErrorLog takes as the end of a run.
            if (byteArray[offset] == 0xFF || !Enum.IsDefined(typeof(MemoryToolErrorCode), (int)byteArray[offset]))
            {
                // undefined
                return null;
            }

            MemoryToolError item = new MemoryToolError();
            item.ErrorCode = (MemoryToolErrorCode)byteArray[offset];

            offset++;

            UInt32 seconds = ToolEncoding.DecodeUInt32(byteArray, offset, false);
            offset += 4;
            item.UpTime = TimeSpan.FromSeconds(seconds);

            item.PCounts = ToolEncoding.DecodeUInt24(byteArray, offset, false);
            offset += 3;

            item.TCounts = ToolEncoding.DecodeUInt24(byteArray, offset, false);
            offset += 3;

            item.ErrorData = new byte[5];
            Array.Copy(byteArray, offset, item.ErrorData, 0, 5);

            // Codes from BatteryNotRechargeable through BatteryLowAtDeployment get the I2C text.
            // The two codes just after BatteryLowAtDeployment get the interrupt-count text. Both
            // ranges depend on the enum's numeric order.
            int i2cErrorCode = (int)MemoryToolErrorCode.BatteryNotRechargeable;
            int batteryErrorCode = (int)MemoryToolErrorCode.BatteryLowAtDeployment;
            int interruptErrorCode = batteryErrorCode + 1;

            if ((int)item.ErrorCode >= i2cErrorCode && (int)item.ErrorCode <= batteryErrorCode)
            {
                item.ErrorDataString = "I2C Device Address: 0x" + item.ErrorData[0].ToString("X2");
                item.ErrorDataString += ", failure type: ";
                // Example: ErrorData starting 0x48, 2, 5 gives "I2C Device Address: 0x48, failure
                // type: Timeout, # of failures: 5".
                if (item.ErrorData[1] == 1)
                {
                    item.ErrorDataString += "NAK";
                }
                else if (item.ErrorData[1] == 2)
                {
                    item.ErrorDataString += "Timeout";
                }
                else if (item.ErrorData[1] == 3)
                {
                    item.ErrorDataString += "Checksum";
                }
                else
                {
                    item.ErrorDataString += "Unrecognized";
                }
                item.ErrorDataString += ", # of failures: " + item.ErrorData[2].ToString();
            }
            else if ((int)item.ErrorCode >= interruptErrorCode && (int)item.ErrorCode <= interruptErrorCode + 1)
            {
                item.ErrorDataString = "# of TIC interrupts detected: " + item.ErrorData[0].ToString();
                item.ErrorDataString += ", # of 0.1s interrupts detected: " + item.ErrorData[1].ToString();
            }
            else
            {
                // All other codes keep only the raw ErrorData bytes.
                item.ErrorDataString = String.Empty;
            }

            return item;
        }

        public static IEnumerable<MemoryToolError> DecodeErrorLog(byte[] byteArray, int offset = 0)
        {
            int size = byteArray.Length;
            int availableSize = size - offset;
            // At least two whole entries must fit after offset, and the span must be an exact
            // multiple of 16 bytes, else ArgumentOutOfRangeException is thrown.
            if (availableSize < 32 || (availableSize % ErrorLogEntrySize != 0))
            {
                throw new ArgumentOutOfRangeException();
            }

            List<MemoryToolError> list = new List<MemoryToolError>();
            int ordinal = 1;

            bool locatePos = false;

            // If the first or the last slot is empty, the filled entries form one run that starts
            // at the first non-empty slot.
            if (byteArray[offset] == 0xFF || byteArray[size - ErrorLogEntrySize] == 0xFF)
            {
                locatePos = true;
            }

            if (locatePos)
            {
                // Skips leading empty slots in 16-byte steps. If every slot is empty, an empty
                // list is returned.
                for (; offset < size && byteArray[offset] == 0xFF; offset += ErrorLogEntrySize);

                if (offset >= size)
                {
                    return list;
                }

                MemoryToolError error = null;
                do
                {
                    error = MemoryToolError.CreateFromFirmwareEncoding(byteArray, offset);

                    if (error != null)
                    {
                        error.Ordinal = ordinal++;
                        list.Add(error);
                    }

                    offset += ErrorLogEntrySize;
                    if (offset >= size)
                    {
                        break;
                    }
                }
                while (error != null);
            }
            else
            {
                // Both end slots are filled here. The code scans back from the last slot to the
                // nearest empty slot, then reads the run after it first, followed by the slots
                // from offset up to that gap.
                int n = size - ErrorLogEntrySize;
                for (; n >= offset && byteArray[n] != 0xFF; n -= ErrorLogEntrySize) ;
                // If no empty slot exists, n ends back at offset. endOfOldData then equals offset,
                // and the whole buffer is read in a single pass.
                n += ErrorLogEntrySize;

                int endOfOldData = n;
                MemoryToolError error = null;
                do
                {
                    error = MemoryToolError.CreateFromFirmwareEncoding(byteArray, n);
                    if (error != null)
                    {
                        error.Ordinal = ordinal++;
                        list.Add(error);
                    }
                    n += ErrorLogEntrySize;
                }
                while (n < size && error != null);

                // Example with four slots A, B, empty, C: C at 48 is read first, then A and B. The
                // empty slot at 32 stops the loop, giving C=1, A=2, B=3.
                if (offset < endOfOldData)
                {
                    do
                    {
                        error = MemoryToolError.CreateFromFirmwareEncoding(byteArray, offset);
                        if (error != null)
                        {
                            error.Ordinal = ordinal++;
                            list.Add(error);
                        }
                        offset += ErrorLogEntrySize;
                    }
                    while (offset < endOfOldData && error != null);
                }
            }

            return list;
        }
    }
}
