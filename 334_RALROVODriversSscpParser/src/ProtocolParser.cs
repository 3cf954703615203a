/*
 * Builds and parses the telegrams of a request/response protocol spoken with a remote device. Each
 * Create…Message method writes an optional fixed header into a caller's buffer, followed by a
 * big-endian 16-bit function code, a 16-bit payload length and the payload, and PlaceChecksum then
 * appends an FNV-1 or Modbus CRC footer. The matching Process… method skips the header, lets
 * CheckCommonErrorCodes classify the reply and decodes the payload. Instance state ties the calls
 * together: ProcessLoginResponse records the server's protocol version and data-size limit, which
 * later builders and parsers depend on. ProcessRegisterVariableGroup caches variable lists that
 * ProcessReadRegisteredVariablesDirectly needs to split its reply. Static helpers hash data,
 * encode and decode nested tags, and parse an incoming login request for the receiving side.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace RALROVO.Drivers.SscpParser
{

    /// <summary>
    /// Login results and registered groups live in instance fields, so one instance describes the
    /// session state of one connection.
    /// </summary>
    public class ProtocolParser
    {
        /// <summary>
        /// Computes 64-bit FNV-1 over count bytes starting at offset. Each step multiplies by the
        /// FNV prime and then XORs in the byte, and ulong arithmetic wraps modulo 2^64. The result
        /// is what PlaceChecksum appends and what CheckChecksum compares against. A zero count
        /// returns the offset basis unchanged.
        /// </summary>
        public static ulong CalcFNV1Hash(byte[] data, int offset, int count)
        {
            // FNV-1 64-bit offset basis. The L suffix still yields a ulong literal because the
            // value exceeds long.MaxValue.
            ulong hash = 14695981039346656037L;

            // Turns count into an exclusive end index so the loop can advance offset directly.
            count += offset;

            for(; offset < count; offset++)
            {
                hash *= 1099511628211L;
                hash ^= data[offset];
            }

            return hash;
        }

        /// <summary>
        /// Computes 32-bit FNV-1 over the ASCII bytes of name. Encoding.ASCII replaces characters
        /// outside ASCII with '?', so such names hash as if they held question marks. A null name
        /// throws from GetBytes.
        /// </summary>
        public static UInt32 GetStringFNV1Hash32(string name)
        {
        	byte[] name8 = System.Text.Encoding.ASCII.GetBytes(name);
            // FNV-1 32-bit offset basis. The multiply below uses the 32-bit FNV prime and relies
            // on unchecked arithmetic wrapping modulo 2^32.
            UInt32 hash = 2166136261;

            for(int i = 0; i < name8.Length; ++i)
            {
                hash *= 16777619;
                hash ^= name8[i];
            }

            return hash;
        }
        
        /// <summary>
        /// Right-shift amounts that pick the bytes of a 64-bit hash from most to least significant,
        /// so CheckChecksum compares the footer in big-endian order.
        /// </summary>
        private static readonly byte[] m_HashShift = {56, 48, 40, 32, 24, 16, 8, 0};
        /// <summary>
        /// Copies the configured header bytes, if any, to buffer at offset and returns the position
        /// right after them. headerLen reports how many bytes were written, 0 when no header is
        /// set. Every builder calls this first so the function code starts after the header.
        /// </summary>
        private int PlaceHeader(byte[] buffer, int offset, out int headerLen)
        {
            if(m_Header != null)
            {
                Array.Copy(m_Header, 0, buffer, offset, m_Header.Length);
                return offset + (headerLen = m_Header.Length);
            }

            headerLen = 0;
            return offset;
        }

        /// <summary>
        /// Checksums bytes [offset, offset+count) and writes the footer immediately after them,
        /// returning offset+count+checksumLen. Builders pass the message start, so the header is
        /// covered as well. FNV-1 writes 8 bytes and Modbus CRC 2 bytes through BEConverter, and
        /// any other type writes nothing. The buffer must have room for the footer past the
        /// message.
        /// </summary>
        private int PlaceChecksum(byte[] buffer, int offset, int count, out int checksumLen)
        {
            switch (m_Checksum)
            {
                case ChecksumType.FNV1Hash:
                {
                    ulong hash = CalcFNV1Hash(buffer, offset, count);

                    BEConverter.SetUint64ToBuffer(buffer, offset + count, hash);

                    checksumLen = 8;
                }
                    break;

                case ChecksumType.ModbusCrc16:
                {
                    ushort crc = ModbusCrc.CalculateCrc(buffer, offset, count);

                    BEConverter.SetUint16ToBuffer(buffer, offset + count, crc);

                    checksumLen = 2;
                }
                    break;

                default:
                    checksumLen = 0;
                    break;
            }

            return offset + count + checksumLen;
        }

        /// <summary>
        /// Footer size per checksum type. It has to match the lengths PlaceChecksum writes, so
        /// callers can size buffers and find the footer of received telegrams.
        /// </summary>
        public int GetFooterLength()
        {
            switch (m_Checksum)
            {
                case ChecksumType.FNV1Hash:
                    return 8;

                case ChecksumType.ModbusCrc16:
                    return 2;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Recomputes the checksum over dataLength bytes at dataOffset and compares it with the
        /// footer at checksumOffset. FNV-1 is compared byte by byte, most significant first: a hash
        /// of 0x0102030405060708 must appear as 01 02 03 04 05 06 07 08. Modbus CRC is read as a
        /// big-endian 16-bit value. None always passes, and an enum value outside the three named
        /// ones fails.
        /// </summary>
        public bool CheckChecksum(byte[] data, int dataOffset, int dataLength, int checksumOffset)
        {
            switch (m_Checksum)
            {
                case ChecksumType.FNV1Hash:
                {
                    ulong hash = CalcFNV1Hash(data, dataOffset, dataLength);

                    for (int i = 0; i < 8; i++)
                    {
                        if (data[checksumOffset + i] != ((hash >> m_HashShift[i]) & 255))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                case ChecksumType.ModbusCrc16:
                {
                    ushort crc = ModbusCrc.CalculateCrc(data, dataOffset, dataLength);
                    ushort g = BEConverter.GetUint16FromBuffer(data, checksumOffset);

                    return crc == g;
                }

                case ChecksumType.None:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes one tag header and returns the position after it; content bytes are left to the
        /// caller. The high nibble of the first byte holds the tag number, where 15 means an extra
        /// number byte follows. Bit 3 carries the 0x8000 flag of tagNumber. The low three bits hold
        /// the literal content length 0–4, 5 for an extended length, 6 for an opening tag or 7 for
        /// a closing tag. Example: tag 20 with length 300 gives 0xF5, 0x14, 254, 0x01, 0x2C. When
        /// offset is already at or past the buffer end, nothing is written.
        /// </summary>
        public static int CreateTag(byte[] buffer, int offset, UInt32 tagNumber, UInt32 contentLength, TagType tagType)
        {
            if (offset < buffer.Length)
            {
                // Bit 15 of the tag number travels as bit 3 of the first byte and is stripped
                // before the number is encoded; DecodeTag puts it back.
                bool isEncoded = (tagNumber & 32768) != 0;
                tagNumber &= 32767;
                // Numbers 0–14 fit the nibble. Anything larger writes 15 here and the low eight
                // bits of the number in a following byte, so only those eight bits are carried.
                byte tagNumberLowBits = (tagNumber > 14) ? (byte)15 : (byte)tagNumber;
                byte contentLengthLowBits = 0;

                switch (tagType)
                {
                    case TagType.Opening:
                        contentLengthLowBits = 6;
                        break;

                    case TagType.Closing:
                        contentLengthLowBits = 7;
                        break;

                    case TagType.Value:
                        // Lengths up to 4 are stored inline. Larger ones set code 5, and the
                        // length is written after the tag-number byte below.
                        contentLengthLowBits = (contentLength <= 4) ? (byte)contentLength : (byte)5;
                        break;
                }

                buffer[offset++] = (byte)((tagNumberLowBits << 4) | (isEncoded ? 8 : 0) | contentLengthLowBits);

                if (tagNumber > 14)
                {
                    buffer[offset++] = (byte)(tagNumber & 255);
                }

                // Extended length forms: 5–253 as one byte; 254–65534 as marker 254 plus two
                // big-endian bytes; 65535 or more as marker 255 plus four big-endian bytes.
                // Example: 1000 becomes 254, 0x03, 0xE8.
                if (contentLength > 4)
                {
                    if (contentLength < 254)
                    {
                        buffer[offset++] = (byte)contentLength;
                    }
                    else if (contentLength < 65535)
                    {
                        buffer[offset++] = 254;
                        buffer[offset++] = (byte)(contentLength >> 8);
                        buffer[offset++] = (byte)(contentLength & 255);
                    }
                    else
                    {
                        buffer[offset++] = 255;
                        buffer[offset++] = (byte)(contentLength >> 24);
                        buffer[offset++] = (byte)(contentLength >> 16);
                        buffer[offset++] = (byte)(contentLength >> 8);
                        buffer[offset++] = (byte)(contentLength & 255);
                    }
                }
            }

            return offset;
        }

        /// <summary>
        /// Reverses CreateTag and returns the position of the first content byte. It reads the
        /// first byte, then an extra tag-number byte when the nibble is 15, and an extended length
        /// when the length code is 5. Bit 3 is restored as 0x8000 in tagNumber. Running out of
        /// buffer while an extra byte is needed throws ArgumentException. The first byte is read
        /// without a bounds check, so offset must lie inside the buffer.
        /// </summary>
        public static int DecodeTag(byte[] buffer, int offset, out UInt32 tagNumber, out UInt32 contentLength, out TagType tagType)
        {
            byte b1 = buffer[offset++];
            byte tagNumberLowBits = (byte)((byte)(b1 >> 4) & 15);
            bool isEncoded = (b1 & 8) != 0;
            byte contentLengthLowBits = (byte)(b1 & 7);

            if (tagNumberLowBits == 15)
            {
                if (offset < buffer.Length)
                {
                    tagNumber = buffer[offset++];
                }
                else
                {
                    throw new ArgumentException("Incomplete tag number");
                }
            }
            else
            {
                tagNumber = tagNumberLowBits;
            }

            // Restoring the 0x8000 bit keeps encoded and plain tag numbers apart. For example, a
            // first byte of 0x0E decodes to tag 0x8000, opening, with length 0.
            if(isEncoded)
            {
            	tagNumber = 0x8000U | tagNumber;
            }

            switch (contentLengthLowBits)
            {
                case 5:
                {
                    if (offset < buffer.Length)
                    {
                        byte b2 = buffer[offset++];

                        // 254 and 255 mark two- and four-byte big-endian lengths; any other byte
                        // is the length itself.
                        switch (b2)
                        {
                            case 254:

                                if(offset + 2 <= buffer.Length)
                                {
                                    contentLength = (UInt32)((buffer[offset++] << 8) | buffer[offset++]);
                                }
                                else
                                {
                                    throw new ArgumentException("Incomplete tag content length");
                                }

                                break;

                            case 255:
                                if (offset + 4 <= buffer.Length)
                                {
                                    contentLength = (UInt32)((buffer[offset++] << 24) | (buffer[offset++] << 16) | (buffer[offset++] << 8) | buffer[offset++]);
                                }
                                else
                                {
                                    throw new ArgumentException("Incomplete tag content length");
                                }
                                break;

                            default:
                                contentLength = b2;
                                break;
                        }

                        tagType = TagType.Value;
                    }
                    else
                    {
                        throw new ArgumentException("Incomplete tag");
                    }

                    break;
                }

                case 6:
                    contentLength = 0;
                    tagType = TagType.Opening;
                    break;

                case 7:
                    contentLength = 0;
                    tagType = TagType.Closing;
                    break;

                // Codes 0–4 carry the content length directly in the first byte.
                default:
                    contentLength = contentLengthLowBits;
                    tagType = TagType.Value;
                    break;
            }

            return offset;
        }

        /// <summary>
        /// Copies headerLen bytes at offset into a new array. The check also demands four bytes
        /// after the header, enough for the function code and payload length, so a telegram too
        /// short to hold them is rejected before anything is copied.
        /// </summary>
        public static byte[] RetrieveHeader(int headerLen, byte[] data, int offset)
        {
            if (data.Length - offset < (4 + headerLen))
            {
                throw new ArgumentException("Not a valid telegram.");
            }

            byte[] header = new byte[headerLen];

            Array.Copy(data, offset, header, 0, headerLen);

            return header;
        }

        /// <summary>
        /// Fields of a login request as decoded by ParseLoginMessage, in the order
        /// CreateLoginMessage writes them.
        /// </summary>
        public struct LoginMessage
        {
            public byte[] Header;
            public byte RequestedVersion;
            public UInt16 MaxClientDataSize;
            public string UserName;
            public byte[] PasswordHash;
            public string ProxyId;
        }

        /// <summary>
        /// Decodes a login request on the receiving side. After the header it expects function
        /// 0x100 and skips the two-byte payload length. It then reads the requested version, the
        /// client's maximum data size, a UTF-8 user name with a one-byte length, and a password
        /// hash with a one-byte length. For versions above 1 it also reads a UTF-8 proxy id with a
        /// one-byte length. Only the header and function code are length-checked before reading, so
        /// the rest assumes a complete telegram.
        /// </summary>
        public static LoginMessage ParseLoginMessage(int headerLen, byte[] data, int offset)
        {
            if (data.Length - offset < (4 + headerLen))
            {
                throw new ArgumentException("Not a valid login telegram.");
            }

            LoginMessage result;

            result.Header = new byte[headerLen];

            Array.Copy(data, offset, result.Header, 0, headerLen);

            offset += headerLen;

            // The function code is big-endian. Anything other than the login code rejects the
            // telegram with the same message as a too-short one.
            UInt16 function = (UInt16)((data[offset] << 8) | data[offset + 1]);

            if (function != 0X100)
            {
                throw new ArgumentException("Not a valid login telegram.");
            }

            // Offset+2 and +3 hold the payload length, which is not consulted here; fields are
            // found by fixed positions and their own length bytes instead.
            result.RequestedVersion = data[offset + 4];
            result.MaxClientDataSize = (UInt16)((data[offset + 5] << 8) | data[offset + 6]);

            int userNameLen = ((int)data[offset + 7]);

            result.UserName = Encoding.UTF8.GetString(data, offset + 8, userNameLen);
            offset += 8 + userNameLen;

            int passwordHashLen = data[offset];

            result.PasswordHash = new byte[passwordHashLen];
            Array.Copy(data, offset + 1, result.PasswordHash, 0, passwordHashLen);

            offset += 1 + passwordHashLen;

            // Version 1 requests end after the password hash, so the proxy id is read only for
            // higher versions and is otherwise the empty string, never null.
            if (result.RequestedVersion > 1)
            {
                int proxyIdLen = data[offset++];
                result.ProxyId = Encoding.UTF8.GetString(data, offset, proxyIdLen);
            }
            else
            {
                result.ProxyId = "";
            }

            return result;
        }

        /// <summary>
        /// Builds a standalone error reply for function. It writes the header, the function with
        /// both top bits set (0x100 becomes 0xC100), payload length 4 and the 32-bit error code,
        /// then the checksum. The 256-byte scratch buffer is trimmed to the exact telegram length
        /// before it is returned. Its layout is what CheckCommonErrorCodes reads back as an error.
        /// </summary>
        public byte[] CreateErrorResponse(UInt16 function, ErrorCodes errorCode)
        {
            byte[] buffer = new byte[256];
            int offset = 0;

            
            offset = PlaceHeader(buffer, offset, out int headerLen);
            
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (UInt16)(function | SscpErrorMask));
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, 4);
            offset = BEConverter.SetUint32ToBuffer(buffer, offset, (UInt32)errorCode);

            // The checksum range starts at 0 because this buffer begins with the header; offset is
            // the end of the payload.
            PlaceChecksum(buffer, 0, offset, out int footerLen);

            Array.Resize(ref buffer, offset + footerLen);

            return buffer;
        }

        /// <summary>
        /// header may be null for framing without a header. The array is stored by reference, so
        /// later changes to it show up in every telegram. Server-side limits, rights and version
        /// stay at their defaults until ProcessLoginResponse runs.
        /// </summary>
        public ProtocolParser(ushort maxClientDataSize, byte[] header, ChecksumType checksum)
        {
            m_MaxClientDataSize = maxClientDataSize;
            m_RegisteredGroups = new Dictionary<byte, List<VariableDefinition>>();
            m_Checksum = checksum;
            m_Header = header;
        }

        public byte[] Header
        {
            get
            {
                return m_Header;
            }
        }

        /// <summary>
        /// Holds the default value until ProcessLoginResponse has read the rights byte of the login
        /// reply.
        /// </summary>
        public ConnectionRights ConnectionRights
        {
            get
            {
                return m_ConnectionRights;
            }
        }

        public int MaxClientDataSize
        {
            get
            {
                return m_MaxClientDataSize;
            }
        }

        /// <summary>
        /// Zero until ProcessLoginResponse reads it from the server. Direct writes and metadata
        /// requests use it as the bound on their payload.
        /// </summary>
        public int MaxServerDataSize
        {
            get
            {
                return m_MaxServerDataSize;
            }
        }

        /// <summary>
        /// Set from the login reply. RetrieveData expects a leading timestamp in full reads only
        /// for versions 3 and lower.
        /// </summary>
        public byte ServerProtocolVersion
        {
            get
            {
                return m_ServerProtocolVersion;
            }
        }

        public Guid RemoteImageGuid
        {
            get
            {
                return m_RemoteImageGuid;
            }
        }

        /// <summary>
        /// Zero unless the login reply carries the optional control code 3.
        /// </summary>
        public UInt32 RemoteImageUniqueId
        {
            get
            {
                return m_RemoteImageUniqueId;
            }
        }

        /// <summary>
        /// Writes a login request at offset and returns its total length, including header and
        /// footer. Null user name, password and proxy id become empty strings. The password is sent
        /// only as the 16-byte MD5 digest of its UTF-8 bytes. The payload holds the requested
        /// version, m_MaxClientDataSize, the length-prefixed user name and the length-prefixed
        /// digest. For versions above 1, a length-prefixed proxy id follows.
        /// </summary>
        public int CreateLoginMessage(byte[] buffer, int offset, string userName, string password, string proxyId, byte requestedProtocolVersion)
        {
            int messageStart = offset;
            int headerLen;

            offset = PlaceHeader(buffer, offset, out headerLen);

            if (password == null)
            {
                password = string.Empty;
            }

            if (userName == null)
            {
                userName = string.Empty;
            }

            // IsNullOrEmpty also covers null. An empty id is still sent, as a zero length byte,
            // when the version is above 1.
            if (string.IsNullOrEmpty(proxyId))
            {
                proxyId = string.Empty;
            }


            byte[] hashedPassword;
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                hashedPassword = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            }

            byte[] userNameEncoded = Encoding.UTF8.GetBytes(userName);

            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncLogin);

            // The five bytes cover the version (1), the maximum client data size (2), and the user
            // name and digest length bytes (1 each). Example: user "ab" gives 2 + 16 + 5 = 23.
            // With protocol version 2 and proxy "p1", another 1 + 2 makes 26.
            UInt16 messageDataSize = (UInt16)(userNameEncoded.Length + hashedPassword.Length + 5);

            byte[] proxyIdEncoded = null;
            if (requestedProtocolVersion > 1)
            {
                proxyIdEncoded = Encoding.UTF8.GetBytes(proxyId);
                messageDataSize += (UInt16)(1 + proxyIdEncoded.Length);
            }

            offset = BEConverter.SetUint16ToBuffer(buffer, offset, messageDataSize);

            buffer[offset++] = requestedProtocolVersion;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, m_MaxClientDataSize);

            // Length prefixes are single bytes, so the user name and proxy id are expected to
            // encode to at most 255 UTF-8 bytes.
            buffer[offset++] = (byte)userNameEncoded.Length;
            Array.Copy(userNameEncoded, 0, buffer, offset, userNameEncoded.Length);
            offset += userNameEncoded.Length;

            buffer[offset++] = (byte)hashedPassword.Length;
            Array.Copy(hashedPassword, 0, buffer, offset, hashedPassword.Length);
            offset += hashedPassword.Length;

            if (proxyIdEncoded != null)
            {
                buffer[offset++] = (byte)proxyIdEncoded.Length;
                Array.Copy(proxyIdEncoded, 0, buffer, offset, proxyIdEncoded.Length);
                offset += proxyIdEncoded.Length;
            }

            // Measured from messageStart, so the header is part of both the checksum and the
            // returned length.
            int messageLen = offset - messageStart;

            int footerLen;
            PlaceChecksum(buffer, messageStart, messageLen, out footerLen);

            return messageLen + footerLen;
        }

        /// <summary>
        /// Builds the basic-info read request. It carries a credentials block (serial number, user
        /// name, password digest) and asks for requestedSize bytes of configuration starting at
        /// startOffset. The payload length field is reserved first and back-filled once the payload
        /// is written. Returns the bytes written from offset, including the footer.
        /// </summary>
        public int CreateGetBasicInfo(byte[] buffer, int offset, Int64 serialNumber, string userName, string password, int startOffset, int requestedSize)
        {
            byte[] userNameEncoded = Encoding.UTF8.GetBytes(userName ?? string.Empty);
            byte[] passwordEncoded = Encoding.UTF8.GetBytes(password ?? string.Empty);

            int messageLen = offset;

            messageLen = PlaceHeader(buffer, messageLen, out int headerLen);

            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, SscpFuncGetBasicInfo);

            // Reserves the two-byte payload length. dataLen marks where the payload starts, so its
            // size can be worked out at the end.
            messageLen += 2;

            int dataLen = messageLen;

            // Specification version
            buffer[messageLen++] = 1;

            // Serial number
            if (serialNumber != -1)
            {
                // A serial number of -1 means none, and only a zero length byte is sent. Otherwise
                // length 8 and the 64-bit number follow.
                buffer[messageLen++] = 8;
                messageLen = BEConverter.SetUint64ToBuffer(buffer, messageLen, (ulong)serialNumber);
            }
            else
            {
                buffer[messageLen++] = 0;
            }

            // Username
            messageLen = BEConverter.SetRawDataToBuffer(buffer, messageLen, userNameEncoded, (byte)userNameEncoded.Length);

            // Password
            MD5 md5 = new MD5CryptoServiceProvider();
            // MD5 always yields 16 bytes, so the length byte written next is 16.
            byte[] hashedPassword = md5.ComputeHash(passwordEncoded);

            buffer[messageLen++] = (byte)hashedPassword.Length;
            Array.Copy(hashedPassword, 0, buffer, messageLen, hashedPassword.Length);
            messageLen += hashedPassword.Length;

            // Start Offset
            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, (UInt16)startOffset);

            // Max Length
            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, (UInt16)requestedSize);

            // Back-fills the payload length right after the function code. Example: header 1, no
            // serial, user "ab" gives 1 + 1 + 3 + 17 + 2 + 2 = 26 bytes. Like the checksum range
            // below, this position is counted from the start of buffer.
            BEConverter.SetUint16ToBuffer(buffer, headerLen + 2, (UInt16)(messageLen - dataLen));
            
            PlaceChecksum(buffer, 0, messageLen, out int footerLen);

            messageLen += footerLen;

            return messageLen - offset;
        }

        /// <summary>
        /// Builds a basic-info write that carries one segment of configuration data. It starts with
        /// the credentials block as in CreateGetBasicInfo, then sequenceId, the total
        /// configurationSize and startOffset. Last come dataSize bytes copied from data at
        /// startOffset. Unlike the read request, the payload length is computed up front.
        /// </summary>
        public int CreateSetBasicInfo(byte[] buffer, int offset, Int64 serialNumber, string userName, string password, byte sequenceId, int configurationSize, int startOffset, int dataSize, byte[] data)
        {
            byte[] userNameEncoded = Encoding.UTF8.GetBytes(userName ?? string.Empty);
            byte[] passwordEncoded = Encoding.UTF8.GetBytes(password ?? string.Empty);

            int messageLen = offset;

            messageLen = PlaceHeader(buffer, messageLen, out int headerLen);

            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, SscpFuncSetBasicInfo);

            // Length terms: 2 for the version byte and serial length byte; 8 for a serial number
            // other than -1; 1 plus the name bytes for the length-prefixed user name; 1 + 16 for
            // the digest; 1 for the sequence id; 4 for the two 16-bit fields; then the data.
            // Example: no serial, user "ab" and 100 data bytes give 2 + 3 + 17 + 1 + 4 + 100 =
            // 127.
            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, (ushort)(2 + ((serialNumber != -1) ? 8 : 0) + 1 + userNameEncoded.Length + 1 + 16 + 1 + 4 + dataSize));

            // Specification version
            buffer[messageLen++] = 1;

            // Serial number
            if (serialNumber != -1)
            {
                buffer[messageLen++] = 8;
                messageLen = BEConverter.SetUint64ToBuffer(buffer, messageLen, (ulong)serialNumber);
            }
            else
            {
                buffer[messageLen++] = 0;
            }

            // Username
            messageLen = BEConverter.SetRawDataToBuffer(buffer, messageLen, userNameEncoded, (byte)userNameEncoded.Length);

            // Password
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hashedPassword = md5.ComputeHash(passwordEncoded);

            buffer[messageLen++] = (byte)hashedPassword.Length;
            Array.Copy(hashedPassword, 0, buffer, messageLen, hashedPassword.Length);
            messageLen += hashedPassword.Length;

            // Sequence ID
            buffer[messageLen++] = sequenceId;

            // Configuration Length
            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, (ushort)configurationSize);

            // Start Offset
            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, (ushort)startOffset);

            // Data
            Array.Copy(data, startOffset, buffer, messageLen, dataSize);
            // The copy above reads data from startOffset, so data holds the whole configuration
            // image rather than just this segment.
            messageLen += dataSize;

            PlaceChecksum(buffer, 0, messageLen, out int footerLen);

            messageLen += footerLen;

            return messageLen - offset;
        }

        /// <summary>
        /// Builds a reboot request that carries only the credentials block used by the other
        /// basic-info requests. Its length counts the version and serial-length bytes (2), an
        /// optional 8-byte serial, the length-prefixed user name and the 17-byte digest field.
        /// </summary>
        public int CreateRebootPlcBasic(byte[] buffer, int offset, Int64 serialNumber, string userName, string password)
        {
            byte[] userNameEncoded = Encoding.UTF8.GetBytes(userName ?? string.Empty);
            byte[] passwordEncoded = Encoding.UTF8.GetBytes(password ?? string.Empty);

            int messageLen = offset;

            messageLen = PlaceHeader(buffer, messageLen, out int headerLen);

            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, SscpFuncRebootPlcBasic);

            messageLen = BEConverter.SetUint16ToBuffer(buffer, messageLen, (ushort)(2 + ((serialNumber != -1) ? 8 : 0) + 1 + userNameEncoded.Length + 1 + 16));

            // Specification version
            buffer[messageLen++] = 1;

            // Serial number
            if (serialNumber != -1)
            {
                buffer[messageLen++] = 8;
                messageLen = BEConverter.SetUint64ToBuffer(buffer, messageLen, (ulong)serialNumber);
            }
            else
            {
                buffer[messageLen++] = 0;
            }

            // Username
            messageLen = BEConverter.SetRawDataToBuffer(buffer, messageLen, userNameEncoded, (byte)userNameEncoded.Length);

            // Password
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hashedPassword = md5.ComputeHash(passwordEncoded);

            buffer[messageLen++] = (byte)hashedPassword.Length;
            Array.Copy(hashedPassword, 0, buffer, messageLen, hashedPassword.Length);
            messageLen += hashedPassword.Length;

            PlaceChecksum(buffer, 0, messageLen, out int footerLen);

            messageLen += footerLen;

            return messageLen - offset;
        }

        /// <summary>
        /// Announces an upload. The payload holds the length-prefixed UTF-8 identifier, then the
        /// 32-bit total size and the timestamp, all written at fixed offsets from the end of the
        /// header. The 13 in the length is 1 length byte + 4 size bytes + 8 timestamp bytes. The
        /// returned length adds the 4-byte function and length pair and the header.
        /// </summary>
        public int CreateInitiateSendDataMessage(byte[] buffer, int offset, string dataIdentification, DataTransferProperties dataProperties)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            byte[] identificationEncoded = Encoding.UTF8.GetBytes(dataIdentification);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncInitiateDataSend);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (ushort)(identificationEncoded.Length + 13));

            buffer[offset + 4] = (byte)identificationEncoded.Length;

            Array.Copy(identificationEncoded, 0, buffer, offset + 5, identificationEncoded.Length);

            offset += 5 + identificationEncoded.Length;

            BEConverter.SetUint32ToBuffer(buffer, offset, dataProperties.Size);
            BEConverter.SetDateTimeToBuffer(buffer, offset + 4, dataProperties.TimeStamp);

            // Example: a 10-byte identifier gives payload 23 and a telegram of 27 + headerLen
            // bytes before the footer.
            int messageLength = identificationEncoded.Length + 13 + 4;
            messageLength += headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Writes the next upload chunk from sourceData starting at dataOffset and advances
        /// dataOffset by the bytes placed. The payload is the 32-bit offset followed by the data.
        /// m_MaxDataSize is only set by ProcessLoginResponse, so this has to follow a processed
        /// login. transmissionCompleted turns true once dataOffset reaches the stream length.
        /// </summary>
        public int CreateSendDataChunkMessage(byte[] buffer, int offset, Stream sourceData, ref UInt32 dataOffset, out bool transmissionCompleted)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            UInt32 actualOffset = dataOffset;

            sourceData.Position = actualOffset;

            // Chunk size is the negotiated data size minus the function, length and offset fields
            // and the header, rounded down to an even count and capped by what is left in the
            // stream. Example: m_MaxDataSize 512 and a 1-byte header give 503 & ~1 = 502. With
            // only 300 bytes left, the chunk is 300.
            UInt16 actualSize = (UInt16)Math.Min((UInt16)((UInt16)(m_MaxDataSize - 8 - headerLen) & ~1), sourceData.Length - actualOffset);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncSendDataChunk);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (ushort)(actualSize + 4));

            BEConverter.SetUint32ToBuffer(buffer, offset + 4, actualOffset);

            // Data lands after the 8 bytes of function, length and offset.
            sourceData.Read(buffer, offset + 8, actualSize);

            dataOffset += actualSize;

            transmissionCompleted = (sourceData.Length == dataOffset);

            int messageLength = headerLen + actualSize + 8;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Closes an upload. The 16-bit crc supplied by the caller is the only payload, so the
        /// length field is 2.
        /// </summary>
        public int CreateFinishSendDataMessage(byte[] buffer, int offset, ushort crc)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncFinishDataSend);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 2);

            BEConverter.SetUint16ToBuffer(buffer, offset + 4, crc);

            int messageLength = headerLen + 2 + 4;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Requests a download of dataIdentification, sending the length-prefixed UTF-8 identifier.
        /// ProcessInitiateReceiveData reads the reply.
        /// </summary>
        public int CreateInitiateReceiveDataMessage(byte[] buffer, int offset, string dataIdentification)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            byte[] identificationEncoded = Encoding.UTF8.GetBytes(dataIdentification);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncInitiateDataReceive);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (ushort)(identificationEncoded.Length + 1));

            buffer[offset + 4] = (byte)identificationEncoded.Length;

            Array.Copy(identificationEncoded, 0, buffer, offset + 5, identificationEncoded.Length);

            offset += 5 + identificationEncoded.Length;

            BEConverter.SetUint16ToBuffer(buffer, offset, 0);

            int messageLength = headerLen + identificationEncoded.Length + 5;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Asks for the download chunk at dataOffset. ProcessReceiveDataChunk writes the reply at
        /// the offset the reply itself names.
        /// </summary>
        public int CreateReceiveDataChunkMessage(byte[] buffer, int offset, UInt32 dataOffset)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReceiveDataChunk);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 4);
            BEConverter.SetUint32ToBuffer(buffer, offset + 4, dataOffset);

            int messageLength = headerLen + 8;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// The payload is only the length-prefixed UTF-8 identifier, so its length is the
        /// identifier bytes + 1.
        /// </summary>
        public int CreateDeleteFileMessage(byte[] buffer, int offset, string dataIdentification)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            byte[] identificationEncoded = Encoding.UTF8.GetBytes(dataIdentification);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncDeleteFile);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (ushort)(identificationEncoded.Length + 1));

            buffer[offset + 4] = (byte)identificationEncoded.Length;

            Array.Copy(identificationEncoded, 0, buffer, offset + 5, identificationEncoded.Length);

            offset += 5 + identificationEncoded.Length;

            int messageLength = headerLen + identificationEncoded.Length + 5;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Logout carries no payload: just the function code and a zero length.
        /// </summary>
        public int CreateLogoutMessage(byte[] buffer, int offset)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncLogout);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 0);

            int messageLength = headerLen + 4;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Builds a direct read of variables. It writes the flags, the task id when TaskIdPresent
        /// is set, then each variable's 32-bit uid. When UseOffsetAndLength is set, each uid is
        /// followed by its offset and length. The length field is back-filled once the list is
        /// written. RetrieveData splits the reply using the same variables in the same order, so
        /// the list has to stay unchanged between the two calls.
        /// </summary>
        public int CreateReadVariablesDirectlyMessage(byte[] buffer, int offset, ValueTransferFlags flags, byte taskId, IEnumerable<VariableDefinition> variables)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            // offset2 marks the function code, so offset - offset2 - 4 below is the payload size.
            // Example: no task id and two variables without offsets give 1 + 8 = 9.
            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadVariablesDirectly);
            offset += 4;

            buffer[offset++] = (byte)flags;

            if ((flags & ValueTransferFlags.TaskIdPresent) == ValueTransferFlags.TaskIdPresent)
            {
                buffer[offset++] = taskId;
            }

            foreach(VariableDefinition var in variables)
            {
            	BEConverter.SetUint32ToBuffer(buffer, offset, var.Uid);
            	offset += 4;
            	
            	if((flags & ValueTransferFlags.UseOffsetAndLength) == ValueTransferFlags.UseOffsetAndLength)
            	{
            	    BEConverter.SetUint32ToBuffer(buffer, offset, var.Offset);
            		offset += 4;
            		BEConverter.SetUint32ToBuffer(buffer, offset, var.Length);
            		offset += 4;
            	}
            }

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));

            int messageLength = headerLen + offset - offset2;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Uses the same variable list encoding as a direct read, prefixed with the group id and
        /// flags and without a task id. ProcessRegisterVariableGroup must get the same variables
        /// after the reply, so later group reads can be split.
        /// </summary>
        public int CreateRegisterVariableGroupMessage(byte[] buffer, int offset, byte groupId, ValueTransferFlags flags, IEnumerable<VariableDefinition> variables)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncRegisterVariableGroup);
            offset += 4;

            buffer[offset++] = groupId;
            buffer[offset++] = (byte)flags;

            foreach(VariableDefinition var in variables)
            {
                   	BEConverter.SetUint32ToBuffer(buffer, offset, var.Uid);
                	offset += 4;
                	
                	if((flags & ValueTransferFlags.UseOffsetAndLength) == ValueTransferFlags.UseOffsetAndLength)
                	{
                	    BEConverter.SetUint32ToBuffer(buffer, offset, var.Offset);
                		offset += 4;
                		BEConverter.SetUint32ToBuffer(buffer, offset, var.Length);
                		offset += 4;
                	}
            }

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));

            int messageLength = headerLen + offset - offset2;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Reads a previously registered group, sending only the group id and flags. The variable
        /// list for splitting the reply comes from the cache filled by
        /// ProcessRegisterVariableGroup.
        /// </summary>
        public int CreateReadRegisteredVariablesDirectlyMessage(byte[] buffer, int offset, byte groupId, ValueTransferFlags flags)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadVariableGroupDirectly);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 2);
            buffer[offset + 4] = groupId;
            buffer[offset + 5] = (byte)flags;

            int messageLength = headerLen + 6;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Builds a direct write in two passes over variablesToWrite: first every uid (with offset
        /// and length when UseOffsetAndLength is set), then every value's bytes. The enumerable
        /// must therefore yield the same items in the same order both times. Without
        /// WriteLargeData, a count byte follows the flags and the value bytes are appended. With
        /// it, neither is written. Exceeding the server's data size throws SscpErrorException with
        /// DataTooLong.
        /// </summary>
        public int CreateWriteVariablesDirectlyMessage(byte[] buffer, int offset, ValueTransferFlags flags, byte taskId, IEnumerable<RawHiLoValue> variablesToWrite)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncWriteVariablesDirectly);
            offset += 4;

            bool writeLargeData = ((flags & ValueTransferFlags.WriteLargeData) == ValueTransferFlags.WriteLargeData);

            buffer[offset++] = (byte)flags;

            if ((flags & ValueTransferFlags.TaskIdPresent) == ValueTransferFlags.TaskIdPresent)
            {
                buffer[offset++] = taskId;
            }

            // Position of the count byte. It is zeroed here and incremented once per variable, and
            // exists only without WriteLargeData.
            int varCountOffset = offset;

            if (!writeLargeData)
            {
                offset++;
                buffer[varCountOffset] = 0;
            }

            bool useOffsetAndLength = (flags & ValueTransferFlags.UseOffsetAndLength) == ValueTransferFlags.UseOffsetAndLength;

            foreach (RawHiLoValue variableToWrite in variablesToWrite)
            {
                RawHiLoValue v = variableToWrite;

                // The bound is checked against the absolute write position before each identifier,
                // leaving room for the uid (4) and for offset and length (8). m_MaxServerDataSize
                // is zero before login, so the bound is then negative and the first variable
                // throws.
                int maxDataSize = m_MaxServerDataSize - 4 - (useOffsetAndLength ? 8 : 0);

                if (offset < maxDataSize)
                {
                    if (!writeLargeData)
                    {
                        buffer[varCountOffset]++;
                    }

                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, v.VariableItem.Uid);
					if(useOffsetAndLength)
					{
							offset = BEConverter.SetUint32ToBuffer(buffer, offset, v.VariableItem.Offset);
							offset = BEConverter.SetUint32ToBuffer(buffer, offset, v.VariableItem.Length);
					}
                }
                else
                {
                    throw new SscpErrorException(ErrorCodes.DataTooLong);
                }
            }

            foreach (RawHiLoValue variableToWrite in variablesToWrite)
            {
                // The second pass also reserves room for the value itself. With WriteLargeData no
                // bytes are added, but the position is still checked.
                int maxDataSize = m_MaxServerDataSize - 4 - (useOffsetAndLength ? 8 : 0) - (writeLargeData ? 0 : variableToWrite.Data.Length);

                if (offset < maxDataSize)
                {
                    if (!writeLargeData)
                    {
                        Array.Copy(variableToWrite.Data, 0, buffer, offset, variableToWrite.Data.Length);
                        offset += variableToWrite.Data.Length;
                    }
                }
                else
                {
                    throw new SscpErrorException(ErrorCodes.DataTooLong);
                }
            }

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));

            int messageLength = headerLen + offset - offset2;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Requests metadata for at most maxCountFromMetadata entries. It writes the flags, then
        /// for each entry the uid, a count byte and each metadata id through Set7BitUInt. A zero
        /// limit sends no entries, and a negative one does not stop the loop. When the next entry
        /// could exceed the server's size, SscpTooLongException carries how many entries were
        /// already encoded.
        /// </summary>
        public int CreateReadVariableMetadataMessage(byte[] buffer, int offset, ValueTransferFlags flags, IEnumerable<VariableMetadataRequest> metadata, int maxCountFromMetadata)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadVariableMetadata);
            offset += 4;

            buffer[offset++] = (byte)flags;

            UInt32 varCount = 0;

            foreach (VariableMetadataRequest var in metadata)
            {
                // Post-decrement test: a limit of 2 encodes two entries and stops when the third
                // iteration sees 0.
                if (maxCountFromMetadata-- == 0)
                {
                    break;
                }

                // Each entry must start at least 10 bytes (4 + 1 + 5) below the server's size. The
                // check runs once per entry, not once per id.
                if (offset <= m_MaxServerDataSize - 4 - 1 - 5)
                {
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, var.Uid);

                    buffer[offset++] = (byte)var.Metadata.Length;

                    for (int i = 0; i < var.Metadata.Length; i++)
                    {
                        offset = BEConverter.Set7BitUInt(buffer, offset, (uint)var.Metadata[i]);
                    }
                }
                else
                {
                    throw new SscpTooLongException(varCount, "Messsage too long");
                }

                varCount++;
            }

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));
            int messageLength = headerLen + offset - offset2;
            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Builds alarm commands. Each alarm gets a command byte, uid and offset, then a group
        /// opened with encoded tag 0x8000. The group holds the client identification (tag 0x8000)
        /// and the note (tag 0x8001) as UTF-16 big-endian text without a byte-order mark, then the
        /// matching closing tag. The same strings are repeated for every alarm.
        /// </summary>
        public int CreateAlarmCommandMessage(byte[] buffer, int offset, ValueTransferFlags flags, IEnumerable<AlarmCommandDefinition> alarms, string clientIdentification, string note)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncAlarmCommand);
            offset += 4;

            buffer[offset++] = (byte)flags;

            UInt32 varCount = 0;

            foreach (AlarmCommandDefinition var in alarms)
            {

                // Only the fixed 9-byte part is checked against the server size; the tags and text
                // are written after the check.
                if (offset <= m_MaxServerDataSize - 1 - 4 - 1)
                {
                    buffer[offset++] = (byte)var.Command;
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, var.Uid);
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, var.Offset);

                    // open tag
                    offset = ProtocolParser.CreateTag(buffer, offset, 0x8000, 0, TagType.Opening);

                    // client identification
                    System.Text.Encoding unicode = new System.Text.UnicodeEncoding(true, false);
                    byte[] encodedClientIdentification = unicode.GetBytes(clientIdentification);
                    // Encoded tag number 0 opens as byte 0x0E and closes as 0x0F, which are the
                    // markers ProcessGetAlarmsBuffer skips between. A 10-byte identification value
                    // tag becomes 0x0D followed by length byte 10.
                    offset = ProtocolParser.CreateTag(buffer, offset, 0x8000, (UInt32)encodedClientIdentification.Length, TagType.Value);

                    for (int i = 0; i < encodedClientIdentification.Length; i++)
                    {
                        buffer[offset++] = encodedClientIdentification[i];
                    }

                    // note
                    byte[] encodedNote = unicode.GetBytes(note);
                    // The note tag has number 1 in the high nibble, so a 4-byte note starts with
                    // 0x1C.
                    offset = ProtocolParser.CreateTag(buffer, offset, 0x8001, (UInt32)encodedNote.Length, TagType.Value);

                    for (int i = 0; i < encodedNote.Length; i++)
                    {
                        buffer[offset++] = encodedNote[i];
                    }

                    // close tag
                    offset = ProtocolParser.CreateTag(buffer, offset, 0x8000, 0, TagType.Closing);

                }
                else
                {
                    throw new SscpTooLongException(varCount, "Messsage too long");
                }

                varCount++;
            }
            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));
            int messageLength = headerLen + offset - offset2;
            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Asks for alarms selected by stateMask, a one-byte payload. ProcessGetAlarms decodes the
        /// list in the reply.
        /// </summary>
        public int CreateGetAlarmsMessage(byte[] buffer, int offset, byte stateMask)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetAlarms);
            offset += 4;

            buffer[offset++] = stateMask;

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));
            int messageLength = headerLen + offset - offset2;
            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }



        /// <summary>
        /// Sets or clears read-only mode for the listed variables. It writes flag byte 0x80 to set
        /// or 0x00 to clear, then each 32-bit uid.
        /// </summary>
        public int CreateSetResetReadOnlyModeMessage(byte[] buffer, int offset, bool readOnlyMode, IEnumerable<VariableDefinition> variables)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncSetResetReadOnlyMode);
            offset += 4;

            buffer[offset++] = (byte)(readOnlyMode ? 0x80 : 0x00);

            foreach (VariableDefinition var in variables)
            {
                BEConverter.SetUint32ToBuffer(buffer, offset, var.Uid);
                offset += 4;
            }

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));

            int messageLength = headerLen + offset - offset2;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Requests PLC statistics with an empty payload. ProcessGetPlcStatistics decodes either
        /// the block list or the legacy layout of the reply.
        /// </summary>
        public int CreateGetPlcStatisticsMessage(byte[] buffer, int offset)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetPlcStatistics);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 0);

            int messageLength = 4 + headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// The payload is the single task number byte, so the length field is 1.
        /// </summary>
        public int CreateGetTaskStatisticsMessage(byte[] buffer, int offset, byte taskNumber)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetTaskStatistics);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 1);
            buffer[offset + 4] = taskNumber;

            int messageLength = 5 + headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Requests project metadata. It writes a zero flags byte, an item count back-filled after
        /// the loop, then up to maxCountFromMetadata ids through Set7BitUInt. The limit and
        /// SscpTooLongException behave as in CreateReadVariableMetadataMessage.
        /// </summary>
        public int CreateGetProjectMetadataMessage(byte[] buffer, int offset, IEnumerable<ProjectMetadataId> metadata, int maxCountFromMetadata)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            int offset2 = offset;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetProjectMetadata);
            offset += 4;

            buffer[offset++] = 0;

            int itemCountOffset = offset++;
            UInt32 itemCount = 0;

            foreach (ProjectMetadataId item in metadata)
            {
                if (maxCountFromMetadata-- == 0)
                {
                    break;
                }

                // Each id must start at least 6 bytes below the server's size.
                if (offset <= m_MaxServerDataSize - 1 - 5)
                {
                    offset = BEConverter.Set7BitUInt(buffer, offset, (uint)item);
                }
                else
                {
                    throw new SscpTooLongException(itemCount, "Messsage too long");
                }

                itemCount++;
            }

            // The count byte holds the low eight bits of the number of ids encoded.
            buffer[itemCountOffset] = (byte)itemCount;

            BEConverter.SetUint16ToBuffer(buffer, offset2 + 2, (ushort)(offset - offset2 - 4));

            int messageLength = headerLen + offset - offset2;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// The payload is the 32-bit channel id, so the length field is 4.
        /// </summary>
        public int CreateGetChannelStatisticsMessage(byte[] buffer, int offset, UInt32 channelId)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetChannelStatistics);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 4);
            BEConverter.SetUint32ToBuffer(buffer, offset + 4, channelId);

            int messageLength = 8 + headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Builds a system command. It writes a command byte, then an optional single parameter
        /// byte and an optional long parameter; the payload length is 1 plus the parameter bytes.
        /// Both parameter forms are written starting at offset + 5.
        /// </summary>
        public int CreateExecuteSystemCommandMessage(byte[] buffer, int offset, SystemCommand command, byte? parameter, byte[] parameterLong)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            UInt16 paramLen = 0;

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncExecuteSystemCommand);

            buffer[offset + 4] = (byte)command;

            if (parameter.HasValue)
            {
                paramLen++;
                buffer[offset + 5] = parameter.Value;
            }

            if(parameterLong != null)
            {
            	paramLen += (UInt16)parameterLong.Length;
            	Array.Copy(parameterLong, 0, buffer, offset + 5, parameterLong.Length);
            }

            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (ushort)(1 + paramLen));

            int messageLength = headerLen + 5 + paramLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }
        
        /// <summary>
        /// Sets the device time. The payload is the 64-bit tick count (100-nanosecond DateTime
        /// ticks) of timeStamp converted to UTC, or empty when timeStamp is null.
        /// </summary>
        public int CreateTimeSetupMessage(byte[] buffer, int offset, DateTime? timeStamp)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncTimeSetup);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (UInt16)(timeStamp.HasValue ? 8 : 0));

            if(timeStamp.HasValue)
            {
            	UInt64 ticks = (UInt64)timeStamp.Value.ToUniversalTime().Ticks;
            	BEConverter.SetUint64ToBuffer(buffer, offset + 4, ticks);
            }

            int messageLength = headerLen + 4 + (timeStamp.HasValue ? 8 : 0);

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

        /// <summary>
        /// Extended form that writes command and flags bytes, then optional raw ticks. Unlike
        /// CreateTimeSetupMessage, the timestamp is not converted to UTC, so its Kind decides which
        /// ticks are sent.
        /// </summary>
        public int CreateTimeSetupExtendedMessage(byte[] buffer, int offset, TimeSetupCommand command, byte flags, DateTime? timeStamp)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncTimeSetupExtended);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, (UInt16)(timeStamp.HasValue ? 10 : 2));
            buffer[offset + 4] = (byte)command;
            buffer[offset + 5] = flags;

            if(timeStamp.HasValue)
            {
            	UInt64 ticks = (UInt64)timeStamp.Value.Ticks;
            	BEConverter.SetUint64ToBuffer(buffer, offset + 6, ticks);
            }

            int messageLength = headerLen + 4 + 2 + (timeStamp.HasValue ? 8 : 0);

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }
        
        /// <summary>
        /// Sends opaque data to a channel: the 32-bit channel id, then data unchanged. A null data
        /// sends only the id. ProcessDriverCommandMessage reads progress or results from the reply.
        /// </summary>
        public int CreateDriverCommandMessage(byte[] buffer, int offset, UInt32 channelId, byte[] data)
        {
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

           	offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncDriverCommand);
           	offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)(4 + ((data != null) ? data.Length : 0)));
           	offset = BEConverter.SetUint32ToBuffer(buffer, offset, channelId);
           	

           	int messageLength = 4 + 4;
           	if(data != null)
           	{
					for(int i = 0; i < data.Length; i++)
					{
						buffer[offset++] = data[i];
					}
						
						messageLength += data.Length; 
           	}
           	
            messageLength += headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
        }

		/// <summary>
		/// Requests history for each entry in historyUids between fromUtc and toUtc. It writes an
		/// options byte (0), both timestamps, then for each entry the uid, records to skip and
		/// maximum records. The length arithmetic counts each timestamp as 8 bytes. Example: two
		/// entries give 4 + 1 + 16 + 24 = 45 bytes and a payload length of 41.
		/// </summary>
		public int CreateReadHistoryMessage(byte[] buffer, int offset, DateTime fromUtc, DateTime toUtc, HistoryVariableDefinition[] historyUids)
		{
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);
            
            int expectedLen = 4 + 1 + 8 + 8 + 12 * historyUids.Length;
            
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadHistory);
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)(expectedLen - 4));
            buffer[offset++] = 0; // Options
            offset = BEConverter.SetDateTimeToBuffer(buffer, offset, fromUtc);
            offset = BEConverter.SetDateTimeToBuffer(buffer, offset, toUtc);
            
            for(int i = 0; i < historyUids.Length; ++i)
            {
            	offset = BEConverter.SetUint32ToBuffer(buffer, offset, historyUids[i].Uid);
            	offset = BEConverter.SetUint32ToBuffer(buffer, offset, historyUids[i].SkipNumberOfRecords);
            	offset = BEConverter.SetUint32ToBuffer(buffer, offset, historyUids[i].MaxNumberOfRecords);
            }
            expectedLen += headerLen;
            
            PlaceChecksum(buffer, messageStart, expectedLen, out int footerLen);

            return expectedLen + footerLen;
		}
		
		/// <summary>
		/// Requests part of a task's stack. It sends the task, stack type and a 16-bit start
		/// offset; ProcessGetStacks returns a nextOffset read from the reply.
		/// </summary>
		public int CreateGetStacksMessage(byte[] buffer, int offset, byte taskNumber, StackType stackType, UInt16 stackOffset)
		{
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetStacks);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 4);
            buffer[offset + 4] = taskNumber;
            buffer[offset + 5] = (byte)stackType;
            BEConverter.SetUint16ToBuffer(buffer, offset + 6, stackOffset);

            int messageLength = 4 + 4;

            messageLength += headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;			
		}
		
		/// <summary>
		/// Builds a breakpoint command. It writes an action byte, then uid, offset, task mask and
		/// pass count as 32-bit values, 17 payload bytes in all. The default task mask 0xffffffff
		/// sets all 32 mask bits.
		/// </summary>
		public int CreateManipulateBreakpointMessage(byte[] buffer, int offset, BreakpointAction action, UInt32 uid, UInt32 off, UInt32 taskMask = 0xffffffff, UInt32 passCount = 0, bool enabled = true)
		{
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncManipulateBreakpoint);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 1+16);
            offset += 4;
            buffer[offset++] = (byte)action;
            BEConverter.SetUint32ToBuffer(buffer, offset, uid); offset += 4;
            BEConverter.SetUint32ToBuffer(buffer, offset, off); offset += 4;
            BEConverter.SetUint32ToBuffer(buffer, offset, taskMask); offset += 4;
            BEConverter.SetUint32ToBuffer(buffer, offset, passCount); offset += 4;
            
            int messageLength = 4 + 1 + 16;

            messageLength += headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;
		}
		
		/// <summary>
		/// Debug command: a command byte, then task mask, next uid and next offset as 32-bit
		/// values, 13 payload bytes.
		/// </summary>
		public int CreateDebugCommandMessage(byte[] buffer, int offset, DebugCommand command, UInt32 taskMask, UInt32 nextUid, UInt32 nextOffset)
		{
            int messageStart = offset;
            offset = PlaceHeader(buffer, offset, out int headerLen);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncDebugCommand);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 13);
            offset += 4;
            buffer[offset++] = (byte)command;
            BEConverter.SetUint32ToBuffer(buffer, offset, taskMask); offset += 4;            
            BEConverter.SetUint32ToBuffer(buffer, offset, nextUid); offset += 4;            
            BEConverter.SetUint32ToBuffer(buffer, offset, nextOffset); offset += 4;            
            
            int messageLength = 4 + 1 + 12;

            messageLength += headerLen;

            PlaceChecksum(buffer, messageStart, messageLength, out int footerLen);

            return messageLength + footerLen;			
		}

        /// <summary>
        /// Reads the login reply and stores the session parameters: server protocol version,
        /// maximum server data size, connection rights, the 16-byte image GUID and an optional
        /// unique image id. It must run before chunked uploads, direct writes and metadata
        /// requests, which size themselves from these values. Error replies throw
        /// SscpErrorException; otherwise it returns true.
        /// </summary>
        public bool ProcessLoginResponse(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ushort messageLength = BEConverter.GetUint16FromBuffer(buffer, offset);

            // CheckCommonErrorCodes returns rather than throws for rights and invalid-function
            // replies, so both still become exceptions here.
            ErrorCodes result = CheckCommonErrorCodes(buffer, offset, SscpFuncLogin);

            if (result != ErrorCodes.NoError)
            {
                throw new SscpErrorException(result);
            }

            UInt16 messageDataSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            m_ServerProtocolVersion = buffer[offset + 4];
            m_MaxServerDataSize = BEConverter.GetUint16FromBuffer(buffer, offset + 5);
            m_ConnectionRights = (ConnectionRights)buffer[offset + 7];
            byte[] imageGuid = new byte[16];
            Array.Copy(buffer, offset + 8, imageGuid, 0, 16);
            // Guid(byte[]) treats the first three groups as little-endian, so its string form
            // differs from a plain hex dump of the 16 bytes.
            m_RemoteImageGuid = new Guid(imageGuid);
            m_RemoteImageUniqueId = 0;

            // The payload starts 4 bytes after the function code. Anything past the fixed 20-byte
            // part, at offset + 24, is an optional block.
            int messageEnd = messageDataSize + 4 + offset;

            if (messageEnd > (offset + 24))
            {
                offset += 24;

                // The optional block is framed by 62 and 63. Each control byte is read in turn:
                // code 3 is followed by a 32-bit unique id, and every other code stands alone with
                // no data.
                if (buffer[offset] == 62)
                {
                    offset++;

                    while ((offset < messageEnd) && buffer[offset] != 63)
                    {
                        byte controlCode = buffer[offset++];

                        if (controlCode == 3)
                        {
                            m_RemoteImageUniqueId = BEConverter.GetUint32FromBuffer(buffer, offset);
                            offset += 4;
                        }
                    }
                }
            }

            // Chunk sizes use the smaller of the two sides' limits. Example: client 1024 and
            // server 512 give 512.
            m_MaxDataSize = Math.Min(m_MaxClientDataSize, m_MaxServerDataSize);

            return true;
        }

        /// <summary>
        /// Handles one segment of a configuration read. The payload starts with the total
        /// configuration length, followed by this segment's bytes. On the first segment,
        /// basicInfo.Configuration is allocated to that total. Each call copies at
        /// configurationOffset and advances it, setting MoreSegmentsFollows while the total is not
        /// yet reached. A payload shorter than 6 bytes returns Error without touching basicInfo.
        /// </summary>
        public BasicInfoResult ProcessGetBasicInfo(byte[] buffer, int offset, ref PlcBasicInfo basicInfo, ref int configurationOffset)
        {
            BasicInfoResult result = BasicInfoResult.Error;

            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetBasicInfo);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            offset += 2;

            UInt16 messageLength = BEConverter.GetUint16FromBuffer(buffer, offset);

            offset += 2;

            if (messageLength >= 6)
            {
                result = BasicInfoResult.Ok;

                basicInfo.ConfigurationLength = BEConverter.GetUint16FromBuffer(buffer, offset);

                offset += 2;

                int dataSize = messageLength - 2;

                // Example: total 1000 and payload 402 give 400 data bytes. Since 0 + 400 < 1000,
                // more segments follow, and configurationOffset becomes 400 for a following
                // request.
                if (configurationOffset + dataSize < basicInfo.ConfigurationLength)
                {
                    result |= BasicInfoResult.MoreSegmentsFollows;
                }

                if (basicInfo.Configuration == null)
                {
                    basicInfo.Configuration = new byte[basicInfo.ConfigurationLength];
                }

                // A segment that would overrun the array is not copied, but configurationOffset
                // still advances.
                if ((configurationOffset + dataSize) <= basicInfo.Configuration.Length)
                {
                    Array.Copy(buffer, offset, basicInfo.Configuration, configurationOffset, dataSize);
                }

                configurationOffset += dataSize;
            }

            return result;
        }

        /// <summary>
        /// Parses a basic-info reply into the device description. After two skipped bytes come the
        /// serial number (a length byte, then 8 bytes when present) and an endian flag. Next is a
        /// 32-bit word split into platform id (upper half) and device numeric id (lower half), then
        /// a length-prefixed runtime version. An optional coded block framed by 62 and 63 may
        /// follow, then an optional tag-encoded block after marker 78. Payloads under 9 bytes
        /// return false.
        /// </summary>
        public bool ProcessGetBasicInfoSerialNumber(byte[] buffer, int offset, ref PlcBasicInfo basicInfo)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetBasicInfo);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            offset += 2;

            UInt16 messageLength = BEConverter.GetUint16FromBuffer(buffer, offset);

            offset += 2;

            int endMsg = offset + messageLength;

            if (messageLength >= 9)
            {
                offset += 2;

                // Only a length byte of 8 consumes serial bytes.
                if (buffer[offset++] == 8)
                {
                    basicInfo.SerialNumber = (Int64)BEConverter.GetUint64FromBuffer(buffer, offset);

                    offset += 8;
                }

                // SlaveAddress defaults to 1, or to the first header byte when a header is
                // configured. Code 2 in the block below can override it.
                basicInfo.SlaveAddress = 1;

                if (m_Header != null && m_Header.Length != 0)
                {
                    basicInfo.SlaveAddress = m_Header[0];
                }
                
                basicInfo.BigEndian = buffer[offset++] != 0;

                // Example: word 0x12340056 gives platform id 0x12340000 and device numeric id
                // 0x0056.
                basicInfo.PlatformId = (PlatformId)(BEConverter.GetUint32FromBuffer(buffer, offset) & 0xffff0000);
                UInt16 dnid = (UInt16)(BEConverter.GetUint32FromBuffer(buffer, offset) & 0x0000ffff);
                basicInfo.DeviceNumericId = dnid;

                offset += 4;

                UInt32 runtimeVersion = 0;

                // Only a 4-byte runtime version is decoded; other lengths are skipped.
                // runtimeVersion stays in a local because code 7 below combines it with a firmware
                // word, using 0 when no 4-byte version was read.
                if (buffer[offset++] > 0)
                {
                    int runtimeVerLen = buffer[offset - 1];

                    if (runtimeVerLen == 4)
                    {
                        runtimeVersion = BEConverter.GetUint32FromBuffer(buffer, offset);
                        basicInfo.RuntimeVersion = new PlcBasicInfoVersion(runtimeVersion);
                    }

                    offset += runtimeVerLen;
                }

                // Name stays "<unknown>" unless code 1 appears.
                basicInfo.Name = "<unknown>";
                List<DeviceClass> classes = new List<DeviceClass>();

                if (buffer[offset] == 62)
                {
                    offset++;

                    while ((offset < endMsg) && buffer[offset] != 63)
                    {
                        // Unknown codes consume only their code byte, so parsing stays aligned
                        // only while such codes carry no data.
                        byte tagType = buffer[offset++];

                        switch (tagType)
                        {
                            case 1:
                            {
                                byte[] tmpChar = new byte[2];
                                string data = "";

                                // Reads UTF-16 big-endian characters two bytes at a time, swapping
                                // them on little-endian hosts for Encoding.Unicode, until a zero
                                // pair. That pair is left in place, and the outer loop then
                                // consumes it as two codes that match no case.
                                for (; offset < endMsg; offset += 2)
                                {
                                    if (buffer[offset] == 0 && buffer[offset + 1] == 0)
                                    {
                                        break;
                                    }

                                    tmpChar[0] = BitConverter.IsLittleEndian ? buffer[offset + 1] : buffer[offset];
                                    tmpChar[1] = BitConverter.IsLittleEndian ? buffer[offset] : buffer[offset + 1];
                                    data += System.Text.Encoding.Unicode.GetString(tmpChar);
                                }

                                basicInfo.Name = data;
                            }
                                break;

                            case 2:
                                basicInfo.SlaveAddress = buffer[offset];
                                offset++;
                                break;

                            case 4:
                                basicInfo.TcpServerPort = BEConverter.GetUint16FromBuffer(buffer, offset);
                                offset += 2;
                                break;

                            case 5:
                                basicInfo.SslServerPort = BEConverter.GetUint16FromBuffer(buffer, offset);
                                offset += 2;
                                break;

                            case 6:
                                classes.Add((DeviceClass)BEConverter.GetUint16FromBuffer(buffer, offset));
                                offset += 2;
                                break;

                            case 7:
                                UInt32 firmwareVer = BEConverter.GetUint32FromBuffer(buffer, offset);
                                offset += 4;

                                basicInfo.RuntimeVersion = new PlcBasicInfoVersion(runtimeVersion, firmwareVer);
                                
                                break;

                            case 8:
                                basicInfo.FirmwareVersion = new PlcBasicInfoFwVersion(BEConverter.GetUint32FromBuffer(buffer, offset));
                                offset += 4;
                                break;

                            case 9:
                                basicInfo.MaxSupportedHwConfigurationVersion = (byte)buffer[offset];
                                offset += 1;
                                break;
                        }
                    }

                    // Steps over the closing 63.
                    offset++;
                }

                // Marker 78 opens a tag-encoded block read with DecodeTag. The marker counts as
                // the first open level, and a closing tag with number 4 that brings the depth to
                // zero ends the block.
                if (buffer[offset] == 78)
                {
                    offset++;

                    uint tagOpens = 1;
                    bool exitLoops = false;

                    while ((offset < endMsg) && !exitLoops)
                    {
                        uint tagNumber;
                        uint tagContentLength;
                        TagType tagType;

                        offset = DecodeTag(buffer, offset, out tagNumber, out tagContentLength, out tagType);

                        switch(tagType)
                        {
                            case TagType.Opening:
                                tagOpens++;
                                break;

                            case TagType.Closing:
                                if(tagOpens > 0)
                                {
                                    tagOpens--;
                                }
                                if(tagOpens == 0 && tagNumber == 4)
                                {
                                    exitLoops = true;
                                }
                                break;

                            case TagType.Value:
                                // Tags 0 and 1 are read with fixed sizes of 1 and 2 bytes whatever
                                // their encoded length; other value tags are skipped by their
                                // content length.
                                switch(tagNumber)
                                {
                                    case 0:
                                        basicInfo.LicenseStatus = (LicenseStatus)buffer[offset++];
                                        break;

                                    case 1:
                                        basicInfo.MaxServerDataSize = BEConverter.GetUint16FromBuffer(buffer, offset);
                                        offset += 2;
                                        break;

                                    default:
                                        offset += (int)tagContentLength;
                                        break;
                                }
                                break;

                        }
                    }
                }

                // Classes collects every code-6 entry in reply order, or is an empty array when
                // none appear.
                basicInfo.Classes = classes.ToArray();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads no payload: the method returns NoError or throws the reply's error.
        /// </summary>
        public ErrorCodes ProcessSetBasicInfo(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncSetBasicInfo);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return ErrorCodes.NoError;
        }

        /// <summary>
        /// Reads no payload: the method returns NoError or throws the reply's error.
        /// </summary>
        public ErrorCodes ProcessRebootPlcBasic(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncRebootPlcBasic);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return ErrorCodes.NoError;
        }

        /// <summary>
        /// Classifies a reply at offset, just past the header. Functions 0xFFFF and 0xFFFE are
        /// returned as InsufficientRights and InvalidFunction. Any other function whose low 14 bits
        /// differ from originalFunction throws: InvalidVersion for 0xFFFD, InvalidFunction
        /// otherwise. A matching function with both top bits set is an error reply, whose 32-bit
        /// code follows the length, or Unknown if the payload is shorter than 4. Anything else is
        /// NoError. Example: for request 0x0500, reply 0xC500 with payload 4 returns that code, and
        /// reply 0x8500 returns NoError.
        /// </summary>
        private ErrorCodes CheckCommonErrorCodes(byte[] buffer, int offset, ushort originalFunction)
        {
            UInt16 function = BEConverter.GetUint16FromBuffer(buffer, offset);

            if (function == 65535)
            {
                return ErrorCodes.InsufficientRights;
            }

            if (function == 65534)
            {
                return ErrorCodes.InvalidFunction;
            }

            if ((function & SscpFunctionMask) != originalFunction)
            {
                if (function == 65533)
                {
                    throw new SscpErrorException(ErrorCodes.InvalidVersion);
                }

                throw new SscpErrorException(ErrorCodes.InvalidFunction);
            }

            if ((function & SscpResponseMask) == SscpResponseMask)
            {
                UInt16 dataLength = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

                if (dataLength >= 4)
                {
                    return (ErrorCodes)BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                }

                return ErrorCodes.Unknown;

            }

            return ErrorCodes.NoError;
        }

        /// <summary>
        /// A successful reply has an empty payload. Any payload is treated as failure and raised
        /// with a message chosen by its error code, even when errCode is NoError.
        /// </summary>
        public bool ProcessInitiateSendData(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncInitiateDataSend);

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            if (dataLen != 0)
            {
                switch (errCode)
                {
                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    case ErrorCodes.TransmissionInProgress:
                        throw new SscpErrorException(errCode, "Transmission in progres");

                    case ErrorCodes.FileNameTooLong:
                        throw new SscpErrorException(errCode, "File name too long");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            return true;
        }

        /// <summary>
        /// On success, the reply's 32-bit offset is returned as confirmedDataOffset. A success
        /// without it, or any error, throws.
        /// </summary>
        public bool ProcessSendDataChunk(byte[] buffer, int offset, out UInt32 confirmedDataOffset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncSendDataChunk);

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            switch (errCode)
            {
                case ErrorCodes.NoError:
                    if (dataLen >= 4)
                    {
                        confirmedDataOffset = BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                    }
                    else
                    {
                        throw new SscpErrorException(ErrorCodes.Unknown, "Missing data");
                    }
                    break;

                case ErrorCodes.OutOfBounds:
                    throw new SscpErrorException(errCode, "Data out of bounds");

                default:
                    throw new SscpErrorException(errCode, "Unknown error code");
            }

            return true;
        }

        /// <summary>
        /// Error codes throw first. After that, a reply with any payload still throws
        /// SscpErrorException.
        /// </summary>
        public bool ProcessFinishSendData(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncFinishDataSend);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            if (dataLen != 0)
            {
                switch (errCode)
                {
                    case ErrorCodes.WriteFailed:
                        throw new SscpErrorException(errCode, "File couldn't be saved");

                    case ErrorCodes.NotAllDataReceived:
                        throw new SscpErrorException(errCode, "Received less data than expected");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            return true;
        }

        /// <summary>
        /// A download can start only when the payload is exactly 14 bytes: a 32-bit size, an 8-byte
        /// timestamp and a 16-bit CRC. Anything else sets dataProperties to its default and throws
        /// with a message chosen by the error code.
        /// </summary>
        public bool ProcessInitiateReceiveData(byte[] buffer, int offset, out DataTransferProperties dataProperties)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncInitiateDataReceive);

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            if (dataLen == 14)
            {
                dataProperties.Size = BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                dataProperties.TimeStamp = BEConverter.GetDateTimeFromBuffer(buffer, offset + 8);
                dataProperties.Crc = BEConverter.GetUint16FromBuffer(buffer, offset + 16);
                // 0xFFFF seeds the running Modbus CRC, which ProcessReceiveDataChunk extends chunk
                // by chunk.
                dataProperties.CalculatedCrc = 0xffff;
            }
            else
            {
                dataProperties = new DataTransferProperties();

                switch (errCode)
                {
                    case ErrorCodes.NoSuchFile:
                        throw new SscpErrorException(errCode, "No such file");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    case ErrorCodes.FileNameTooLong:
                        throw new SscpErrorException(errCode, "File name too long");

                    case ErrorCodes.TransmissionInProgress:
                        throw new SscpErrorException(errCode, "Transmission in progres");

                    case ErrorCodes.OperationDenied:
                        throw new SscpErrorException(errCode, "Operation denied");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            return true;
        }

        /// <summary>
        /// Writes one download chunk into destination at the offset the reply names, folds its
        /// bytes into dataProperties.CalculatedCrc and advances dataOffset. A payload under 4 bytes
        /// marks the transfer terminated without writing. Example: for size 1000, a 504-byte
        /// payload at offset 0 writes 500 bytes, sets dataOffset to 500 and leaves
        /// transferTerminated false.
        /// </summary>
        public bool ProcessReceiveDataChunk(byte[] buffer, int offset, ref UInt32 dataOffset, Stream destination, out bool transferTerminated, ref DataTransferProperties dataProperties)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncReceiveDataChunk);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            if (dataLen < 4)
            {
                transferTerminated = true;
            }
            else
            {
                dataLen -= 4;
                // The reply's offset replaces the value passed in, and the stream position follows
                // it.
                dataOffset = BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                destination.Position = dataOffset;
                destination.Write(buffer, offset + 8, dataLen);

                dataProperties.CalculatedCrc = ModbusCrc.CalculateCrc(buffer, offset + 8, dataLen, dataProperties.CalculatedCrc);

                dataOffset += dataLen;
                transferTerminated = (dataOffset == dataProperties.Size);
            }

            return true;
        }

        /// <summary>
        /// Any error code raises SscpErrorException with the same generic message.
        /// </summary>
        public bool ProcessDeleteFile(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncDeleteFile);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode, "Unknown error code");
            }

            return true;
        }

        /// <summary>
        /// Reads a direct-read reply. Error replies that name a variable carry a 64-bit value after
        /// the error code, at offset + 8, which is passed to the exception. On success,
        /// RetrieveData splits the payload using the variables and flags used for the request.
        /// </summary>
        public bool ProcessReadVariablesDirectly(byte[] buffer, int offset, ValueTransferFlags flags, IEnumerable<VariableDefinition> variables, out DateTime timestamp, out IEnumerable<RawHiLoValue> readValues)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncReadVariablesDirectly);

            if (errCode != ErrorCodes.NoError)
            {
                switch (errCode)
                {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(errCode, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    case ErrorCodes.NoSuchVariable:
                        throw new SscpNoSuchVariable(BEConverter.GetUint64FromBuffer(buffer, offset + 4 + 4), "No such variable");

                    case ErrorCodes.OperationDenied:
                        throw new SscpDeniedWithMasks(BEConverter.GetUint64FromBuffer(buffer, offset + 4 + 4), "Variable access denied");

                    case ErrorCodes.SizeMismatch:
                        throw new SscpNoSuchVariable(BEConverter.GetUint64FromBuffer(buffer, offset + 4 + 4), "Size mismatch");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            offset += 4;

            RetrieveData(buffer, offset, variables, flags, out timestamp, out readValues);

            return true;
        }
        
		/// <summary>
		/// Decodes metadata records up to maxOffset. Each record has a 32-bit uid, then a metadata
		/// id and length read through Get7BitUint. A nonzero length is followed by that many value
		/// bytes; length 0 is followed by a 32-bit error code for that entry, with a null value.
		/// Records are returned in reply order.
		/// </summary>
		public bool ParseVariableMetadata(byte[] buffer, int offset, int maxOffset, ValueTransferFlags flags, out IEnumerable<VariableMetadataStruct> metadata)
		{
			List<VariableMetadataStruct> meta = new List<VariableMetadataStruct>();
			
			while(offset < maxOffset)
			{
            	UInt32 uid = BEConverter.GetUint32FromBuffer(buffer, offset);
            	offset += 4;
            	VariableMetadataId metaId = (VariableMetadataId)BEConverter.Get7BitUint(buffer, ref offset, maxOffset);
				UInt32 metaLen = BEConverter.Get7BitUint(buffer, ref offset, maxOffset);
				ErrorCodes errCode = ErrorCodes.NoError;
				byte[] value = null;

				if(metaLen > 0)
				{
            			value = new byte[(int)metaLen];
						if(value != null)
						{
								Array.Copy(buffer, offset, value, 0, (int)metaLen);
						}
                           
            			offset += (int)metaLen;
				}
				else
				{
					errCode = (ErrorCodes)BEConverter.GetUint32FromBuffer(buffer, offset);
					offset += 4;
				}
				
				
				meta.Add(new VariableMetadataStruct(uid, metaId, errCode, value));
            }
            
            metadata = meta;
            
            return true;
		}

        /// <summary>
        /// Skips the header and raises error replies, then parses the payload bounded by its own
        /// length field.
        /// </summary>
        public bool ProcessReadVariableMetada(byte[] buffer, int offset, ValueTransferFlags flags, out IEnumerable<VariableMetadataStruct> metadata)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncReadVariableMetadata);

            if (errCode != ErrorCodes.NoError)
            {
                switch (errCode)
                {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(errCode, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    case ErrorCodes.NoSuchVariable:
                        throw new SscpNoSuchVariable(BEConverter.GetUint64FromBuffer(buffer, offset + 4 + 4), "No such variable");

                    case ErrorCodes.TooLongUseFileTransfer:
                        throw new SscpErrorException(errCode, "Use file transfer /var/metadata");

                     default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            offset += 4;
			
			int end = offset + dataLen;
			
			ParseVariableMetadata(buffer, offset, end, flags, out metadata);

			return true;
        }

        /// <summary>
        /// Reads no payload: an error code throws and success returns true.
        /// </summary>
        public bool ProcessAlarmCommand(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncAlarmCommand);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return true;
        }

        /// <summary>
        /// Walks alarm records: a 32-bit uid, a 32-bit offset and a state byte, optionally followed
        /// by a block between bytes 14 and 15. Those bytes are the opening and closing tags
        /// CreateTag writes for encoded tag 0. The block is skipped by scanning forward to the next
        /// 15.
        /// </summary>
        public bool ProcessGetAlarmsBuffer(byte[] buffer, int offset, int length, out IEnumerable<AlarmIdentification> alarms)
        {
            List<AlarmIdentification> list = new List<AlarmIdentification>();

            alarms = list;

            int pos = offset;
            int end = offset + length;

            // A record is started only while more than 10 bytes remain. Example: a 9-byte record
            // plus a 5-byte tag block occupies 14 bytes.
            while (pos + 10 < end)
            {
                uint baseUid = BEConverter.GetUint32FromBuffer(buffer, pos);
                uint offsetUid = BEConverter.GetUint32FromBuffer(buffer, pos + 4);
                byte state = buffer[pos + 8];
                pos += 9;

                if (buffer[pos] == 14)
                {
                    pos++;

                    while (pos < end && buffer[pos] != 15)
                    {
                        pos++;
                    }

                    pos++;
                }

                AlarmIdentification alarm = new AlarmIdentification(baseUid, offsetUid);

                list.Add(alarm);
            }

            return true;
        }

        /// <summary>
        /// The payload starts 4 bytes after the function code, and its length bounds the walk.
        /// </summary>
        public bool ProcessGetAlarms(byte[] buffer, int offset, out IEnumerable<AlarmIdentification> alarms)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetAlarms);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            ProcessGetAlarmsBuffer(buffer, offset + 4, dataLen, out alarms);

            return true;
        }

        /// <summary>
        /// Reads no payload: an error code throws and success returns true.
        /// </summary>
        public bool ProcessSetResetReadOnlyMode(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncSetResetReadOnlyMode);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return true;
        }

        /// <summary>
        /// Splits a read reply into one RawHiLoValue per variable, in the order given, each taking
        /// the variable's Length bytes. When the low four flag bits equal GetAllValuesWithMetadata
        /// and the server protocol version is 3 or lower, an 8-byte tick timestamp precedes the
        /// values. Otherwise the timestamp is the local UTC time. A value whose start lies past the
        /// buffer stays zero-filled.
        /// </summary>
        public void RetrieveData(byte[] buffer, int offset, IEnumerable<VariableDefinition> variables, ValueTransferFlags flags, out DateTime timestamp, out IEnumerable<RawHiLoValue> readValues)
        {
            List<RawHiLoValue> readVars = new List<RawHiLoValue>(10);

            if ((flags & (ValueTransferFlags)0xF) == ValueTransferFlags.GetAllValuesWithMetadata)
            {
                try
                {
                    // The DateTime constructor throws on tick counts outside its range, and the
                    // catch turns that into the current time.
                    timestamp = (m_ServerProtocolVersion <= 3) ? new DateTime((Int64)BEConverter.GetUint64FromBuffer(buffer, offset)) : DateTime.UtcNow;
                }
                catch
                {
                    timestamp = DateTime.UtcNow;
                }

                if (m_ServerProtocolVersion <= 3)
                {
                    offset += 8;
                }
            }
            else
            {
                timestamp = DateTime.UtcNow;
            }

            readValues = readVars;

            foreach (VariableDefinition item in variables)
            {
                byte[] value = new byte[item.Length];

                if (offset < buffer.Length)
                {
                    Array.Copy(buffer, offset, value, 0, (int)item.Length);
                }

                offset += (int)item.Length;

                readVars.Add(new RawHiLoValue
                {
                    Data = value,
                    VariableItem = item
                });
            }
        }

        /// <summary>
        /// Once the device accepts the group, stores a copy of variables under groupId, replacing
        /// any earlier list. Later group reads use it to split their replies.
        /// </summary>
        public bool ProcessRegisterVariableGroup(byte[] buffer, int offset, byte groupId, IEnumerable<VariableDefinition> variables)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncRegisterVariableGroup);

            if (errCode != ErrorCodes.NoError)
            {
                switch (errCode)
                {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(errCode, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            m_RegisteredGroups[groupId] = new List<VariableDefinition>(variables);

            return true;
        }

        /// <summary>
        /// Splits a group-read reply using the cached variable list for groupId, each value taking
        /// its variable's Length bytes in registration order. Returns false, with readValues null,
        /// when the group was never registered through ProcessRegisterVariableGroup on this
        /// instance.
        /// </summary>
        public bool ProcessReadRegisteredVariablesDirectly(byte[] buffer, int offset, byte groupId, ValueTransferFlags flags, out IEnumerable<RawHiLoValue> readValues)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            readValues = null;

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncReadVariableGroupDirectly);

            if (errCode != ErrorCodes.NoError)
            {
                switch (errCode)
                {
                    case ErrorCodes.InvalidGroupId:
                        throw new SscpErrorException(errCode, "Invalid group ID");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            offset += 4;

            List<VariableDefinition> registeredVariables;

            if (m_RegisteredGroups.TryGetValue(groupId, out registeredVariables))
            {
                List<RawHiLoValue> readVars = new List<RawHiLoValue>(registeredVariables.Count);

                readValues = readVars;

                for (int i = 0; i < registeredVariables.Count; i++)
                {
                    byte[] value = new byte[registeredVariables[i].Length];

                    Array.Copy(buffer, offset, value, 0, (int)registeredVariables[i].Length);

                    offset += (int)registeredVariables[i].Length;

                    readVars.Add(new RawHiLoValue
                    {
                        Data = value,
                        VariableItem = registeredVariables[i]
                    });
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads no payload: errors throw with a message for too-long data or size mismatch, and
        /// success returns true.
        /// </summary>
        public bool ProcessWriteVariablesDirectly(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncWriteVariablesDirectly);

            if (errCode != ErrorCodes.NoError)
            {
                switch (errCode)
                {
                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    case ErrorCodes.SizeMismatch:
                        throw new SscpErrorException(errCode, "Specified size is incorrect");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            return true;
        }

        /// <summary>
        /// Decodes PLC statistics. Version 4 and above is a sequence of blocks, each with a type
        /// byte, a version byte, a 16-bit length and a body. After each block the position jumps to
        /// its start plus its length, so unknown types and unsupported versions are skipped, and a
        /// partly read body does not shift the next block. Older versions use one fixed layout.
        /// Fields of absent blocks keep what new PlcStatistics() gave them.
        /// </summary>
        public bool ProcessGetPlcStatistics(byte[] buffer, int offset, out PlcStatistics plcStatistics)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            UInt16 function = BEConverter.GetUint16FromBuffer(buffer, offset);

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetPlcStatistics);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            plcStatistics = new PlcStatistics();

            offset += 4;
            int dataEnd = offset + dataLen;

            plcStatistics.Version = buffer[offset++];

            if(plcStatistics.Version >= 4)
            {
            	int end = dataEnd;
            	
            	while(offset < end)
            	{
            	    StatisticsBlockType type = (StatisticsBlockType)buffer[offset++];
            	    byte blockVersion = buffer[offset++];
            	    UInt16 dataLength = BEConverter.GetUint16FromBuffer(buffer, offset);
            	    offset += 2;

					int start = offset;
					
					switch(type)
					{
						case StatisticsBlockType.Runtime:
						    // Runtime block versions 1 and 2 share the first fields. Version 2
						    // adds the 32-bit startup flags, which stay 0 for version 1.
						    if(blockVersion < 1 || blockVersion > 2)
						    {
						        break;
						    }
						    plcStatistics.NormalTaskCount = buffer[offset++];
						    plcStatistics.MaxTaskId = buffer[offset++];
						    plcStatistics.EvalState = (EvaluatorState)buffer[offset++];
						    plcStatistics.RunMode = (RunMode)buffer[offset++];

						    plcStatistics.Uptime = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
						    offset += 8;
						    plcStatistics.RunningTasksMask = BEConverter.GetUint64FromBuffer(buffer, offset);
						    offset += 8;
						    plcStatistics.FailedTasksMask = BEConverter.GetUint64FromBuffer(buffer, offset);
						    offset += 8;
						    plcStatistics.StartupFlags = 0;
						    if(blockVersion <= 1)
						    {
						        break;
						    }
						    plcStatistics.StartupFlags = BEConverter.GetUint32FromBuffer(buffer, offset);
						    offset += 4;
						    break;

						case StatisticsBlockType.License:
						    plcStatistics.LicenseStatus = (LicenseStatus)buffer[offset++];
						    break;

						case StatisticsBlockType.Memory:
						    if(blockVersion != 1)
						    {
						        break;
						    }
						    plcStatistics.ContainsMemoryUsage = true;
						    plcStatistics.TotalHeap = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.FreeHeapBeforeLoad = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.FreeHeap = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.TotalCodeSpace = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.FreeCodeSpace = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.RetainSize = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.AllocatorTotalSize = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.AllocatorFreeSpace = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    break;

						case StatisticsBlockType.Sections:
						    if(blockVersion != 1)
						    {
						        break;
						    }
						    plcStatistics.SectionVmexTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.SectionRtcmTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    plcStatistics.SectionOtherTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
						    offset += 2;
						    break;

						case StatisticsBlockType.TorsaRix:
						    
						    if(blockVersion < 1 || blockVersion > 3)
						    {
						        break;
						    }

						    plcStatistics.TorsaRix = new PlcStatisticsTorsaRix();
						    plcStatistics.TorsaRix.Status = (TcpClientStatus)buffer[offset++];
						    plcStatistics.TorsaRix.RecordsSaved = BEConverter.GetUint32FromBuffer(buffer, offset);
						    offset += 4;
						    // Tick counts outside DateTime's range make the constructor throw, and
						    // such times are reported as DateTime.MinValue.
						    try
						    {
						        plcStatistics.TorsaRix.LastSaveTime = new DateTime((Int64)BEConverter.GetUint64FromBuffer(buffer, offset), DateTimeKind.Utc);
                            }
                            catch
						    {
						        plcStatistics.TorsaRix.LastSaveTime = DateTime.MinValue;
						    }
						    offset += 8;

						    try
						    {
						        plcStatistics.TorsaRix.LastRequestTime = new DateTime((Int64)BEConverter.GetUint64FromBuffer(buffer, offset), DateTimeKind.Utc);
                            }
                            catch
						    {
						        plcStatistics.TorsaRix.LastRequestTime = DateTime.MinValue;
						    }
						    offset += 8;
						    // The storage kind is known only from block version 2; version 3 adds
						    // the last saved record time.
						    plcStatistics.TorsaRix.ActualStorage = (blockVersion < 2) ? HistoryStorage.Unknown : (HistoryStorage)buffer[offset++];

						    if(blockVersion >= 3)
						    {
						        try
						        {
						            plcStatistics.TorsaRix.LastSavedRecordTime = new DateTime((Int64)BEConverter.GetUint64FromBuffer(buffer, offset), DateTimeKind.Utc);
                                }
                                catch
						        {
						            plcStatistics.TorsaRix.LastSavedRecordTime = DateTime.MinValue;
						        }
						        offset += 8;
						    }
						    else
						    {
						        plcStatistics.TorsaRix.LastSavedRecordTime = DateTime.MinValue;
						    }
						    break;
						    
						    
						case StatisticsBlockType.Proxy:
					        if(blockVersion != 1)
					        {
					            break;
					        }

						    plcStatistics.Proxy = new PlcStatisticsProxy();
						    
						    plcStatistics.Proxy.Status = (TcpClientStatus)buffer[offset++];
						    int strLen = 0;
						    
						    // The proxy id is a fixed 20-byte ASCII field ended by the first zero.
						    // If none of the 20 bytes is zero, strLen stays 0 and the id is empty.
						    for(int k = 0; k < 20; ++k)
						    {
								if(buffer[offset+k] == 0)
								{
						    		strLen = k;
						    		break;
								}					    	
						    }
						    
						    plcStatistics.Proxy.ProxyId = System.Text.Encoding.ASCII.GetString(buffer, offset, strLen);
						    offset += 20;
						    plcStatistics.Proxy.SlotsTotal = buffer[offset++];
						    plcStatistics.Proxy.SlotsFree = buffer[offset++];
						    break;
					}

            	    offset = start + dataLength;
            	}
            }
            else
            {
                // Legacy layout: run mode is present from version 3 (FullRun before that), and
                // memory and section sizes from version 2 when bytes remain. Allocator fields
                // exist only in the block form and are zeroed here.
                plcStatistics.NormalTaskCount = buffer[offset++];
                plcStatistics.MaxTaskId = buffer[offset++];
                plcStatistics.EvalState = (EvaluatorState)buffer[offset++];

                if (plcStatistics.Version >= 3)
                {
                    plcStatistics.RunMode = (RunMode)buffer[offset++];
                }
                else
                {
                    plcStatistics.RunMode = RunMode.FullRun;
                }

                plcStatistics.Uptime = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
                offset += 8;
                plcStatistics.RunningTasksMask = BEConverter.GetUint64FromBuffer(buffer, offset);
                offset += 8;
                plcStatistics.FailedTasksMask = BEConverter.GetUint64FromBuffer(buffer, offset);
                offset += 8;

                if (plcStatistics.Version >= 2 && dataEnd > offset)
                {
                    plcStatistics.ContainsMemoryUsage = true;
                    plcStatistics.TotalHeap = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.FreeHeapBeforeLoad = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.FreeHeap = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.TotalCodeSpace = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.FreeCodeSpace = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.RetainSize = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.SectionVmexTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.SectionRtcmTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                    plcStatistics.SectionOtherTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;
                }
                else
                {
                    plcStatistics.ContainsMemoryUsage = false;
                    plcStatistics.TotalHeap = 0;
                    plcStatistics.FreeHeapBeforeLoad = 0;
                    plcStatistics.FreeHeap = 0;
                    plcStatistics.TotalCodeSpace = 0;
                    plcStatistics.FreeCodeSpace = 0;
                    plcStatistics.RetainSize = 0;
                    plcStatistics.SectionOtherTotal = 0;
                    plcStatistics.SectionRtcmTotal = 0;
                    plcStatistics.SectionVmexTotal = 0;
                }

                plcStatistics.AllocatorFreeSpace = 0;
                plcStatistics.AllocatorTotalSize = 0;
            }

            return true;
        }

        /// <summary>
        /// Decodes a task statistics reply: a version byte, a 64-bit cycle count and four 8-byte
        /// durations. From version 2 it also reads the debugger wait flag and the current uid and
        /// offset, which are zeros otherwise. TaskId is copied from the argument, not read from the
        /// reply.
        /// </summary>
        public bool ProcessGetTaskStatistics(byte[] buffer, int offset, byte taskId, out TaskStatistics taskStatistics)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetTaskStatistics);

            if (errCode != ErrorCodes.NoError)
            {
                if (errCode == ErrorCodes.NoSuchTask)
                {
                    throw new SscpErrorException(errCode, "No such task");
                }
                else
                {
                    throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            offset += 4;

            byte version = buffer[offset++];

            taskStatistics.TaskId = taskId;
            taskStatistics.CycleCount = BEConverter.GetUint64FromBuffer(buffer, offset);
            offset += 8;
            taskStatistics.LastCycleDuration = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
            offset += 8;
            taskStatistics.AvgCycleDuration = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
            offset += 8;
            taskStatistics.MinCycleDuration = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
            offset += 8;
            taskStatistics.MaxCycleDuration = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
            offset += 8;

            if (version > 1)
            {
                taskStatistics.WaitingForDebugger = buffer[offset++] != 0;
                taskStatistics.DebuggerActualUid = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
                taskStatistics.DebuggerActualOffset = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
            }
            else
            {
                taskStatistics.WaitingForDebugger = false;
                taskStatistics.DebuggerActualUid = 0;
                taskStatistics.DebuggerActualOffset = 0;
            }

            return true;
        }

        /// <summary>
        /// Uses the same record format as ParseVariableMetadata without the leading uid: id and
        /// length through Get7BitUint, then the value or, for length 0, a 32-bit error code.
        /// </summary>
        public bool ParseProjectMetadata(byte[] buffer, int offset, int maxOffset, out IEnumerable<ProjectMetadataStruct> metadata)
        {
            List<ProjectMetadataStruct> meta = new List<ProjectMetadataStruct>();

            while (offset < maxOffset)
            {
                ProjectMetadataId project = (ProjectMetadataId)BEConverter.Get7BitUint(buffer, ref offset, maxOffset);
                uint metaLen = BEConverter.Get7BitUint(buffer, ref offset, maxOffset);
                ErrorCodes errCode = ErrorCodes.NoError;
                byte[] value = null;

                if (metaLen > 0)
                {
                    value = new byte[(int)metaLen];
                    if (value != null)
                    {
                        Array.Copy(buffer, offset, value, 0, (int)metaLen);
                    }

                    offset += (int)metaLen;
                }
                else
                {
                    errCode = (ErrorCodes)BEConverter.GetUint32FromBuffer(buffer, offset);
                    offset += 4;
                }


                meta.Add(new ProjectMetadataStruct(project, errCode, value));
            }

            metadata = meta;

            return true;
        }

        /// <summary>
        /// Skips the header and raises error replies, then parses the payload bounded by its own
        /// length field.
        /// </summary>
        public bool ProcessGetProjectMetadata(byte[] buffer, int offset, out IEnumerable<ProjectMetadataStruct> metadata)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetProjectMetadata);

            if (errCode != ErrorCodes.NoError)
            {
                switch (errCode)
                {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(errCode, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(errCode, "Data too long");

                    case ErrorCodes.TooLongUseFileTransfer:
                        throw new SscpErrorException(errCode, "Use file transfer /var/metadata");

                    default:
                        throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            offset += 4;

            int end = offset + dataLen;

            ParseProjectMetadata(buffer, offset, end, out metadata);

            return true;
        }

        /// <summary>
        /// Decodes channel statistics: a version byte, five 32-bit counters, a 16-bit endpoint
        /// count, and for each endpoint the average, maximum and minimum cycle as 32-bit
        /// millisecond values. ChannelId comes from the argument, the name is left empty and
        /// PortMonitorData is null.
        /// </summary>
        public bool ProcessGetChannelStatistics(byte[] buffer, int offset, UInt32 channelId, out ChannelStatistics channelStatistics)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetChannelStatistics);

            if (errCode != ErrorCodes.NoError)
            {
                if (errCode == ErrorCodes.NoSuchTask)
                {
                    throw new SscpErrorException(errCode, "No such task");
                }
                else
                {
                    throw new SscpErrorException(errCode, "Unknown error code");
                }
            }

            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            offset += 4;

            byte version = buffer[offset++];

            channelStatistics.ChannelId = channelId;
            channelStatistics.ChannelName = "";
            channelStatistics.PacketSent = BEConverter.GetUint32FromBuffer(buffer, offset);
            offset += 4;
            channelStatistics.PacketReceived = BEConverter.GetUint32FromBuffer(buffer, offset);
            offset += 4;
            channelStatistics.PacketWrong = BEConverter.GetUint32FromBuffer(buffer, offset);
            offset += 4;
            channelStatistics.BytesSent = BEConverter.GetUint32FromBuffer(buffer, offset);
            offset += 4;
            channelStatistics.BytesReceived = BEConverter.GetUint32FromBuffer(buffer, offset);
            offset += 4;

            UInt32 endpointCount = BEConverter.GetUint16FromBuffer(buffer, offset);
            offset += 2;

            channelStatistics.Endpoints = new ChannelEndpointStatistics[endpointCount];

            for (int i = 0; i < endpointCount; i++)
            {
                channelStatistics.Endpoints[i].AvgCycle = TimeSpan.FromMilliseconds(BEConverter.GetUint32FromBuffer(buffer, offset));
                offset += 4;
                channelStatistics.Endpoints[i].MaxCycle = TimeSpan.FromMilliseconds(BEConverter.GetUint32FromBuffer(buffer, offset));
                offset += 4;
                channelStatistics.Endpoints[i].MinCycle = TimeSpan.FromMilliseconds(BEConverter.GetUint32FromBuffer(buffer, offset));
                offset += 4;
            }

            channelStatistics.PortMonitorData = null;

            return true;
        }

        /// <summary>
        /// Reads no payload: an error code throws and success returns true.
        /// </summary>
        public bool ProcessExecuteSystemCommandMessage(byte[] buffer, int offset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncExecuteSystemCommand);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return true;
        }

        /// <summary>
        /// A payload of 8 or more bytes is the device time as UTC ticks; a shorter one yields the
        /// local clock's UtcNow.
        /// </summary>
        public bool ProcessTimeSetupMessage(byte[] buffer, int offset, out DateTime timeStamp)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncTimeSetup);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            if (BEConverter.GetUint16FromBuffer(buffer, offset + 2) >= 8)
            {
            	Int64 ts = (Int64)BEConverter.GetUint64FromBuffer(buffer, offset + 4); 
            	timeStamp = new DateTime(ts, DateTimeKind.Utc);
            }
            else
            {
                timeStamp = DateTime.UtcNow;
            }

            return true;
        }

        /// <summary>
        /// Interprets the 8-byte value according to the command that was sent. GetUTC and GetLocal
        /// read ticks of that kind; the time-zone and daylight-saving queries read a tick-based
        /// offset. Other commands give DateTime.MinValue and a zero offset. A shorter payload
        /// yields UtcNow and a zero offset.
        /// </summary>
        public bool ProcessTimeSetupExtendedMessage(byte[] buffer, int offset, TimeSetupCommand command, out DateTime timeStamp, out TimeSpan timeOffset)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncTimeSetupExtended);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            if (BEConverter.GetUint16FromBuffer(buffer, offset + 2) >= 8)
            {
            	Int64 ts = (Int64)BEConverter.GetUint64FromBuffer(buffer, offset + 4);
            	
            	switch(command)
            	{
					case TimeSetupCommand.GetUTC:
						timeStamp = new DateTime(ts, DateTimeKind.Utc);
            			timeOffset = TimeSpan.FromSeconds(0.0);
						break;
						
					case TimeSetupCommand.GetLocal:
						timeStamp = new DateTime(ts, DateTimeKind.Local);
            			timeOffset = TimeSpan.FromSeconds(0.0);
						break;
						
            		case TimeSetupCommand.GetTZOffset:
            		case TimeSetupCommand.GetDSTOffset:
            			timeStamp = DateTime.MinValue;
            			timeOffset = TimeSpan.FromTicks(ts);
            			break;
            			
					default:
            			timeStamp = DateTime.MinValue;
            			timeOffset = TimeSpan.FromSeconds(0.0);
						break;
            	}
            }
            else
            {
                timeStamp = DateTime.UtcNow;
                timeOffset = TimeSpan.FromSeconds(0.0);
            }
            
            return true;
        }
        
        /// <summary>
        /// Maps a driver command reply to a result. Async returns at once. TransmissionInProgress
        /// is Busy, with a progress value after the 4-byte error code, read as one byte or as a
        /// 32-bit float depending on whether 1 or 4 bytes follow. TransmissionInProgressEx is Busy
        /// with a float progress and any further bytes as OptionalData. NoError copies the whole
        /// payload into data, which stays null when empty. Every other code throws.
        /// </summary>
        public DriverCommandResult ProcessDriverCommandMessage(byte[] buffer, int offset, out byte[] data, out DriverCommandProgress progress)
        {
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncDriverCommand);
            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            data = null;
            progress = new DriverCommandProgress();

            switch (errCode)
            {
                case ErrorCodes.Async:
                    return DriverCommandResult.Async;

                case ErrorCodes.TransmissionInProgress:
                    if(dataLen > 4)
                    {
                    	// Example: payload length 5 leaves one byte after the code, read as the
                    	// status; length 8 leaves four, read as a float.
                    	switch(dataLen - 4)
                    	{
                    		case 1:
                    			progress.CompletionStatus = buffer[offset + 4 + 4];
                    			break;
                    			
                    		case 4:
                    			progress.CompletionStatus = BEConverter.GetFloat32FromBuffer(buffer, offset + 4 + 4);
                    			break;
                    	}
                    }
                    return DriverCommandResult.Busy;
                    
                case ErrorCodes.TransmissionInProgressEx:
                    
                	if(dataLen > 4)
                	{
                		progress.CompletionStatus = BEConverter.GetFloat32FromBuffer(buffer, offset + 4 + 4);
                		if(dataLen > 8)
                		{
                            // Payload beyond the code (4) and the float (4) is optional data; a
                            // payload of 12 yields 4 bytes.
                            progress.OptionalData = new byte[dataLen - 8];
                            for(int i = 0; i < (dataLen - 8); i++)
                            {
                                progress.OptionalData[i] = buffer[offset + 4 + 8 + i];
                            }
                		}
                	}
                    return DriverCommandResult.Busy;

                default:
                    throw new SscpErrorException(errCode);

                case ErrorCodes.NoError:
                {
                	// Data belong to the device driver command
            		if(dataLen > 0)
            		{
	            		data = new byte[dataLen];
	                	for(int i = 0; i < dataLen; i++)
	                	{
	                		data[i] = buffer[offset + 4 + i];
	                	}
                	}
                	
                    return DriverCommandResult.Ok;
                }
            }
        }

        /// <summary>
        /// Returns the raw history payload for the caller to decode. Error replies throw, including
        /// TooLongUseFileTransfer.
        /// </summary>
        public bool ProcessReadHistoryMessage(byte[] buffer, int offset, out byte[] data)
        {
            bool result = false;
            
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }
            
            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncReadHistory);
            UInt16 dataLen = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            data = null;

            switch (errCode)
            {
            	case ErrorCodes.NoError:
					{
						data = new byte[dataLen];
	                	for(int i = 0; i < dataLen; i++)
	                	{
	                		data[i] = buffer[offset + 4 + i];
	                	}
	                	result = true;
					}
                    break;
                    
                case ErrorCodes.TooLongUseFileTransfer:
                    throw new SscpErrorException(ErrorCodes.TooLongUseFileTransfer);
                default:
                    throw new SscpErrorException(errCode);
            }

            return result;
        }
        
		/// <summary>
		/// Decodes one page of stack data. Reply fields sit at fixed positions: the 32-bit error
		/// code at +5, stack type at +9, task id at +10, entry count at +13 and the next offset at
		/// +14. Call-stack entries are uid and offset pairs 8 bytes apart from +16. CompStack
		/// entries are 12 bytes apart, with the type read from +24 + 12 * i and no value attached.
		/// Entries are appended to the lists already in stackInformation, so repeated pages
		/// accumulate.
		/// </summary>
		public bool ProcessGetStacks(byte[] buffer, int offset, ref StackInformation stackInformation, out ushort nextOffset)
		{
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }

            ErrorCodes errorCode = CheckCommonErrorCodes(buffer, offset, SscpFuncGetStacks);
			
			switch(errorCode)
			{
               case ErrorCodes.NoSuchTask:
                	throw new SscpErrorException(errorCode, "Invalid task");
                	
               case ErrorCodes.WrongParameter:
                	throw new SscpErrorException(errorCode, "Invalid stack type");
                	
               	case ErrorCodes.NoError:
               		{
               			UInt16 dataLength = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
               			
	               		stackInformation.ErrCode = (ExceptionErrorCode)BEConverter.GetUint32FromBuffer(buffer, offset + 5);
	               		StackType stackType = (StackType)buffer[offset + 9];
               			stackInformation.TaskId = buffer[offset+10];
               			byte entries = buffer[offset+13];
               			nextOffset = BEConverter.GetUint16FromBuffer(buffer, offset + 14);
               			
               			switch(stackType)
               			{
               				case StackType.CallStack:
               				case StackType.ExceptionCallStack:
               					{
               						for(byte i = 0; i < entries; ++i)
               						{
                     					UidOffsetPair callStackEntry = new UidOffsetPair(BEConverter.GetUint32FromBuffer(buffer, offset + 16  + 8 * i), BEConverter.GetUint32FromBuffer(buffer, offset + 20 + 8 * i));
                     					stackInformation.CallStack.Add(callStackEntry);
               						}
               					}
               					break;
               				
               				case StackType.CompStack:
               				case StackType.ExceptionCompStack:
               					{
               						for(byte i = 0; i < entries; ++i)
               						{
                     					CompStackElement element = new CompStackElement((CompStackElementType)BEConverter.GetUint32FromBuffer(buffer, offset + 24  + 12 * i), null);
                     					stackInformation.CompStack.Add(element);
               						}
               					}
               					break;
               			}
               			
                		return true;
               			
                	}
			}

			// Codes not handled in the switch arrive here; OutOfBounds gets its own message.
			if(errorCode == ErrorCodes.OutOfBounds)
			{
                throw new SscpErrorException(errorCode, "Offset out of range");
			}
			
			throw new SscpErrorException(errorCode, "Unknown error code");
		}

		
		public bool ProcessManipulateBreakpointMessage(byte[] buffer, int offset)
		{
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }
			
            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncManipulateBreakpoint);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return true;
		}
		
		public bool ProcessDebugCommandMessage(byte[] buffer, int offset)
		{
            if (m_Header != null)
            {
                offset += m_Header.Length;
            }
			
            ErrorCodes errCode = CheckCommonErrorCodes(buffer, offset, SscpFuncDebugCommand);

            if (errCode != ErrorCodes.NoError)
            {
                throw new SscpErrorException(errCode);
            }

            return true;
		}

        public const byte ClientMaxVersionSupported = 22;

        /// <summary>
        /// Function codes fit in the low 14 bits; replies reuse them with the top bits set as
        /// described by the masks below.
        /// </summary>
        public const ushort SscpFuncGetBasicInfo = 0;
        public const ushort SscpFuncSetBasicInfo = 1;
        public const ushort SscpFuncRebootPlcBasic = 2;
        public const ushort SscpFuncLogin = 0x100;
        public const ushort SscpFuncLogout = 0x101;

        public const ushort SscpFuncInitiateDataSend = 0x200;
        public const ushort SscpFuncSendDataChunk = 0x201;
        public const ushort SscpFuncFinishDataSend = 0x202;
        public const ushort SscpFuncInitiateDataReceive = 0x210;
        public const ushort SscpFuncReceiveDataChunk = 0x211;
        public const ushort SscpFuncDeleteFile = 0x220;
        public const ushort SscpFuncGetPlcStatistics = 0x300;
        public const ushort SscpFuncGetTaskStatistics = 0x301;
        public const ushort SscpFuncGetProjectMetadata = 0x302;
        public const ushort SscpFuncGetChannelStatistics = 0x310;
        public const ushort SscpFuncReadHistory = 0x400;

        public const ushort SscpFuncReadVariablesDirectly = 0x500;
        public const ushort SscpFuncRegisterVariableGroup = 0x505;
        public const ushort SscpFuncReadVariableGroupDirectly = 0x506;
        public const ushort SscpFuncWriteVariablesDirectly = 0x510;
        public const ushort SscpFuncReadVariableMetadata = 0x516;
        public const ushort SscpFuncAlarmCommand = 0x517;
        public const ushort SscpFuncGetAlarms = 0x518;
        public const ushort SscpFuncSetResetReadOnlyMode = 0x520;

        public const ushort SscpFuncExecuteSystemCommand = 0x601;
        public const ushort SscpFuncTimeSetup = 0x602;
        public const ushort SscpFuncDriverCommand = 0x603;
        public const ushort SscpFuncTimeSetupExtended = 0x604;
        public const ushort SscpFuncGetStacks = 0x610;
        public const ushort SscpFuncDebugCommand = 0x611;
        public const ushort SscpFuncManipulateBreakpoint = 0x612;
       

        /// <summary>
        /// Replies with only bit 15 set pass CheckCommonErrorCodes as NoError. Both top bits
        /// together mark an error reply, which CheckCommonErrorCodes tests through SscpResponseMask
        /// and CreateErrorResponse sets through SscpErrorMask. SscpFunctionMask keeps the low 14
        /// bits for matching a reply to its request.
        /// </summary>
        public const ushort SscpSuccessMask = 0x8000;
        public const ushort SscpErrorMask = 0xC000;
        public const ushort SscpResponseMask = 0xC000;
        public const ushort SscpFunctionMask = 0x3FFF;

        /// <summary>
        /// Selects the footer PlaceChecksum writes and CheckChecksum verifies: none, 8-byte FNV-1
        /// or 2-byte Modbus CRC.
        /// </summary>
        public enum ChecksumType
        {
            None = 0,
            FNV1Hash = 1,
            ModbusCrc16 = 2,
            // The SSCP driver's (322) name
            ModbusCrc = ModbusCrc16
        }

        /// <summary>
        /// The limit this side announces in CreateLoginMessage.
        /// </summary>
        private UInt16 m_MaxClientDataSize;
        /// <summary>
        /// Set from the login reply. It bounds the payload of direct writes and metadata requests
        /// and is zero before login.
        /// </summary>
        private UInt16 m_MaxServerDataSize;
        /// <summary>
        /// The smaller of the two limits, set in ProcessLoginResponse and used to size upload
        /// chunks; zero before login.
        /// </summary>
        private UInt16 m_MaxDataSize;
        /// <summary>
        /// Optional prefix written before every outgoing telegram and skipped at the start of every
        /// reply; null means no header.
        /// </summary>
        private byte[] m_Header;
        /// <summary>
        /// Set from the login reply. RetrieveData expects a leading timestamp for versions 3 and
        /// lower.
        /// </summary>
        private byte m_ServerProtocolVersion;
        private ConnectionRights m_ConnectionRights;
        private Guid m_RemoteImageGuid;
        private UInt32 m_RemoteImageUniqueId;
        /// <summary>
        /// Variable lists per group id, filled by ProcessRegisterVariableGroup and read by
        /// ProcessReadRegisteredVariablesDirectly.
        /// </summary>
        private Dictionary<byte, List<VariableDefinition>> m_RegisteredGroups;
        /// <summary>
        /// Fixed at construction, so every telegram in both directions uses the same footer.
        /// </summary>
        private ChecksumType m_Checksum;
    }
}
