/*
 * Converts a Message into one or more binary datagrams and parses a single datagram back, using a
 * layout that grows with ProtocolVersion. Each datagram starts with a header: the version number,
 * the server id, from version four the data source and, from version two, a context block. Encode
 * repeats that header in every datagram and fills each with as many encoded entries as fit under
 * maxMessageSize, so any datagram can be decoded alone. Decode reads the header, then entries up
 * to the given length, rebuilding a Message; all values go through GenericBitConverter with one
 * shared endianness setting.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.StatServer.Shared
{
    public static class MessageEncoderDecoder
    {
        /// <summary>
        /// Shared by every read and write here, so both ends of the link must use the same setting;
        /// changing it changes the wire format.
        /// </summary>
        private static Endianness m_Endianness = Endianness.Endian_16BITS;

        /// <summary>
        /// Returns the header without the context block; Encode appends that block itself for
        /// version two and up. The order written here, version, server id, then data source, is the
        /// order Decode reads.
        /// </summary>
        private static List<byte> EncodeHeader(Message message, ProtocolVersion version)
        {
            List<byte> headerBytes = new List<byte>();

            // encode header
            headerBytes.AddRange(GenericBitConverter.Write(m_Endianness, (UInt32)version));
            headerBytes.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, message.ServerId, false));

            // version 4 
            if (version >= ProtocolVersion.VERSION_FOUR)
            {
                headerBytes.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, message.DataSource, false));
            }
            return headerBytes;
        }

        /// <summary>
        /// Each tagged field is preceded by a number matching MessageValueType: 0 for the string
        /// id, 1 or 0 for a double or string value, and 2 for the operation. Weight from version
        /// three and unit from version four are written without tags. Example for a double entry
        /// under version four: tag 0, id, tag 1, value, weight, tag 2, operation, unit.
        /// </summary>
        private static List<byte> EncodeMessageData(MessageData md, ProtocolVersion version)
        {
            var mdBytes = new List<byte>();

            // encode message data id (string type)
            mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, 0u));
            mdBytes.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, md.Id, false));

            // encode message data value
            if (md.Value.GetType() == typeof(double))
            {
                // type
                mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, 1u));
                // value
                mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, (double)md.Value));
            }
            else if (md.Value.GetType() == typeof(string))
            {
                // type
                mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, 0u));
                // value
                mdBytes.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, (string)md.Value, false));
            }
            else
            {
                throw new NotSupportedException("This type for value is not supported: " + md.Value.GetType().FullName);
            }

            // version 3 (and better)
            if (version >= ProtocolVersion.VERSION_THREE)
            {
                mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, md.Weight));
            }

            // encode operation (uint 32)
            mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, 2u)); //type
            mdBytes.AddRange(GenericBitConverter.Write(m_Endianness, (uint)md.Operation)); //operation

            // Version 4 
            if (version >= ProtocolVersion.VERSION_FOUR)
            {
                // A null unit is written as an empty string, so the field is present in every
                // version four entry and the decoder's read positions stay aligned.
                mdBytes.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, md.Unit ?? String.Empty, false));
            }

            return mdBytes;
        }

        /// <summary>
        /// Produces a flag byte and, only when there are entries, their count followed by each
        /// entry as key, value and a one-byte IsKey. A null or empty list yields just the flag 0.
        /// </summary>
        private static List<byte> EncodeContextData(List<ContextData> contextData)
        {
            var result = new List<byte>();

            if (contextData != null
                && contextData.Count > 0)
            {
                foreach (var entry in contextData)
                {
                    result.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, entry.Key, false));
                    result.AddRange(GenericBitConverter.WriteTerminatedString(m_Endianness, entry.Value, false));
                    result.AddRange(GenericBitConverter.Write(m_Endianness, (entry.IsKey ? (byte)1 : (byte)0)));
                }
                // Count and flag are inserted at the front after the entries are built; inserting
                // the count first and the flag second leaves the flag in front, which is the order
                // DecodeContextData reads.
                result.InsertRange(0, GenericBitConverter.Write(m_Endianness, contextData.Count));
                result.InsertRange(0, GenericBitConverter.Write(m_Endianness, (byte)1));
            }
            else
            {
                result.InsertRange(0, GenericBitConverter.Write(m_Endianness, (byte)0));
            }

            return result;
        }

        /// <summary>
        /// Values of the type tags that EncodeMessageData writes as the literals 0u, 1u and 2u; the
        /// numbers must stay in step with those literals.
        /// </summary>
        private enum MessageValueType : uint
        {
            STRING = 0,
            DOUBLE,
            UINT
        }

        /// <summary>
        /// Decodes a list of MessageData entries encoded according to protocol specification
        /// </summary>
        private static void DecodeMessageData(MemoryStream parentMemoryStream, BinaryReader binaryReader, Message targetMessage, int totalBufferLength, ProtocolVersion version)
        {
            // This method will be used to read uint data
            Func<MessageValueType> ReadMessageValueType = () =>
            {
                // Reads one tag and converts it by parsing its decimal text; Enum.Parse accepts a
                // number that names no member, so an unknown tag is caught by the comparisons
                // below rather than here.
                return
                        (MessageValueType)Enum.Parse(typeof(MessageValueType),
                        GenericBitConverter.ReadUInt32(m_Endianness, binaryReader).ToString());
            };

            // While it does not reach the total packet length
            while (totalBufferLength > parentMemoryStream.Position)
            {
                // Read the message data id
                if (ReadMessageValueType() != MessageValueType.STRING)
                {
                    throw new Exception(string.Format("Message is broken: string type expected on variable position"));
                }
                // Get its value
                string id = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);

                // Read message data value
                object value;
                switch (ReadMessageValueType())
                {
                    // First, double
                    case MessageValueType.DOUBLE:
                        value = GenericBitConverter.ReadFloat64(m_Endianness, binaryReader.BaseStream);
                        break;
                    // Second, string
                    case MessageValueType.STRING:
                        value = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                        break;
                    // Otherwise, the message is broken
                    default:
                        throw new ArgumentException(string.Format("Message is broken: double or string type expected on value position"));
                }

                // Entries from versions below three carry no weight on the wire, so they decode
                // with weight 0, the same default the constructors use.
                double weight = 0;
                if (version >= ProtocolVersion.VERSION_THREE)
                {
                    // Read message data weight
                    weight = GenericBitConverter.ReadFloat64(m_Endianness, binaryReader.BaseStream);
                }

                // We should find a MessageOperation
                if (ReadMessageValueType() != MessageValueType.UINT)
                {
                    throw new ArgumentException(string.Format("Message is broken: uint type expected on operation position"));
                }
                MessageOperation operation =
                        (MessageOperation)Enum.Parse(typeof(MessageOperation),
                        GenericBitConverter.ReadUInt32(m_Endianness, binaryReader).ToString());

                string unit = null;
                if (version >= ProtocolVersion.VERSION_FOUR)
                {
                    unit = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                }

                // Add the message data to the message
                targetMessage.MessageData.Add(new MessageData(id, value, weight, operation, unit));
            }
        }

        /// <summary>
        /// Reads a flag byte and, when it is 1, a signed count followed by that many key, value and
        /// IsKey triples, appended to the message's existing context list. Any other flag value
        /// reads nothing more, so the entries begin right after that byte.
        /// </summary>
        private static void DecodeContextData(MemoryStream parentMemoryStream, BinaryReader binaryReader, Message targetMessage)
        {
            var hasContextData = GenericBitConverter.ReadBytes(binaryReader, 1)[0];
            
            if (hasContextData == (byte) 1)
            {
                // complex message, retranslate context
                var remaining = GenericBitConverter.ReadInt32(m_Endianness, binaryReader);
                // A count of zero or less reads no entries.
                while (remaining > 0)
                {
                    string key = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                    string value = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                    // Only the byte 1 means true; any other byte gives false.
                    bool isKey = GenericBitConverter.ReadBytes(binaryReader, 1)[0] == 1;

                    targetMessage.ContextData.Add(new ContextData(key, value, isKey));

                    remaining--;
                }
            }
        }

        /// <summary>
        /// Encodes a message according to protocol specification
        /// </summary>
        public static byte[][] Encode(Message message, ProtocolVersion version, int maxMessageSize = 1024)
        {
            // Empty messages are refused, so every returned datagram carries at least one entry.
            if (message == null
                || String.IsNullOrEmpty(message.ServerId)
                || message.MessageData.Count == 0)
            {
                throw new ArgumentException("ServerId and MessageData can't be null or empty");
            }

            // The header is copied into every datagram, so a small limit could leave no room for
            // entries; 512 is the lowest limit accepted.
            if (maxMessageSize < 512)
            {
                throw new ArgumentException("Parameter maxMessageSize must be greater or equals than 512");
            }

            // Version 4 
            if (version >= ProtocolVersion.VERSION_FOUR
                && string.IsNullOrEmpty(message.DataSource))
            {
                throw new ArgumentException("DataSource property is emty and ptocol 4 is used");
            }

            List<byte[]> result = new List<byte[]>();

            List<byte> headerBytes = EncodeHeader(message, version);
            List<byte> messageBufferBytes = new List<byte>();

            // The context block becomes part of the header, so it is repeated in each datagram
            // along with the server id.
            if (version >= ProtocolVersion.VERSION_TWO)
            {
                headerBytes.AddRange(EncodeContextData(message.ContextData));
            }

            messageBufferBytes.AddRange(headerBytes);

            foreach (MessageData md in message.MessageData)
            {
                List<byte> mdBytes = EncodeMessageData(md, version);

                // Worked example with maxMessageSize 512, a 40-byte header and 200-byte entries:
                // the buffer grows to 240, then 440; the third entry would make 640, so the 440
                // bytes are emitted and a new buffer starts at 240. Entries keep their order
                // across datagrams.
                if (messageBufferBytes.Count + mdBytes.Count <= maxMessageSize)
                {
                    messageBufferBytes.AddRange(mdBytes);
                }
                else
                {
                    // If an entry does not fit even right after the header, splitting cannot
                    // help, so encoding fails.
                    if (messageBufferBytes.Count == headerBytes.Count
                        || headerBytes.Count + mdBytes.Count > maxMessageSize)
                    {
                        throw new Exception("Message length limit is too small for this message, overflow threatened");
                    }

                    result.Add(messageBufferBytes.ToArray());

                    // new buffer for this session
                    messageBufferBytes = new List<byte>();
                    messageBufferBytes.AddRange(headerBytes);
                    messageBufferBytes.AddRange(mdBytes);
                }
            }

            // The last buffer is always added; since MessageData is not empty it holds at least
            // one entry.
            result.Add(messageBufferBytes.ToArray());

            return result.ToArray();
        }

        /// <summary>
        /// Decodes a binary message according to protocol specification
        /// </summary>
        public static Message Decode(byte[] binaryMessage, int length)
        {
            // length, not binaryMessage.Length, marks where entries end, so a larger receive
            // buffer with only length bytes filled can be passed directly.
            if (binaryMessage == null || binaryMessage.Length == 0)
            {
                throw new ArgumentException("BinaryMessage can't be null or empty");
            }

            Message message = null;

            using (MemoryStream memoryStream = new MemoryStream(binaryMessage))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                {
                    // The version is the first field and decides which optional fields follow; the
                    // >= comparisons rely on the enum's numeric order.
                    ProtocolVersion version = (ProtocolVersion)Enum.Parse(typeof(ProtocolVersion), GenericBitConverter.ReadUInt32(m_Endianness, binaryReader).ToString());

                    // version 4 
                    if (version >= ProtocolVersion.VERSION_FOUR)
                    {
                        // Version four sends the data source right after the server id, the order
                        // EncodeHeader writes.
                        string serverId = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                        string dataSource = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                        message = new Message(serverId, dataSource);
                    }
                    else
                    {
                        string serverId = GenericBitConverter.ReadTerminatedString(m_Endianness, false, binaryReader);
                        message = new Message(serverId);
                    }

                    // version 2 (and better)
                    if (version >= ProtocolVersion.VERSION_TWO)
                    {
                        // The context block sits between the header and the entries, so it must be
                        // read before DecodeMessageData starts.
                        DecodeContextData(memoryStream, binaryReader, message);
                    }

                    DecodeMessageData(memoryStream, binaryReader, message, length, version);
                }
            }

            return message;
        }
    }
}
