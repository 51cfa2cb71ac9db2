namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// Check values of the tool's data. crc16 is CRC-16/XMODEM (polynomial 0x1021, MSB first, no
    /// reflection, no final XOR; the caller passes the initial value, 0 for a PA block). Checksum is
    /// the 8-bit sum of the bytes (modulo 256), as stored in the calibration block's last byte.
    /// </summary>
    public static class CRC
    {
        public static uint crc16(uint seed, byte[] data, int offset, int count)
        {
            uint crc = seed & 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (uint)data[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = ((crc & 0x8000) != 0) ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }

        public static byte Checksum(byte[] data, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum += data[i];
            }
            return sum;
        }
    }
}
