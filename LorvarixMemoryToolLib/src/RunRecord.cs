/*
 * Decodes one fixed 32-byte run record from tool flash into an object that can be serialized to
 * JSON and protobuf. CreateFromFirmwareEncoding first checks for the erased 0xFF pattern. It
 * returns null for a fully blank slot and builds a partial invalid record when only the stop half
 * is erased. Otherwise it decodes every field, reads the flag bits according to the firmware
 * version, and checks the stop address against the start address.
 */
using Lorvarix.MemoryToolLib.Utils;
using Lorvarix.SmartBattery.Model;
using System;
using ProtoBuf;
using Newtonsoft.Json;

namespace Lorvarix.MemoryToolLib
{
	[Serializable]
	[ProtoContract]
	public class RunRecord
	{
		/// <summary>
		/// Byte offsets inside the record; the sample count is read as 24 bits (bytes 17–19), and
		/// the addresses, times and CRC as 32 bits.
		/// </summary>
		public const int RUN_REC_FLASH_SIZE = 32;
		const int RUN_REC_OFFSET_STEP = 0;
		const int RUN_REC_OFFSET_START_ADDR = 1;
		const int RUN_REC_OFFSET_START_TIME = 5;
		const int RUN_REC_OFFSET_STOP_ADDR = 9;
		const int RUN_REC_OFFSET_STOP_TIME = 13;
		const int RUN_REC_OFFSET_NUM_RECS = 17;
		const int RUN_REC_OFFSET_NUM_SKIPPED = 20;
		const int RUN_REC_OFFSET_CRC = 23;
		const int RUN_REC_OFFSET_FLAG = 27;
		const int RUN_REC_OFFSET_BATTERY_INDEX = 28;
		const int RUN_REC_OFFSET_RESERVED = 29;

		/// <summary>
		/// Flag bits of byte 27: bits 0 and 2 are cleared for done and stopped, bit 1 is set for
		/// interrupted.
		/// </summary>
		const uint RUN_REC_MASK_NOT_DONE = 0x1;
		const uint RUN_REC_MASK_INTERRUPTED = 0x2;
		const uint RUN_REC_MASK_NOT_STOPPED = 0x4;

		[JsonProperty]
		[ProtoMember(1)]
		public uint ProgramStepNumber { get; protected set; }

		[JsonIgnore]
		public int ProgramStepIndex
		{
			// Converts the one-based step number to a zero-based index; a step byte of 0 gives -1.
			get { return (int)ProgramStepNumber - 1; }
		}
		[JsonProperty]
		[ProtoMember(2)]
		public uint StartAddress { get; protected set; }

		[JsonProperty]
		[ProtoMember(3)]
		public uint StopAddress { get; protected set; }

		[JsonProperty]
		[ProtoMember(4)]
		public uint CRC { get; protected set; }

		[JsonProperty]
		[ProtoMember(5)]
		public uint NumberOfSamples { get; protected set; }

		[JsonProperty]
		[ProtoMember(6)]
		public TimeSpan StartTime { get; protected set; }

		[JsonProperty]
		[ProtoMember(7)]
		public TimeSpan StopTime { get; protected set; }

		[JsonProperty]
		[ProtoMember(8)]
		public bool Done { get; protected set; }

		[JsonProperty]
		[ProtoMember(9)]
		public bool Interrupted { get; protected set; }

		[JsonProperty]
		[ProtoMember(10)]
		public bool Stopped { get; protected set; }

		[JsonProperty]
		[ProtoMember(11)]
		public string BatterySerialNumber { get; protected set; }

		[JsonIgnore]
		public bool Invalid { get; set; }

		public static RunRecord CreateFromFirmwareEncoding(byte[] byteArray, int offset, byte versionMajor, byte versionMinor, Lorvarix.SmartBattery.Model.Battery[] batteryTable)
		{
			// Needs a whole record at offset, e.g. offset 10 needs at least 42 bytes, else null.
			if (byteArray.Length < (offset + RunRecord.RUN_REC_FLASH_SIZE)) return null;
			bool invalidRunRec = true;
			// The record counts as invalid when every byte from the stop address to the end is
			// still 0xFF, meaning the stop half was never written.
			for(int i = RunRecord.RUN_REC_FLASH_SIZE - 1; i >= (RunRecord.RUN_REC_OFFSET_STOP_ADDR); --i)
			{
				if (byteArray[offset + i] != 0xFF)
				{
					invalidRunRec = false;
					break;
				}
			}
			bool blankRunRec;
			if (invalidRunRec)
			{
				// run rec may be invalid because run forced stop
				blankRunRec = true;
				// If the first nine bytes are also 0xFF, the slot is fully erased and yields null
				// rather than an object.
				for (int i = 0; i < RunRecord.RUN_REC_OFFSET_STOP_ADDR; ++i)
				{
					if (byteArray[offset + i] != 0xFF)
					{
						blankRunRec = false;
						break;
					}
				}
			}
			else
			{
				blankRunRec = false;
			}
			if (blankRunRec) return null; // blank
			RunRecord runRecord = new RunRecord();
			runRecord.ProgramStepNumber = byteArray[offset + RunRecord.RUN_REC_OFFSET_STEP];
			runRecord.StartAddress = ToolEncoding.DecodeUInt32(byteArray, offset + RunRecord.RUN_REC_OFFSET_START_ADDR);
			uint seconds = ToolEncoding.DecodeUInt32(byteArray, offset + RunRecord.RUN_REC_OFFSET_START_TIME);
			runRecord.StartTime = TimeSpan.FromSeconds(seconds);
			// Invalid records carry only step, start address and start time; StopAddress keeps the
			// constructor's 0xFFFFFFFF.
			if (invalidRunRec)
			{
				runRecord.Invalid = true;
			}
			else
			{
				runRecord.Invalid = false;
				runRecord.StopAddress = ToolEncoding.DecodeUInt32(byteArray, offset + RunRecord.RUN_REC_OFFSET_STOP_ADDR);
				seconds = ToolEncoding.DecodeUInt32(byteArray, offset + RunRecord.RUN_REC_OFFSET_STOP_TIME);
				runRecord.StopTime = TimeSpan.FromSeconds(seconds);
				runRecord.NumberOfSamples = ToolEncoding.DecodeUInt24(byteArray, offset + RunRecord.RUN_REC_OFFSET_NUM_RECS);
				runRecord.CRC = ToolEncoding.DecodeUInt32(byteArray, offset + RunRecord.RUN_REC_OFFSET_CRC);
				seconds = byteArray[offset + RunRecord.RUN_REC_OFFSET_FLAG];

				runRecord.Done = ((seconds & RunRecord.RUN_REC_MASK_NOT_DONE) == 0);
				// Before firnware/tool version 0.37.0 interrupted runs did not have stop addr or stop time but do contains skips and crc == 0xffffffff
				if (versionMajor == 0 && versionMinor <= 36)
				{
					// For 0.36 and earlier the flag bits are not used: an all-ones CRC marks an
					// interrupted run, and Stopped is always false.
					runRecord.Interrupted = (runRecord.CRC == 0xFFFFFFFF);
					runRecord.Stopped = false;
				}
				else
				{
					runRecord.Interrupted = ((seconds & RunRecord.RUN_REC_MASK_INTERRUPTED) != 0);
					runRecord.Stopped = ((seconds & RunRecord.RUN_REC_MASK_NOT_STOPPED) == 0);
				}

				seconds = byteArray[offset + RunRecord.RUN_REC_OFFSET_BATTERY_INDEX];
				// A battery index of 0xFF, or one at or past the table length, gives an empty
				// serial number.
				if (seconds != 0xFF && batteryTable.Length > seconds) // 0xFF = invalid
				{
					runRecord.BatterySerialNumber = batteryTable[seconds].SerialNumber;
				}
				else
				{
					runRecord.BatterySerialNumber = string.Empty;
				}

				// A stop address below start minus one is marked invalid; a stop of 0xFFFFFFFF
				// wraps to 0 in StopAddress + 1, so it is flagged for any nonzero start.
				if (runRecord.StopAddress + 1 < runRecord.StartAddress)
				{
					runRecord.StopAddress = 0xFFFFFFFF;
					runRecord.Invalid = true;
				}
				if (runRecord.Interrupted && runRecord.Stopped)
				{
					runRecord.Invalid = true;
				}
				if (!runRecord.Invalid)
				{
					// Caps the count by what the address range holds at 3 bytes per sample, e.g.
					// start 0x100 and stop 0x12B give 44 / 3 = 14.
					uint calcSamples = (runRecord.StopAddress + 1 - runRecord.StartAddress) / 3;
					if (runRecord.NumberOfSamples > calcSamples)
						runRecord.NumberOfSamples = calcSamples;
				}
			}
			return runRecord;
		}

		public RunRecord()
		{
			StopAddress = 0xFFFFFFFF;
		}
	}
}
