using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lorvarix.MemoryToolLib.Utils;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// Provides an abstraction for an ASCII command and response with the ION tool
    /// </summary>
    public class ToolMessage
    {
        #region [ Constructors ]

        /// <summary>
        /// Creates a new message to the tool with no parameters
        /// </summary>
        /// <param name="type"></param>
        public ToolMessage(MessageType type, bool write = false)
        {
            Type = type;
            // This constructor takes a write flag, not a read flag, so by default it builds a read
            // message. The parameterised constructors do the opposite: their read flag defaults to
            // false.
            _read = !write;
            _isSimple = true;
        }

        /// <summary>
        /// Creates a new message to the tool with 1 numerical parameter
        /// </summary>
        /// <param name="type"></param>
        /// <param name="param"></param>
        public ToolMessage(MessageType type, UInt32 param, bool read = false)
        {
            Type = type;
            Param1 = param;
            _read = read;
            _isSimple = false;
        }

        /// <summary>
        /// Creates a new message to the tool with 2 numerical parameters
        /// </summary>
        /// <param name="type"></param>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        public ToolMessage(MessageType type, UInt32 param1, UInt32 param2, bool read = false)
        {
            Type = type;
            Param1 = param1;
            Param2 = param2;
            _read = read;
            _isSimple = false;
        }

        /// <summary>
        /// Creates a new message to the tool with array parameter
        /// </summary>
        /// <param name="type"></param>
        /// <param name="paramBytes"></param>
        public ToolMessage(MessageType type, Byte[] paramBytes)
        {
            Type = type;
            ParamBytes = paramBytes;
            // Array payloads are only ever sent, so this message is always a write.
            _read = false;
            _isSimple = false;
        }


        #endregion

        /// <summary>   
        /// Default read timeout when awaiting a response from the ION tool.
        /// </summary>
        public static uint DefaultReadTimeout = 250;

        /// <summary>   
        /// PING command byte.
        /// </summary>
        static byte _pingCmd = 0x2A; // '*'

        /// <summary>   
        /// PING response byte.
        /// </summary>
        static byte _pingRsp = 0x71; // 'q'

        /// <summary>  
        /// Type of this message. 
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>  
        /// Parameter 1 (if any) associated with this message. 
        /// </summary>
        public UInt32 Param1 { get; set; }

        /// <summary>  
        /// Parameter 2 (if any) associated with this message. 
        /// </summary>
        public UInt32 Param2 { get; set; }

        /// <summary>  
        /// Parameter 3 (if any) associated with this message. 
        /// </summary>
        public UInt32 Param3 { get; set; }

        /// <summary>  
        /// Parameter bytes (if any) associated with this message. 
        /// </summary>
        public Byte[] ParamBytes { get; set; }

        /// <summary>  
        /// Whether this package is simple (no parameters). 
        /// </summary>
        private bool _isSimple;

        /// <summary>  
        /// Whether this package is a read package (or else a write package) 
        /// </summary>
        private bool _read;

        /// <summary>   
        /// Writes this message to the underlying tool communication channel.
        /// </summary>
        public async Task Write(ToolConnection connection)
        {
            // Create the package using ASCII text (make the buffer bigger than any command will require)
            Byte[] bytes = new byte[96];
            Int32 writeIndex = 0;

            if (Type == MessageType.Ping)
            {
                bytes[writeIndex++] = _pingCmd;
            }
            else
            {
                // The MessageType member name goes on the wire verbatim after '#'. Renaming a
                // member therefore changes the command text.
                String message = "#" + Type.ToString();
                if (_read)
                {
                    if (!_isSimple)
                    {
                        message += "=";
                        switch (Type)
                        {
                            case MessageType.CR:
                                // CR sends two 8-digit numbers, and only the first gets the "0X"
                                // prefix. For example, Param1 0x10 and Param2 0x20 give
                                // "#CR=0X0000001000000020?;".
                                message += EncodeHexNumber(Param1, 8);
                                message += EncodeHexNumberNoPrefix(Param2, 8);
                                break;
                            case MessageType.SR:
                            case MessageType.HO:
                            case MessageType.E1:
                            case MessageType.E2:
                            case MessageType.E3:
                            case MessageType.E4:
                            case MessageType.E5:
                            case MessageType.E6:
                            case MessageType.ED:
                                // On a read these types carry a 2-digit parameter. On a write the
                                // E types carry 4 digits.
                                message += EncodeHexNumber(Param1, 2);
                                break;
                        }
                    }
                    // Reads end with "?;" and writes end with ";". A simple read has no "=" part,
                    // as in "#FW?;".
                    message += "?;";
                }
                else
                {
                    if (!_isSimple)
                    {
                        message += "=";
                        switch (Type)
                        {
                            case MessageType.SR:
                            case MessageType.HO:      // 2 digit hex ASCII number
                                // The digit count is a minimum. A Param1 above 0xFF yields more
                                // than 2 digits.
                                message += EncodeHexNumber(Param1, 2);
                                break;
                            case MessageType.PX:     // 8 digit hex ASCII number
                                message += EncodeHexNumber(Param1, 8);
                                break;
                            case MessageType.PA:    // n byte hex payload
                                // The 96-byte buffer caps the payload. "#PA=0X" and ";" take 7
                                // characters, which leaves 89 hex characters, so at most 44 bytes
                                // fit. A longer payload makes Encoding.GetBytes throw
                                // ArgumentException, and a null ParamBytes throws in the foreach.
                                message += EncodeHexString();       
                                break;
                            case MessageType.E1:
                            case MessageType.E2:
                            case MessageType.E3:
                            case MessageType.E4:
                            case MessageType.E5:
                            case MessageType.E6:
                            case MessageType.ED:
                                message += EncodeHexNumber(Param1, 4);
                                break;
                        }
                    }
                    message += ";";
                }

                // Copy the encoded package into the byte buffer
                writeIndex += Encoding.ASCII.GetBytes(message, 0, message.Length, bytes, writeIndex);
            }

            // SR and ST go out one byte per write, with a delay of at least 1 ms between bytes.
            // All other commands go out in a single write.
            if (Type == MessageType.SR || Type == MessageType.ST)
            {
                byte[] byteBuf = new byte[1];
                for (int index = 0; index < writeIndex; ++index)
                {
                    byteBuf[0] = bytes[index];
                    await connection.Write(byteBuf, 1);
                    await Task.Delay(1);
                }
            }
            else {
                // Write the buffer to the tool in a single write
                await connection.Write(bytes, (uint)writeIndex);
            }

        }

        /// <summary>   
        /// Reads a response message from the underlying tool communication channel.
        /// </summary>
        public static async Task<ToolMessage> Read(ToolConnection connection, ToolMessage cmd, uint timeout, bool binary = false)
        {
            // Every failure is caught below and returned as null, so callers never see an
            // exception from here. That includes short reads, protocol mismatches, unknown
            // response types and bad hex digits.
            try
            {
                // Usually return a null message for error conditions

                if (cmd.Type == MessageType.Ping)
                {
                    Byte[] bytes = new byte[1];
                    int read = await connection.Read(bytes, 1, timeout);
                    // Ping is a bare one-byte exchange of '*' and 'q', with no '=' and no
                    // terminator.
                    if (read == 1 && bytes[0] == _pingRsp)
                        return new ToolMessage(MessageType.Ping);
                    else
                        return null;
                }
                
                // Decode the response type
                var type = await DecodeResponseType(connection, timeout);

                // Create a response message that can be populated from the remaining part of the response
                ToolMessage msg = new ToolMessage(type);
                // For a type not listed here, no payload is decoded and only the terminator is
                // checked.
                switch (type)
                {
                    case MessageType.CR:
                    case MessageType.ST:
                        // CR and ST replies are valid only for a read command. Otherwise the
                        // exception becomes a null result.
                        if (cmd._read)
                            msg.Param1 = await DecodeHexNumber(connection, 8, timeout);
                        else
                            throw new ToolProtocolException();
                        break;
                    case MessageType.PN:
                    case MessageType.TN:
                        if (cmd._read)
                            msg.Param1 = await DecodeHexNumber(connection, 2, timeout);
                        else
                            await DecodeAffirmative(connection, timeout);
                        break;
                    case MessageType.PX:
                        if (cmd._read)
                            msg.Param1 = await DecodeHexNumber(connection, 8, timeout);
                        else
                            await DecodeAffirmative(connection, timeout);
                        break;
                    case MessageType.PA:
                        if (cmd._read)
                        {
                            if (binary)
                            {
                                // The binary layout is 256 raw bytes followed by a 2-byte
                                // little-endian value. For example, cc {0x34, 0x12} gives 0x1234.
                                msg.ParamBytes = await DecodeByteString(connection, 256, timeout);
                                var cc = await DecodeByteString(connection, 2, timeout);
                                msg.Param1 = cc[0] + cc[1] * 256u;
                            }
                            else
                            {
                                await DecodeHexPrefix(connection, timeout);
                                // Here 512 hex digits decode to 256 bytes and 4 digits decode to
                                // 2, matching the binary layout. Only the first field carries
                                // "0X".
                                msg.ParamBytes = await DecodeHexString(connection, 512, timeout);
                                var cc = await DecodeHexString(connection, 4, timeout);
                                msg.Param1 = cc[0] + cc[1] * 256u;
                            }
                        }
                        else
                            await DecodeAffirmative(connection, timeout);
                        break;
                    case MessageType.FW:
                        if (cmd._read)
                            await DecodeFWID(connection, msg, timeout);
                        else
                            throw new ToolProtocolException();
                        break;
                    case MessageType.HW:
                        msg.Param1 = await DecodeHexNumber(connection, 2, timeout);
                        break;
                    case MessageType.PR:
                    case MessageType.TR:
                        msg.Param1 = await DecodeHexNumber(connection, 6, timeout);
                        break;
                    case MessageType.PT:
                        await DecodeHexPrefix(connection, timeout);
                        // The 12 hex digits become 6 bytes, read as two 3-byte values at offsets 0
                        // and 3.
                        var tmp = await DecodeHexString(connection, 12, timeout);
                        msg.Param1 = ToolEncoding.DecodeUInt24(tmp, 0, true);
                        msg.Param2 = ToolEncoding.DecodeUInt24(tmp, 3, true);
                        break;
                    case MessageType.SR:
                    case MessageType.HO:
                        // SR and HO are the reverse of CR and ST: they are valid only in reply to
                        // a write, which echoes a 2-digit value.
                        if (cmd._read)
                            throw new ToolProtocolException();
                        else
                            msg.Param1 = await DecodeHexNumber(connection, 2, timeout);
                        break;
                    case MessageType.ER:
                        msg.Param1 = await DecodeHexNumber(connection, 2, timeout);
                        break;
                    case MessageType.IB:
                    case MessageType.IC:
                    case MessageType.ID:
                        msg.ParamBytes = await DecodeByteString(connection, 64, timeout);
                        break;
                    case MessageType.E0:
                    case MessageType.E1:
                    case MessageType.E2:
                    case MessageType.E3:
                    case MessageType.E4:
                    case MessageType.E5:
                    case MessageType.E6:
                    case MessageType.EA:
                    case MessageType.ED:
                    case MessageType.RZ:
                        await DecodeAffirmative(connection, timeout);
                        break;
                }

                // Decode the <CR><LF><NUL> terminator at the end of the response
                if (!binary)
                    await DecodeEndOfResponse(connection, timeout);
                

                // Return the decoded message
                return msg;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>   
        /// Reads a block of bytes... simply a convenience method to wrap the Read method.
        /// </summary>
        /// <param name="connection">The connection to the tool.</param>
        /// <param name="buffer">Destination for the bytes to be read.</param>
        /// <param name="offset">Offset within buffer to start copying from stream.</param>
        /// <param name="count">Number of bytes to read.</param>
        static void ReadBytes(ToolConnection connection, Byte[] buffer, Int32 offset, Int32 count)
        {
            Byte[] outBytes = new byte[count];
            connection.Read(outBytes, (uint)count, ToolMessage.DefaultReadTimeout);
            Array.Copy(outBytes, 0, buffer, offset, count);
        }

        /// <summary>  
        /// Encodes a number into the given number of ASCII HEX digits, without a prefix. 
        /// </summary>
        /// <param name="number">The HEX number to encode as ASCII.</param>
        /// <param name="numDigits">Minimum number of HEX digits.</param>
        /// <returns>Number in "nnnn" format.</returns>
        String EncodeHexNumberNoPrefix(UInt32 number, int numDigits)
        {
            // This builds a format such as "{0:X8}". The width is a minimum, so 0x1F with 8 digits
            // gives "0000001F".
            String format = "{0:X" + String.Format("{0}", numDigits) + "}";
            return String.Format(format, number);
        }

        String EncodeHexNumber(UInt32 number, int numDigits)
        {
            // The uppercase "0X" is the same prefix that DecodeHexPrefix requires on input.
            return @"0X" + EncodeHexNumberNoPrefix(number, numDigits);
        }

        /// <summary>  
        /// Encodes the parameter bytes into ASCII characters, using the tool's convention for Byte arrays. 
        /// </summary>
        /// <returns>The Byte array as ASCII.</returns>
        String EncodeHexString()
        {
            String ascii = "0X";
            foreach (Byte item in ParamBytes)
            {
                // Each byte becomes two uppercase digits, so {0x0A, 0xFF} gives "0X0AFF".
                ascii += String.Format("{0:X2}", item);
            }
            return ascii;
        }

        static async Task<MessageType> DecodeResponseType(ToolConnection connection, uint timeout)
        {
            // The first three bytes should always be a response type and '='
            Byte[] rspBytes = new Byte[3];
            if (await connection.Read(rspBytes, 3, timeout) != 3 || rspBytes[2] != '=')
                throw new ToolProtocolException("3rd char of response was not '=' as expected");

            // The first two characters must match a MessageType member name exactly. Enum.Parse
            // here is case-sensitive and throws ArgumentException for an unknown name, which Read
            // turns into null.
            return (MessageType)Enum.Parse(typeof(MessageType), Encoding.ASCII.GetString(rspBytes, 0, 2));
        }

        static async Task DecodeEndOfResponse(ToolConnection connection, uint timeout)
        {
            // End of ascii response
            Byte[] rspBytes = new Byte[3];
            if (await connection.Read(rspBytes, 3, timeout) != 3 || rspBytes[0] != '\r' || rspBytes[1] != '\n' || rspBytes[2] != '\x00')
                throw new ToolProtocolException("End of message was not <CR><LF><NUL> as expected");
        }

        static async Task DecodeAffirmative(ToolConnection connection, uint timeout)
        {
            // Byte after the "=" should be '1'
            Byte[] rspBytes = new Byte[1];
            if (await connection.Read(rspBytes, 1, timeout) != 1 || rspBytes[0] != '1')
                throw new ToolProtocolException("Did not receive affirmative response as expected");
        }

        static async Task DecodeHexPrefix(ToolConnection connection, uint timeout)
        {
            // Tool HEX data starts with 2 characters of '0X'
            Byte[] rspBytes = new Byte[2];
            await connection.Read(rspBytes, 2, timeout);
            // A lowercase 'x' is rejected.
            if (rspBytes[0] != '0' || rspBytes[1] != 'X')
                throw new ToolProtocolException("Hex prefix expected");
        }

        static async Task<UInt32> DecodeHexNumber(ToolConnection connection, Int32 numDigits, uint timeout)
        {
            await DecodeHexPrefix(connection, timeout);

            Byte[] rspBytes = new Byte[numDigits];
            if (await connection.Read(rspBytes, (uint)numDigits, timeout) != numDigits)
                throw new ToolProtocolException("Incomplete response");
            
            // Non-hex characters make Convert.ToUInt32 throw FormatException. For example,
            // "0000001F" gives 31, and 8 digits fill a UInt32 exactly.
            return Convert.ToUInt32(Encoding.ASCII.GetString(rspBytes), 16);
        }

        static async Task<byte[]> DecodeHexString(ToolConnection connection, Int32 numDigits, uint timeout)
        {
            Byte[] rspBytes = new Byte[numDigits];
            if (await connection.Read(rspBytes, (uint)numDigits, timeout) != numDigits)
                throw new ToolProtocolException("Incomplete response");

            Byte[] twoBytes = new Byte[2];

            // Decoding in place works because pair ctr is read from indices 2*ctr and 2*ctr+1,
            // which are never behind the write index ctr. For example, "0A1B" becomes 0x0A, 0x1B
            // and is then cut to 2 bytes. With an odd digit count the last character is dropped.
            for (int ctr = 0; ctr < rspBytes.Length / 2; ++ctr)
            {
                twoBytes[0] = rspBytes[ctr * 2];
                twoBytes[1] = rspBytes[ctr * 2 + 1];

                rspBytes[ctr] = Convert.ToByte(Encoding.ASCII.GetString(twoBytes), 16);
            }

            Array.Resize(ref rspBytes, numDigits / 2); 

            return rspBytes;
        }

        static async Task<byte[]> DecodeByteString(ToolConnection connection, Int32 numBytes, uint timeout)
        {
            Byte[] rspBytes = new Byte[numBytes];
            if (await connection.Read(rspBytes, (uint)numBytes, timeout) != numBytes)
                throw new ToolProtocolException("Incomplete response");

            return rspBytes;
        }

        static async Task DecodeFWID(ToolConnection connection, ToolMessage msg, uint timeout)
        {
            Byte[] rspBytes = new Byte[6];
            if (await connection.Read(rspBytes, 6, timeout) != 6)
                throw new ToolProtocolException("Incomplete response");

            // The six ASCII decimal digits form three two-digit numbers, so "010203" gives 1, 2,
            // 3. A byte below '0' makes the difference negative, and Convert.ToUInt32 throws
            // OverflowException.
            msg.Param1 = Convert.ToUInt32(rspBytes[0] - '0') * 10 + Convert.ToUInt32(rspBytes[1] - '0');
            msg.Param2 = Convert.ToUInt32(rspBytes[2] - '0') * 10 + Convert.ToUInt32(rspBytes[3] - '0');
            msg.Param3 = Convert.ToUInt32(rspBytes[4] - '0') * 10 + Convert.ToUInt32(rspBytes[5] - '0');
        }

    }
}
