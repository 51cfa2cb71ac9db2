using System;

namespace Lorvarix.MemoryToolLib.Utils
{
    public class ToolEncoding
        
    {


        public static byte[] EncodeUInt16(UInt16 value, bool bigEndian = false)
        {
            byte[] buffer;
            
            // Use the machine's conventions when the encoding format is little endian, 
            // since most machines will be little endian and this can avoid copies
            if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
            {
                buffer = BitConverter.GetBytes(value);
            }
            else
            {
                // Big endian encoding
                buffer = new byte[sizeof(UInt16)];
                buffer[0] = (byte)((value >> 8) & 0xFF);
                buffer[1] = (byte)((value) & 0xFF);

            }

            return buffer;
        }

        public static byte[] EncodeInt16(Int16 value, bool bigEndian = false)
        {
            return EncodeUInt16((UInt16)value, bigEndian);
        }

        public static byte[] EncodeUInt24(UInt32 value, bool bigEndian = false)
        {
            byte[] buffer;

            if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
            {
                // Little endian encoding
                buffer = new Byte[3];
                buffer[0] = (Byte)((value) & 0xFF);
                buffer[1] = (Byte)((value >> 8) & 0xFF);
                buffer[2] = (Byte)((value >> 16) & 0xFF);

            }
            else
            {
                // Big endian encoding
                buffer = new Byte[3];
                buffer[0] = (Byte)((value >> 16) & 0xFF);
                buffer[1] = (Byte)((value >> 8) & 0xFF);
                buffer[2] = (Byte)((value) & 0xFF);

            }

            return buffer;
        }

        public static byte[] EncodeInt24(Int32 value, bool bigEndian = false)
        {
            byte[] buffer;


            if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
            {
                // Little endian encoding
                buffer = new Byte[3];
                buffer[0] = (Byte)((value) & 0xFF);
                buffer[1] = (Byte)((value >> 8) & 0xFF);
                buffer[2] = (Byte)((value >> 16) & 0xFF);

            }
            else
            {
                // Big endian encoding
                buffer = new Byte[3];
                buffer[0] = (Byte)((value >> 16) & 0xFF);
                buffer[1] = (Byte)((value >> 8) & 0xFF);
                buffer[2] = (Byte)((value) & 0xFF);

            }

            return buffer;
        }

        public static byte[] EncodeUInt32(UInt32 value, bool bigEndian = false)
        {
            byte[] buffer;

            // Use the machine's conventions when the encoding format is little endian, 
            // since most machines will be little endian and this can avoid copies
            if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
            {
                buffer = BitConverter.GetBytes(value);
            }
            else
            {
                // Big endian encoding
                buffer = new byte[sizeof(UInt32)];
                buffer[0] = (byte)((value >> 24) & 0xFF);
                buffer[1] = (byte)((value >> 16) & 0xFF);
                buffer[2] = (byte)((value >> 8) & 0xFF);
                buffer[3] = (byte)((value) & 0xFF);

            }

            return buffer;
        }

        public static byte[] EncodeInt32(Int32 value, bool bigEndian = false)
        {
            return EncodeUInt32((UInt32)value, bigEndian);
        }

        public static byte[] EncodeFloat32(Double value, bool bigEndian = false)
        {
            // DAQ device protocol defines payloads in little endian format with 32-bits per value
            byte[] bytesFlipped;
            byte[] bytesFloat = new byte[sizeof(Single)];
            bytesFloat = BitConverter.GetBytes((float)value); 

            bytesFlipped = new byte[4];

            // Use the machine's conventions when the encoding format is little endian, 
            // since most machines will be little endian and this can avoid copies
            if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
            {
                bytesFlipped = bytesFloat;
            }
            else
            {
                // Big endian encoding
                bytesFlipped[0] = bytesFloat[3];
                bytesFlipped[1] = bytesFloat[2];
                bytesFlipped[2] = bytesFloat[1];
                bytesFlipped[3] = bytesFloat[0];
            }

            return bytesFlipped;
        }

        public static UInt16 DecodeUInt16(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            UInt16 value = 0;

            if (null != bytes && bytes.Length >= 2)
            {
                // Use the machine's conventions when the encoding format is little endian, 
                // since most machines will be little endian and this can avoid copies
                if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
                {
                    value = BitConverter.ToUInt16(bytes, startIndex);
                }
                else
                {
                    // Big endian decoding
                    value = (UInt16)(bytes[startIndex + 0] << 8);
                    value += bytes[startIndex + 1];
                }
            }

            return value;
        }

        public static Int16 DecodeInt16(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            return (Int16)DecodeUInt16(bytes, startIndex, bigEndian);
        }

        public static UInt32 DecodeUInt24(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            UInt32 value = 0;

            if (null != bytes && bytes.Length >= 3)
            {
                // Use the machine's conventions when the encoding format is little endian, 
                // since most machines will be little endian and this can avoid copies
                if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
                {
                    value = BitConverter.ToUInt16(bytes, startIndex);
                    value += (UInt32)(bytes[startIndex + 2] << 16);
                }
                else
                {
                    // Big endian decoding
                    value = (UInt32)((bytes[startIndex + 0] << 16) + (bytes[startIndex + 1] << 8) + bytes[startIndex + 2]);
                }
            }

            return value;
        }


        public static Int32 DecodeInt24(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            UInt32 value = DecodeUInt24(bytes, startIndex, bigEndian);

            // 24-bit -> 32-bit sign extension conversion
            if ((value & 0x800000) == 0x800000)
                value |= 0xFF000000;

            return (Int32)value;
        }

        public static UInt32 DecodeUInt32(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            UInt32 value = 0;

            if (null != bytes && bytes.Length >= 4)
            {
                // Use the machine's conventions when the encoding format is little endian, 
                // since most machines will be little endian and this can avoid copies
                if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
                {
                    value = BitConverter.ToUInt32(bytes, startIndex);
                }
                else
                {
                    // Big endian decoding
                    value = (UInt32)((bytes[startIndex + 0] << 24) + (bytes[startIndex + 1] << 16) + (bytes[startIndex + 2] << 8) + bytes[startIndex + 3]);
                }
            }

            return value;
        }

        public static Double DecodeFloat32(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            // DAQ device protocol defines payloads in little endian format with 32-bits per value
            Single value = 0.0f;

            if (null != bytes && bytes.Length >= 4)
            {
                // Use the machine's conventions when the encoding format is little endian, 
                // since most machines will be little endian and this can avoid copies
                if ((BitConverter.IsLittleEndian && !bigEndian) || (!BitConverter.IsLittleEndian && bigEndian))
                {
                    value = BitConverter.ToSingle(bytes, startIndex);
                }
                else
                {
                    // Big endian decoding
                    value = BitConverter.ToSingle(new byte[] { bytes[3 + startIndex], bytes[2 + startIndex], bytes[1 + startIndex], bytes[0 + startIndex] }, 0);
                }
            }

            return value;
        }

        public static Int32 DecodeInt32(
                    Byte[] bytes,
                    Int32 startIndex = 0,
                    bool bigEndian = false
            )
        {
            return (Int32)DecodeUInt32(bytes, startIndex, bigEndian);
        }

        public static Int32 DecodeBCD(Byte[] bytes,
                    Int32 startIndex = 0,
                    int nBytes = 1,
                    bool bigEndian = false
        )
        {
            int val = 0;

            int endIndex = startIndex + nBytes;

            if ((bytes != null) && (startIndex >= 0) && (bytes.Length >= endIndex))
            {
                int currentIndex = startIndex;
                int stepIndex = 1;

                if (!bigEndian)
                {
                    currentIndex += nBytes - 1;
                    stepIndex = -1;
                }

                for (int count = 0, i = currentIndex; count < nBytes; ++count, i += stepIndex)
                {
                    int bcdVal = bytes[i] / 16;
                    val *= 10;
                    val += bcdVal;
                    bcdVal = bytes[i] % 16;
                    val *= 10;
                    val += bcdVal;
                }
            }

            return val;
        }
    }
}
