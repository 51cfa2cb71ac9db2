// Stand-in for the Coshx.IntelHexParser library used by 002's CalibrationFile.FromIntelHex (not served
// by a package registry): it parses for real through IntelHexRecords.
using System;
using System.Collections.Generic;
using IntelHexFormatReader;

namespace Coshx.IntelHexParser
{
    public class Serializer
    {
        /// <summary>
        /// Returns the image from address 0 up to the highest address written; gaps hold 0xFF.
        /// </summary>
        public byte[] Deserialize(string text)
        {
            var cells = new List<KeyValuePair<int, byte>>(IntelHexRecords.Parse(text.Split('\n')));
            int size = 0;
            foreach (var kv in cells) size = Math.Max(size, kv.Key + 1);
            byte[] image = new byte[size];
            for (int i = 0; i < size; i++) image[i] = 0xFF;
            foreach (var kv in cells) image[kv.Key] = kv.Value;
            return image;
        }
    }
}
