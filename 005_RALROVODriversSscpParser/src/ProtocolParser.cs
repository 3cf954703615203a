/*
 * Builds and parses the binary SSCP telegrams exchanged with a panel. Every Create* method writes
 * the same frame into a caller-supplied buffer: an optional fixed header, a big-endian function
 * code, a 16-bit payload length and the payload. It then appends an FNV-1 or Modbus CRC16 trailer
 * chosen at construction and returns the total byte count. The matching Process* methods skip the
 * same header, pass the function word to CheckCommonErrorCodes, decode the payload and throw
 * SscpErrorException on error replies. The instance also keeps session values:
 * ProcessLoginResponse fills the server version, size limits, rights and image identity, and
 * ProcessRegisterVariableGroup stores the group lists that later group reads need. The login reply
 * must therefore be processed before chunked sending, variable writes or timestamped reads. The
 * static ParseLoginMessage, RetrieveHeader and CreateErrorResponse handle the opposite side:
 * reading a login request and answering with an error.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace RALROVO.Drivers.SscpParser {
    /// <summary>
    /// Panel SSCP parser. Supports parsing and creating SSCP telegrams. The SSCP is a binary protocol. 
    /// The parser is purely stateless, and the caller is responsible for tracking the overall state of the communication.
    /// </summary>
    public class ProtocolParser {
        /// <summary>
        /// Highest protocol version exposed as a constant for callers. The parser itself does not
        /// read this constant; the version actually in use is the one read from the login reply
        /// into m_ServerProtocolVersion.
        /// </summary>
        public const byte ClientMaxVersionSupported = 4;

        #region SSCP function packet codes - all typed ushort
        /// <summary>
        /// Function codes are written big-endian as the first two bytes after the header. Replies
        /// echo the code with the top two bits used as status flags, so every request code must fit
        /// in the low 14 bits, at most 0x3FFF, for the match in CheckCommonErrorCodes to work.
        /// </summary>
        public const ushort SscpFuncGetBasicInfo = 0x0000;
        public const ushort SscpFuncSetBasicInfo = 0x0001;

        /// <summary>
        /// Session codes. The login reply is what populates the server limits, rights and image
        /// identity that other methods read.
        /// </summary>
        public const ushort SscpFuncLogin = 0x0100;
        public const ushort SscpFuncLogout = 0x0101;

        /// <summary>
        /// Upload sequence: InitiateDataSend announces name, size and timestamp, SendDataChunk
        /// repeats until transmissionCompleted is reported, and FinishDataSend carries the CRC of
        /// the whole file.
        /// </summary>
        public const ushort SscpFuncInitiateDataSend = 0x0200;
        public const ushort SscpFuncSendDataChunk = 0x0201;
        public const ushort SscpFuncFinishDataSend = 0x0202;

        /// <summary>
        /// Download sequence: InitiateDataReceive returns size, timestamp and CRC, then
        /// ReceiveDataChunk requests are sent with the next offset until ProcessReceiveDataChunk
        /// reports that the announced size has been reached.
        /// </summary>
        public const ushort SscpFuncInitiateDataReceive = 0x0210;
        public const ushort SscpFuncReceiveDataChunk = 0x0211;

        /// <summary>
        /// Statistics requests carry at most a task number or a channel ID; all decoding happens in
        /// the matching Process* methods.
        /// </summary>
        public const ushort SscpFuncGetPlcStatistics = 0x0300;
        public const ushort SscpFuncGetTaskStatistics = 0x0301;
        public const ushort SscpFuncGetChannelStatistics = 0x0310;

        /// <summary>
        /// Variable access codes. Direct reads and writes name each variable by UID in the request.
        /// Group reads only name a group ID registered earlier with 0x0505, whose definitions are
        /// kept in m_RegisteredGroups.
        /// </summary>
        public const ushort SscpFuncReadVariablesDirectly = 0x0500;
        public const ushort SscpFuncRegisterVariableGroup = 0x0505;
        public const ushort SscpFuncReadVariableGroupDirectly = 0x0506;
        public const ushort SscpFuncWriteVariablesDirectly = 0x0510;
        public const ushort SscpFuncReadVariableMetadata = 0x0516;
        public const ushort SscpFuncSetResetReadOnlyMode = 0x0520;

        /// <summary>
        /// System codes. Their replies carry either nothing beyond the status, a timestamp or raw
        /// driver data.
        /// </summary>
        public const ushort SscpFuncExecuteSystemCommand = 0x0601;
        public const ushort SscpFuncTimeSetup = 0x0602;
        public const ushort SscpFuncDriverCommand = 0x0603;

        /// <summary>
        /// Debugger codes. GetStacks is paged through the nextOffset value returned by
        /// ProcessGetStacks.
        /// </summary>
        public const ushort SscpFuncGetStacks = 0x0610;
        public const ushort SscpFuncDebugCommand = 0x0611;
        public const ushort SscpFuncManipulateBreakpoint = 0x0612;
        #endregion

        #region SSCP function error codes
        /// <summary>
        /// 0x8000 alone in a reply's function word marks success. Both top bits, 0xC000, mark an
        /// error reply whose 32-bit code follows the length field.
        /// </summary>
        public const ushort SscpSuccessMask = 0x8000;
        public const ushort SscpErrorMask = 0xC000;
        /// <summary>
        /// CreateErrorResponse ORs this into the echoed function, so a generated reply carries the
        /// error pattern that CheckCommonErrorCodes recognises.
        /// </summary>
        public const ushort SscpResponseMask = 0xC000;
        /// <summary>
        /// Clears the two status bits, leaving 0x3FFF. For example, an error reply 0xC510 masks to
        /// 0x0510, which matches SscpFuncWriteVariablesDirectly.
        /// </summary>
        public const ushort SscpFunctionMask = unchecked((ushort)~(SscpSuccessMask | SscpErrorMask));
        #endregion

        #region Checksum calculator
        /// <summary>
        /// Right-shift amounts that pick the eight bytes of a 64-bit hash from most to least
        /// significant. CheckCommonErrorCodes does not use them; CheckChecksum does, comparing a
        /// stored FNV trailer in big-endian byte order.
        /// </summary>
        static readonly byte[] m_HashShift = new byte[] { 56, 48, 40, 32, 24, 16, 8, 0 };

        /// <summary>
        /// Computes 64-bit FNV-1 over count bytes from offset, using the standard offset basis and
        /// prime. Each byte is folded in by multiplying first and then XORing, which is the FNV-1
        /// order rather than FNV-1a. The arithmetic relies on default unchecked wrapping modulo
        /// 2^64. A count of zero returns the offset basis unchanged. The range must lie inside
        /// data, or indexing throws.
        /// </summary>
        public static ulong CalcFNV1Hash(byte[] data, int offset, int count) {
            ulong hash = 14695981039346656037ul;
            // count becomes the exclusive end index, so the loop covers data[offset] up to but not
            // including data[offset + count].
            count += offset;
            
            while (offset < count) {
               hash *= 1099511628211ul;
               hash ^= data[offset];
               offset++;
            }
              
            return hash;
        }
        #endregion

        #region Hash32 calculator
        /// <summary>
        /// Computes 32-bit FNV-1 of a name's ASCII bytes, with the same multiply-then-XOR order as
        /// the 64-bit version but the 32-bit basis and prime. Encoding.ASCII turns characters
        /// outside ASCII into '?', so names differing only in such characters hash alike. An empty
        /// name returns the basis, and a null name throws from GetBytes.
        /// </summary>
        public static uint GetStringFNV1Hash32(string name) {
            byte[] bytes = Encoding.ASCII.GetBytes(name);
            uint hash32 = 2166136261;
            for (int i = 0; i < bytes.Length; i++) {
                hash32 *= 16777619;
                hash32 ^= bytes[i];
            }

            return hash32;
        }
        #endregion

        /// <summary>
        /// Selects the trailer appended to every outgoing telegram and verified on incoming ones: 8
        /// bytes for FNV1Hash, 2 for ModbusCrc16 and none for None. PlaceChecksum, GetFooterLength
        /// and CheckChecksum each switch on it.
        /// </summary>
        public enum ChecksumType {
            None = 0,
            FNV1Hash = 1,
            ModbusCrc16 = 2            
        }

        #region Private fields
        //protocol
        // Maximum size of message that the client can receive. 
        // Must comply with size of data buffer in client.
        readonly ushort m_MaxClientDataSize;
        // Maximum size of data that the server can receive.
        ushort m_MaxServerDataSize;
        // Maximum size of data to send
        ushort m_MaxDataSize;
     
        /// <summary>
        /// Raw prefix copied in front of every telegram and skipped at the start of every parsed
        /// reply; null means no header. Its first byte also serves as the default slave address in
        /// ProcessGetBasicInfoSerialNumber.
        /// </summary>
        byte[] m_Header;

        /// <summary>
        /// Set from the login reply. RetrieveData reads an 8-byte timestamp before values only when
        /// this is 3 or lower.
        /// </summary>
        byte m_ServerProtocolVersion;
        /// <summary>
        /// Set from byte 7 of the login payload; stays at its default value until
        /// ProcessLoginResponse runs.
        /// </summary>
        ConnectionRights m_ConnectionRights;

        // Image GUID
        Guid m_RemoteImageGuid;

        // Image unique ID
        uint m_RemoteImageUniqueId;

        // List of variable groups and their definitions
        readonly Dictionary<byte, List<VariableDefinition>> m_RegisteredGroups;

        // Checksum type which is used for all commands on link
        readonly ChecksumType m_Checksum;
        #endregion
      
        #region Private methods
        /// <summary>
        /// Copies m_Header to buffer at offset and returns the position just past it, reporting its
        /// length through headerLen. With no header it returns offset unchanged and headerLen is 0,
        /// so every caller can write the function code at the returned position. The buffer must
        /// have room, or Array.Copy throws.
        /// </summary>
        private int PlaceHeader(byte[] buffer, int offset, out int headerLen) {
            if (m_Header != null) {
                // The header was specified. Place header to the beginning of telegram
                Array.Copy(m_Header, 0, buffer, offset, m_Header.Length);
                offset += headerLen = m_Header.Length;
            } else {
                headerLen = 0;
            }

            return offset;
        }

        /// <summary>
        /// Hashes count bytes starting at offset and writes the result directly after them,
        /// returning the end of the trailer. Callers pass the telegram start as offset, so the
        /// header is covered too. For example, a 2-byte header and a 4-byte logout body give count
        /// 6; a CRC16 then lands at offset+6 and offset+7, and the method returns offset+8.
        /// </summary>
        private int PlaceChecksum(byte[] buffer, int offset, int count, out int checksumLen) {
            switch (m_Checksum) {
                case ChecksumType.FNV1Hash:
                    // Place FNV1 hash checksum
                    ulong hash = CalcFNV1Hash(buffer, offset, count);
                    // The trailer follows the hashed bytes with no gap, in the big-endian order
                    // that CheckChecksum expects through m_HashShift.
                    BEConverter.SetUint64ToBuffer(buffer, offset + count, hash);
                    checksumLen = 8;
                    break;
                case ChecksumType.ModbusCrc16:
                    // Place modbus CRC16 checksum
                    ushort crc = ModbusCrc.CalculateCrc(buffer, offset, count);
                    BEConverter.SetUint16ToBuffer(buffer, offset + count, crc);
                    checksumLen = 2;
                    break;
                default:
                    checksumLen = 0;
                    break;
            }

            return offset + count + checksumLen;
        }

        /// <summary>
        /// Gives the trailer size a reader must expect after the payload. It mirrors the lengths
        /// PlaceChecksum writes, so the two switches have to change together.
        /// </summary>
        public int GetFooterLength() {
            switch (m_Checksum) {
                case ChecksumType.FNV1Hash:
                    return 8;
                case ChecksumType.ModbusCrc16:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Recomputes the configured checksum over dataLength bytes from dataOffset and compares it
        /// with the trailer at checksumOffset. None accepts any input. An enum value outside the
        /// known three is rejected rather than accepted.
        /// </summary>
        public bool CheckChecksum(byte[] data, int dataOffset, int dataLength, int checksumOffset) {
            switch (m_Checksum) {
                case ChecksumType.FNV1Hash:
                    ulong checksum = CalcFNV1Hash(data, dataOffset, dataLength);
                    for (int i = 0; i < 8; i++) {
                        // Byte i is compared with the hash shifted right by m_HashShift[i], so
                        // byte 0 must hold the most significant byte and byte 7 the least.
                        if (data[checksumOffset + i] != ((checksum >> m_HashShift[i]) & 0xFF)) {
                            return false;
                        }
                    }
                    return true;
                case ChecksumType.ModbusCrc16:
                    ushort crc = ModbusCrc.CalculateCrc(data, dataOffset, dataLength);
                    return (crc == BEConverter.GetUint16FromBuffer(data, checksumOffset));
                case ChecksumType.None:
                    return true;
                default:
                    return false;
            }
        }
        #endregion
       
        #region Retrieve login message
        /// <summary>
        /// Decoded form of an incoming login request, filled by ParseLoginMessage. ProxyId is an
        /// empty string for version 1 requests, which carry no proxy field, and PasswordHash holds
        /// whatever digest bytes were sent.
        /// </summary>
        public struct LoginMessage {
            public byte[] Header;
            public byte RequestedVersion;
            public ushort MaxClientDataSize;
            public string UserName;
            public byte[] PasswordHash;
            public string ProxyId;
        }

        /// <summary>
        /// Copies the first headerLen bytes from offset into a new array. The guard requires the
        /// header plus 4 more bytes (function code and length) to remain in data; otherwise it
        /// throws ArgumentException.
        /// </summary>
        public static byte[] RetrieveHeader(int headerLen, byte[] data, int offset) {
            if (data.Length - offset < 4 + headerLen) {
                throw new ArgumentException("Not a valid telegram.");
            }

            byte[] retval = new byte[headerLen];
            Array.Copy(data, offset, retval, 0, headerLen);

            return retval;
        }
        #endregion

        #region Parse login message
        /// <summary>
        /// Reads a login request. The layout is header, function code, 16-bit length, version byte,
        /// 16-bit client data size, length-prefixed UTF-8 user name, length-prefixed digest and,
        /// above version 1, a length-prefixed proxy ID. Only the first four bytes after the header
        /// are bounds-checked up front, and the function code must equal SscpFuncLogin. The length
        /// field and any trailer are not examined.
        /// </summary>
        public static LoginMessage ParseLoginMessage(int headerLen, byte[] data, int offset) {
            if (data.Length - offset < 4 + headerLen) {
                throw new ArgumentException("Not a valid login telegram.");
            }

            LoginMessage retval = new LoginMessage();
            retval.Header = new byte[headerLen];
            Array.Copy(data, offset, retval.Header, 0, headerLen);
            offset += headerLen;
           
            // The function code is assembled big-endian by hand, so the bytes 0x01, 0x00 give
            // 0x0100.
            ushort function = (ushort)((data[offset] << 8) | data[offset + 1]);
            if (function != SscpFuncLogin) {
                throw new ArgumentException("Not a valid login telegram.");
            }

            // Offsets +2 and +3 hold the payload length, which is skipped; the version byte sits
            // at +4 and the client size at +5 and +6.
            retval.RequestedVersion = data[offset + 4];
            retval.MaxClientDataSize = (ushort)((data[offset + 5] << 8) | data[offset + 6]);

            // The user name length is a single byte, so the name occupies at most 255 encoded
            // bytes, followed directly by the digest length byte.
            int nameLen = data[offset + 7];
            retval.UserName = Encoding.UTF8.GetString(data, offset + 8, nameLen);
            offset += 8 + nameLen;

            int digestLen = data[offset];
            retval.PasswordHash = new byte[digestLen];
            Array.Copy(data, offset + 1, retval.PasswordHash, 0, digestLen);
            offset += 1 + digestLen;

            // Version 1 requests end after the digest. Later versions append a proxy ID with its
            // own length byte, matching what CreateLoginMessage writes.
            if (retval.RequestedVersion > 1) { // > v1
                int plidLen = data[offset++];
                retval.ProxyId = Encoding.UTF8.GetString(data, offset, plidLen);
            } else { // == v1
                retval.ProxyId = "";
            }

            return retval;
        }
        #endregion

        #region Error response
        /// <summary>
        /// Creates general error response from command function and error code
        /// </summary>
        /// <param name="function">Error command function - to be OR'ed with error response flag</param>
        /// <param name="errorCode">Error code</param>
        /// <returns>Response data buffer</returns>
        public byte[] CreateErrorResponse(ushort function, ErrorCodes errorCode) {
            // Builds a complete error telegram in a fresh 256-byte buffer. It writes the header,
            // the request's function ORed with 0xC000, a length of 4 and the 32-bit error code,
            // then the trailer. The buffer is trimmed to the real size; for example, no header
            // with CRC16 gives 2 + 2 + 4 + 2 = 10 bytes.
            byte[] buffer = new byte[256];
            int offset = 0;
            offset = PlaceHeader(buffer, offset, out _);
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)(function | SscpResponseMask));
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, 4);
            offset = BEConverter.SetUint32ToBuffer(buffer, offset, (uint)errorCode);
            // The checksum starts at index 0 because this buffer is freshly allocated and the
            // telegram begins there, header included.
            PlaceChecksum(buffer, 0, offset, out int checksumLen);
            Array.Resize(ref buffer, offset + checksumLen);
            return buffer;
        }
        #endregion

        #region Class properties
        /// <summary>
        /// Header to be placed in front of all commands.
        /// </summary>
        public byte[] Header { get { return m_Header; } }
        /// <summary>
        /// Rights applied to current connection.
        /// Contains valid value after LoginResponse is processed.
        /// </summary>
        public ConnectionRights ConnectionRights { get { return m_ConnectionRights; } }
        /// <summary>
        /// Max size of packet that will be sent from client.
        /// </summary>
        public int MaxClientDataSize { get { return m_MaxClientDataSize; } }
        /// <summary>
        /// Max size of packet that will be sent from server.
        /// Contains valid value after LoginResponse is processed.
        /// </summary>
        public int MaxServerDataSize { get { return m_MaxServerDataSize; } }
        /// <summary>
        /// Protocol version on server.
        /// Contains valid value after LoginResponse is processed.
        /// </summary>
        public byte ServerProtocolVersion { get { return m_ServerProtocolVersion; } }
        /// <summary>
        /// Remote image GUID.
        /// Contains valid value after LoginResponse is processed and identification is present.
        /// </summary>
        public Guid RemoteImageGuid { get { return m_RemoteImageGuid; } }
        /// <summary>
        /// Remote image UID.
        /// Contains valid value after LoginResponse is processed and identification is present.
        /// </summary>
        public uint RemoteImageUniqueId { get { return m_RemoteImageUniqueId; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs protocol parser.
        /// </summary>
        /// <param name="maxClientDataSize">Max size of outgoing packet (max data size)</param>
        /// <param name="header">Header to be placed before each transmitted command</param>
        /// <param name="checksum">Type of checksum</param>
        public ProtocolParser(ushort maxClientDataSize, byte[] header, ChecksumType checksum) {
            // m_MaxClientDataSize is fixed here and advertised in every login request. The server
            // limits stay zero until ProcessLoginResponse runs. header is kept by reference, so
            // later changes to the caller's array change every telegram built afterwards.
            m_MaxClientDataSize = maxClientDataSize;
            m_RegisteredGroups = new Dictionary<byte, List<VariableDefinition>>();
            m_Checksum = checksum;
            m_Header = header;
        }
        #endregion

        #region Create commands - login
        /// <summary>
        /// Writes login message to a supplied buffer. password can be null if the user does not require password.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="userName">User name</param>
        /// <param name="password">User password</param>
        /// <param name="proxyId">Proxy ID</param>
        /// <returns>Length of login message.</returns>
        public int CreateLoginMessage(byte[] buffer, int offset, string userName, string password, string proxyId, byte requestedProtocolVersion) {
            /*
             * Login message contains:
             * Function: 2 bytes
             * Rx Packet size: 2 bytes
             * Data:
             *  Requested protocol version: 1 byte
             *  Max Tx packet size: 2 bytes
             *  UserName
             *  Password digest
             *  Proxy ID
             */

            int headerSize;
            // origOffset marks the telegram start, so the returned size and the checksum both
            // include the header.
            int origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            // Password digest service
            MD5CryptoServiceProvider service = new MD5CryptoServiceProvider();

            // Hash password
            if (password == null) {
                // Null password and user name become empty strings, so a user without a password
                // still sends the 16-byte MD5 digest of empty input.
                password = string.Empty;
            }
            if (userName == null) {
                userName = string.Empty;
            }
            // Only the MD5 digest of the UTF-8 password is transmitted, and it is always 16 bytes.
            byte[] pswHash = service.ComputeHash(Encoding.UTF8.GetBytes(password));

            byte[] userNameBytes = Encoding.UTF8.GetBytes(userName);

            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncLogin);

            // The 5 covers 1 version byte, 2 max-size bytes, 1 name-length byte and 1
            // digest-length byte. For example, user "admin" gives 5 + 16 + 5 = 26, and a version 2
            // request with proxy "p1" adds 1 + 2 for 29.
            ushort packetLen = (ushort)(userNameBytes.Length + pswHash.Length + 5);
            byte[] proxyIdBytes = null;
            if (requestedProtocolVersion > 1) { // > v1
                // A null proxy ID is sent as a zero-length field rather than being omitted, so
                // version 2+ requests always carry the proxy length byte.
                proxyIdBytes = Encoding.UTF8.GetBytes(proxyId ?? "");
                packetLen += (ushort)(1 + proxyIdBytes.Length);
            } // else == v1

            offset = BEConverter.SetUint16ToBuffer(buffer, offset, packetLen);

            // Create packet
            buffer[offset++] = requestedProtocolVersion;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, m_MaxClientDataSize);
            // Each variable field is preceded by one length byte holding its encoded size, in the
            // order name, digest, proxy ID, as ParseLoginMessage reads them back.
            buffer[offset++] = (byte)userNameBytes.Length;
            Array.Copy(userNameBytes, 0, buffer, offset, userNameBytes.Length);
            offset += userNameBytes.Length;
            buffer[offset++] = (byte)pswHash.Length;
            Array.Copy(pswHash, 0, buffer, offset, pswHash.Length);
            offset += pswHash.Length;
            if (proxyIdBytes != null) { // > v1
                buffer[offset++] = (byte)proxyIdBytes.Length;
                Array.Copy(proxyIdBytes, 0, buffer, offset, proxyIdBytes.Length);
                offset += proxyIdBytes.Length;
            }

            // Measured from the telegram start, so it includes header, function, length and
            // payload; the checksum then covers exactly these bytes.
            int packetSize = offset - origOffset;

            PlaceChecksum(buffer, origOffset, packetSize, out int checksumLen);
            return packetSize + checksumLen;
        }
        #endregion

        #region Create commands - get/set basic info
        /// <summary>
        /// Writes get basic info message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="serialNumber">PLC serial number used if multiple PLCs are in system</param>
        /// <param name="userName">User name used to log-in (may be null for empty)</param>
        /// <param name="password">User password used to log-in (may be null for empty)</param>
        /// <param name="startOffset">Start offset in the target configuration to be read</param>
        /// <param name="requestedSize">Number of bytes to be returned in the response</param>
        /// <returns>Length of created message.</returns>
        public int CreateGetBasicInfo(byte[] buffer, int offset, long serialNumber, string userName, string password, int startOffset, int requestedSize) {
            // Writes a basic-info request. It contains the header, function 0x0000, a length
            // patched in at the end, version 1, an optional 8-byte serial number, a
            // length-prefixed user name, the MD5 password digest and two 16-bit fields that choose
            // the window of configuration to return. Credentials travel inside the payload of this
            // request itself.
            byte[] userNameBytes = Encoding.UTF8.GetBytes(userName ?? string.Empty);
            byte[] pswBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);

            int origoffset = offset;
            int headerLen;
            offset = PlaceHeader(buffer, offset, out headerLen);
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncGetBasicInfo);
            // The length depends on the variable fields, so two bytes are skipped now and filled
            // once the payload is complete.
            offset += 2; // Reserve for packet length
            int packetLenPos = offset;

            buffer[offset++] = 0x01; // Requested protocol version

            // Serial number
            if (serialNumber != -1) {
                // A serialNumber of -1 omits the number: a zero length byte is written instead.
                // Otherwise the length byte 8 precedes the 64-bit value.
                buffer[offset++] = 8;
                offset = BEConverter.SetUint64ToBuffer(buffer, offset, (ulong)serialNumber);
            } else {
                buffer[offset++] = 0;
            }

            // Username
            offset = BEConverter.SetRawDataToBuffer(buffer, offset, userNameBytes, (byte)userNameBytes.Length);

            // Password
            MD5CryptoServiceProvider service = new MD5CryptoServiceProvider();
            // Same 16-byte MD5 digest as in the login request, with a null password hashed as
            // empty input.
            byte[] pswHash = service.ComputeHash(pswBytes);
            buffer[offset++] = (byte)pswHash.Length;
            Array.Copy(pswHash, 0, buffer, offset, pswHash.Length);
            offset += pswHash.Length;

            // Start & requested size
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)startOffset);
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)requestedSize);

            // Fill packet length
            BEConverter.SetUint16ToBuffer(buffer, headerLen + 2, (ushort)(offset - packetLenPos));

            // The length written above counts bytes from after the length field to the current
            // end, at position headerLen + 2. The checksum is then computed from index 0 of the
            // buffer, while the returned size is measured from the caller's offset.
            PlaceChecksum(buffer, 0, offset, out int checksumLen);
            offset += checksumLen;

            return offset - origoffset;
        }

        /// <summary>
        /// Writes set basic info message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="serialNumber">PLC serial number used if multiple PLCs are in system</param>
        /// <param name="userName">User name used to log-in (may be null for empty)</param>
        /// <param name="password">User password used to log-in (may be null for empty)</param>
        /// <param name="sequenceId">An unique sequence ID of this transfer. Because of NGSIP2 requirements should be non-zero.</param>
        /// <param name="configurationSize">Total configuration size in bytes</param>
        /// <param name="startOffset">Offset in current chunk whic should be sent</param>
        /// <param name="dataSize">Size of the current chunk</param>
        /// <param name="data">Data of the chunk that should be sent</param>
        /// <returns>Length of created message.</returns>
        public int CreateSetBasicInfo(byte[] buffer, int offset, long serialNumber, string userName, string password,
                                       byte sequenceId, int configurationSize, int startOffset, int dataSize, byte[] data) {
            // Writes one chunk of a configuration upload. It uses the same credential prefix as
            // CreateGetBasicInfo, then a sequence ID, the total configuration size, the chunk's
            // start offset and dataSize bytes taken from data at startOffset. Unlike the get
            // request, the payload length is computed up front rather than patched afterwards.
            byte[] userNameBytes = Encoding.UTF8.GetBytes(userName ?? string.Empty);
            byte[] pswBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);

            int origoffset = offset;
            offset = PlaceHeader(buffer, offset, out _);
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncSetBasicInfo);
            // For example, with a serial number, a 5-byte user name and a 100-byte chunk: 2 + 8 +
            // (1 + 5) + (1 + 16) + (1 + 4) + 100 = 138.
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)(2 // protocol version+dummy
                                                                               + ((serialNumber != -1) ? 8 : 0) // serial number
                                                                               + 1 + userNameBytes.Length // username
                                                                               + 1 + 16 // psw
                                                                               + 1 + 4 // seq id + startoffset
                                                                               + (dataSize)));

            buffer[offset++] = 0x01; // Requested protocol version

            // Serial number
            if (serialNumber != -1) {
                buffer[offset++] = 8;
                offset = BEConverter.SetUint64ToBuffer(buffer, offset, (ulong)serialNumber);
            } else {
                buffer[offset++] = 0;
            }

            // Username
            offset = BEConverter.SetRawDataToBuffer(buffer, offset, userNameBytes, (byte)userNameBytes.Length);

            // Password
            MD5CryptoServiceProvider service = new MD5CryptoServiceProvider();
            byte[] pswHash = service.ComputeHash(pswBytes);
            buffer[offset++] = (byte)pswHash.Length;
            Array.Copy(pswHash, 0, buffer, offset, pswHash.Length);
            offset += pswHash.Length;

            // Chunk info
            buffer[offset++] = sequenceId;
            // Total size and start offset are cast to 16 bits. startOffset is both written into
            // the telegram and used as the index into data, so data must hold the whole
            // configuration, not just this chunk.
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)configurationSize);
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, (ushort)startOffset);


            // Array.Copy throws if startOffset plus dataSize runs past data or the copy would not
            // fit in buffer.
            Array.Copy(data, startOffset, buffer, offset, dataSize);
            offset += dataSize;

            PlaceChecksum(buffer, 0, offset, out int checksumLen);
            offset += checksumLen;

            return offset - origoffset;
        }
        #endregion

        #region Create commands - Data Transfer
        /// <summary>
        /// Writes initiate send data protocol message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="dataIdentification">String that identifies data which will be sent in following messages</param>
        /// <param name="dataProperties">Properties of the data to be sent</param>
        /// <returns>Length of created message.</returns>
        public int CreateInitiateSendDataMessage(byte[] buffer, int offset, string dataIdentification, DataTransferProperties dataProperties) {
            // Announces an upload: function 0x0200, a length field, a length-prefixed UTF-8
            // identification, then the 32-bit size and the timestamp from dataProperties.
            // origOffset is reused as a write cursor that starts after the header, while offset
            // keeps the telegram start for the checksum.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);
            byte[] identification = Encoding.UTF8.GetBytes(dataIdentification);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncInitiateDataSend);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, (ushort)(identification.Length + 13));

            buffer[origOffset + 4] = (byte)identification.Length;
            Array.Copy(identification, 0, buffer, origOffset + 5, identification.Length);
            origOffset = origOffset + 5 + identification.Length;
            BEConverter.SetUint32ToBuffer(buffer, origOffset, dataProperties.Size);
            BEConverter.SetDateTimeToBuffer(buffer, origOffset + 4, dataProperties.TimeStamp);
            // packetLength counts the identification plus 17 bytes plus the header. It decides how
            // many bytes are checksummed and where the trailer goes, independently of the length
            // field written above.
            int packetLength = identification.Length + 13 + 4;
            packetLength += headerLen;
            PlaceChecksum(buffer, offset, packetLength, out int checksumLen);
            return packetLength + checksumLen;
        }

        /// <summary>
        /// Writes send data chunk protocol message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="sourceData">Stream of data which will be sent</param>
        /// <param name="dataOffset">Offset of the current chunk</param>
        /// <param name="transmissionCompleted">Returned flag of the transmission completness</param>
        /// <returns>Length of created message.</returns>
        public int CreateSendDataChunkMessage(byte[] buffer, int offset, Stream sourceData,
                                              ref uint dataOffset, out bool transmissionCompleted) {
            // Writes the next slice of sourceData: function 0x0201, length, the 32-bit offset of
            // the slice and up to m_MaxDataSize - 4 data bytes. dataOffset is both input and
            // output: it is read as the stream position to seek to and advanced by the bytes
            // placed. transmissionCompleted becomes true once dataOffset equals the stream length.
            // m_MaxDataSize is set by ProcessLoginResponse, and the stream must support seeking.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            uint sentBytes = dataOffset;
            sourceData.Position = sentBytes;
            // For example, with m_MaxDataSize 512 and a 1000-byte stream, the first call sends 508
            // bytes from 0 and the second sends 492 from 508, reaching 1000 and completing.
            ushort bytesToSend = (ushort)Math.Min((m_MaxDataSize - 4), (sourceData.Length - sentBytes));

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncSendDataChunk);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, (ushort)(bytesToSend + 4));
            BEConverter.SetUint32ToBuffer(buffer, origOffset + 4, sentBytes);
            sourceData.Read(buffer, origOffset + 8, bytesToSend);

            dataOffset = dataOffset + (uint)bytesToSend;
            transmissionCompleted = (sourceData.Length == dataOffset);

            // 8 covers the function, length and offset fields that precede the data bytes.
            int packetLength = bytesToSend + 8;
            packetLength += headerLen;
            PlaceChecksum(buffer, offset, packetLength, out int checksumLen);
            return packetLength + checksumLen;
        }

        /// <summary>
        /// Writes finish send data message to a supplied buffer. This message causes server to flush its cache and store received data.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="crc">CRC of the transferred file</param>
        /// <returns>Length of created message.</returns>
        public int CreateFinishSendDataMessage(byte[] buffer, int offset, ushort crc) {
            // Closes an upload with a 2-byte payload carrying the caller's CRC of the whole
            // transferred file. The body is always 6 bytes plus header and trailer.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncFinishDataSend);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 2);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 4, crc);

            int packetLength = 6;
            packetLength += headerLen;
            PlaceChecksum(buffer, offset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Writes initiate receive data protocol message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="dataIdentification">String that identifies data which will be sent in following messages</param>
        /// <returns>Length of created message.</returns>
        public int CreateInitiateReceiveDataMessage(byte[] buffer, int offset, string dataIdentification) {
            // Requests a download by name: function 0x0210 and a length-prefixed UTF-8
            // identification; the length field counts the name plus its length byte.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            byte[] identification = Encoding.UTF8.GetBytes(dataIdentification);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncInitiateDataReceive);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, (ushort)(identification.Length + 1));
            buffer[origOffset + 4] = (byte)identification.Length;
            Array.Copy(identification, 0, buffer, origOffset + 5, identification.Length);
            origOffset = origOffset + 5 + identification.Length;

            BEConverter.SetUint16ToBuffer(buffer, origOffset, 0);

            // 5 covers function, length and the name length byte; the name follows.
            int packetLength = identification.Length + 5;
            packetLength += headerLen;
            PlaceChecksum(buffer, offset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Writes receive data chunk protocol message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="dataOffset">Last received data offset</param>
        /// <returns>Length of created message.</returns>
        public int CreateReceiveDataChunkMessage(byte[] buffer, int offset, uint dataOffset) {
            // Asks for the chunk starting at dataOffset, normally the value
            // ProcessReceiveDataChunk advanced after the previous chunk. The payload is just that
            // 32-bit offset.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncReceiveDataChunk);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 4);
            BEConverter.SetUint32ToBuffer(buffer, origOffset + 4, dataOffset);

            int packetLength = 8;
            packetLength += headerLen;
            PlaceChecksum(buffer, offset, packetLength, out int checksumLen);

            return packetLength + checksumLen;

        }

        #endregion

        #region Create commands - System
        /// <summary>
        /// Logout message processing
        /// </summary>
        /// <returns>Length of created message.</returns>
        public int CreateLogoutMessage(byte[] buffer, int offset) {
            // Logout has no payload: function 0x0101 and a zero length, giving 4 bytes plus header
            // and trailer.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncLogout);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 0);

            int packetLength = 4;
            packetLength += headerLen;
            PlaceChecksum(buffer, offset, packetLength, out int checksumLen);
            
            return packetLength + checksumLen;
        }
        #endregion

        #region Create commands - Variables direct access
        /// <summary>
        /// Creates "Read variables directly" command
        /// </summary>
        /// <param name="flags">Flags applied to all requested variable definitions</param>
        /// <param name="taskId">Task ID - ignored unless present in flags</param>
        /// <param name="variables">List of variable definitions</param>
        /// <returns>Data buffer</returns>
        public int CreateReadVariablesDirectlyMessage(byte[] buffer, int offset, ValueTransferFlags flags, byte taskId,
                                                      IEnumerable<VariableDefinition> variables) {
            // Builds a direct read: a flags byte, a task ID only when TaskIdSpecified is set, then
            // for each variable its 32-bit UID and, with WithIncomingPosition, its offset and
            // length. The same flags and variable sequence must later go to
            // ProcessReadVariablesDirectly. The reply carries only values in request order, which
            // are split by the lengths in these definitions.
            int headerSize;
            var origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            // origPacketOffset marks the function code, so the length patched later is measured
            // without the header.
            int origPacketOffset = offset;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadVariablesDirectly);
            offset += 2; // Reserve for response packet size

            buffer[offset++] = (byte)flags;

            if ((flags & ValueTransferFlags.TaskIdSpecified) == ValueTransferFlags.TaskIdSpecified) {
                buffer[offset++] = taskId;
            }
            foreach (var variable in variables) {
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Uid);

                if ((flags & ValueTransferFlags.WithIncomingPosition) == ValueTransferFlags.WithIncomingPosition) {
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Offset);
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Length);
                }
            } //  foreach()
            // The length covers bytes written after the 4-byte function and length prefix. For
            // example, flags only plus two variables with positions gives 1 + 2 × 12 = 25.
            BEConverter.SetUint16ToBuffer(buffer, origPacketOffset + 2, (ushort)((offset - origPacketOffset) - 4));

            // The header is added back so the checksum and the returned size cover the whole
            // telegram.
            var packetLength = offset - origPacketOffset + headerSize;
            PlaceChecksum(buffer, origOffset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Creates "Register variable group" command
        /// </summary>
        /// <param name="groupId">ID of the new group</param>
        /// <param name="variables">List of variable definitions</param>
        /// <returns>Data buffer</returns>
        public int CreateRegisterVariableGroupMessage(byte[] buffer, int offset, byte groupId, IEnumerable<VariableDefinition> variables) {
            // Registers a group under groupId by sending each variable's UID, offset and length,
            // 12 bytes each, after the group byte. Nothing is stored locally here;
            // ProcessRegisterVariableGroup stores the list once the server confirms, and the
            // caller must pass it the same definitions.
            int headerSize;
            var origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            int origPacketOffset = offset;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncRegisterVariableGroup);
            offset += 2; // Reserve for response packet size

            buffer[offset++] = groupId;
            foreach (var variable in variables) {
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Uid);
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Offset);
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Length);
            } //  foreach()
            // For example, three variables give a length of 1 + 3 × 12 = 37.
            BEConverter.SetUint16ToBuffer(buffer, origPacketOffset + 2, (ushort)((offset - origPacketOffset) - 4));

            var packetLength = offset - origPacketOffset + headerSize;
            PlaceChecksum(buffer, origOffset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Creates "Read registered variables directly" command
        /// </summary>
        /// <param name="groupId">ID of the variable group</param>
        /// <param name="flags">Flags applied to all requested variable definitions</param>
        /// <returns>Data buffer</returns>
        public int CreateReadRegisteredVariablesDirectlyMessage(byte[] buffer, int offset, byte groupId, ValueTransferFlags flags) {
            // Fixed 2-byte payload of group ID and flags. The reply is split using the definitions
            // held in m_RegisteredGroups for that ID.
            int headerSize;
            var origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadVariableGroupDirectly);
            BEConverter.SetUint16ToBuffer(buffer, offset + 2, 2);
            buffer[offset + 4] = groupId;
            buffer[offset + 5] = (byte)flags;

            var packetLength = 6 + headerSize;
            PlaceChecksum(buffer, origOffset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Creates "Write variables directly" command from HiLo format
        /// </summary>
        /// <param name="flags">Flags applied to all transferred variable definitions</param>
        /// <param name="taskId">Task ID - ignored unless present in flags</param>
        /// <param name="variablesToWrite">List of variable definitions and their new values</param>
        /// <returns>Data buffer</returns>
        public int CreateWriteVariablesDirectlyMessage(byte[] buffer, int offset, ValueTransferFlags flags, byte taskId,
                                                       IEnumerable<RawHiLoValue> variablesToWrite) {
            // Writes a write request. It contains flags, an optional task ID, a count byte when
            // values are included, all identifiers (UIDs, plus offset and length under
            // WithIncomingPosition), and then all values concatenated in the same order.
            // variablesToWrite is enumerated twice, so it must yield the same items both times for
            // identifiers and values to line up.
            int headerSize;
            int origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            int origPacketOffset = offset;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncWriteVariablesDirectly);
            offset += 2; // Reserve for response packet size

            // WithoutValue drops both the count byte and the value block, leaving only identifiers
            // in the telegram.
            var includeValues = (flags & ValueTransferFlags.WithoutValue) != ValueTransferFlags.WithoutValue;

            buffer[offset++] = (byte)flags;
            if ((flags & ValueTransferFlags.TaskIdSpecified) == ValueTransferFlags.TaskIdSpecified) {
                buffer[offset++] = taskId;
            }

            int variableCountOffset = offset;
            if (includeValues) {
                // The count is a single byte, started at zero and bumped once per variable in the
                // identifier loop.
                offset++; // Reserve variable count, start with zero
                buffer[variableCountOffset] = 0;
            }

            var extraInfo = ((flags & ValueTransferFlags.WithIncomingPosition) == ValueTransferFlags.WithIncomingPosition);

            foreach (var variable in variablesToWrite) {
                // Uses m_MaxServerDataSize from the login reply. Before each identifier the cursor
                // must be below that size minus 4, and minus 8 more with positions, or DataTooLong
                // is thrown. The cursor is a buffer index, so the caller's start offset and the
                // header count against the limit. Without a login the limit is zero and the first
                // variable throws.
                var maxOffset = m_MaxServerDataSize - 4 - (extraInfo ? 8 : 0);
                if (offset >= maxOffset) {
                    throw new SscpErrorException(ErrorCodes.DataTooLong);
                }
                if (includeValues) {
                    buffer[variableCountOffset]++; // Increase variable count in the telegram
                }
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.VariableItem.Uid);

                if (extraInfo) {
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.VariableItem.Offset);
                    offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.VariableItem.Length);
                }
            }
            foreach (var variable in variablesToWrite) {
                // The value loop also reserves the next value's length, so a value is placed only
                // if the cursor is below the limit minus its size.
                var maxOffset = m_MaxServerDataSize - 4 - (extraInfo ? 8 : 0) - (includeValues ? variable.Data.Length : 0);
                if (offset >= maxOffset) {
                    throw new SscpErrorException(ErrorCodes.DataTooLong);
                }

                if (includeValues) {
                    Array.Copy(variable.Data, 0, buffer, offset, variable.Data.Length);
                    offset += variable.Data.Length;
                }
            }

            // The length is patched last because it depends on how many identifiers and values
            // were written.
            BEConverter.SetUint16ToBuffer(buffer, origPacketOffset + 2, (ushort)((offset - origPacketOffset) - 4));

            var packetLength = offset - origPacketOffset + headerSize;
            PlaceChecksum(buffer, origOffset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Creates "Read variable metadata" command
        /// </summary>
        /// <param name="flags">Flags applied to all requested variables</param>
        /// <param name="metadata">Variables to query</param>
        /// <param name="maxCountFromMetadata">Max number of variables in message</param>
        /// <returns>Length of created message.</returns>
        public int CreateReadVariableMetadataMessage(byte[] buffer, int offset, ValueTransferFlags flags, IEnumerable<VariableMetadataRequest> metadata, int maxCountFromMetadata) {
            // Builds a metadata query: a flags byte, then for each entry its UID, a count byte and
            // each requested metadata ID as a 7-bit variable-length integer. When the message
            // would grow past the server limit it throws SscpTooLongException carrying
            // variableIndex, the number of entries already placed, so the caller knows where the
            // rest begins.
            int headerSize;
            int origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            int origPacketOffset = offset;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncReadVariableMetadata);
            offset += 2; // Reserve for response packet size

            buffer[offset++] = (byte)flags;

            uint variableIndex = 0;
            foreach (var meta in metadata) {
                // Post-decrement: a cap of 2 admits two entries and stops at the third. A negative
                // starting value never reaches 0, so it imposes no cap.
                if (maxCountFromMetadata-- == 0) {
                    break;
                }
                // Checked before each entry. The margin covers the 4-byte prefix, the count byte
                // and one variable-length integer of at most 5 bytes.
                if (offset > m_MaxServerDataSize - 4 - 1 - 5/*max bytes of variable length int*/) {
                    throw new SscpTooLongException(variableIndex, "Messsage too long");
                }
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, meta.Uid);
                buffer[offset++] = (byte)(meta.Metadata.Length);
                for (var i = 0; i < meta.Metadata.Length; i++) {
                    offset = BEConverter.Set7BitUInt(buffer, offset, (uint)meta.Metadata[i]);
                } //  foreach()
                variableIndex++;
            } //  foreach()
            BEConverter.SetUint16ToBuffer(buffer, origPacketOffset + 2, (ushort)((offset - origPacketOffset) - 4));

            var packetLength = offset - origPacketOffset + headerSize;
            PlaceChecksum(buffer, origOffset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }

        /// <summary>
        /// Creates "Set/reset read-only mode" command
        /// </summary>
        /// <param name="readOnlyMode">True to set read-only mode, false to reset it</param>
        /// <param name="variables">Variables to apply the mode to</param>
        /// <returns>Length of created message.</returns>
        public int CreateSetResetReadOnlyModeMessage(byte[] buffer, int offset, bool readOnlyMode, IEnumerable<VariableDefinition> variables) {
            // The payload is one mode byte, 0x80 to set read-only and 0x00 to reset it, followed
            // by the 32-bit UIDs of the affected variables.
            int headerSize;
            int origOffset = offset;
            offset = PlaceHeader(buffer, offset, out headerSize);

            int origPacketOffset = offset;
            offset = BEConverter.SetUint16ToBuffer(buffer, offset, SscpFuncSetResetReadOnlyMode);
            offset += 2; // Reserve for response packet size

            buffer[offset++] = (byte)((readOnlyMode) ? 0x80 : 0x00);

            foreach (var variable in variables) {
                offset = BEConverter.SetUint32ToBuffer(buffer, offset, variable.Uid);
            } //  foreach()

            BEConverter.SetUint16ToBuffer(buffer, origPacketOffset + 2, (ushort)((offset - origPacketOffset) - 4));

            var packetLength = offset - origPacketOffset + headerSize;
            PlaceChecksum(buffer, origOffset, packetLength, out int checksumLen);

            return packetLength + checksumLen;
        }
        #endregion

        #region Create commands - Statistics and info
        /// <summary>
        /// Writes get PLC statistics message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <returns>Length of created message.</returns>
        public int CreateGetPlcStatisticsMessage(byte[] buffer, int offset) {
            // Payload-less request; ProcessGetPlcStatistics decodes the reply.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncGetPlcStatistics);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 0);

            int checksumLen;
            int packetLen = 4 + headerLen;
            PlaceChecksum(buffer, offset, packetLen, out checksumLen);

            return packetLen + checksumLen;
        }

        /// <summary>
        /// Writes get task statistics message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="taskNumber">Task ID to read</param>
        /// <returns>Length of created message.</returns>
        public int CreateGetTaskStatisticsMessage(byte[] buffer, int offset, byte taskNumber) {
            // One-byte payload selecting the task. ProcessGetTaskStatistics takes the same ID to
            // label the result, because it is not read back from the reply.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncGetTaskStatistics);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 1);
            buffer[origOffset + 4] = taskNumber;

            int checksumLen;
            int packetLen = 5 + headerLen;
            PlaceChecksum(buffer, offset, packetLen, out checksumLen);

            return packetLen + checksumLen;
        }

        /// <summary>
        /// Writes get channel statistics message to a supplied buffer.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target buffer offset</param>
        /// <param name="channelId">Channel ID to read</param>
        /// <returns>Length of created message.</returns>
        public int CreateGetChannelStatisticsMessage(byte[] buffer, int offset, uint channelId) {
            // 4-byte payload with the channel ID, which ProcessGetChannelStatistics likewise
            // copies into its result.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncGetChannelStatistics);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 4);
            BEConverter.SetUint32ToBuffer(buffer, origOffset + 4, channelId);

            int checksumLen;
            int packetLen = 8 + headerLen;
            PlaceChecksum(buffer, offset, packetLen, out checksumLen);

            return packetLen + checksumLen;
        }
        #endregion

        #region Create commands - system commands
        /// <summary>
        /// Creates "Execute system command " command.
        /// </summary>
        /// <param name="command">System command to be invoked</param>
        /// <param name="parameter">Short command parameter</param>
        /// <param name="parameterLong">Long command parameter</param>
        /// <returns>Length of created message.</returns>
        public int CreateExecuteSystemCommandMessage(byte[] buffer, int offset, SystemCommand command, byte? parameter, byte[] parameterLong) {
            // Writes the command byte, then the optional short parameter and the optional long
            // parameter bytes. The length field is 1 for the command plus the parameter bytes
            // counted in packetLen.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            // packetLen counts parameter bytes only; the command byte is added when the length
            // field is written.
            ushort packetLen = 0;
            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncExecuteSystemCommand);
            buffer[origOffset + 4] = (byte)command;
            if (parameter != null) {
                packetLen++;
                buffer[origOffset + 5] = parameter.Value;
            }
            if (parameterLong != null) {
                packetLen += (ushort)parameterLong.Length;
                Array.Copy(parameterLong, 0, buffer, origOffset + 5, parameterLong.Length);
            }
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, (ushort)(1 + packetLen));

            int checksumLen;
            // 5 covers function, length and command byte. For example, one short parameter and no
            // long one give 6 plus header.
            int actualPacketLength = 5 + packetLen + headerLen;
            PlaceChecksum(buffer, offset, actualPacketLength, out checksumLen);

            return actualPacketLength + checksumLen;
        }

        /// <summary>
        /// Creates "Time set up" command.
        /// </summary>
        /// <param name="timeStamp">Time stamp to be set.</param>
        /// <returns>Length of created message.</returns>
        public int CreateTimeSetupMessage(byte[] buffer, int offset, DateTime? timeStamp) {
            // With a timestamp, sends its UTC ticks as 8 bytes. With null, sends an empty payload;
            // ProcessTimeSetupMessage then reads the server's time from the reply.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncTimeSetup);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, (ushort)((timeStamp != null) ? 8 : 0));

            if (timeStamp != null) {
                // Local times are converted to UTC first, so the server always receives UTC values
                // in 100-nanosecond ticks.
                ulong ticks = (ulong)timeStamp.Value.ToUniversalTime().Ticks;
                BEConverter.SetUint64ToBuffer(buffer, origOffset + 4, ticks);
            }
            int checksumLen;
            int actualPacketLength = 4 + ((timeStamp != null) ? 8 : 0) + headerLen;
            PlaceChecksum(buffer, offset, actualPacketLength, out checksumLen);

            return actualPacketLength + checksumLen;
        }

        /// <summary>
        /// Creates "Driver command " command.
        /// </summary>
        /// <param name="channelId">channel id to which the data is sent to</param>
        /// <param name="data">data to send to the channel</param>
        /// <returns>Length of created message.</returns>
        public int CreateDriverCommandMessage(byte[] buffer, int offset, uint channelId, byte[] data) {
            // Forwards opaque bytes to a channel: the 32-bit channel ID, then data as given. data
            // must not be null, since its length is read unconditionally.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            int position = BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncDriverCommand);
            position = BEConverter.SetUint16ToBuffer(buffer, position, (ushort)(4 + data.Length));
            position = BEConverter.SetUint32ToBuffer(buffer, position, channelId);
            for (var i = 0; i < data.Length; i++) {
                buffer[position++] = data[i];
            }
            // 8 covers function, length and channel ID ahead of the data.
            int actualPacketLength = 8 + data.Length + headerLen;
            int checksumLen;
            PlaceChecksum(buffer, offset, actualPacketLength, out checksumLen);
            return actualPacketLength + checksumLen;
        }

        /// <summary>
        /// Creates "Get stacks " command.
        /// </summary>
        /// <param name="taskNumber">Task to query</param>
        /// <param name="stackType">Type of stack to be read</param>
        /// <param name="stackOffset">Offset in the target stack</param>
        /// <returns>Length of created message.</returns>
        public int CreateGetStacksMessage(byte[] buffer, int offset, byte taskNumber, StackType stackType, ushort stackOffset) {
            // Requests stack entries for one task: task number, stack type and a 16-bit start
            // offset, 4 payload bytes. Long stacks are read in pages by repeating the request with
            // the nextOffset that ProcessGetStacks returns.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            int position = BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncGetStacks);
            position = BEConverter.SetUint16ToBuffer(buffer, position, 4);
            buffer[position++] = taskNumber;
            buffer[position++] = (byte)stackType;
            BEConverter.SetUint16ToBuffer(buffer, position, stackOffset);
            int actualPacketLength = 8 + headerLen;
            int checksumLen;
            PlaceChecksum(buffer, offset, actualPacketLength, out checksumLen);
            return actualPacketLength + checksumLen;
        }

        /// <summary>
        /// Creates "Manipulate Breakpoints command.
        /// </summary>
        /// <returns>Length of created message.</returns>
        public int CreateManipulateBreakpointMessage(byte[] buffer, int offset, BreakpointAction action, uint uid, uint off, uint taskMask = uint.MaxValue, uint passCount = 0, bool enabled = true) {
            // Writes the action, UID, offset, task mask and pass count, 17 payload bytes. taskMask
            // defaults to all bits set. enabled is accepted but not written into the telegram.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncManipulateBreakpoint);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 17);
            int position = origOffset + 4;
            buffer[position++] = (byte)action;
            position = BEConverter.SetUint32ToBuffer(buffer, position, uid);
            position = BEConverter.SetUint32ToBuffer(buffer, position, off);
            position = BEConverter.SetUint32ToBuffer(buffer, position, taskMask);
            BEConverter.SetUint32ToBuffer(buffer, position, passCount);
            // 4 prefix bytes, 1 action byte and four 32-bit values, plus the header.
            int actualPacketLength = 4 + 1 + 16 + headerLen;
            int checksumLen;
            PlaceChecksum(buffer, offset, actualPacketLength, out checksumLen);
            return actualPacketLength + checksumLen;
        }

        /// <summary>
        /// Creates "debug commands" command.
        /// </summary>
        /// <returns>Length of created message.</returns>
        public int CreateDebugCommandMessage(byte[] buffer, int offset, DebugCommand command, uint taskMask, uint nextUid, uint nextOffset) {
            // Writes the command byte and three 32-bit values (task mask, next UID and next
            // offset), 13 payload bytes.
            int headerLen;
            int origOffset = PlaceHeader(buffer, offset, out headerLen);

            BEConverter.SetUint16ToBuffer(buffer, origOffset, SscpFuncDebugCommand);
            BEConverter.SetUint16ToBuffer(buffer, origOffset + 2, 13);
            int position = origOffset + 4;
            buffer[position++] = (byte)command;
            position = BEConverter.SetUint32ToBuffer(buffer, position, taskMask);
            position = BEConverter.SetUint32ToBuffer(buffer, position, nextUid);
            BEConverter.SetUint32ToBuffer(buffer, position, nextOffset);
            int actualPacketLength = 4 + 1 + 12 + headerLen;
            int checksumLen;
            PlaceChecksum(buffer, offset, actualPacketLength, out checksumLen);
            return actualPacketLength + checksumLen;
        }
        #endregion

        #region Parse responses - login
        /// <summary>
        /// Parses login response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <returns>Version is accepted</returns>
        public bool ProcessLoginResponse(byte[] buffer, int offset) {
            // Decodes the login reply into the session fields: server protocol version, maximum
            // server data size, connection rights, remote image GUID and, if a tag list is
            // present, the image UID. Finally it sets m_MaxDataSize to the smaller of the client
            // and server limits, which CreateSendDataChunkMessage relies on. Error replies throw
            // SscpErrorException, so any return is true.
            if (m_Header != null) {
                // Header is not processed in this method
                offset += m_Header.Length;
            }

            // The result is discarded; the function word is validated by CheckCommonErrorCodes.
            BEConverter.GetUint16FromBuffer(buffer, offset);

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncLogin);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }

            // Payload layout after the 4-byte prefix: version byte at +4, server size at +5,
            // rights at +7, then a 16-byte GUID at +8.
            ushort packetFmtSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            m_ServerProtocolVersion = buffer[offset + 4];
            m_MaxServerDataSize = BEConverter.GetUint16FromBuffer(buffer, offset + 5);
            m_ConnectionRights = (ConnectionRights)buffer[offset + 7];

            var guidBytes = new byte[16];
            Array.Copy(buffer, offset + 8, guidBytes, 0, 16);
            // The Guid(byte[]) constructor treats the first three groups as little-endian, so the
            // 16 bytes are used exactly as sent.
            m_RemoteImageGuid = new Guid(guidBytes);
            m_RemoteImageUniqueId = 0; // Invalid value until identification is parsed

            // The length field counts from after the 4-byte prefix. For example, length 30 with
            // the reply at 0 puts the end at 34, leaving bytes 24 to 33 for tags.
            int identificationEnd = packetFmtSize + 4 + offset;

            // Process remaining variable length tags - class - identification
            if (identificationEnd > offset + 24) {
                // Remote identification is present
                offset += 24; // skip 8 bytes of fixed fields + 16 byte guid
                // The tag list opens with '>' and runs until '?' or the payload end. Tag 3 carries
                // a 4-byte UID; any other tag byte advances by one only.
                if (buffer[offset] == '>') {
                    offset++;
                    while ((offset < identificationEnd) && (buffer[offset] != '?')) {
                        switch (buffer[offset++]) {
                            case 3: // UID
                                m_RemoteImageUniqueId = BEConverter.GetUint32FromBuffer(buffer, offset);
                                offset += 4;
                                break;
                            default:
                                break; // Unknown or unused field - just skip
                        }
                    } //  while()
                }
            }

            // For example, client 1024 and server 512 give 512, so upload chunks carry at most 508
            // data bytes.
            m_MaxDataSize = Math.Min(m_MaxClientDataSize, m_MaxServerDataSize);
            return true;
        }
        #endregion

        #region Parse responses - Basic Info
        /// <summary>
        /// Parses get basic info response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <param name="configurationOffset">Destination offset in the configuration</param>
        /// <param name="basicInfo">Populated basic info structure</param>
        /// <returns>Get basic info result</returns>
        public BasicInfoResult ProcessGetBasicInfo(byte[] buffer, int offset, ref PlcBasicInfo basicInfo, ref int configurationOffset) {
            // Copies one returned configuration chunk into basicInfo.Configuration at
            // configurationOffset and advances that offset. A caller therefore loops, requesting
            // from the new offset, while the result includes Truncated. The payload is a 16-bit
            // total configuration length followed by the chunk, whose size is the payload length
            // minus 2. Payloads under 6 bytes return Error without touching basicInfo.
            BasicInfoResult retval = BasicInfoResult.Error;
            if (m_Header != null) {
                // Header is not processed in this method
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncGetBasicInfo);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            offset += 2;

            ushort packetFmtSize = BEConverter.GetUint16FromBuffer(buffer, offset);
            offset += 2;

            if (packetFmtSize >= 6) {
                retval = BasicInfoResult.Ok;
                basicInfo.ConfigurationLength = BEConverter.GetUint16FromBuffer(buffer, offset);
                offset += 2;
                int chunkSize = packetFmtSize - 2;

                // For example, total 300, offset 0 and a 200-byte chunk: 200 < 300, so Truncated
                // is set. The next call at offset 200 with 100 bytes reaches 300 and returns plain
                // Ok.
                if (configurationOffset + chunkSize < basicInfo.ConfigurationLength) {
                    retval |= BasicInfoResult.Truncated;
                }

                // Allocated once from the first reply's total length and reused for the following
                // chunks.
                if (basicInfo.Configuration == null) {
                    basicInfo.Configuration = new byte[basicInfo.ConfigurationLength];
                }

                // A chunk that would run past the array is not copied, but the offset still
                // advances by its size.
                if ((configurationOffset + chunkSize) <= basicInfo.Configuration.Length) {
                    Array.Copy(buffer, offset, basicInfo.Configuration, configurationOffset, chunkSize);
                }
                configurationOffset += chunkSize;
            }

            return retval;
        }

        /// <summary>
        /// Parses serial number data from get basic info command
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <param name="basicInfo">Structure to populate</param>
        /// <returns>Get basic info result</returns>
        public bool ProcessGetBasicInfoSerialNumber(byte[] buffer, int offset, ref PlcBasicInfo basicInfo) {
            // Parses the identity form of the basic-info reply. It reads an optional serial
            // number, an endianness flag, a combined platform/device word, an optional runtime
            // version, and a '>'-opened tag list with name, slave address and TCP and SSL ports.
            // Payloads under 9 bytes return false with basicInfo untouched.
            if (m_Header != null) {
                // Header is not processed in this method
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncGetBasicInfo);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            offset += 2;

            ushort packetFmtSize = BEConverter.GetUint16FromBuffer(buffer, offset);
            offset += 2;
            // packetFmtEnd bounds the tag parsing below, since tags have no count of their own.
            int packetFmtEnd = offset + packetFmtSize;

            if (packetFmtSize >= 9) // Minimum to contain serial number
            {
                // Serial number is now mandatory
                offset += 2;
                // The two bytes skipped before this are not interpreted. A length byte of 8
                // introduces the 64-bit serial number; any other value leaves SerialNumber
                // untouched and the next field is read at once.
                if (buffer[offset++] == 8) {
                    basicInfo.SerialNumber = (long)BEConverter.GetUint64FromBuffer(buffer, offset);
                    offset += 8;
                }

                //Slave address will default to 0x01 if it isn't present in answer
                basicInfo.SlaveAddress = 0x01;
                // With a non-empty link header, its first byte replaces the default; tag 0x02
                // below can still override both.
                if (m_Header != null && m_Header.Length > 0) {
                    basicInfo.SlaveAddress = m_Header[0];
                }

                basicInfo.BigEndian = (buffer[offset++] != 0x00);

                // In the new version of basic info the platform ID and device ID are combined in one 32-bit int
                basicInfo.PlatformId = (PlatformId)(BEConverter.GetUint32FromBuffer(buffer, offset) & 0xFFFF0000);
                ushort devId = (ushort)(BEConverter.GetUint32FromBuffer(buffer, offset) & 0xFFFF);
                basicInfo.DeviceId = DeviceId.Generic;
                var pidExt = new PlatformIdExt(basicInfo.PlatformId, devId);
                if (PlcBasicInfoVersion.KnownDeviceLookupTable.ContainsKey(pidExt)) {
                    basicInfo.DeviceId = PlcBasicInfoVersion.KnownDeviceLookupTable[pidExt];
                }
                offset += 4;

                // A length byte precedes the runtime version. Only length 4 is decoded, but a
                // field of any length is skipped whole.
                if (buffer[offset++] > 0) {
                    switch (buffer[offset - 1]) {
                        case 4: {
                                basicInfo.RuntimeVersion = new PlcBasicInfoVersion(BEConverter.GetUint32FromBuffer(buffer, offset));
                            }
                            break;
                    }
                    offset += buffer[offset - 1];
                }

                // Stays as this placeholder unless a name tag is found.
                basicInfo.Name = "<unknown>";

                // The rest of packet consists of variable length tags
                if (buffer[offset] == '>') {
                    offset++;
                    // Tags are single bytes read until 0x3F ('?') or the payload end. Unknown tags
                    // advance by one byte only.
                    while ((offset < packetFmtEnd) && (buffer[offset] != 0x3F)) {
                        switch (buffer[offset++]) {
                            case 0x01: {
                                    // Get identification
                                    byte[] bytes = new byte[2];
                                    string strName = "";
                                    // The name is UTF-16 big-endian in 2-byte units, ending at a
                                    // 0x0000 pair or the payload end. Each pair is swapped on
                                    // little-endian hosts before Encoding.Unicode decodes it.
                                    for (; offset < packetFmtEnd; offset += 2) {
                                        if (buffer[offset] == 0 && buffer[offset + 1] == 0) {
                                            // null-terminated
                                            break;
                                        }

                                        bytes[0] = BitConverter.IsLittleEndian ? buffer[offset + 1] : buffer[offset];
                                        bytes[1] = BitConverter.IsLittleEndian ? buffer[offset] : buffer[offset + 1];
                                        strName += Encoding.Unicode.GetString(bytes);
                                    }
                                    basicInfo.Name = strName;
                                }
                                break;
                            case 0x02:  // Modbus Slave address
                                basicInfo.SlaveAddress = buffer[offset++];
                                break;
                            case 0x04:  // Modbus Server port
                                basicInfo.TcpServerPort = BEConverter.GetUint16FromBuffer(buffer, offset);
                                offset += 2;
                                break;
                            case 0x05:  // Modbus SSL server port
                                basicInfo.SslServerPort = BEConverter.GetUint16FromBuffer(buffer, offset);
                                offset += 2;
                                break;
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses set basic info result.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <returns>NoError on success</returns>
        public ErrorCodes ProcessSetBasicInfo(byte[] buffer, int offset) {
            // Only verifies that the reply is not an error. Failures are thrown, so NoError is the
            // only value ever returned.
            if (m_Header != null) {
                // Header is not processed in this method
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncSetBasicInfo);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            return ErrorCodes.NoError;
        }
        #endregion

        #region Parse responses - common functions
        /// <summary>
        /// Parses general command failure responses.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <returns>Source buffer should be treated as invalid on anything below "no error".</returns>
        private ErrorCodes CheckCommonErrorCodes(byte[] buffer, int offset, ushort originalFunction) {
            // Classifies a reply's function word. 0xFFFF and 0xFFFE are returned as
            // InsufficientRights and InvalidFunction without further checks. A reply for another
            // function throws: InvalidVersion for 0xFFFD, InvalidFunction otherwise. An
            // error-flagged reply returns its 32-bit code, or Unknown when its payload is under 4
            // bytes. Anything else is NoError.
            ushort packetFunction = BEConverter.GetUint16FromBuffer(buffer, offset);

            // These are tested before the function match, so they come back as return values,
            // which most callers then throw.
            if (packetFunction == 0xFFFF) {
                return ErrorCodes.InsufficientRights;
            }
            if (packetFunction == 0xFFFE) {
                return ErrorCodes.InvalidFunction;
            }

            // Check for mismatched function and for invalid message errorcodes
            if ((packetFunction & ProtocolParser.SscpFunctionMask) != originalFunction) {
                // Reached when the masked function differs, for example 0x8300 answering 0x0500.
                // 0xFFFD lands here because masking leaves 0x3FFD, which matches no request code.
                if (packetFunction == 0xFFFD) {
                    throw new SscpErrorException(ErrorCodes.InvalidVersion);
                } else {
                    throw new SscpErrorException(ErrorCodes.InvalidFunction);
                }
            }

            // Both top bits set marks an error: 0xC510 is an error, 0x8510 is a success. The code
            // sits after the length field, at +4.
            if ((packetFunction & ProtocolParser.SscpErrorMask) == ProtocolParser.SscpErrorMask) {
                ushort size = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
                if (size >= 4) {
                    ErrorCodes retVal = (ErrorCodes)BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                    return retVal;
                } else {
                    return ErrorCodes.Unknown;
                }
            }

            return ErrorCodes.NoError;
        }
        #endregion

        #region Data Transfer - Descriptions of all needed structures
        /// <summary>
        /// Accepts the reply only when its payload length is 0. Any payload is treated as an error
        /// and thrown with a message chosen from the code CheckCommonErrorCodes returned; a NoError
        /// code gets the generic message.
        /// </summary>
        public bool ProcessInitiateSendData(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Read function code - will not be checked in case of error
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncInitiateDataSend);

            //Check size
            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            if (packetSize != 0) {
                switch (err) {
                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    case ErrorCodes.TransmissionInProgress:
                        throw new SscpErrorException(err, "Transmission in progres");

                    case ErrorCodes.FileNameTooLong:
                        throw new SscpErrorException(err, "File name too long");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            return true;
        }

        /// <summary>
        /// On success, reads the 32-bit offset the server confirms. A NoError reply with under 4
        /// payload bytes, OutOfBounds and any other code all throw. confirmedDataOffset is assigned
        /// only on the success path, which compiles because every other path throws.
        /// </summary>
        public bool ProcessSendDataChunk(byte[] buffer, int offset, out uint confirmedDataOffset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Read function code - will not be checked in case of error
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncSendDataChunk);

            // Check size
            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            switch (err) {
                case ErrorCodes.NoError:
                    if (packetSize >= 4) {
                        confirmedDataOffset = BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                    } else {
                        throw new SscpErrorException(ErrorCodes.Unknown, "Missing data");
                    }
                    break;

                case ErrorCodes.OutOfBounds:
                    throw new SscpErrorException(err, "Data out of bounds");

                default:
                    throw new SscpErrorException(err, "Unknown error code");
            }

            return true;
        }

        /// <summary>
        /// Throws on any error code first. A reply that passes and still carries a payload throws
        /// with the generic message, because err is NoError by then.
        /// </summary>
        public bool ProcessFinishSendData(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Read function code - will not be checked in case of error
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncFinishDataSend);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }

            //Check size
            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            if (packetSize != 0) {
                switch (err) {
                    case ErrorCodes.NotAllDataReceived:
                        throw new SscpErrorException(err, "Received less data than expected");

                    case ErrorCodes.WriteFailed:
                        throw new SscpErrorException(err, "File couldn't be saved");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }

            return true;
        }

        /// <summary>
        /// A 14-byte payload is the success form: a 32-bit size, an 8-byte timestamp at +8 and a
        /// 16-bit CRC at +16. CalculatedCrc is seeded with 0xFFFF, the Modbus CRC start value, for
        /// ProcessReceiveDataChunk to accumulate into. Any other length throws, with the returned
        /// code choosing the message.
        /// </summary>
        public bool ProcessInitiateReceiveData(byte[] buffer, int offset, out DataTransferProperties dataProperties) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Read function code - will not be checked in case of error
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncInitiateDataReceive);

            // Check size
            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            if (packetSize == 14) {
                dataProperties.Size = BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                dataProperties.TimeStamp = BEConverter.GetDateTimeFromBuffer(buffer, offset + 8);
                dataProperties.Crc = BEConverter.GetUint16FromBuffer(buffer, offset + 16);
                dataProperties.CalculatedCrc = 0xFFFF;
            }
            else {
                dataProperties = new DataTransferProperties();
                switch (err) {
                    case ErrorCodes.NoSuchFile:
                        throw new SscpErrorException(err, "No such file");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    case ErrorCodes.FileNameTooLong:
                        throw new SscpErrorException(err, "File name too long");

                    case ErrorCodes.TransmissionInProgress:
                        throw new SscpErrorException(err, "Transmission in progres");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one received chunk into destination at the offset the server states, folds its
        /// bytes into the running CRC and advances dataOffset past them. transferTerminated becomes
        /// true when dataOffset reaches the size from ProcessInitiateReceiveData, or when the
        /// payload is too short to hold an offset.
        /// </summary>
        public bool ProcessReceiveDataChunk(byte[] buffer, int offset, ref uint dataOffset,
                                            Stream destination, out bool transferTerminated, ref DataTransferProperties dataProperties) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Read function code - will not be checked in case of error
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncReceiveDataChunk);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }

            // Read current package data
            ushort chunkPayloadSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            // A payload under 4 bytes leaves dataOffset and the CRC unchanged.
            if (chunkPayloadSize < 4) {
                // Something is wrong, terminate transmission
                transferTerminated = true;
            } else {
                chunkPayloadSize -= 4;
                dataOffset = BEConverter.GetUint32FromBuffer(buffer, offset + 4);
                destination.Position = dataOffset;
                destination.Write(buffer, offset + 8, chunkPayloadSize);

                // The previous CRC is passed as the seed, so the running value equals a CRC over
                // all chunks in the order they were processed.
                dataProperties.CalculatedCrc = ModbusCrc.CalculateCrc(buffer, offset + 8, chunkPayloadSize, dataProperties.CalculatedCrc);

                dataOffset = dataOffset + chunkPayloadSize;

                // For example, with size 1000, a chunk at 508 carrying 492 bytes gives 1000 and
                // ends the transfer.
                transferTerminated = (dataOffset == dataProperties.Size);
            }
            return true;
        }
        #endregion

        #region Parse responses - Variable direct access
        /// <summary>
        /// Returns data chunks from response to ReadVariablesDirectly
        /// </summary>
        /// <param name="buffer">Input buffer</param>
        /// <param name="flags">Flags used in previous request</param>
        /// <param name="variables">Variables used in previous request</param>
        /// <param name="timestamp">Timestamp of response</param>
        /// <param name="readValues">Enumeration of returned values</param>
        /// <returns>True on success</returns>
        public bool ProcessReadVariablesDirectly(byte[] buffer, int offset, ValueTransferFlags flags, IEnumerable<VariableDefinition> variables,
                                                 out DateTime timestamp, out IEnumerable<RawHiLoValue> readValues) {
            // Checks the reply, maps the known error codes to exceptions, then hands the payload
            // to RetrieveData with the same flags and definitions used in the request.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncReadVariablesDirectly);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(err, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    case ErrorCodes.NoSuchVariable:
                        // Failing offset found in packet
                        ulong retUid = BEConverter.GetUint64FromBuffer(buffer, offset + 4 + 4);
                        throw new SscpNoSuchVariable(retUid, "No such variable");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }

            // The length is read but not used; RetrieveData takes its sizes from the definitions
            // instead.
            BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            offset += 4;
            RetrieveData(buffer, offset, variables, flags, out timestamp, out readValues);
            return true;
        }

        /// <summary>
        /// Reads records until maxOffset. Each record is a 32-bit UID, then a metadata ID and a
        /// size as 7-bit variable-length integers, then either size bytes of metadata or, when size
        /// is 0, a 32-bit status code. flags is accepted but does not affect parsing. Records are
        /// returned in reply order and always with true.
        /// </summary>
        public bool ParseVariableMetadata(byte[] buffer, int offset, int maxOffset, ValueTransferFlags flags, out IEnumerable<VariableMetadataStruct> metadata) {
            var retList = new List<VariableMetadataStruct>();

            #region Retrieve rest of message
            while (offset < maxOffset) {
                // Get UID
                uint uid = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;

                var metadataId = (VariableMetadataId)BEConverter.Get7BitUint(buffer, ref offset, maxOffset);
                uint metadataSize = BEConverter.Get7BitUint(buffer, ref offset, maxOffset);
                var status = ErrorCodes.NoError;
                byte[] metadataArray = null;
                if (metadataSize > 0) {
                    metadataArray = new byte[metadataSize];
                    if (metadataArray != null)
                        Array.Copy(buffer, offset, metadataArray, 0, metadataSize);
                    offset += (int)metadataSize;
                } else {
                    // A zero size means no data for this item; the status code takes its place and
                    // metadataArray stays null.
                    status = (ErrorCodes)BEConverter.GetUint32FromBuffer(buffer, offset);
                    offset += 4;
                }
                retList.Add(new VariableMetadataStruct(uid, metadataId, status, metadataArray));
            }
            #endregion

            metadata = retList;

            return true;
        }

        /// <summary>
        /// Maps the error codes, including TooLongUseFileTransfer for replies too large to return
        /// inline, then parses records bounded by the payload length.
        /// </summary>
        public bool ProcessReadVariableMetada(byte[] buffer, int offset, ValueTransferFlags flags, out IEnumerable<VariableMetadataStruct> metadata) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncReadVariableMetadata);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(err, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    case ErrorCodes.NoSuchVariable:
                        // Failing offset found in packet
                        ulong retUid = BEConverter.GetUint64FromBuffer(buffer, offset + 4 + 4);
                        throw new SscpNoSuchVariable(retUid, "No such variable");

                    case ErrorCodes.TooLongUseFileTransfer:
                        throw new SscpErrorException(err, "Use file transfer /var/metadata");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }

            // 2-bytes long packet size
            var packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            offset += 4;
            // maxOffset is the payload start plus its length; for example, length 20 with the
            // payload at 4 bounds parsing to 24.
            var maxOffset = offset + packetSize;
            ParseVariableMetadata(buffer, offset, maxOffset, flags, out metadata);
            return true;
        }

        public bool ProcessSetResetReadOnlyMode(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Success carries no payload to read, so only the status is checked.
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncSetResetReadOnlyMode);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }

            return true;
        }

        /// <summary>
        /// Processes ReadVariablesDirectly, ReadVariableGroupDirectly response and returns one chunk of variables.
        /// </summary>
        /// <param name="buffer">Source buffer</param>
        /// <param name="variables">Indexed list of variable definitions</param>
        /// <param name="flags">Read flags</param>
        /// <param name="timestamp">Telegram timestmap (if present)</param>
        /// <param name="readValues">Returned values (up to 50)</param>
        public void RetrieveData(byte[] buffer, int offset, IEnumerable<VariableDefinition> variables, ValueTransferFlags flags,
                                 out DateTime timestamp, out IEnumerable<RawHiLoValue> readValues) {
            // Splits a value payload into one RawHiLoValue per definition, in order, each taking
            // exactly Length bytes. When the low nibble of flags equals GetAllValuesWithMetadata
            // and the server version is 3 or lower, an 8-byte tick timestamp precedes the values.
            // In every other case the current UTC time is reported as the timestamp.
            var returnList = new List<RawHiLoValue>(10);

            if (((byte)flags & 0x0F) == (byte)ValueTransferFlags.GetAllValuesWithMetadata) {
                // An out-of-range tick count makes the DateTime constructor throw; the catch then
                // substitutes the local UTC clock.
                try {
                    timestamp = m_ServerProtocolVersion <= 3 ? new DateTime((long)BEConverter.GetUint64FromBuffer(buffer, offset)) : DateTime.UtcNow;
                } catch {
                    timestamp = DateTime.UtcNow;
                }
                // The cursor skips the timestamp only when one was present, so the values start 8
                // bytes later for version 3 and lower.
                if (m_ServerProtocolVersion <= 3) {
                    offset += 8;
                }
            } else {
                timestamp = DateTime.UtcNow;
            }
            readValues = returnList;

            foreach (var variable in variables) {
                var bytes = new byte[variable.Length];
                // Only the start is checked; a variable starting past the buffer end keeps its
                // zeroed bytes but still gets an entry.
                if (offset < buffer.Length)
                    Array.Copy(buffer, offset, bytes, 0, (int)variable.Length);
                offset += (int)variable.Length;
                var item = new RawHiLoValue {
                    Data = bytes,
                    VariableItem = variable
                };
                returnList.Add(item);
            } 
        }

        /// <summary>
        /// Processes Register variable group command's response.
        /// </summary>
        /// <param name="buffer">Source buffer</param>
        /// <param name="groupId">Registered group ID</param>
        /// <param name="variables">Indexed list of variable definitions</param>
        public bool ProcessRegisterVariableGroup(byte[] buffer, int offset, byte groupId, IEnumerable<VariableDefinition> variables) {
            // After a successful reply, replaces any previous list for groupId with a copy of
            // variables. Later group reads use that copy to split their payload.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncRegisterVariableGroup);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(err, "Wrong parameters");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            
            // A new List is made, so later changes to the caller's collection do not affect the
            // stored group.
            m_RegisteredGroups[groupId] = new List<VariableDefinition>(variables);
            return true;
        }

        /// <summary>
        /// Processes ReadVariableGroupDirectly response and returns one chunk of variables.
        /// </summary>
        /// <param name="buffer">Source buffer</param>
        /// <param name="groupId">Group ID to read</param>
        /// <param name="flags">Read flags</param>
        /// <param name="readValues">Returned values (up to 50)</param>
        public bool ProcessReadRegisteredVariablesDirectly(byte[] buffer, int offset, byte groupId, ValueTransferFlags flags, out IEnumerable<RawHiLoValue> readValues) {
            // readValues stays null when the group is not known locally, and the method then
            // returns false.
            readValues = null;

            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncReadVariableGroupDirectly);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.InvalidGroupId:
                        throw new SscpErrorException(err, "Invalid group ID");

                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }

            BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            offset += 4;
            
            // For example, a group of a 2-byte and a 4-byte variable takes payload bytes 0–1 and
            // 2–5, in registration order.
            if (m_RegisteredGroups.TryGetValue(groupId, out var variables)) {
                var returnList = new List<RawHiLoValue>(variables.Count);
                readValues = returnList;

                for (var i = 0; i < variables.Count; i++) {
                    var bytes = new byte[variables[i].Length];
                    Array.Copy(buffer, offset, bytes, 0, (int)variables[i].Length);
                    offset += (int)variables[i].Length;
                    var item = new RawHiLoValue {
                        Data = bytes,
                        VariableItem = variables[i]
                    };
                    returnList.Add(item);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Processes WriteVariablesDirectly response and returns one chunk of variables.
        /// </summary>
        /// <param name="buffer">Source buffer</param>
        /// <returns>True on succes</returns>
        public bool ProcessWriteVariablesDirectly(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Only the status matters; a successful write reply is not decoded further.
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncWriteVariablesDirectly);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.DataTooLong:
                        throw new SscpErrorException(err, "Data too long");

                    case ErrorCodes.SizeMismatch:
                        throw new SscpErrorException(err, "Specified size is incorrect");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            return true;
        }
        #endregion

        #region Parse responses - Statistics and info
        /// <summary>
        /// Processes GetPlcStatistics response.
        /// </summary>
        public bool ProcessGetPlcStatistics(byte[] buffer, int offset, out PlcStatistics plcStatistics) {
            // Decodes statistics in one of two layouts, chosen by the version byte at the payload
            // start. Version 4 and above is a list of blocks, each with a type byte, a version
            // byte, a 16-bit length and a body. Older versions use one fixed record, whose memory
            // fields appear from version 2 when space remains.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // The value is read but not used; validation is left to CheckCommonErrorCodes.
            ushort packetFmtSize = BEConverter.GetUint16FromBuffer(buffer, offset);
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncGetPlcStatistics);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }

            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);

            plcStatistics = new PlcStatistics();
            offset += 4;
            int payloadEnd = offset + packetSize;
            plcStatistics.Version = buffer[offset++];

            if (plcStatistics.Version >= 4) {
                int maxOffset = payloadEnd;
                while (offset < maxOffset) {
                    var blockType = (StatisticsBlockType)buffer[offset++];
                    // The second header byte is the block's layout version, not a length; only
                    // version 1 bodies are decoded.
                    var sectionLength = buffer[offset++];
                    // nextBlockOffset is the body length. Runtime, Memory and Sections advance
                    // only by the bytes they read, while TorsaRix, Proxy and unknown blocks move
                    // by this value.
                    var nextBlockOffset = BEConverter.GetUint16FromBuffer(buffer, offset);
                    offset += 2;

                    switch (blockType) {
                        case StatisticsBlockType.Runtime: {
                                var blockVersion = sectionLength;
                                if (blockVersion == 1) {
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
                                }
                            }
                            break;
                        case StatisticsBlockType.Memory: {
                                var blockVersion = sectionLength;
                                if (blockVersion == 1) {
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
                                }
                            }
                            break;
                        case StatisticsBlockType.Sections: {
                                var blockVersion = sectionLength;
                                if (blockVersion == 1) {
                                    plcStatistics.SectionVmexTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
                                    offset += 2;
                                    plcStatistics.SectionRtcmTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
                                    offset += 2;
                                    plcStatistics.SectionOtherTotal = BEConverter.GetUint16FromBuffer(buffer, offset);
                                    offset += 2;
                                }
                            }
                            break;
                        case StatisticsBlockType.TorsaRix: {
                                // Remembering the body start lets the rest of the body be skipped
                                // after reading. For example, a length of 30 with 21 bytes read
                                // adds 9.
                                var startSectionOffset = offset;
                                var blockVersion = sectionLength;
                                if (blockVersion == 1) {
                                    plcStatistics.TorsaRix = new PlcStatisticsTorsaRix();
                                    plcStatistics.TorsaRix.Status = (TcpClientStatus)buffer[offset++];
                                    plcStatistics.TorsaRix.RecordsSaved = BEConverter.GetUint32FromBuffer(buffer, offset);
                                    offset += 4;
                                    try {
                                        // An out-of-range tick count throws, so the catch records
                                        // DateTime.MinValue instead.
                                        plcStatistics.TorsaRix.LastSaveTime = new DateTime((long)BEConverter.GetUint64FromBuffer(buffer, offset), DateTimeKind.Utc);
                                    } catch {
                                        plcStatistics.TorsaRix.LastSaveTime = DateTime.MinValue;
                                    }
                                    offset += 8;
                                    try {
                                        plcStatistics.TorsaRix.LastRequestTime = new DateTime((long)BEConverter.GetUint64FromBuffer(buffer, offset), DateTimeKind.Utc);
                                    } catch {
                                        plcStatistics.TorsaRix.LastRequestTime = DateTime.MinValue;
                                    }
                                    offset += 8;
                                }
                                // Make offset position to a new telegram
                                offset += nextBlockOffset - (offset - startSectionOffset);
                            }
                            break;
                        case StatisticsBlockType.Proxy: {
                                var startSectionOffset = offset;
                                var blockVersion = sectionLength;
                                if (blockVersion == 1) {
                                    plcStatistics.Proxy = new PlcStatisticsProxy();
                                    plcStatistics.Proxy.Status = (TcpClientStatus)buffer[offset++];
                                    int length = 0;
                                    // The proxy ID is a fixed 20-byte ASCII field ended by a zero
                                    // byte. If no zero appears within 20 bytes, length stays 0 and
                                    // the ID is empty.
                                    for (int i = 0; i < 20; i++) {
                                        if (buffer[offset + i] == '\0') {
                                            length = i;
                                            break;
                                        }
                                    }
                                    plcStatistics.Proxy.ProxyId = Encoding.ASCII.GetString(buffer, offset, length);
                                    offset += 20;
                                    plcStatistics.Proxy.SlotsTotal = buffer[offset++];
                                    plcStatistics.Proxy.SlotsFree = buffer[offset++];
                                }
                                // Make offset position to a new telegram
                                offset += nextBlockOffset - (offset - startSectionOffset);
                            }
                            break;
                        default:
                            // Unknown block types are skipped whole, using the header's length.
                            offset += nextBlockOffset;
                            break;
                    }
                }
            } else {
                plcStatistics.NormalTaskCount = buffer[offset++];
                plcStatistics.MaxTaskId = buffer[offset++];
                plcStatistics.EvalState = (EvaluatorState)buffer[offset++];
                
                // Version 3 adds the run mode byte; earlier versions are reported as FullRun.
                if (plcStatistics.Version >= 3) {
                    plcStatistics.RunMode = (RunMode)buffer[offset++];
                } else {
                    plcStatistics.RunMode = RunMode.FullRun;
                }

                plcStatistics.Uptime = BEConverter.GetTimeSpanFromBuffer(buffer, offset);
                offset += 8;
                plcStatistics.RunningTasksMask = BEConverter.GetUint64FromBuffer(buffer, offset);
                offset += 8;
                plcStatistics.FailedTasksMask = BEConverter.GetUint64FromBuffer(buffer, offset);
                offset += 8;
                // The memory fields need both version 2 or higher and bytes left before
                // payloadEnd. Otherwise all of them are zeroed and ContainsMemoryUsage is false.
                if ((plcStatistics.Version >= 2) && (payloadEnd > offset)) {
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
                } else {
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

                // The allocator figures appear only in the block layout, so they are zero here.
                plcStatistics.AllocatorFreeSpace = 0;
                plcStatistics.AllocatorTotalSize = 0;
            }
            return true;
        }

        /// <summary>
        /// Processes GetTaskStatistics response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        public bool ProcessGetTaskStatistics(byte[] buffer, int offset, byte taskId, out TaskStatistics taskStatistics) {
            // Reads a version byte, a 64-bit cycle count and four 8-byte durations. Versions above
            // 1 add a debugger-waiting flag and the UID and offset the debugger stopped at;
            // otherwise these are zeroed.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncGetTaskStatistics);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.NoSuchTask:
                        throw new SscpErrorException(err, "No such task");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            offset += 4;
            byte firmwareVersion = buffer[offset++];

            // The task ID comes from the caller, not from the reply.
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

            if (firmwareVersion > 1) {
                taskStatistics.WaitingForDebugger = (buffer[offset++] != 0);
                taskStatistics.DebuggerActualUid = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
                taskStatistics.DebuggerActualOffset = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
            } else {
                taskStatistics.WaitingForDebugger = false;
                taskStatistics.DebuggerActualUid = 0;
                taskStatistics.DebuggerActualOffset = 0;
            }

            return true;
        }

        /// <summary>
        /// Processes GetChannelStatistics response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        public bool ProcessGetChannelStatistics(byte[] buffer, int offset, uint channelId, out ChannelStatistics channelStatistics) {
            // Reads five 32-bit counters and a 16-bit endpoint count, followed by 12 bytes per
            // endpoint. The name and port monitor data are not in the reply and are set to empty
            // and null.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncGetChannelStatistics);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.NoSuchTask:
                        throw new SscpErrorException(err, "No such task");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            offset += 4;
            offset++; // Skip firmware version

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
            ushort endpointCount = BEConverter.GetUint16FromBuffer(buffer, offset);
            offset += 2;
            channelStatistics.Endpoints = new ChannelEndpointStatistics[endpointCount];
            // For example, 2 endpoints consume 24 bytes after the count; the
            // ChannelEndpointStatistics elements are filled in place in the array.
            for (int i = 0; i < endpointCount; i++) {
                channelStatistics.Endpoints[i].AvgCycle = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
                channelStatistics.Endpoints[i].MaxCycle = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
                channelStatistics.Endpoints[i].MinCycle = BEConverter.GetUint32FromBuffer(buffer, offset);
                offset += 4;
            }
            channelStatistics.PortMonitorData = null;

            return true;
        }
        #endregion

        #region Parse responses - system commands
        /// <summary>
        /// Processes Execute system commands response
        /// </summary>
        /// <param name="buffer">Source data</param>
        public bool ProcessExecuteSystemCommandMessage(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Only the status is checked; a successful reply carries nothing decoded here.
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, ProtocolParser.SscpFuncExecuteSystemCommand);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            return true;
        }

        /// <summary>
        /// Processes Time setup response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <param name="timeStamp">Server's current timestamp</param>
        public bool ProcessTimeSetupMessage(byte[] buffer, int offset, out DateTime timeStamp) {
            // A payload of at least 8 bytes gives the server's time as UTC ticks. Shorter replies
            // fall back to this machine's UTC clock.
            if (m_Header != null) {
                offset += m_Header.Length;
            }
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncTimeSetup);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            if (packetSize >= 8) {
                var ticks = (long)BEConverter.GetUint64FromBuffer(buffer, offset + 4);
                timeStamp = new DateTime(ticks, DateTimeKind.Utc);
            } else {                
                timeStamp = DateTime.UtcNow; // Local time as a fallback
            }

            return true;
        }

        /// <summary>
        /// Processes Driver command response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <param name="data">containes data from driver</param>
        public bool ProcessDriverCommandMessage(byte[] buffer, int offset, out byte[] data) {
            // Copies the whole payload out as the driver's data; an empty payload yields null
            // rather than an empty array.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncDriverCommand);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            ushort packetSize = BEConverter.GetUint16FromBuffer(buffer, offset + 2);  
            if (packetSize > 0) {                 
                data = new byte[packetSize];
                for ( int i = 0; i < packetSize; i++) {
                    data[i] = buffer[offset + 4 + i];
                }// for
            } else {
                data = null;                 
            }
            
            return true;
        }
        /// <summary>
        /// Processes Get stack response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <param name="stackInformation">Stack information to which the data goes</param>
        /// <param name="nextOffset">Next offset</param>
        public bool ProcessGetStacks(byte[] buffer, int offset, ref StackInformation stackInformation, out ushort nextOffset) {
            // Reads a fixed part: the 32-bit exception code at +5, stack type at +9, task at +10,
            // entry count at +13 and next offset at +14, then the entries. Call-stack entries are
            // 8-byte UID/offset pairs from +16. Computation-stack entries lie 12 bytes apart from
            // +24, and only their 32-bit element type is read. Entries are appended, so one
            // StackInformation can collect several pages.
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncGetStacks);
            if (err != ErrorCodes.NoError) {
                switch (err) {
                    case ErrorCodes.NoSuchTask:
                        throw new SscpErrorException(err, "Invalid task");

                    case ErrorCodes.WrongParameter:
                        throw new SscpErrorException(err, "Invalid stack type");

                    case ErrorCodes.OutOfBounds:
                        throw new SscpErrorException(err, "Offset out of range");

                    default:
                        throw new SscpErrorException(err, "Unknown error code");
                }
            }
            BEConverter.GetUint16FromBuffer(buffer, offset + 2);
            StackType stackType;
            byte entryCount;
            stackInformation.ErrCode = (ExceptionErrorCode)BEConverter.GetUint32FromBuffer(buffer, offset + 5);
            stackType = (StackType)buffer[offset + 9];
            stackInformation.TaskId = buffer[offset + 10];
            entryCount = buffer[offset + 13];
            nextOffset = BEConverter.GetUint16FromBuffer(buffer, offset + 14);

            switch (stackType) {
                case StackType.CallStack:
                case StackType.ExceptionCallStack:
                    // For example, call-stack entry 2 reads its UID at +32 and its offset at +36.
                    for (byte i = 0; i < entryCount; i++) {
                        var uid = new UidOffsetPair(BEConverter.GetUint32FromBuffer(buffer, (offset + 16 + (8 * i))),
                                          BEConverter.GetUint32FromBuffer(buffer, (offset + 20 + (8 * i))));
                        stackInformation.CallStack.Add(uid);
                    }
                    break;
                case StackType.CompStack:
                case StackType.ExceptionCompStack:
                    for (byte i = 0; i < entryCount; i++) {
                        // Each element is created with only its type and null data.
                        var cse = new CompStackElement((CompStackElementType)BEConverter.GetUint32FromBuffer(buffer, (offset + 24 + (12 * i))), null);
                        stackInformation.CompStack.Add(cse);
                    }
                    break;
            }
            
            return true;
        }

        /// <summary>
        /// Processes Manipulate Breakpoint response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        public bool ProcessManipulateBreakpointMessage(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Only the status is checked; a successful breakpoint reply is not decoded further.
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncManipulateBreakpoint);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            return true;
        }

        /// <summary>
        /// Processes Debug command response.
        /// </summary>
        /// <param name="buffer">Source data</param>
        public bool ProcessDebugCommandMessage(byte[] buffer, int offset) {
            if (m_Header != null) {
                offset += m_Header.Length;
            }

            // Only the status is checked; a successful debug command reply is not decoded further.
            ErrorCodes err = CheckCommonErrorCodes(buffer, offset, SscpFuncDebugCommand);
            if (err != ErrorCodes.NoError) {
                throw new SscpErrorException(err);
            }
            return true;
        }
        #endregion
    }
}
