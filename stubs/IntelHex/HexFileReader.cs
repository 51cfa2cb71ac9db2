// Stand-in for the IntelHexFormatReader library used by 003's firmware update (not served by a
// package registry): it parses for real through IntelHexRecords.
using System;
using System.Collections.Generic;
using IntelHexFormatReader.Model;

namespace IntelHexFormatReader
{
    public class HexFileReader
    {
        private readonly IEnumerable<string> _lines;
        private readonly int _memorySize;

        public HexFileReader(IEnumerable<string> hexLines, int memorySize)
        {
            _lines = hexLines;
            _memorySize = memorySize;
        }

        /// <summary>
        /// One cell per address 0..memorySize-1 (Address == index); cells not in the file hold 0xFF
        /// (erased flash) and are not Modified. An address outside the memory throws.
        /// </summary>
        public MemoryBlock Parse()
        {
            var block = new MemoryBlock(_memorySize);
            foreach (var kv in IntelHexRecords.Parse(_lines))
            {
                if (kv.Key < 0 || kv.Key >= _memorySize)
                    throw new IndexOutOfRangeException("Address 0x" + kv.Key.ToString("X") + " is outside the memory.");
                block.Cells[kv.Key].Value = kv.Value;
                block.Cells[kv.Key].Modified = true;
                block.HighestModifiedOffset = Math.Max(block.HighestModifiedOffset, kv.Key);
            }
            return block;
        }
    }
}

namespace IntelHexFormatReader.Model
{
    public class MemoryBlock
    {
        public MemoryBlock(int size)
        {
            Cells = new MemoryCell[size];
            for (int i = 0; i < size; i++)
            {
                Cells[i] = new MemoryCell { Address = i, Value = 0xFF };
            }
        }

        public MemoryCell[] Cells { get; private set; }
        public int HighestModifiedOffset { get; set; }
    }

    public class MemoryCell
    {
        public int Address { get; set; }
        public byte Value { get; set; }
        public bool Modified { get; set; }
    }
}
