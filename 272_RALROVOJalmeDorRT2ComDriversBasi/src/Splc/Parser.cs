/*
 * Implements the client side of a binary request/response protocol over an asynchronous channel:
 * logging in, polling variable values identified by GUIDs, and writing single values back,
 * including week timetables with special events (TPG). Login must run first, because the four-part
 * server version it stores decides whether TPG data carries a version field and a special-event
 * list when reading and writing. Incoming bytes gather in one reusable reader buffer that
 * FillReaderStream tops up on demand before every fixed or variable-length read, and each response
 * starts by clearing that buffer. Outgoing telegrams are built in a separate reusable writer
 * buffer and sent in one write. The GetData request is built once as a byte array and then resent
 * for every ReadDataResponse poll on the same channel, alternating with WriteSetValues calls.
 */
using RALROVO.Core.IO;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Nt;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative;
using RALROVO.Core.Platforms;
using System;
using System.Linq;
using System.Text;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
    /// <summary>
    /// USAGE:
    ///
    /// Login(...)
    /// CreateRequestDataRequest...(...)
    /// While(true)
    /// { 
    ///     ReadDataResponse
    ///     WriteSetValues
    /// }
    /// </summary>
    internal class Parser : IDisposable
    {
        /// <summary>
        /// ALLOCATES MEMORY!
        /// </summary>
        Byte[] m_GuidTmpHolder = new Byte[16];

        //ALLOCATES MEMORY!
        BinaryWriter m_Writer;
        //ALLOCATES MEMORY!
        BinaryReader m_Reader;
        /// <summary>
        /// Outgoing telegram buffer, cleared before each message; Login and WriteSetValues send
        /// bytes from offset 0 up to its Position.
        /// </summary>
        UnsafeMemoryStream m_WriterStream;
        /// <summary>
        /// Incoming buffer: Length marks how many bytes have arrived from the channel, and Position
        /// marks how many have been parsed, so the bytes between the two are received but not yet
        /// consumed.
        /// </summary>
        UnsafeMemoryStream m_ReaderStream;
        /// <summary>
        /// Shared by every read and write of this instance, so calls must not overlap: a write and
        /// its matching response read belong to one exchange.
        /// </summary>
        IAsyncCommunicationChannel m_Channel;

        /// <summary>
        /// Server version as four integers, filled by Login; until then all four are zero, so
        /// HasVersionedTpg returns false.
        /// </summary>
        int[] m_RTversion = new int[4];

        /// <summary>
        /// How far ahead, in years from now, repeating special events are expanded into individual
        /// items when a TPG is written.
        /// </summary>
        static readonly int m_YearsForwardForRepetitiousSpecialEventGeneration = 5;

        /// <summary>
        /// Initial capacities are 1024 bytes for reading and 256 for writing; the reader buffer
        /// grows in FillReaderStream when a value does not fit. Both BinaryReader and BinaryWriter
        /// use UTF-8 and own their streams, so Dispose closes the streams too.
        /// </summary>
        internal Parser(IAsyncCommunicationChannel channel)
        {
            m_ReaderStream = new UnsafeMemoryStream(1024);
            m_Reader = new BinaryReader(m_ReaderStream, Encoding.UTF8, false);
            m_WriterStream = new UnsafeMemoryStream(256);
            m_Writer = new BinaryWriter(m_WriterStream, Encoding.UTF8, false);
            m_Channel = channel;
        }

        #region Parsing Login Output
        /// <summary>
        /// Empties the stream so the next message starts at offset 0; it is called before each
        /// outgoing telegram and at the start of each response.
        /// </summary>
        private static void ResetStream(UnsafeMemoryStream stream)
        {
            stream.SetLength(0);
        }

        /// <summary>
        /// Login method. Also reads the server version.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <returns>True if login succeeds, false if login fails.</returns>
        public async Task<Boolean> Login(String name, String password)
        {
            // Login telegram layout: Int32 12, then name and password as BinaryWriter strings,
            // each a 7-bit length prefix followed by UTF-8 bytes.
            ResetStream(m_WriterStream);
            m_Writer.Write((Int32)12);
            m_Writer.Write(name);
            m_Writer.Write(password);
            await m_Channel.WriteAsync(m_WriterStream.GetBuffer(), 0, (int)m_WriterStream.Position);

            //4 + 1 for result + 4 * 4 for version
            ResetStream(m_ReaderStream);
            // The reply is 21 bytes: 4 leading bytes that are skipped, a 1-byte result and four
            // Int32 version parts. FillReaderStream may pull in more than this, but the next
            // response clears the buffer.
            await FillReaderStream(4 + 1 + 4 * 4);

            //Skip the leading 4 bytes
            m_ReaderStream.Position = m_ReaderStream.Position + 4;
            // The result byte is read before the version numbers, and the version is stored even
            // when the result is false.
            var result = m_Reader.ReadBoolean(); 
            m_RTversion[0] = m_Reader.ReadInt32();
            m_RTversion[1] = m_Reader.ReadInt32();
            m_RTversion[2] = m_Reader.ReadInt32();
            m_RTversion[3] = m_Reader.ReadInt32();

            // A false result still leaves m_RTversion set from the reply, so HasVersionedTpg
            // reflects the server that answered.
            return result;
        }
        #endregion

        #region Creating GetData telegram and parsing response

        /// <summary>
        /// Builds the request telegram asking for the values of the given variables.
        /// </summary>
        /// <param name="guids"></param>
        /// <returns></returns>
        public static byte[] CreateRequestDataRequest_CalledJustOnceDuringInitialization_AllocatesMemory(IList<Guid> guids)
        {
            // Rejects null before any stream is created; an empty list is allowed and gives an
            // 8-byte telegram with a count of 0.
            if (guids == null)
                throw new ArgumentNullException(nameof(guids));

            using (var requestStream = new MemoryStream(256))
            {
                // leaveOpen is true, so disposing the writer flushes it but keeps requestStream
                // usable for ToArray below.
                using (var requestWriter = new BinaryWriter(requestStream, Encoding.UTF8, true))
                {
                    // Layout: Int32 1, Int32 count, then 16 bytes per GUID from Guid.ToByteArray.
                    // For example, two GUIDs give 4 + 4 + 32 = 40 bytes.
                    requestWriter.Write((Int32)1);
                    requestWriter.Write(guids.Count);
                    for (int i = 0; i < guids.Count; i++)
                        requestWriter.Write(guids[i].ToByteArray());
                }

                // ToArray copies only the written bytes, so the result can be passed to
                // ReadDataResponse unchanged on every poll.
                return requestStream.ToArray();
            }
        }

        /// <summary>
        /// Parses raw binary server response and stores values to the corresponding elements.
        /// 
        /// PRECONDITIONS:
        /// 1. Channel is opened
        /// 2. Parser is logged into the server using correct user name and password (logging in as anonymous is OK)
        /// 3. The resulting telegram has not been sent to the SPLC server yet
        /// </summary>
        /// <param name="precalculatedRequest"></param>
        /// <param name="readGroup"></param>
        /// <param name="usePlcValueAttribs"></param>
        /// <returns></returns>
        async internal Task ReadDataResponse(byte[] precalculatedRequest, SplcValueReadGroup readGroup, bool usePlcValueAttribs)
        {
            // One value struct is reused for every variable and cleared at the end of each loop
            // pass.
            VariableValue currValue = default(VariableValue);

            // The request is sent before the reader buffer is reset; the response header is then
            // awaited from an empty buffer.
            await m_Channel.WriteAsync(precalculatedRequest, 0, precalculatedRequest.Length);

            //8 for message type
            //4 for varCount
            ResetStream(m_ReaderStream);
            // The 12-byte header holds the message type at offset 0 and the variable count at
            // offset 8; bytes 4 to 7 are not read here.
            await FillReaderStream(8 + 4);

            var readerBuffer = m_ReaderStream.GetBuffer();
            // The header is decoded directly from the backing buffer at fixed offsets. This works
            // only because the buffer was just reset, so the response starts at offset 0.
            var msgType = GenericBitConverter.ReadInt32(Endianness.LittleEndian, readerBuffer, 0);
            if (msgType != 6001)
                throw new ArgumentException("Bad telegram");
            // The count is trusted as sent: zero or a negative value skips the loop, and the
            // response then yields no values.
            int varCount = GenericBitConverter.ReadInt32(Endianness.LittleEndian, readerBuffer, 8);
            // Moves past the header by hand, because the GenericBitConverter reads above do not
            // advance the stream.
            m_ReaderStream.Position = 12;
            // Each pass parses one variable: a 32-byte fixed part, then a value whose size depends
            // on its type code.
            while (--varCount >= 0)
            { 
                //16 for UID
                //8 for timestamp 
                //4 for quality
                //4 for vartype
                await FillReaderStream(16 + 8 + 4 + 4);

                readerBuffer = m_ReaderStream.GetBuffer();
                // The GUID is copied through the shared 16-byte holder and then turned into a
                // Guid, so no array is allocated for each variable.
                m_ReaderStream.Read(m_GuidTmpHolder, 0, 16);
                var varGuid = new Guid(m_GuidTmpHolder);

                var dummyPos = (int)m_ReaderStream.Position;
                // With usePlcValueAttribs, the timestamp is the server's tick count, labelled UTC.
                // Otherwise it is the local receive time, and the 8 sent bytes are still skipped.
                if (usePlcValueAttribs)
                    currValue.Timestamp = new DateTime(GenericBitConverter.ReadInt64(Endianness.LittleEndian, readerBuffer, dummyPos), DateTimeKind.Utc);
                else
                    currValue.Timestamp = DateTime.UtcNow;

                // Quality and type are read at offsets 8 and 12 after the timestamp start. The
                // quality is always taken from the server, whatever usePlcValueAttribs is.
                currValue.Quality = (ValueQuality)GenericBitConverter.ReadInt32(Endianness.LittleEndian, readerBuffer, dummyPos + 8);
                currValue.VarType = (VariableType)GenericBitConverter.ReadInt32(Endianness.LittleEndian, readerBuffer, dummyPos + 12);
                // Moves the stream past the 16 bytes (timestamp, quality, type) decoded directly
                // from the buffer, so the BinaryReader calls below start at the value.
                m_ReaderStream.Position = dummyPos + 16;

                switch (currValue.VarType)
                {
                    case VariableType.VT_Bool:
                        //1 -> bool
                        await FillReaderStream(1);
                        currValue.Value = m_Reader.ReadBoolean();
                        break;
                    case VariableType.VT_Double:
                        //8 -> double
                        await FillReaderStream(8);
                        currValue.Value = m_Reader.ReadDouble();
                        break;
                    case VariableType.VT_Int64:
                        //8 -> pure i8 or TimeSpan
                        await FillReaderStream(8);
                        currValue.Value = m_Reader.ReadInt64();
                        break;
                    case VariableType.VT_DateTime:
                        await FillReaderStream(8);
                        // The ticks become a DateTime of unspecified kind, unlike the UTC
                        // timestamp above; no time-zone conversion takes place.
                        currValue.Value = new DateTime(m_Reader.ReadInt64());
                        break;
                    // A TPG has no fixed size: ReadTpg pulls in its parts piece by piece, then the
                    // result is converted into the shared BasicTpgValue shape.
                    case VariableType.VT_TPG:
                        //variable length -> handled inside
                        SplcTpgValue splcTpgValue = await ReadTpg();
                        currValue.Value = ConvertSplcTpgToBasicTpg(splcTpgValue);
                        break;
                    case VariableType.VT_String:
                        //varying length -> needed string length -> can't use cache here
                        int length = 0;
                        int lengthByteCount = 0;
                        int group = 0;
                        int shift = 0;

                        //reading by bytes ->buffer shouldn't be filled ahead of time
                        do
                        {
                            // At most five length bytes are accepted (shifts 0, 7, 14, 21, 28); a
                            // sixth continuation byte is rejected as a bad telegram.
                            if (shift > 28)
                                throw new ArgumentException("Bad telegram");
                            await FillReaderStream(1);
                            group = m_Reader.ReadByte();
                            // Bits from the fifth byte that are shifted past bit 31 are dropped,
                            // and a group landing in bit 31 makes the length negative, which the
                            // check below rejects.
                            length |= (group & 0x7F) << shift;
                            lengthByteCount++;
                            shift += 7;
                        } while ((group & 0x80) == 0x80); //~ 10000000 = 0x80

                        // A length of zero is valid and yields an empty string.
                        if (length < 0)
                            throw new ArgumentException("Bad telegram");
                        // The bytes are gathered in chunks by ReadByteBlock before UTF-8 decoding,
                        // so a long string does not need one buffer fill of its full size.
                        currValue.Value = Encoding.UTF8.GetString(await ReadByteBlock(length));
                        break;
                    default:
                        throw new ArgumentException("Invalid value type: " + currValue.VarType);
                }

                SplcReadElement[] elements;
                // A GUID that is not in the read group is still parsed in full, to stay aligned
                // with the stream, and its value is then dropped. A GUID mapped to several
                // elements stores the same value into each of them.
                if (readGroup.m_GuidToReadElementMapping.TryGetValue(varGuid, out elements))
                {
                    for (int i = 0; i < elements.Length; i++)
                    {
                        elements[i].m_ValueFromDriver = currValue;
                    }
                }

                // Clears the fields so nothing from this variable carries over into the next one.
                currValue = default(VariableValue);
            }
        }

        /// <summary>
        /// Possible buffer size change.
        /// </summary>
        async Task FillReaderStream(int ensureByteCount)
        {
            // Counts received bytes that have not yet been parsed; if they already cover the
            // request, nothing is read from the channel.
            int mewStreamByteCount = (int)(m_ReaderStream.Length - m_ReaderStream.Position);
            if (mewStreamByteCount < ensureByteCount)
            {
                int bytesNeeded = ensureByteCount - mewStreamByteCount;

                // The buffer grows only when the free space after Length is too small. For
                // example, with capacity 1024, Length 1000 and 40 bytes needed, the capacity
                // becomes max(40, 2048) = 2048.
                if ((int)(m_ReaderStream.Capacity - m_ReaderStream.Length) < bytesNeeded)
                {
                    m_ReaderStream.Capacity = Math.Max(bytesNeeded, 2 * m_ReaderStream.Capacity);
                }

                int totalCount = 0;
                int writePosition = (int)m_ReaderStream.Length;
                int capacity = (int)m_ReaderStream.Capacity;

                while (totalCount < bytesNeeded)
                {
                    var tmpBuf = m_ReaderStream.GetBuffer();
                    // Each read may take as much as the free capacity allows, so it can return
                    // more than is needed; the extra bytes stay buffered for the following parses.
                    var readBytes = await m_Channel.ReadAsync(tmpBuf, writePosition, capacity - writePosition);
                    // A zero or negative count means the channel ended before the requested bytes
                    // arrived, so the partial message is abandoned with EndOfStreamException.
                    if (readBytes <= 0)
                        throw new EndOfStreamException();

                    writePosition += readBytes;
                    totalCount += readBytes;
                }

                // Extends Length to cover every byte received, including any beyond what was
                // requested.
                m_ReaderStream.SetLength(writePosition);
            }
        }

        /// <summary>
        /// Reads the given number of bytes piece by piece, so the buffers grow only with the data actually received.
        /// </summary>
        async Task<byte[]> ReadByteBlock(int length)
        {
            // The chunk size is fixed at the capacity current at the start, so each
            // FillReaderStream call needs at most one buffer's worth. For example, capacity 1024
            // and length 2500 give chunks of 1024, 1024 and 452.
            int chunkSize = Math.Max(1, (int)m_ReaderStream.Capacity);
            using (var block = new MemoryStream(Math.Min(length, chunkSize)))
            {
                // For length 0 the loop does not run and an empty array is returned.
                while (block.Length < length)
                {
                    int chunk = (int)Math.Min(length - block.Length, chunkSize);
                    await FillReaderStream(chunk);
                    var bytes = m_Reader.ReadBytes(chunk);
                    block.Write(bytes, 0, bytes.Length);
                }

                return block.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Service method
        /// </summary>
        /// <returns></returns>
        async Task<SplcTpgValue> ReadTpg()
        {
            short tpgVersion = 0;

            // Servers at version 1.6 or later put an Int16 TPG version before the items; older
            // servers send none, and the version then stays 0.
            if (HasVersionedTpg())
            {
                await FillReaderStream(2);
                tpgVersion = m_Reader.ReadInt16();
            }

            // The first item is the current value. It is followed by an Int32 count of week items,
            // and from TPG version 1 on, a second count of special-event items.
            SplcTpgItem splcTpgItem = await ReadSplcTpgItem();
            var tpgValue = new SplcTpgValue();
            tpgValue.CurrentValues = splcTpgItem;

            await FillReaderStream(4);
            var count = m_Reader.ReadInt32();
            // A negative count is rejected. A positive count is trusted and controls how many
            // items are parsed.
            if (count < 0)
                throw new ArgumentException("Bad telegram");
            var splcTpgItems = new List<SplcTpgItem>();
            for (int i = 0; i < count; i++)
                splcTpgItems.Add(await ReadSplcTpgItem());

            tpgValue.Items = splcTpgItems.ToArray();

            // Special events are read only when the version field was present and greater than 0;
            // otherwise an empty array is stored, so later code can rely on a non-null array.
            if (tpgVersion > 0)
            {
                await FillReaderStream(4);
                count = m_Reader.ReadInt32();
                if (count < 0)
                    throw new ArgumentException("Bad telegram");
                splcTpgItems = new List<SplcTpgItem>();
                for (int i = 0; i < count; i++)
                    splcTpgItems.Add(await ReadSplcTpgItem());

                tpgValue.SpecialEvents = splcTpgItems.ToArray();
            }
            else
            {
                tpgValue.SpecialEvents = new SplcTpgItem[0];
            }

            return tpgValue;
        }

        /// <summary>
        /// Used for simply reading one SPLC Timetable value -> as a part of read of other values
        /// </summary>
        /// <returns></returns>
        async Task<SplcTpgItem> ReadSplcTpgItem()
        {
            //8 start
            //8 end
            //1 bool value
            //8 double
            //8 int64
            //1 is string value next
            await FillReaderStream(8 + 8 + 1 + 8 + 8 + 1);

            // The fixed 34 bytes cover start and end ticks, a bool, a double, an Int64 and a flag
            // saying whether a string follows; the 4-byte ID comes after any string.
            SplcTpgItem splcTpgItem = new SplcTpgItem();
            splcTpgItem.Start = new TimeSpan(m_Reader.ReadInt64());
            splcTpgItem.End = new TimeSpan(m_Reader.ReadInt64());
            splcTpgItem.BoolValue = m_Reader.ReadBoolean();
            splcTpgItem.DoubleValue = m_Reader.ReadDouble();
            splcTpgItem.Int64Value = m_Reader.ReadInt64();
            // The flag byte decides whether a length-prefixed string follows, so the item's total
            // size is known only after this byte.
            var hasString = m_Reader.ReadBoolean();

            if (hasString)
            {
                var stringValue = await ReadString();
                splcTpgItem.StringValue = stringValue;
            }
            else
            {
                splcTpgItem.StringValue = null;
            }

            //4 ID
            await FillReaderStream(4);
            // The ID is read after the optional string, matching the order WriteTpgItem uses.
            splcTpgItem.ID = m_Reader.ReadInt32();

            return splcTpgItem;
        }

        /// <summary>
        /// Maps the server TPG into BasicTpgValue. Week items keep their start time, bool, double
        /// cast to float and Int64 cast to short, while End is not copied. Special-event items are
        /// grouped by ID into calendar events, as traced below.
        /// </summary>
        private BasicTpgValue ConvertSplcTpgToBasicTpg(SplcTpgValue splcTpgValue)
        {
            var basicTpgValue = new BasicTpgValue();
            basicTpgValue.WeekItems = new BasicTpgValueItem[splcTpgValue.Items.Length];
            for (int i = 0; i < splcTpgValue.Items.Length; i++)
            {
                var basicIndividualTpgItem = new BasicTpgValueItem();
                basicIndividualTpgItem.StartTime = splcTpgValue.Items[i].Start;
                basicIndividualTpgItem.BoolValue = splcTpgValue.Items[i].BoolValue;
                basicIndividualTpgItem.Float32Value = (float)splcTpgValue.Items[i].DoubleValue;
                basicIndividualTpgItem.Int16Value = (short)splcTpgValue.Items[i].Int64Value;

                basicTpgValue.WeekItems[i] = basicIndividualTpgItem;
            }

            // The current value takes the same narrowing casts as the week items: double becomes
            // float and Int64 is cut to a short.
            basicTpgValue.CurrentValue = new BasicTpgValueItem()
            {
                BoolValue = splcTpgValue.CurrentValues.BoolValue,
                Float32Value = (float)splcTpgValue.CurrentValues.DoubleValue,
                Int16Value = (short)splcTpgValue.CurrentValues.Int64Value,
                StartTime = splcTpgValue.CurrentValues.Start
            };

            //SPLC TpgItem -> BasicTpgSpecialEvent conversion - STARTS HERE
            var basicTpgSpecialEvents = new List<BasicTpgSpecialEvent>();
            // When there are no special events this block is skipped and an empty array is stored
            // below.
            if (splcTpgValue.SpecialEvents.Length != 0)
            {
                // Maps each special-event ID to whether its event has already been collapsed into
                // a yearly one. false means an event exists for the ID, and true means later items
                // with that ID are skipped.
                var tpgItemIdToAlreadyConverted = new Dictionary<int, Boolean>();

                for (int i = 0; i < splcTpgValue.SpecialEvents.Length; i++)
                {
                    //not doing direct mapping between basicTpgSpecialEvent.CalendarId and splcTpgItem.ID -> there are multiple different items with small value of IDs on SPLC server side

                    bool calendarIdWasAlreadyProcessed = false;
                    //if gives true -> it's faster than calling Dictionary.ContainsKey + pretty easy and safe
                    if (
                        tpgItemIdToAlreadyConverted.TryGetValue(splcTpgValue.SpecialEvents[i].ID, out calendarIdWasAlreadyProcessed) == true 
                        && calendarIdWasAlreadyProcessed == false)
                    {
                        // Any exception in the search or update is swallowed; the item then goes
                        // through the check at 451 with the flag as it was.
                        try
                        {
                            //try-catch to make it fail-safe
                            //Seaching for the already added item with the "key SpecialEvent.ID" and updating it
                            //NOTE: Predicate just checks that BasicTpgSpecialEvent has desired ID. Implicit presumption here that list is always small
                            // because there are not that many year/month/day/week/... configurations in 1 special event. So splcTpgItem event seldom occurs.
                            var basicTpgSpecialEventIndex = basicTpgSpecialEvents.FindIndex(n => n.CalendarId == splcTpgValue.SpecialEvents[i].ID);
                            // The existing event is the first one in the list with this
                            // CalendarId.
                            if (basicTpgSpecialEventIndex >= 0)
                            {
                                // The TimeSpan ticks are read as an absolute UTC date, because the
                                // server sends special-event times as full date-times in ticks.
                                var splcTpgItemStartDatetime = new DateTime(splcTpgValue.SpecialEvents[i].Start.Ticks, DateTimeKind.Utc);

                                // Same year: nothing is changed and the flag stays false, so the
                                // item falls through and is added below as another event with the
                                // same CalendarId.
                                if (basicTpgSpecialEvents[basicTpgSpecialEventIndex].StartYear == splcTpgItemStartDatetime.Year)
                                {
                                }
                                else
                                {
                                    // A different year with the same month turns the existing
                                    // event into a yearly one by clearing StartYear. For example,
                                    // two items with one ID on the same March day in consecutive
                                    // years become a single event with no year.
                                    if (basicTpgSpecialEvents[basicTpgSpecialEventIndex].StartMonth == splcTpgItemStartDatetime.Month)
                                    {
                                        var basicSpecialEvent = basicTpgSpecialEvents[basicTpgSpecialEventIndex];
                                        basicSpecialEvent.StartYear = null;
                                        basicTpgSpecialEvents[basicTpgSpecialEventIndex] = basicSpecialEvent;

                                        // Storing true makes both this item and every later item
                                        // with this ID skip the add step at 451.
                                        tpgItemIdToAlreadyConverted[splcTpgValue.SpecialEvents[i].ID] = calendarIdWasAlreadyProcessed = true;
                                    }
                                    else
                                    {
                                        //other year and month
                                        //fine
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    // This is reached for new IDs, for same-year items, and for items in a
                    // different year and month; each of these adds its own event.
                    if (calendarIdWasAlreadyProcessed == false)
                    {
                        //not processed yet can process
                        var basicTpgSpecialEvent = new BasicTpgSpecialEvent();

                        // Start and end are read as UTC dates. Their year, month and day fill the
                        // event's range, while both masks are set to 0.
                        var splcTpgItemStartDatetime = new DateTime(splcTpgValue.SpecialEvents[i].Start.Ticks, DateTimeKind.Utc);
                        var splcTpgItemEndDatetime = new DateTime(splcTpgValue.SpecialEvents[i].End.Ticks, DateTimeKind.Utc);
                        basicTpgSpecialEvent.StartYear = splcTpgItemStartDatetime.Year;
                        basicTpgSpecialEvent.StartMonth = splcTpgItemStartDatetime.Month;
                        basicTpgSpecialEvent.StartDay = splcTpgItemStartDatetime.Day;

                        basicTpgSpecialEvent.EndYear = splcTpgItemEndDatetime.Year;
                        basicTpgSpecialEvent.EndMonth = splcTpgItemEndDatetime.Month;
                        basicTpgSpecialEvent.EndDay = splcTpgItemEndDatetime.Day;

                        basicTpgSpecialEvent.WeekMask = 0;
                        basicTpgSpecialEvent.DayMask = 0;

                        // The server ID is copied to CalendarId, which the lookup above uses to
                        // find earlier events of the same ID.
                        basicTpgSpecialEvent.CalendarId = splcTpgValue.SpecialEvents[i].ID;

                        // Only the first event of an ID registers it, with false; later events
                        // with the same ID leave the entry as it is.
                        if (tpgItemIdToAlreadyConverted.ContainsKey(splcTpgValue.SpecialEvents[i].ID) == false)
                            tpgItemIdToAlreadyConverted.Add(splcTpgValue.SpecialEvents[i].ID, false);

                        var basicTpgSpecialEventTimeItem = new BasicTpgSpecialEventItem();
                        // Times are made relative to midnight of the start day. For example, a
                        // start at 08:00 becomes 8 h, and an end at 17:30 on the same day becomes
                        // 17.5 h; an end on the next day gives more than 24 h.
                        basicTpgSpecialEventTimeItem.StartTime = TimeSpan.FromTicks(splcTpgValue.SpecialEvents[i].Start.Ticks - new DateTime(splcTpgItemStartDatetime.Year, splcTpgItemStartDatetime.Month, splcTpgItemStartDatetime.Day, 0, 0, 0, DateTimeKind.Utc).Ticks);
                        basicTpgSpecialEventTimeItem.EndTime = TimeSpan.FromTicks(splcTpgValue.SpecialEvents[i].End.Ticks - new DateTime(splcTpgItemStartDatetime.Year, splcTpgItemStartDatetime.Month, splcTpgItemStartDatetime.Day, 0, 0, 0, DateTimeKind.Utc).Ticks);
                        basicTpgSpecialEventTimeItem.BoolValue = splcTpgValue.SpecialEvents[i].BoolValue;
                        basicTpgSpecialEventTimeItem.Float32Value = (float)splcTpgValue.SpecialEvents[i].DoubleValue;
                        basicTpgSpecialEventTimeItem.Int16Value = (short)splcTpgValue.SpecialEvents[i].Int64Value;
                        // Each event created here holds exactly one time item, taken from this
                        // server item.
                        basicTpgSpecialEvent.TpgItems = new BasicTpgSpecialEventItem[1];
                        basicTpgSpecialEvent.TpgItems[0] = basicTpgSpecialEventTimeItem;

                        basicTpgSpecialEvents.Add(basicTpgSpecialEvent);
                    }
                }
            }
            // Events are kept in the order they were created, with any collapsed ones updated in
            // place.
            basicTpgValue.SpecialEvents = basicTpgSpecialEvents.ToArray();
            //SPLC TpgItem -> BasicTpgSpecialEvent conversion - ENDS HERE

            return basicTpgValue;
        }

        /// <summary>
        /// Converts BasicTpgValue data type to the corresponding SplcTpgValue (special data type used by SPLC server)
        /// </summary>
        /// <param name="basicTpgValue"></param>
        /// <returns></returns>
        private SplcTpgValue ConvertBasicTpgToSplcTpg(BasicTpgValue basicTpgValue)
        {
            // This sorts the caller's array in place. The sort is not stable, so the order
            // of equal start times is not fixed.
            Array.Sort(basicTpgValue.WeekItems, (x, y) => x.StartTime.CompareTo(y.StartTime));

            var splcTpgValue = new SplcTpgValue();
            // After sorting, each week item ends where the next one starts, and the last one ends
            // at seven days. For example, starts at 0 h, 6 h and 22 h get ends of 6 h, 22 h and 7
            // d.
            splcTpgValue.Items = new SplcTpgItem[basicTpgValue.WeekItems.Length];
            for (int i = 0; i < basicTpgValue.WeekItems.Length; i++)
            {
                var splcTpgItem = new SplcTpgItem();
                splcTpgItem.Start = basicTpgValue.WeekItems[i].StartTime;
                splcTpgItem.End = (i == basicTpgValue.WeekItems.Length - 1) ?
                    new TimeSpan(7, 0, 0, 0) :
                    basicTpgValue.WeekItems[i + 1].StartTime;

                splcTpgItem.BoolValue = basicTpgValue.WeekItems[i].BoolValue;
                // Int16 and float values widen into Int64 and double without loss, the reverse of
                // the narrowing done when reading.
                splcTpgItem.Int64Value = basicTpgValue.WeekItems[i].Int16Value;
                splcTpgItem.DoubleValue = basicTpgValue.WeekItems[i].Float32Value;

                splcTpgValue.Items[i] = splcTpgItem;
            }
            // The current item is the earliest week item after sorting, or a blank item when there
            // are no week items.
            splcTpgValue.CurrentValues = splcTpgValue.Items.Length == 0 ? new SplcTpgItem() : splcTpgValue.Items[0];

            //BasicTpgSpecialEvent -> SPLC TpgItem conversion - STARTS HERE
            var splcTpgItems = new List<SplcTpgItem>();
            // Only FixedDay events are turned into items; events of any other kind produce no
            // special-event items.
            foreach (var basicTpgSpecialEvent in basicTpgValue.SpecialEvents)
            {
                //converting only individual (cannot be virtual) - BasicTpgTpgKind.SpecialEvent calendars
                // For virtual - BasicTpgTpgKind.Wheekly calendars, in SPLC server there is possible to configure TPG in the year/month/day, week, x-of-month...
                // Currently only x-of-month are supported by SPLC Driver. Maybe other configurations will be supported in the future...
                var basicSpecialEvent = basicTpgSpecialEvent;
                // A missing StartYear or StartMonth marks a repeating event, which is expanded
                // below; with both present it is a single dated event.
                if (basicSpecialEvent.Kind == BasicTpgSpecialEvent.SpecialEventKind.FixedDay)
                {
                    if (basicTpgSpecialEvent.StartYear.HasValue == false || basicTpgSpecialEvent.StartMonth.HasValue == false)
                    {
                        //x-of-month
                        var firstEventStart = FindFirstEventStart(basicTpgSpecialEvent.StartYear, basicTpgSpecialEvent.StartMonth,
                            basicTpgSpecialEvent.StartDay, basicTpgSpecialEvent.WeekMask, basicTpgSpecialEvent.DayMask, basicTpgSpecialEvent.Kind, true);

                        // FindFirstEventStart returns MinValue when no future start exists, and
                        // that fails this test, so such an event adds nothing.
                        if (firstEventStart >= DateTime.UtcNow)
                        {
                            //prepare 1 x-of-month event
                            int additionalYears = 1;
                            // Every occurrence adds one item per time item, with absolute start
                            // and end ticks stored as TimeSpans and the event's CalendarId.
                            var currentDatetime = firstEventStart;
                            do
                            {
                                foreach (var tpgItem in basicTpgSpecialEvent.TpgItems)
                                {
                                    var splcTpgItem = new SplcTpgItem();
                                    var startDatetime = currentDatetime.Add(tpgItem.StartTime);
                                    splcTpgItem.Start = TimeSpan.FromTicks(startDatetime.Ticks);
                                    var endDatetime = currentDatetime.Add(tpgItem.EndTime);
                                    splcTpgItem.End = TimeSpan.FromTicks(endDatetime.Ticks);
                                    splcTpgItem.BoolValue = tpgItem.BoolValue;
                                    splcTpgItem.Int64Value = tpgItem.Int16Value;
                                    splcTpgItem.DoubleValue = tpgItem.Float32Value;
                                    splcTpgItem.ID = basicTpgSpecialEvent.CalendarId;

                                    //WARNING - because of splcTpgItem duplicities (identical IDs, just different m_dtfrom, m_dtTill during conversions)
                                    // in Dri_splcServer::ToTpg and Dri_splcServer::ToCalend methods, the conversion BasicTpgSpecialEvent-s BasicTpgValue data into splcTpgItem
                                    // can create inconsitencies. So x-of-month generation for 1 level deph will be a big speed improvement (just can be added mutiple levels with several calls - over time -
                                    // each time generating semi-duplicate splcTpgItems instances - with only difference is in startDatetime and endDatetime).
                                    splcTpgItems.Add(splcTpgItem);
                                }

                                // With no month the event repeats monthly until the year passes
                                // StartYear, if one is set; with a month but no year it repeats
                                // yearly.
                                if (!basicTpgSpecialEvent.StartMonth.HasValue)
                                {
                                    // The counter counts months here and always adds to the first
                                    // start, so each month is clamped on its own. For example, a
                                    // start on the 31st lands on the 28th or 29th in February and
                                    // on the 31st again in March.
                                    currentDatetime = firstEventStart.AddMonths(additionalYears++);
                                    if (basicTpgSpecialEvent.StartYear.HasValue)
                                    {
                                        if (currentDatetime.Year > basicTpgSpecialEvent.StartYear.Value)
                                            break;
                                    }
                                }
                                else
                                {
                                    // Yearly steps also count from the first start, so a 29
                                    // February start falls on 28 February in other years.
                                    currentDatetime = firstEventStart.AddYears(additionalYears++);
                                }
                            }
                            while (currentDatetime <= DateTime.UtcNow.AddYears(m_YearsForwardForRepetitiousSpecialEventGeneration));
                        }
                    }
                    else
                    {  
                        //memorial
                        foreach (var tpgItem in basicTpgSpecialEvent.TpgItems)
                        {
                            var splcTpgItem = new SplcTpgItem();
                            // Year, month and day are used as given, so a day that does not exist
                            // in that month throws ArgumentOutOfRangeException. The time items'
                            // offsets are added to midnight of that day.
                            var startDatetime = new DateTime(basicTpgSpecialEvent.StartYear.Value, basicTpgSpecialEvent.StartMonth.Value, basicTpgSpecialEvent.StartDay);
                            startDatetime = startDatetime.Add(tpgItem.StartTime);
                            splcTpgItem.Start = TimeSpan.FromTicks(startDatetime.Ticks);
                            // Both end and start are offset from the same day's midnight, matching
                            // the relative times produced when reading.
                            var endDatetime = new DateTime(basicTpgSpecialEvent.StartYear.Value, basicTpgSpecialEvent.StartMonth.Value, basicTpgSpecialEvent.StartDay);
                            endDatetime = endDatetime.Add(tpgItem.EndTime);
                            splcTpgItem.End = TimeSpan.FromTicks(endDatetime.Ticks);
                            splcTpgItem.BoolValue = tpgItem.BoolValue;
                            splcTpgItem.Int64Value = tpgItem.Int16Value;
                            splcTpgItem.DoubleValue = tpgItem.Float32Value;
                            splcTpgItem.ID = basicTpgSpecialEvent.CalendarId;
                            splcTpgItems.Add(splcTpgItem);
                        }
                    }
                }
            }
            // Holds only the generated FixedDay items, in event order. WriteSetValues sends them
            // only to versioned servers.
            splcTpgValue.SpecialEvents = splcTpgItems.ToArray();
            //BasicTpgSpecialEvent -> SPLC TpgItem conversion - ENDS HERE

            return splcTpgValue;
        }

        /// <summary>
        /// Gets the first starting DateTime for the basicTpgSpecialEvent -> for x-of-month BasicTpgSpecialEvent.GetEventStart()
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <param name="weekMask"></param>
        /// <param name="dayMask"></param>
        /// <param name="eventKind"></param>
        /// <param name="greaterThanNowOnly"></param>
        /// <returns></returns>
        static DateTime FindFirstEventStart(int? year, int? month, int day, int weekMask, int dayMask, BasicTpgSpecialEvent.SpecialEventKind eventKind, Boolean greaterThanNowOnly)
        {
            // MinValue is the result for event kinds not handled below, and for repeats that run
            // past their year.
            DateTime ret = DateTime.MinValue;
            // A missing year or month is taken from the current UTC date, giving the starting
            // point for the forward search.
            int nYear = year != null ? year.Value : DateTime.UtcNow.Year;
            int nMonth = month != null ? month.Value : DateTime.UtcNow.Month;

            switch (eventKind)
            {
                case RALROVO.JalmeDor.RT2Com.Shared.BasicTpgSpecialEvent.SpecialEventKind.FixedDay: //Individual
                    // For example, day 31 in a 30-day month becomes the 30th.
                    ret = new DateTime(nYear, nMonth, GetDayOfMonthInCorrectRange(nYear, nMonth, day));
                    break;
                case RALROVO.JalmeDor.RT2Com.Shared.BasicTpgSpecialEvent.SpecialEventKind.DayAndWeekMask: //Virtual - DayOfWeek - WEEKMASK
                    // GetSetBitIndex is called with order 0, and its count starts at 1, so it
                    // returns 0 and the clamp turns this into day 1.
                    ret = new DateTime(nYear, nMonth, GetDayOfMonthInCorrectRange(nYear, nMonth, GetSetBitIndex(dayMask, 0)));
                    break;
            }

            // Moves forward until the date is not in the past. It is called here only with the
            // year or the month missing, so one of the two branches always advances it.
            while (ret < DateTime.UtcNow)
            {
                // Monthly stepping adds to ret each time, so a day clamped once stays at that
                // smaller day in later months.
                if (month == null)
                {
                    ret = ret.AddMonths(1);
                    if (year != null && ret.Year > year.Value)
                    {
                        ret = DateTime.MinValue;
                        break;
                    }
                }
                else if (year == null)
                    ret = ret.AddYears(1);
            }

            // Only a date cut off at the year limit can still be in the past here, and it is
            // replaced by MinValue.
            if (greaterThanNowOnly == true)
            {
                if (ret < DateTime.UtcNow)
                    ret = DateTime.MinValue; //Greater than now filter
            }

            // The kind is relabelled as UTC with the ticks unchanged, including for MinValue.
            return DateTime.SpecifyKind(ret, DateTimeKind.Utc);
        }

        static int GetDayOfMonthInCorrectRange(int year, int month, int day)
        {
            // Clamps the day into the range 1 to the last day of the month. For example, 31 in a
            // 28-day February gives 28, and 0 gives 1.
            return Math.Max(1, Math.Min(DateTime.DaysInMonth(year, month), day));
        }

        static int GetSetBitIndex(int n, int setBitOrder)
        {
            // 0 is returned when the mask has fewer set bits than requested, and also for order 0.
            int defaultIndex = 0; //You should not create value[0]!

            int cnt = 1;
            // Scans bits from least significant upward, counting set bits from 1. For n = 10
            // (binary 1010), order 1 returns 2 and order 2 returns 4.
            for (int i = 0; i < 32; i++)
            {
                // 1 is needed here to cut evrything but the last bit.
                if (((n >> i) & 1) == 1)
                {
                    // The match returns the 1-based bit position, so bit 0 maps to 1, which lines
                    // up with day-of-month numbering.
                    if (cnt == setBitOrder)
                    {
                        return i + 1;
                    }

                    cnt++;
                }
            }

            return defaultIndex;
        }

        /// <summary>
        /// Reads a LEB128 length prefixed UTF8 string
        /// </summary>
        /// <returns></returns>
        async Task<string> ReadString()
        {
            int length = 0;
            byte shift = 0;
            byte lengthPart;

            do
            {
                // Allows at most five length bytes, the same limit as the inline string decoding
                // in ReadDataResponse.
                if (shift > 28)
                    throw new ArgumentException("Bad telegram");
                await FillReaderStream(1);
                lengthPart = m_Reader.ReadByte();
                // Uses the same 7-bit groups as BinaryWriter.Write(string) in WriteTpgItem, so
                // strings written there read back here.
                length |= (lengthPart & 0x7F) << shift;
                shift += 7;
            } while ((lengthPart & 0x80) != 0);

            // A negative length can arise only when the fifth byte's bits reach bit 31; such
            // lengths are rejected.
            if (length < 0)
                throw new ArgumentException("Bad telegram");
            return Encoding.UTF8.GetString(await ReadByteBlock(length));
        }

        #region Data writing
        /// <summary>
        /// Writes one element value to the server.
        /// </summary>
        /// <param name="elementToWrite"></param>
        /// <returns></returns>
        async internal Task WriteSetValues(WriteQueueItem<SplcReadGroup, SplcReadElement, SplcWriteElement> elementToWrite)
        {
            // Each call sends exactly one telegram, for one element.
            ResetStream(m_WriterStream);
            // Header: Int32 2, Int32 0, Int32 1, then the element's 16-byte GUID and the timestamp
            // as UTC-clock ticks.
            m_Writer.Write((Int32)2);
            m_Writer.Write((Int32)0);
            m_Writer.Write(1);

            m_Writer.Write(elementToWrite.WriteElement.Addr.Id.ToByteArray(), 0, 16);
            m_Writer.Write(elementToWrite.UtcTimestamp.Ticks);

            // A fixed Int32 5 comes before the type code; the 5 written in the DateTime case below
            // is the type code itself.
            m_Writer.Write((Int32)5);


            // The type code is chosen from the value's runtime type: double 1, Bool 2, Int64 3,
            // String 4, DateTime 5, TPG 6.
            var valueType = GetVariableType(elementToWrite.Value);
            switch (valueType)
            {
                case VariableType.VT_Double:
                    m_Writer.Write((Int32)1);
                    m_Writer.Write((double)elementToWrite.Value);
                    break;
                case VariableType.VT_Int64:
                    m_Writer.Write((Int32)3);
                    // A TimeSpan is sent as its ticks; other integer types go through
                    // Convert.ToInt64, which throws OverflowException for a ulong above
                    // long.MaxValue.
                    if (elementToWrite.Value.GetType() == typeof(TimeSpan))
                       m_Writer.Write(((TimeSpan)elementToWrite.Value).Ticks);
                    else 
                       m_Writer.Write(Convert.ToInt64(elementToWrite.Value));
                    break;
                case VariableType.VT_Bool:
                    m_Writer.Write((Int32)2);
                    m_Writer.Write((bool)elementToWrite.Value);
                    break;
                case VariableType.VT_DateTime:
                    // Only the DateTime kind label is adjusted, never the clock value; see
                    // GetTransformedDateTime.
                    m_Writer.Write((Int32)5);
                    m_Writer.Write(GetTransformedDateTime(elementToWrite));
                    break;
                case VariableType.VT_String:
                    {
                         m_Writer.Write((Int32)4);

                        //write as LEB128 (http://en.wikipedia.org/wiki/LEB128)
                        byte[] utf8Bytes = Encoding.UTF8.GetBytes((string)elementToWrite.Value);
                        // The length counts UTF-8 bytes, not characters, matching how the reader
                        // decodes them.
                        int strLength = utf8Bytes.Length;
                        while (true)
                        {
                            // Writes 7 bits at a time, setting the high bit while bits remain. For
                            // example, 300 is written as 0xAC 0x02, and 0 as the single byte 0x00.
                            var tempByte = (byte)(strLength & 0x7f);
                            strLength >>= 7;
                            if (strLength == 0)
                            {
                                m_Writer.Write(tempByte);
                                break;
                            }
                            else
                                m_Writer.Write((byte)(tempByte | 0x80));
                        }
                        m_Writer.Write(utf8Bytes);
                    }
                    break;
                case VariableType.VT_TPG:
                    // TPG layout: type 6, an Int16 version of 2 only for versioned servers, then
                    // the current item, a count with the week items, and for versioned servers a
                    // count with the special events.
                    m_Writer.Write((Int32)6);
                    //Must be version 2
                    if (HasVersionedTpg())
                    {
                        m_Writer.Write((Int16)2);
                    }

                    // ConvertBasicTpgToSplcTpg sorts the caller's WeekItems in place before they
                    // are written.
                    BasicTpgValue basicTpg = (BasicTpgValue)elementToWrite.Value;

                    var tpgValue = ConvertBasicTpgToSplcTpg(basicTpg);

                    //Current value
                    //Hack - when not HasVersionedTpg -> The driver uses this item -> not THE actual "new" current value
                    WriteTpgItem(tpgValue.CurrentValues);

                    // The count is written before the items, so a reader can size its list before
                    // parsing them.
                    m_Writer.Write((Int32)tpgValue.Items.Length);
                    for (int i = 0; i < tpgValue.Items.Length; i++)
                        WriteTpgItem(tpgValue.Items[i]);

                    if (HasVersionedTpg())
                    {
                        //Hack - when not HasVersionedTpg -> m_splcTpgValue doesn't even contain SpecialEvents
                        m_Writer.Write((Int32)tpgValue.SpecialEvents.Length);
                        // Special events are sent only to versioned servers, which matches ReadTpg
                        // reading them only when a version field is present.
                        for (int i = 0; i < tpgValue.SpecialEvents.Length; i++)
                            WriteTpgItem(tpgValue.SpecialEvents[i]);
                    }

                    break;
                default:
                    throw new ArgumentException("SPLC set values. Unsupported type.");
            }

            // The whole telegram goes out in one write, taking bytes from offset 0 up to the
            // writer Position.
            await m_Channel.WriteAsync(m_WriterStream.GetBuffer(), 0, (int)m_WriterStream.Position);
        }

        /// <summary>
        /// Writes an item in the layout ReadSplcTpgItem expects: start and end ticks, bool, double,
        /// Int64, a string-present flag, the optional string and the ID. It is called only from
        /// WriteSetValues, which has already reset the writer.
        /// </summary>
        internal void WriteTpgItem(SplcTpgItem valueItem)
        {
            //start as 64b
            m_Writer.Write(valueItem.Start.Ticks);
            //end as 64b (Same)
            m_Writer.Write(valueItem.End.Ticks);
            //Value
            //bool
            m_Writer.Write(valueItem.BoolValue);
            //double
            m_Writer.Write(valueItem.DoubleValue);
            //int64
            m_Writer.Write(valueItem.Int64Value);

            //Write here if null and if yes then write
            m_Writer.Write(valueItem.StringValue != null);
            // A null string writes only the false flag; an empty string writes true followed by a
            // zero length byte, so the two read back differently.
            if (valueItem.StringValue != null)
                m_Writer.Write(valueItem.StringValue);

            //Id
            m_Writer.Write(valueItem.ID);
        }
        #endregion

        /// <summary>
        /// Decides the TPG format used by ReadTpg and WriteSetValues from the stored server
        /// version.
        /// </summary>
        private bool HasVersionedTpg()
        {
            if (m_RTversion[0] > 1 || (m_RTversion[0] == 1 && m_RTversion[1] >= 6 && m_RTversion[2] >= 0 && m_RTversion[3] >= 0))
                return true;

            return false;
        }

        private long GetTransformedDateTime(WriteQueueItem<SplcReadGroup, SplcReadElement, SplcWriteElement> elementToWrite)
        {
            var dateTime = (DateTime)elementToWrite.Value;
            // A Local or Unspecified value is relabelled as UTC, not converted, so a local 10:00
            // is sent as 10:00.
            if (dateTime.Kind != DateTimeKind.Utc)
            {
                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            // Only the ticks are sent, so the kind affects nothing on the wire; it is set here
            // only for consistency.
            return dateTime.Ticks;
        }

        /// <summary>
        /// Service method
        /// </summary>
        /// <returns></returns>
        VariableType GetVariableType(object value)
        {
            // Matching is by exact runtime type, so a null value throws NullReferenceException and
            // types such as float, short or decimal reach the exception at the end.
            var valueType = value.GetType();

            if (valueType == typeof(double))
                return VariableType.VT_Double;
            // All four integer types map to Int64; WriteSetValues converts them with
            // Convert.ToInt64.
            if (valueType == typeof(uint) || valueType == typeof(int)
                || valueType == typeof(ulong) || valueType == typeof(long))
                return VariableType.VT_Int64;
            if (valueType == typeof(DateTime))
                return VariableType.VT_DateTime;
            if (valueType == typeof(bool))
                return VariableType.VT_Bool;
            if (valueType == typeof(BasicTpgValue))
                return VariableType.VT_TPG;
            if (valueType == typeof(string))
                return VariableType.VT_String;
            // TimeSpan also maps to Int64 and is sent as its ticks.
            if (valueType == typeof(System.TimeSpan))
                return VariableType.VT_Int64;

            // An unsupported type fails before anything for this element is sent.
            throw new ArgumentException("SPLC Parser: unsupported value type: " + valueType);
        }

        #region Dispose
        public void Dispose()
        {
            // Both were created with leaveOpen false, so closing them also closes the reader and
            // writer streams; the channel is left as it is.
            m_Reader.Close();
            m_Writer.Close();
        }
        #endregion
    }
}
