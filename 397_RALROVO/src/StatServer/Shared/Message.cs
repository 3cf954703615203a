/*
 * Defines the statistics message model and its binary wire format. A Message carries a server id,
 * an optional data source, a list of MessageData metric items and a list of ContextData key/value
 * pairs. MessageEncoderDecoder turns a Message into byte segments no larger than a size limit,
 * each repeating the header and context prefix, and Decode rebuilds a Message from one segment.
 * ProtocolVersion decides which fields are written: context data from version 2, a second value
 * from 3, data source and units from 4, and a LossRate item per segment from 5. Decoding strings
 * goes through the static AsciiStringProducerFromSpan delegate, so it must be assigned before
 * Decode is used; RatingEnvelope times a call and then hands its Message to a stat server client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.Core.Platforms;

namespace RALROVO.StatServer.Shared
{
    public class Constants
    {
        public const string ReservedKey_IsTotal = "IsTotal";
        public const string ReservedKey_Root = "Root";
        public const string ReservedKey_Guid = "Guid";
        public const string ReservedKey_DataSource = "DataSource";
        public const string ReservedKey_Name = "Name";
        public const string ReservedKey_Unit = "Unit";
    }

    public class Message
    {
        public string ServerId { get; private set; }
        public string DataSource { get; private set; }
        public List<MessageData> MessageData { get; private set; }
        public List<ContextData> ContextData { get; private set; }

        public Message(string serverId) : this(serverId, null, null) { }

        public Message(string serverId, string dataSource) : this(serverId, dataSource, null) { }

        public Message(string serverId, string dataSource, List<ContextData> contextDataList)
        {
            ServerId = serverId;
            DataSource = dataSource;
            MessageData = new List<MessageData>();
            // The supplied context list is kept by reference, not copied, so later changes to it
            // show up in this message; MessageData always starts empty.
            ContextData = contextDataList ?? new List<ContextData>();
        }
    }

    /// <summary>
    /// One metric item. Value1 is either a double or a string, and the encoder rejects any other
    /// type; Value2 is only written from protocol version 3 and Unit only from version 4.
    /// </summary>
    public class MessageData
    {
        public string Id { get; private set; }
        public object Value1 { get; private set; }
        public double Value2 { get; private set; }
        public MessageOperation Operation { get; private set; }
        public string Unit { get; private set; }

        /// <summary>
        /// Chains to the all-double overload with Value2 set to 0.
        /// </summary>
        public MessageData(string id, double value, MessageOperation operation, string unit = null) : this(id, value, 0, operation, unit) { }
        public MessageData(string id, string value, MessageOperation operation, string unit = null)
        {
            this.Id = id;
            this.Value1 = value;
            this.Value2 = 0;
            this.Operation = operation;
            this.Unit = unit;
        }

        public MessageData(string id, double value1, double value2, MessageOperation operation, string unit = null)
        {
            this.Id = id;
            this.Value1 = value1;
            this.Value2 = value2;
            this.Operation = operation;
            this.Unit = unit;
        }

        public MessageData(string id, object value, MessageOperation operation, string unit = null) : this(id, value, 0, operation, unit) { }
        public MessageData(string id, object value1, double value2, MessageOperation operation, string unit = null)
        {
            // Value1 must be non-null, because GetType on null throws NullReferenceException. A
            // boxed int or float is refused here, so a value typed as object must hold a double or
            // a string.
            if (value1.GetType() != typeof(double) && value1.GetType() != typeof(string))
            {
                throw new NotSupportedException("This type for value is not supported: " + value1.GetType().FullName);
            }
            this.Id = id;
            this.Value1 = value1;
            this.Value2 = value2;
            this.Operation = operation;
            this.Unit = unit;
        }

        /// <summary>
        /// Value1 feeds GetHashCode and Equals, so an item should not be changed this way while it
        /// sits in a hashed collection.
        /// </summary>
        public void SetValues(double value1, double value2)
        {
            this.Value1 = value1;
            this.Value2 = value2;
        }

        /// <summary>
        /// Used when a pooled instance is recycled; unlike the object constructor it does no type
        /// check on value1, which leaves EncodeMessageData as the place where an unsupported type
        /// is rejected.
        /// </summary>
        internal void SetParams(string id, object value1, double value2, MessageOperation operation, string unit)
        {
            this.Id = id;
            this.Value1 = value1;
            this.Value2 = value2;
            this.Operation = operation;
            this.Unit = unit;
        }

        public override int GetHashCode()
        {
            // Throws if Id or Value1 is null. The XOR makes swapped field values give the same
            // hash. Value2 is not compared in Equals, so it is not hashed either.
            var hs = Id.GetHashCode() ^ Value1.GetHashCode() ^ Operation.GetHashCode();
            return Unit != null ? hs ^ Unit.GetHashCode() : hs;
        }

        public override bool Equals(object obj)
        {
            var msgData = obj as MessageData;
            if (msgData == null)
            {
                return false;
            }
            // Value1 goes through static object.Equals, so boxed doubles compare by value and two
            // null values match.
            return
                msgData.Id == Id &&
                Equals(msgData.Value1, Value1) &&
                msgData.Operation == Operation &&
                msgData.Unit == Unit;
        }

        public override string ToString()
        {
            // Example: Id "cpu", Value1 5.0, Value2 0, Unit "ms" and Operation RATE give "cpu:
            // 5/0[ms], RATE".
            return string.Format("{0}: {1}/{2}[{3}], {4}", Id, Value1, Value2, Unit, Operation);
        }
    }

    /// <summary>
    /// A key/value pair attached to the whole message; IsKey travels through encoding as a single
    /// byte.
    /// </summary>
    public class ContextData
    {
        public string Key { get; private set; }
        public string Value { get; private set; }
        public bool IsKey { get; private set; }

        public ContextData(string key, string value, bool isKey)
        {
            Key = key;
            // Value is never null, which protects GetHashCode and the encoder. Key is not
            // normalized and may be null.
            Value = value ?? string.Empty;
            IsKey = isKey;
        }

        public override int GetHashCode()
        {
            // A null Key hashes as 0, matching Equals, where two null keys are equal.
            return (Key == null ? 0 : Key.GetHashCode()) ^ Value.GetHashCode() ^ IsKey.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var ctxData = obj as ContextData;
            if (ctxData == null)
            {
                return false;
            }
            return
                ctxData.Key == Key &&
                ctxData.Value == Value &&
                ctxData.IsKey == IsKey;
        }
    }

    public static class MessageEncoderDecoder
    {
        /// <summary>
        /// Type tags, written as 32-bit values ahead of fields so the decoder can check that each
        /// field is where the layout expects it.
        /// </summary>
        private enum MessageValueType : uint
        {
            STRING = 0,
            DOUBLE = 1,
            UINT = 2,
        }

        [Obsolete("kvuli standard 2.0 trosku pres ruku. shared je pouzity v mnoha jinych projektech, ktere nemusi byt 2.1")]
        public static AsciiStringProducerFromSpanDelegate AsciiStringProducerFromSpan;

        /// <summary>
        /// Returns one or more byte arrays, each a complete message made of the same header and
        /// context prefix followed by as many items as fit in maxMessageSize. It throws when the
        /// message, ServerId or item list is empty, when the limit is under 512, or when version 4
        /// or later has no DataSource. messageCounter is shared across calls and, from version 5,
        /// is incremented once per segment for its LossRate item.
        /// </summary>
        public static byte[][] Encode(Message message, ProtocolVersion version, ref long messageCounter, int maxMessageSize = 1024)
        {
            if (message == null || string.IsNullOrEmpty(message.ServerId) || message.MessageData.Count == 0)
            {
                throw new ArgumentException("ServerId and MessageData can't be null or empty");
            }
            if (maxMessageSize < 512)
            {
                throw new ArgumentException("Parameter maxMessageSize must be greater or equals than 512");
            }
            if (version >= ProtocolVersion.ProtocolVersion_4 && string.IsNullOrEmpty(message.DataSource))
            {
                throw new ArgumentException("DataSource property is empty and ptocol 4 is used");
            }
            // The scratch buffer is twice the limit, which leaves room to write an item past the
            // limit before the length check rejects it. The prefix is written once at its start
            // and every segment is cut from offset 0, so each segment reuses that prefix.
            var buffer2 = new byte[2 * maxMessageSize];
            var buffer = buffer2.AsSpan();

            var encodedLen = EncodeHeader(message, version, buffer);
            if (version >= ProtocolVersion.ProtocolVersion_2)
            {
                encodedLen += EncodeContextData(message.ContextData, buffer.Slice(encodedLen));
            }
            // Example: ServerId "srv" takes 4 + 5 bytes, DataSource "ds" adds 4 at version 4, and
            // empty context data adds 1, so the prefix is 14 bytes.
            buffer = buffer.Slice(0, encodedLen); //delka syrove zpravy

            var currLen = buffer.Length; //delka pripravene zpravy

            var messageSegmentBuf = buffer2.AsSpan(currLen);
            // ratingAdded means a LossRate item is still due for the current segment; it starts
            // true only from version 5.
            var ratingAdded = version >= ProtocolVersion.ProtocolVersion_5;
            var skipRating = false;
            var itemsStart = buffer.Length;
            List<byte[]> segments = null;
            for (int i=0;i< message?.MessageData.Count;i++)
            {
                var md = message.MessageData[i];
                if (ratingAdded)
                {
                    // After a split, the first pass writes a fresh LossRate into the new segment
                    // before the retried item.
                    if (skipRating)
                    {//Lossrate byl odstaven na predesli pruchod
                        skipRating = false;
                    }
                    else
                    {//zatim Lossrate nebyl pridan
                        ratingAdded = false;
                        Interlocked.Increment(ref messageCounter);
                        // The counter is incremented before being read, so with a counter starting
                        // at 0 the first segment carries LossRate 1.
                        encodedLen = EncodeMessageData(new MessageData("LossRate", (double)messageCounter, MessageOperation.RATE_LOSSRATE), version, messageSegmentBuf);
                        messageSegmentBuf = messageSegmentBuf.Slice(encodedLen);
                        currLen += encodedLen;
                        // Moving itemsStart past LossRate lets the size check below tell when a
                        // segment holds no real item.
                        itemsStart = currLen;
                    }
                }
                encodedLen = EncodeMessageData(md, version, messageSegmentBuf);
                currLen += encodedLen;
                // Worked example with a 512 limit and a 14-byte prefix: 41-byte items fit while 14
                // + 41n stays at or under 512, so 12 items fit (506 bytes) and the 13th starts a
                // new segment.
                if (currLen <= maxMessageSize)
                {
                    messageSegmentBuf = messageSegmentBuf.Slice(encodedLen);
                }
                else
                {
                    // The overflowing bytes stay in the scratch buffer but fall outside currLen
                    // and are overwritten on the retry.
                    currLen -= encodedLen; //navracime jmp na znamou delku
                    // Nothing but the prefix (and LossRate) fits before this item, so splitting
                    // again would loop forever.
                    if (currLen == itemsStart)
                    {
                        throw new Exception("Message length limit is too small for this message, overflow threatened");
                    }
                    if (segments == null)
                    {
                        segments = new List<byte[]>();
                    }
                    // The finished segment is copied out now because the retry overwrites the
                    // scratch buffer from the end of the prefix.
                    segments.Add(CreateSegment(currLen, buffer2));

                    // Decrementing i makes the loop encode the same item again, this time into the
                    // fresh segment.
                    i--; //ted zkusime znovu jit pres ten stejny prvek
                    messageSegmentBuf = buffer2.AsSpan(buffer.Length);
                    currLen = buffer.Length;
                    // Re-arms LossRate so the new segment gets its own item with a fresh counter
                    // value.
                    if (version >= ProtocolVersion.ProtocolVersion_5)
                    {
                        ratingAdded = true;
                        skipRating = false;
                    }
                }
            }
            if (segments == null)
            {
                // Common case: everything fit, so a single array is returned and the list is never
                // allocated.
                return new[]{CreateSegment(currLen, buffer2)};
            }
            else
            {
                segments.Add(CreateSegment(currLen, buffer2));
                return segments.ToArray();
            }
        }

        /// <summary>
        /// Copies the first totalLen bytes so the returned array does not share memory with the
        /// scratch buffer.
        /// </summary>
        private static byte[] CreateSegment(int totalLen, byte[] messageSegment)
        {
            var segment = new byte[totalLen];
            messageSegment.AsSpan(0, totalLen).CopyTo(segment);
            return segment;
        }

        public static Message Decode(byte[] binaryMessage)
        {
            // A null array gives length 0 and is then rejected with ArgumentException by the
            // overload below.
            return Decode(binaryMessage, binaryMessage?.Length ?? 0);
        }

        /// <summary>
        /// Reads a number stored in 7-bit groups, lowest group first, where a set high bit means
        /// another byte follows. Example: bytes 0x85 0x01 give 5 | (1 &lt;&lt; 7) = 133. The span
        /// is advanced past the bytes read.
        /// </summary>
        private static int Read7BitInteger(ref Span<byte> buffer)
        {
            int count = 0;
            int shift = 0;
            byte b;
            do
            {
                b = buffer[0];
                buffer = buffer.Slice(1);
                count |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return count;
        }

        /// <summary>
        /// The length counts the trailing zero byte, so len - 1 characters are converted and len
        /// bytes are skipped. Example: 4, 'a', 'b', 'c', 0 reads "abc". A length of 0 returns ""
        /// and consumes nothing more.
        /// </summary>
        private static string ReadTerminatedString(ref Span<byte> buffer)
        {
            var value = "";
            int len = Read7BitInteger(ref buffer);
            if (len > 0)
            {
                value = AsciiStringProducerFromSpan((buffer.Slice(0, len - 1)));
                buffer = buffer.Slice(len);
            }
            return value;
        }

        /// <summary>
        /// binaryMessageLength lets a caller pass a larger receive buffer and decode only its first
        /// bytes. Everything after the header and context must be message items, because
        /// DecodeMessageData reads until the span is empty.
        /// </summary>
        public static Message Decode(byte[] binaryMessage, int binaryMessageLength)
        {
            if (binaryMessage == null || binaryMessage.Length == 0)
            {
                throw new ArgumentException("BinaryMessage can't be null or empty");
            }
            var buffer = binaryMessage.AsSpan().Slice(0, binaryMessageLength);
            // The 32-bit version is turned into a ProtocolVersion by parsing its decimal text with
            // Enum.Parse.
            var protocolVersion = (ProtocolVersion)Enum.Parse(typeof(ProtocolVersion), FastBitConverter.ReadLoHiUint32(buffer, out _).ToString());
            buffer = buffer.Slice(4);
            Message msg;
            if(protocolVersion>=ProtocolVersion.ProtocolVersion_4)
            {
                // C# evaluates arguments left to right, so ServerId is read before DataSource,
                // matching the order EncodeHeader writes them.
                msg = new Message(ReadTerminatedString(ref buffer), ReadTerminatedString(ref buffer));
            }
            else
            {
                msg = new Message(ReadTerminatedString(ref buffer));
            }
            if (protocolVersion >= ProtocolVersion.ProtocolVersion_2)
            {
                DecodeContextData(ref buffer, msg);
            }
            DecodeMessageData(ref buffer, msg, protocolVersion);
            return msg;
        }

        /// <summary>
        /// Writes one length byte (text length + 1), the characters, then a zero byte, and returns
        /// text length + 2. Example: "abc" writes 4, 'a', 'b', 'c', 0 and returns 5. Each char is
        /// cast to byte, keeping only its low 8 bits, and texts of 128 or more characters are
        /// refused.
        /// </summary>
        private static int WriteNullTerminatedAsciiString(string text, Span<byte> buffer)
        {
            int textLen = text.Length;
            if(textLen >= 128)
            {
                throw new ArgumentException("Supported length is only 128 chars. Failing text: " + text);
            }
            buffer[0] = (byte)(textLen + 1); //pro null byty je vyhrazen prostor +1
            buffer = buffer.Slice(1);
            var i = 0;
            for (; i < textLen; i++)
            {
                buffer[i] = (byte)text[i];
            }
            buffer[i] = 0; //null terminated string
            return i+2;
        }

        /// <summary>
        /// Writes the 4-byte version, the ServerId and, from version 4, the DataSource, and returns
        /// the bytes used; the span is not advanced after DataSource because nothing else is
        /// written here.
        /// </summary>
        private static int EncodeHeader(Message message, ProtocolVersion version, Span<byte> buffer)
        {
            FastBitConverter.WriteLoHiUInt32(buffer, (uint)version);

            var lengthAccumalator = 4;
            buffer = buffer.Slice(4);

            var add = WriteNullTerminatedAsciiString(message.ServerId, buffer);
            lengthAccumalator += add;
            buffer = buffer.Slice(add);

            if (version >= ProtocolVersion.ProtocolVersion_4)
            {
                add = WriteNullTerminatedAsciiString(message.DataSource, buffer);
                lengthAccumalator += add;
            }
            return lengthAccumalator;
        }

        /// <summary>
        /// Layout per item: STRING tag, Id, a value tag with an 8-byte double or a string, an
        /// 8-byte Value2 from version 3, a UINT tag with the 4-byte Operation, and the Unit from
        /// version 4. Example at version 4: Id "cpu", a double and Unit "ms" take 4 + 5 + 12 + 8 +
        /// 8 + 4 = 41 bytes.
        /// </summary>
        private static int EncodeMessageData(MessageData md, ProtocolVersion version, Span<byte> buffer)
        {
            FastBitConverter.WriteLoHiUInt32(buffer, (uint)MessageValueType.STRING); //vzdycky jsou messagedata string!
            buffer = buffer.Slice(4);

            var lengthAccumalator = 4;
            var add = WriteNullTerminatedAsciiString(md.Id, buffer);
            lengthAccumalator += add;
            buffer = buffer.Slice(add);

            double value;
            switch (md.Value1)
            {
                case double val:
                    value = val;
                    FastBitConverter.WriteLoHiUInt32(buffer, (uint)MessageValueType.DOUBLE);
                    lengthAccumalator += 4;
                    buffer = buffer.Slice(4);

                    FastBitConverter.WriteLoHiFloat64(buffer, value);
                    lengthAccumalator += 8;
                    buffer = buffer.Slice(8);

                    break;
                case string val:
                    FastBitConverter.WriteLoHiUInt32(buffer, (uint)MessageValueType.STRING);
                    lengthAccumalator += 4;
                    buffer = buffer.Slice(4);
                    add = WriteNullTerminatedAsciiString(val, buffer);
                    lengthAccumalator += add;
                    buffer = buffer.Slice(add);
                    break;
                default:
                    throw new NotSupportedException("This type for value is not supported: " + md.Value1.GetType().FullName);
            }
            if (version >= ProtocolVersion.ProtocolVersion_3)
            {
                FastBitConverter.WriteLoHiFloat64(buffer, md.Value2);
                lengthAccumalator += 8;
                buffer = buffer.Slice(8);
            } 
            
            FastBitConverter.WriteLoHiUInt32(buffer, (uint)MessageValueType.UINT);
            lengthAccumalator += 4;
            buffer = buffer.Slice(4);

            FastBitConverter.WriteLoHiUInt32(buffer, (uint)md.Operation);
            lengthAccumalator += 4;
            buffer = buffer.Slice(4);

            if (version >= ProtocolVersion.ProtocolVersion_4)
            {
                // A null Unit is written as an empty string, so it decodes as "" rather than null.
                add = WriteNullTerminatedAsciiString(md.Unit ?? string.Empty, buffer);
                lengthAccumalator += add;
            }
            return lengthAccumalator;
        }

        /// <summary>
        /// Writes a 1-byte flag and, when the list has entries, a 4-byte count followed by Key,
        /// Value and an IsKey byte for each entry. A null or empty list costs a single zero byte.
        /// </summary>
        private static int EncodeContextData(List<ContextData> cds, Span<byte> buffer)
        {
            if (cds?.Count>0)
            {
                var count = cds.Count;
                buffer[0] = 1; //bool true
                buffer = buffer.Slice(1);

                FastBitConverter.WriteLoHiInt32(buffer, count);
                buffer = buffer.Slice(4);

                var lengthAccumalator = 5;
                for (var i=0;i< count; i++)
                {
                    var item = cds[i];
                    var add = WriteNullTerminatedAsciiString(item.Key, buffer);
                    lengthAccumalator += add;
                    buffer = buffer.Slice(add);

                    add = WriteNullTerminatedAsciiString(item.Value, buffer);
                    lengthAccumalator += add;
                    buffer = buffer.Slice(add);

                    buffer[0] = (byte)(item.IsKey ? 1 : 0);
                    buffer = buffer.Slice(1);

                    lengthAccumalator++; //bool
                }
                return lengthAccumalator;
            }
            else
            {
                buffer[0] = 0; //bool false - no context data
                return 1;
            }
        }

        /// <summary>
        /// Reads items until the span is empty, checking each type tag against the layout
        /// EncodeMessageData writes and throwing on a mismatch. Value2 stays 0 and Unit stays null
        /// for versions that do not carry them. Items are built with the object constructor, which
        /// accepts the double or string read here.
        /// </summary>
        private static void DecodeMessageData(ref Span<byte> data, Message targetMessage, ProtocolVersion version)
        {
            while (data.Length > 0)
            {
                bool ok = false;
                var type = FastBitConverter.ReadLoHiUint32(data, out _);
                data = data.Slice(4);
                if (type != (uint)MessageValueType.STRING)
                {
                    throw new Exception(string.Format("Message is broken: string type expected on variable position"));
                }
                var key = ReadTerminatedString(ref data);
                type = FastBitConverter.ReadLoHiUint32(data, out _);
                data = data.Slice(4);
                object value;
                switch (type)
                {
                    case (uint)MessageValueType.DOUBLE:
                        value = FastBitConverter.ReadLoHiFloat64(data, ref ok);
                        data = data.Slice(8);
                        break;
                    case (uint)MessageValueType.STRING:
                        value = ReadTerminatedString(ref data);
                        break;
                    default:
                        throw new ArgumentException(string.Format("Message is broken: double or string type expected on value position"));
                }

                double value2 = 0;
                if (version >= ProtocolVersion.ProtocolVersion_3)
                {
                    value2 = FastBitConverter.ReadLoHiFloat64(data, ref ok);
                    data = data.Slice(8);
                }

                type = FastBitConverter.ReadLoHiUint32(data, out _);
                data = data.Slice(4);
                if (type != (uint)MessageValueType.UINT)
                {
                    throw new ArgumentException(string.Format("Message is broken: uint type expected on operation position"));
                }
                // Operation is parsed from its decimal text, the same way Decode parses the
                // version.
                MessageOperation operation = (MessageOperation)Enum.Parse(typeof(MessageOperation), FastBitConverter.ReadLoHiUint32(data, out _).ToString());
                data = data.Slice(4);
                string unit = null;
                if (version >= ProtocolVersion.ProtocolVersion_4)
                {
                    try
                    {
                        unit = ReadTerminatedString(ref data);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("ReadTerminatedString exception: "+ex.Message);
                    }
                }
                targetMessage.MessageData.Add(new MessageData(key, value, value2, operation, unit));
            }
        }

        /// <summary>
        /// Reads the flag written by EncodeContextData; only a byte of exactly 1 means a count and
        /// entries follow.
        /// </summary>
        private static void DecodeContextData(ref Span<byte> data, Message targetMessage)
        {
            var hasCDs = data[0] == 1;
            data = data.Slice(1);
            if (hasCDs)
            {
                var count = FastBitConverter.ReadLoHiUint32(data, out _);
                data = data.Slice(4);
                while (count > 0)
                {
                    var key = ReadTerminatedString(ref data);
                    var value = ReadTerminatedString(ref data);
                    var isKey = data[0] == 1;
                    data = data.Slice(1);
                    targetMessage.ContextData.Add(new ContextData(key, value, isKey));
                    count--;
                }
            }
        }    
    }

    /// <summary>
    /// Times one call from StartTime until Dispose, then sends its Message with a log line. As a
    /// struct it is copied by value, so the closing delegate receives a copy with Duration already
    /// set; Message is a reference shared by every copy, so items added to it are the ones sent.
    /// </summary>
    public struct RatingEnvelope : IDisposable
    {
        public delegate string ClosingDelegate(RatingEnvelope envelope);

        private readonly ClosingDelegate m_ClosingDelegate;
        private readonly IStatServerClient m_StatServerClient;

        public readonly string CallName;
        public readonly Message Message;

        public readonly DateTime StartTime;

        private TimeSpan m_Duration;
        public TimeSpan Duration { get { return m_Duration; } }

        public RatingEnvelope(string callName, ClosingDelegate finalizeCallback, IStatServerClient statServerClient, DateTime startTime, string serverId, string dataSource, IEnumerable<ContextData> ctxData)
        {
            // Outer slashes are dropped, e.g. "/api/users/" becomes "api/users".
            CallName = callName.Trim(new char[] { '/' });
            this.m_StatServerClient = statServerClient;
            this.m_ClosingDelegate = finalizeCallback ?? throw new ArgumentNullException(nameof(finalizeCallback));
            
            Message = new Message(serverId, dataSource, ctxData != null ? new List<ContextData>(ctxData) : null);
            StartTime = startTime;
            m_Duration = TimeSpan.Zero;
        }

        /// <summary>
        /// Provede finalni vyhodnoceni RatingEnvelope
        /// </summary>
        public void Dispose()
        {
            // Duration is measured against DateTime.UtcNow, so StartTime must be a UTC time.
            m_Duration = DateTime.UtcNow - StartTime;

            // The delegate runs before sending, so it can add items to Message and return extra
            // log text.
            var additionalMessage = m_ClosingDelegate(this);

            // The ", " separator appears only when the delegate returned non-blank text, e.g.
            // "STATS of [api/users]: Duration: 00:00:01.5000000, rows=3".
            var logMessage = $"STATS of [{CallName}]: Duration: {m_Duration}{(string.IsNullOrWhiteSpace(additionalMessage) ? null : ", ")}{additionalMessage}";
            // With no client the envelope still computes Duration and calls the delegate, but
            // nothing is sent.
            if (m_StatServerClient != null)
            {
                m_StatServerClient.SendMessage(Message, logMessage);
            }
        }
    }
}
