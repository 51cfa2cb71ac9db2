// Stand-in for the Intel HEX parsing libraries that 002 (Coshx.IntelHexParser) and 003 (IntelHexFormatReader)
// use; neither is served by a package registry. One parser serves both surfaces.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IntelHexFormatReader
{
    /// <summary>
    /// Parses Intel HEX records: 00 data, 01 end of file, 02 extended segment address, 04 extended
    /// linear address (03/05 start addresses are read and ignored). Each record's checksum is checked;
    /// a bad line throws FormatException. Blank lines are skipped.
    /// </summary>
    internal static class IntelHexRecords
    {
        public static IEnumerable<KeyValuePair<int, byte>> Parse(IEnumerable<string> lines)
        {
            int baseAddress = 0;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                if (line[0] != ':' || line.Length < 11 || (line.Length - 1) % 2 != 0)
                    throw new FormatException("Not an Intel HEX record: " + line);

                byte[] rec = new byte[(line.Length - 1) / 2];
                byte sum = 0;
                for (int i = 0; i < rec.Length; i++)
                {
                    rec[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber);
                    sum += rec[i];
                }
                int count = rec[0];
                if (rec.Length != count + 5) throw new FormatException("Record length mismatch: " + line);
                if (sum != 0) throw new FormatException("Record checksum error: " + line);

                int offset = (rec[1] << 8) | rec[2];
                switch (rec[3])
                {
                    case 0x00:
                        for (int i = 0; i < count; i++)
                            yield return new KeyValuePair<int, byte>(baseAddress + offset + i, rec[4 + i]);
                        break;
                    case 0x01:
                        yield break;
                    case 0x02:
                        baseAddress = ((rec[4] << 8) | rec[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = ((rec[4] << 8) | rec[5]) << 16;
                        break;
                    case 0x03:
                    case 0x05:
                        break;
                    default:
                        throw new FormatException("Unknown record type: " + line);
                }
            }
        }
    }
}
