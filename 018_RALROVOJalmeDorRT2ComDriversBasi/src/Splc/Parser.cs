/*
 * Runs a binary request and response protocol over an asynchronous channel. It logs in, sends
 * prebuilt read requests and decodes the value telegrams they return, and encodes single-value
 * writes. Along the way it converts time-program (TPG) values between the shared Basic form and
 * the form sent on the wire. Outgoing telegrams are built in one reusable writer stream and sent
 * with a single WriteAsync. Incoming bytes are pulled on demand into one reusable reader stream by
 * FillReaderStream, so each decoding step first makes sure enough bytes are buffered. Login must
 * run first, because the four-part version it stores decides whether TPG values carry a version
 * and special events.
 */
using RALROVO.Core.IO;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Runtime.CompilerServices;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative;
using RALROVO.Core.Platforms;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc {
    /// <summary>
    /// Holds one reader stream and one writer stream that every call reuses, so calls on one
    /// instance must not overlap; an await in one call would interleave with another call's use of
    /// the same buffers.
    /// </summary>
    class Parser : IDisposable
    {
        /// <summary>
        /// Closing the reader and writer also closes their streams, because both were created with
        /// leaveOpen false; the channel is not closed here.
        /// </summary>
        public void Dispose( )
        {
            m_Reader.Close( );
            m_Writer.Close( );   
        }

        /// <summary>
        /// The starting capacities are 1024 bytes for incoming data and 256 for outgoing;
        /// FillReaderStream grows the reader stream when a response needs more.
        /// </summary>
        internal Parser(IAsyncCommunicationChannel channel)
        {
            m_ReaderStream = new UnsafeMemoryStream(1024);
            m_Reader = new BinaryReader(m_ReaderStream, Encoding.UTF8, false);

            m_WriterStream = new UnsafeMemoryStream(256);
            m_Writer = new BinaryWriter(m_WriterStream, Encoding.UTF8, false);

            m_Channel = channel;
        }

        /// <summary>
        /// Empties a stream so the next telegram is built or received from the start of its buffer.
        /// </summary>
        private static void ResetStream(UnsafeMemoryStream stream)
        {
            stream.SetLength(0);
        }

        /// <summary>
        /// Sends the int command 12 followed by name and password, each as BinaryWriter's 7-bit
        /// length-prefixed UTF-8 string, then waits for a fixed 21-byte reply: 4 skipped bytes, a
        /// 1-byte success flag and four Int32 version parts (4 + 1 + 16).
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Login(string name, string password)
        {
            ResetStream(m_WriterStream);
            m_Writer.Write(12);
            m_Writer.Write(name);
            m_Writer.Write(password);
            

            // Only the bytes written so far are sent: the writer position marks the end of the
            // telegram inside the larger buffer.
            await m_Channel.WriteAsync(m_WriterStream.GetBuffer(), 0, (int)m_WriterStream.Position);

            ResetStream(m_ReaderStream);
            await FillReaderStream(21);
            // The leading Int32 of the reply is skipped unread.
            m_ReaderStream.Position += sizeof(int);
            bool result = m_Reader.ReadBoolean();
            // These four parts are what HasVersionedTpg compares, so TPG encoding and decoding
            // depend on this call having completed.
            m_RTversion[0] = m_Reader.ReadInt32();
            m_RTversion[1] = m_Reader.ReadInt32();
            m_RTversion[2] = m_Reader.ReadInt32();
            m_RTversion[3] = m_Reader.ReadInt32();
            return result;
        }

        /// <summary>
        /// Builds the read request that ReadDataResponse sends unchanged: the Int32 command 1, the
        /// Int32 GUID count, then 16 bytes per GUID, so two GUIDs give 4 + 4 + 32 = 40 bytes; an
        /// empty list gives just the 8-byte header.
        /// </summary>
        public static byte[] CreateRequestDataRequest_CalledJustOnceDuringInitialization_AllocatesMemory(IList<Guid> guids)
        {
            if (guids == null)
                throw new ArgumentNullException(nameof(guids));

            // The BinaryWriter leaves the MemoryStream open, so ToArray can still read the stream
            // inside the outer using.
            using (var memoryStream = new MemoryStream(256))
            using (var bw = new BinaryWriter(memoryStream, Encoding.UTF8, true))
            {
                bw.Write(1);
                bw.Write(guids.Count);

                for (int i = 0; i < guids.Count; i++)
                {
                    bw.Write(guids[i].ToByteArray());
                }
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Makes sure at least ensureByteCount unread bytes lie between Position and Length. It
        /// appends channel data after Length and may read more than asked, up to the current
        /// capacity; the surplus stays buffered for later reads. A read returning 0 or less means
        /// the channel ended and raises EndOfStreamException.
        /// </summary>
        private async System.Threading.Tasks.Task FillReaderStream(int ensureByteCount)
        {
            var availableBytes = (int)(m_ReaderStream.Length - m_ReaderStream.Position);
            if(availableBytes < ensureByteCount)
            {
                var bytesNeeded = ensureByteCount - availableBytes;
                // Grows the buffer to the larger of the exact need and double the capacity; for
                // example, capacity 1024, length 1020 and 10 bytes needed give max(1030, 2048) =
                // 2048.
                if ((int)(m_ReaderStream.Capacity - m_ReaderStream.Length) < bytesNeeded)
                {
                    m_ReaderStream.Capacity = Math.Max(m_ReaderStream.Length + bytesNeeded, 2 * m_ReaderStream.Capacity);
                }

                var totalCount = 0;
                var writePosition = (int)m_ReaderStream.Length;
                var capacity = (int)m_ReaderStream.Capacity;
                while (totalCount < bytesNeeded)
                {
                    // The buffer is fetched again on each pass rather than held across the
                    // capacity change above.
                    var buffer = m_ReaderStream.GetBuffer();
                    var read = await m_Channel.ReadAsync( buffer, writePosition, capacity - writePosition);
                    if (read <= 0)
                        throw new EndOfStreamException();
                    writePosition +=  read;
                    totalCount += read;
                }
                // Only now does Length cover the newly received bytes, so reads before this point
                // would not see them.
                m_ReaderStream.SetLength(writePosition);
            }
        }

        /// <summary>
        /// Buffers byteCount unread bytes in steps: each step asks only for what fits in the
        /// existing spare capacity, or one more byte when there is none, so the buffer is grown by
        /// FillReaderStream's doubling rule rather than sized to byteCount at once.
        /// </summary>
        private async System.Threading.Tasks.Task FillReaderStreamGradually(int byteCount)
        {
            if (byteCount < 0)
                throw new ArgumentException("Bad telegram");

            var availableBytes = (int)(m_ReaderStream.Length - m_ReaderStream.Position);
            while (availableBytes < byteCount)
            {
                var spareBytes = (int)(m_ReaderStream.Capacity - m_ReaderStream.Length);
                // With 0 available, 100 spare and byteCount 300, the first step requests 100 bytes
                // without growing; the next step finds no spare capacity, requests 101, which
                // doubles the buffer, and so on until 300 are buffered.
                await FillReaderStream(Math.Min(byteCount, availableBytes + Math.Max(spareBytes, 1)));
                availableBytes = (int)(m_ReaderStream.Length - m_ReaderStream.Position);
            }
        }

        /// <summary>
        /// Sends a request made by
        /// CreateRequestDataRequest_CalledJustOnceDuringInitialization_AllocatesMemory and decodes
        /// the reply: a 12-byte header, then per variable a 16-byte GUID, Int64 timestamp ticks,
        /// Int32 quality, Int32 type and a type-dependent value. Each decoded value is stored in
        /// every read element mapped to that GUID. GUIDs absent from the group are still parsed, to
        /// keep the stream aligned, and then dropped.
        /// </summary>
        internal async System.Threading.Tasks.Task ReadDataResponse(byte[] precalculatedRequest, SplcValueReadGroup readGroup, bool usePlcValueAttribs)
        {
            var currValue = new VariableValue();

            await m_Channel.WriteAsync(precalculatedRequest, 0, precalculatedRequest.Length);

            ResetStream(m_ReaderStream);
            await FillReaderStream(12);


            var bufferToRead = m_ReaderStream.GetBuffer();
            // The header is read straight from the buffer at fixed offsets, which works because
            // the stream was just reset and filled from offset 0; bytes 4 to 7 are not used.
            var readCmd = GenericBitConverter.ReadInt32(Endianness.LittleEndian, bufferToRead, 0);
            if (readCmd != 6001)
                throw new ArgumentException("Bad telegram");

            var varCount = GenericBitConverter.ReadInt32(Endianness.LittleEndian, bufferToRead, 8);
            m_ReaderStream.Position = 12;

            while (varCount-- > 0)
            {
                // The fixed per-variable part is 16 + 8 + 4 + 4 = 32 bytes.
                await FillReaderStream(16 + sizeof(long) + 2 * (sizeof(int)));
                // Fetched again because the fill may have grown the stream's capacity.
                bufferToRead = m_ReaderStream.GetBuffer();

                m_ReaderStream.Read(m_GuidTmpHolder, 0, 16);

                var varGuid = new Guid(m_GuidTmpHolder);

                var bufferOffset = (int)m_ReaderStream.Position;
                // Uses the timestamp from the telegram as UTC ticks, or else the local receive
                // time; the 8 bytes are skipped either way.
                if (usePlcValueAttribs)
                {
                    currValue.Timestamp = new DateTime(GenericBitConverter.ReadInt64(Endianness.LittleEndian, bufferToRead, bufferOffset), DateTimeKind.Utc);
                }
                else
                {
                    currValue.Timestamp = DateTime.UtcNow;
                }
                bufferOffset += sizeof(long);

                currValue.Quality = (ValueQuality)GenericBitConverter.ReadInt32(Endianness.LittleEndian, bufferToRead, bufferOffset);
                bufferOffset += sizeof(int);

                currValue.VarType = (VariableType)GenericBitConverter.ReadInt32(Endianness.LittleEndian, bufferToRead, bufferOffset);
                bufferOffset += sizeof(int);
                // Moves the stream past the fixed fields read by offset, so the BinaryReader calls
                // below start at the value.
                m_ReaderStream.Position = bufferOffset;

                switch (currValue.VarType)
                {
                    case VariableType.VT_Bool:
                        await FillReaderStream(1);
                        currValue.Value = m_Reader.ReadBoolean();
                        break;
                    case VariableType.VT_Double:
                        await FillReaderStream(sizeof(double));
                        currValue.Value = m_Reader.ReadDouble();
                        break;
                    case VariableType.VT_Int64:
                        await FillReaderStream(sizeof(long));
                        currValue.Value = m_Reader.ReadInt64();
                        break;
                    case VariableType.VT_DateTime:
                        await FillReaderStream(sizeof(long));
                        // The ticks are taken as they are, and the resulting DateTime has an
                        // unspecified kind.
                        currValue.Value = new DateTime(m_Reader.ReadInt64());
                        break;
                    case VariableType.VT_TPG:
                        var splcTpgValue = await ReadTpg();

                        currValue.Value = ConvertSplcTpgToBasicTpg(splcTpgValue);
                        
                        break;
                    case VariableType.VT_String:
                        int length = 0;
                        var lengthByteCount = 0;
                        int lengthByte = 0;
                        int shift = 0;
                        // Decodes the 7-bit variable-length string length, low groups first, where
                        // a set high bit means another byte follows; bytes 0xAC 0x02 give 0x2C +
                        // (0x02 << 7) = 44 + 256 = 300.
                        do
                        {
                            await FillReaderStream(1);
                            lengthByte = m_Reader.ReadByte();
                            length |= ((lengthByte & 0x7F) << shift);
                            lengthByteCount++;
                            shift += 7;
                        } while ((lengthByte & 0x80) == 0x80);

                        await FillReaderStreamGradually(length);
                        currValue.Value = Encoding.UTF8.GetString(m_Reader.ReadBytes(length));
                        break;
                    default:
                        throw new ArgumentException("Invalid value type: " + currValue.VarType);
                }
                SplcReadElement[] groupElements;
                // Every element sharing this GUID receives the same value object.
                if (readGroup.m_GuidToReadElementMapping.TryGetValue(varGuid, out groupElements))
                {
                    for (int i = 0; i < groupElements.Length; i++)
                    {
                        groupElements[i].m_ValueFromDriver = currValue;
                    }
                }

                // Starts a new value for the next variable, so the next round of assignments does
                // not land on the value just handed to the elements.
                currValue = new VariableValue();
            }
        }

        /// <summary>
        /// Reads a TPG value in this order: an Int16 version, present only when the peer is at
        /// least at version 1.6; the current item; an Int32 count and that many week items; and,
        /// when the version is above 0, an Int32 count and that many special-event items. A
        /// negative count is rejected as a bad telegram.
        /// </summary>
        private async System.Threading.Tasks.Task<SplcTpgValue> ReadTpg()
        {
            short tpgVersion = 0;

            if (HasVersionedTpg())
            {
                await FillReaderStream(sizeof(short));
                tpgVersion = m_Reader.ReadInt16();
            }

            SplcTpgItem valueItem = await ReadSplcTpgItem();

            SplcTpgValue retVal = new SplcTpgValue();
            retVal.CurrentValues = valueItem;

            await FillReaderStream(sizeof(int));
            var count = m_Reader.ReadInt32();
            if (count < 0)
                throw new ArgumentException("Bad telegram");
            List<SplcTpgItem> items = new List<SplcTpgItem>();
            for (int i = 0; i < count; i++)
            {
                valueItem = await ReadSplcTpgItem();
                items.Add(valueItem);
            }
            retVal.Items = items.ToArray();

            if (tpgVersion > 0)
            {
                await FillReaderStream(sizeof(int));
                count = m_Reader.ReadInt32();
                if (count < 0)
                    throw new ArgumentException("Bad telegram");
                List<SplcTpgItem> specialItems = new List<SplcTpgItem>();
                for (int i = 0; i < count; i++)
                {
                    valueItem = await ReadSplcTpgItem();
                    specialItems.Add(valueItem);
                }
                retVal.SpecialEvents = specialItems.ToArray();
            }
            else
            {
                // Without special events an empty array is stored, so ConvertSplcTpgToBasicTpg can
                // always read SpecialEvents.Length.
                retVal.SpecialEvents = new SplcTpgItem[0];
            }
            return retVal;
        }

        /// <summary>
        /// Reads one TPG item: a fixed 34-byte block (Int64 start ticks, Int64 end ticks, bool,
        /// double, Int64, string-present flag), then an optional length-prefixed string, then an
        /// Int32 ID. This mirrors WriteTpgItem.
        /// </summary>
        private async System.Threading.Tasks.Task<SplcTpgItem> ReadSplcTpgItem()
        {
            await FillReaderStream( sizeof(long) +
                                    sizeof(long) +
                                    sizeof(byte) +
                                    sizeof(double) +
                                    sizeof(long) +
                                    sizeof(byte) );

            SplcTpgItem result = new SplcTpgItem();
            result.Start = new TimeSpan(m_Reader.ReadInt64());
            result.End = new TimeSpan(m_Reader.ReadInt64());
            result.BoolValue = m_Reader.ReadBoolean();
            result.DoubleValue = m_Reader.ReadDouble();
            result.Int64Value = m_Reader.ReadInt64();
            if (m_Reader.ReadBoolean())
            {
                var retString = await ReadString();
                result.StringValue = retString;
            }
            else
            {
                result.StringValue = null;
            }
            // The ID follows the variable-length string, so it can only be buffered after the
            // string has been read.
            await FillReaderStream(sizeof(int));
            result.ID = m_Reader.ReadInt32();
            return result;
        }

        /// <summary>
        /// Copies week items and the current value into the Basic form, narrowing double to float
        /// and Int64 to short. Each special item becomes a one-day event carrying one time slice.
        /// </summary>
        private RALROVO.JalmeDor.RT2Com.Shared.BasicTpgValue ConvertSplcTpgToBasicTpg( SplcTpgValue splcTpgValue)
        {
            RALROVO.JalmeDor.RT2Com.Shared.BasicTpgValue retVal = new BasicTpgValue();
            retVal.WeekItems = new BasicTpgValueItem[splcTpgValue.Items.Length];
            for(int i =0; i< splcTpgValue.Items.Length; i++)
            {
                BasicTpgValueItem item = new BasicTpgValueItem();
                item.StartTime = splcTpgValue.Items[i].Start;
                item.BoolValue = splcTpgValue.Items[i].BoolValue;
                item.Float32Value = (float)splcTpgValue.Items[i].DoubleValue;
                item.Int16Value = (short)splcTpgValue.Items[i].Int64Value;
                retVal.WeekItems[i] = item;
            }
            retVal.CurrentValue = new BasicTpgValueItem
            {
                BoolValue = splcTpgValue.CurrentValues.BoolValue,
                Float32Value = (float)splcTpgValue.CurrentValues.DoubleValue,
                Int16Value = (short)splcTpgValue.CurrentValues.Int64Value,
                StartTime = splcTpgValue.CurrentValues.Start
            };

            // yearSet tracks special items per calendar ID. It holds false once an event has been
            // added for the ID, and true once that event's StartYear has been cleared; after that,
            // further items with the same ID produce nothing.
            List<BasicTpgSpecialEvent> specialEvents = new List<BasicTpgSpecialEvent>();
            if (splcTpgValue.SpecialEvents.Length > 0)
            {
                Dictionary<int, bool> yearSet = new Dictionary<int, bool>();
                for (int i = 0; i < splcTpgValue.SpecialEvents.Length; i++)
                {
                    bool yearPresent = false;
                    // A repeat ID is merged only when it falls in another year but the same month
                    // as the first event added for that ID. For example, two items with ID 7 in
                    // consecutive years, both in month 3, leave one event whose StartYear is null.
                    // A repeat ID in the same year or in another month is added as a separate
                    // event.
                    if (yearSet.TryGetValue(splcTpgValue.SpecialEvents[i].ID, out yearPresent) && (false == yearPresent))
                    {
                        try
                        {
                            int index = specialEvents.FindIndex(n => n.CalendarId == splcTpgValue.SpecialEvents[i].ID);
                            if (index >= 0)
                            {
                                var start = new System.DateTime(splcTpgValue.SpecialEvents[i].Start.Ticks, DateTimeKind.Utc);

                                if (specialEvents[index].StartYear != start.Year)
                                {
                                    if (specialEvents[index].StartMonth == start.Month)
                                    {
                                        var existingEvent = specialEvents[index];
                                        existingEvent.StartYear = null;
                                        specialEvents[index] = existingEvent;
                                        yearSet[splcTpgValue.SpecialEvents[i].ID] = yearPresent = true;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The item becomes a new event when its ID has not been merged above.
                    if (false == yearPresent)
                    {
                        var specialEvent = new BasicTpgSpecialEvent();
                        var start = new System.DateTime(splcTpgValue.SpecialEvents[i].Start.Ticks, DateTimeKind.Utc);
                        var end = new System.DateTime(splcTpgValue.SpecialEvents[i].End.Ticks, DateTimeKind.Utc);
                        specialEvent.StartYear = start.Year;
                        specialEvent.StartMonth = start.Month;
                        specialEvent.StartDay = start.Day;

                        specialEvent.EndYear = end.Year;
                        specialEvent.EndMonth = end.Month;
                        specialEvent.EndDay = end.Day;

                        specialEvent.WeekMask = 0;
                        specialEvent.DayMask = 0;

                        specialEvent.CalendarId = splcTpgValue.SpecialEvents[i].ID;
                        if (!yearSet.ContainsKey(splcTpgValue.SpecialEvents[i].ID))
                        {
                            yearSet.Add(splcTpgValue.SpecialEvents[i].ID, false);
                        }

                        BasicTpgSpecialEventItem tpgItem = new BasicTpgSpecialEventItem();
                        // Slice times are measured from midnight of the start day, so a start at
                        // 08:00 and an end at 17:00 on the same day give 8 h and 17 h; an end on a
                        // later day gives more than 24 h.
                        tpgItem.StartTime = TimeSpan.FromTicks(start.Ticks - new System.DateTime(start.Year, start.Month, start.Day, 0, 0, 0, DateTimeKind.Utc).Ticks);
                        tpgItem.EndTime = TimeSpan.FromTicks(end.Ticks - new System.DateTime(start.Year, start.Month, start.Day, 0, 0, 0, DateTimeKind.Utc).Ticks);
                        tpgItem.BoolValue = splcTpgValue.SpecialEvents[i].BoolValue;
                        tpgItem.Float32Value = (float)splcTpgValue.SpecialEvents[i].DoubleValue;
                        tpgItem.Int16Value = (short)splcTpgValue.SpecialEvents[i].Int64Value;

                        specialEvent.TpgItems = new BasicTpgSpecialEventItem[1];
                        specialEvent.TpgItems[0] = tpgItem;
                        specialEvents.Add(specialEvent);
                    }
                }
            }
            retVal.SpecialEvents = specialEvents.ToArray();
            return retVal;
        }

        /// <summary>
        /// Builds the wire form of a Basic TPG value. Week items become consecutive slices, each
        /// ending where the next one starts. Special events of kind OneTime become absolute-time
        /// items, and repeating ones are expanded into separate occurrences. Special events of
        /// other kinds are not sent.
        /// </summary>
        private SplcTpgValue ConvertBasicTpgToSplcTpg( RALROVO.JalmeDor.RT2Com.Shared.BasicTpgValue basicTpgValue)
        {
            // sort week items
            Array.Sort(basicTpgValue.WeekItems, (x, y) => x.StartTime.CompareTo(y.StartTime));
            // The sort works on the caller's WeekItems array itself, so the caller sees the items
            // in start-time order afterwards.
            SplcTpgValue result = new SplcTpgValue();
            result.Items = new SplcTpgItem[basicTpgValue.WeekItems.Length];

            for (int i = 0; i < basicTpgValue.WeekItems.Length; i++)
            {
                SplcTpgItem item = new SplcTpgItem();
                item.Start = basicTpgValue.WeekItems[i].StartTime;
                // The last slice always ends at 7 days; starts of 6 h and 18 h give the slices 6
                // h–18 h and 18 h–7 d.
                item.End = i == basicTpgValue.WeekItems.Length - 1 ? new TimeSpan(7, 0, 0, 0) : basicTpgValue.WeekItems[i+1].StartTime;
                item.BoolValue = basicTpgValue.WeekItems[i].BoolValue;
                item.Int64Value = basicTpgValue.WeekItems[i].Int16Value;
                item.DoubleValue = basicTpgValue.WeekItems[i].Float32Value;
                result.Items[i] = item;
            }

            // The first sorted week item is sent as the current value, or an empty item when there
            // are no week items.
            result.CurrentValues = result.Items.Length == 0 ? new SplcTpgItem() : result.Items[0];

            List<SplcTpgItem> specialItemsList = new List<SplcTpgItem>();
            foreach (var specialEvent in basicTpgValue.SpecialEvents)
            {
                if (specialEvent.Kind == BasicTpgSpecialEvent.SpecialEventKind.OneTime)
                {
                    // With both year and month known, each slice is placed once at that date plus
                    // its start and end times; the DateTime is built without a kind and only its
                    // ticks are sent.
                    if (specialEvent.StartYear.HasValue && specialEvent.StartMonth.HasValue)
                    {
                        foreach (var specialAct in specialEvent.TpgItems)
                        {
                            var tpgItem = new SplcTpgItem();
                            tpgItem.Start = TimeSpan.FromTicks(new DateTime(specialEvent.StartYear.Value, specialEvent.StartMonth.Value, specialEvent.StartDay).Add(specialAct.StartTime).Ticks);
                            tpgItem.End = TimeSpan.FromTicks(new DateTime(specialEvent.StartYear.Value, specialEvent.StartMonth.Value, specialEvent.StartDay).Add(specialAct.EndTime).Ticks);
                            tpgItem.BoolValue = specialAct.BoolValue;
                            tpgItem.Int64Value = specialAct.Int16Value;
                            tpgItem.DoubleValue = specialAct.Float32Value;
                            tpgItem.ID = specialEvent.CalendarId;
                            specialItemsList.Add(tpgItem);
                        }
                    }
                    else
                    {
                        // When year or month is missing, the event repeats. The first occurrence
                        // is searched for, and occurrences are generated only if that start is not
                        // in the past; a MinValue result, meaning none was found, produces
                        // nothing.
                        var eventStart = FindFirstEventStart(specialEvent.StartYear, specialEvent.StartMonth, specialEvent.StartDay, specialEvent.WeekMask, specialEvent.DayMask, specialEvent.Kind, true);
                        if (eventStart >= DateTime.UtcNow)
                        {
                            int yearsToAdd = 1;
                            DateTime start = eventStart;

                            // Repeats monthly when the month is missing and yearly otherwise,
                            // always adding the step count (yearsToAdd) to the first start. As a
                            // result, a day clamped in a short month is not carried into later
                            // months. Generation stops after the first start later than five years
                            // from now, or once a monthly series leaves its fixed year.
                            do
                            {
                                foreach (var specialAct in specialEvent.TpgItems)
                                {
                                    var tpgItem = new SplcTpgItem();
                                    tpgItem.Start = TimeSpan.FromTicks(eventStart.Add(specialAct.StartTime).Ticks);
                                    tpgItem.End = TimeSpan.FromTicks(eventStart.Add(specialAct.EndTime).Ticks);
                                    tpgItem.BoolValue = specialAct.BoolValue;
                                    tpgItem.Int64Value = specialAct.Int16Value;
                                    tpgItem.DoubleValue = specialAct.Float32Value;
                                    tpgItem.ID = specialEvent.CalendarId;
                                    specialItemsList.Add(tpgItem);
                                }

                                if (!specialEvent.StartMonth.HasValue)
                                {
                                    eventStart = start.AddMonths(yearsToAdd++);
                                    if (specialEvent.StartYear.HasValue && eventStart.Year > specialEvent.StartYear.Value)
                                        break;
                                }
                                else
                                {
                                    eventStart = start.AddYears(yearsToAdd++);
                                }
                            } while (eventStart <= DateTime.UtcNow.AddYears(m_YearsForwardForRepetitiousSpecialEventGeneration));
                        }
                    }
                }
            }
            result.SpecialEvents = specialItemsList.ToArray();
            return result;
        }

        /// <summary>
        /// Finds the first date, not before now, matching the event fields; a missing year or month
        /// is taken from the current UTC date. OneTime uses the day directly and DailyRepeatable
        /// takes the day from dayMask; other kinds start from MinValue. Monthly stepping applies
        /// when the month is missing and yearly stepping when only the year is missing, so callers
        /// leave at least one of them null. The result is marked UTC.
        /// </summary>
        static DateTime FindFirstEventStart(int? year, int? month, int day, int weekMask, int dayMask, BasicTpgSpecialEvent.SpecialEventKind eventKind, bool greaterThanNowOnly)
        {
            DateTime result = DateTime.MinValue;
            int yearInternal = year.HasValue ? year.Value : DateTime.UtcNow.Year;
            int monthInternal = month.HasValue ? month.Value : DateTime.UtcNow.Month;

            switch(eventKind)
            {
                case BasicTpgSpecialEvent.SpecialEventKind.OneTime:
                    result = new DateTime(yearInternal, monthInternal, GetDayOfMonthInCorrectRange(yearInternal, monthInternal, day));
                    break;
                
                case BasicTpgSpecialEvent.SpecialEventKind.DailyRepeatable:
                    result = new DateTime(yearInternal, monthInternal, GetDayOfMonthInCorrectRange(yearInternal, monthInternal, GetSetBitIndex(dayMask, 0)));
                    break;
            }

            // move Until I am not before Now
            while(result < DateTime.UtcNow )
            {
                if (!month.HasValue)
                {
                    result = result.AddMonths(1);
                    if (year.HasValue && result.Year > year.Value)
                    {
                        // A monthly search that runs past its fixed year finds no occurrence and
                        // returns MinValue.
                        result = DateTime.MinValue;
                        break;
                    }
                    continue;
                }
                if (!year.HasValue)
                    result = result.AddYears(1);
            }

            // With greaterThanNowOnly, any date still in the past is replaced by MinValue.
            if (greaterThanNowOnly && result < DateTime.UtcNow)
                result = DateTime.MinValue;

            return DateTime.SpecifyKind(result, DateTimeKind.Utc);
        }

        /// <summary>
        /// Clamps a day into the month: day 31 in a 30-day month becomes 30, and day 0 or a
        /// negative day becomes 1.
        /// </summary>
        static int GetDayOfMonthInCorrectRange(int year, int month, int day)
        {
            return Math.Max(1, Math.Min(DateTime.DaysInMonth(year, month), day));
        }

        /// <summary>
        /// Returns the 1-based bit position of the setBitOrder-th set bit of n, counting set bits
        /// from 1, or 0 when there is none. For n = 0b1010 and order 2, the set bits are at 1 and
        /// 3, so the result is 4.
        /// </summary>
        static int GetSetBitIndex(int n, int setBitOrder)
        {
            int retVal = 0;
            int count = 1;
            for (int i = 0; i < 32; i++)
            {
                if (((n >> i) & 1) == 1)
                {
                    if (count == setBitOrder)
                    {
                        return i + 1;
                    }
                    count++;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads a string in the same 7-bit length-prefixed UTF-8 format that
        /// BinaryWriter.Write(string) produces, but fills the buffer asynchronously before each
        /// part.
        /// </summary>
        private async System.Threading.Tasks.Task<string> ReadString()
        {
            int result = 0;
            byte shift = 0;
            byte b;
            do
            {
                await FillReaderStream(1);
                b = m_Reader.ReadByte();
                result |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);

            await FillReaderStreamGradually(result);
            return Encoding.UTF8.GetString(m_Reader.ReadBytes(result));
        }

        /// <summary>
        /// Builds and sends one write telegram: the Int32 values 2, 0 and 1, the 16-byte GUID,
        /// Int64 UTC timestamp ticks, the Int32 5, then an Int32 type code and the value. The type
        /// codes are 1 double, 3 Int64, 2 bool, 5 DateTime ticks, 4 string and 6 TPG.
        /// </summary>
        internal async System.Threading.Tasks.Task WriteSetValues(WriteQueueItem<SplcReadGroup, SplcReadElement, SplcWriteElement> elementToWrite)
        {
            ResetStream(m_WriterStream);
            m_Writer.Write(2);
            m_Writer.Write(0);
            m_Writer.Write(1);

            m_Writer.Write(elementToWrite.WriteElement.Addr.Id.ToByteArray(),0, 16);
            m_Writer.Write(elementToWrite.UtcTimestamp.Ticks);
            m_Writer.Write(5);

            VariableType vartype = GetVariableType(elementToWrite.Value);

            switch (vartype)
            {
                case VariableType.VT_Double:
                    m_Writer.Write(1);
                    m_Writer.Write((double)elementToWrite.Value);
                    break;
                case VariableType.VT_Int64:
                    m_Writer.Write(3);
                    if (elementToWrite.Value.GetType() == typeof(TimeSpan))
                    {
                        m_Writer.Write(((TimeSpan)elementToWrite.Value).Ticks);
                    }
                    else
                    {
                        // Covers int, uint, long and ulong; a ulong above Int64.MaxValue makes
                        // Convert.ToInt64 throw OverflowException.
                        m_Writer.Write(Convert.ToInt64(elementToWrite.Value));
                    }
                    break;
                case VariableType.VT_Bool:
                    m_Writer.Write(2);
                    m_Writer.Write((bool)elementToWrite.Value);
                    break;
                case VariableType.VT_DateTime:
                    m_Writer.Write(5);
                    m_Writer.Write(GetTransformedDateTime(elementToWrite));
                    break;
                case VariableType.VT_String:
                    m_Writer.Write(4);
                    var bytes = Encoding.UTF8.GetBytes((string)elementToWrite.Value);
                    int length = bytes.Length;
                    // Writes the UTF-8 byte length as 7-bit groups, low group first, setting the
                    // high bit on every byte except the last; 300 becomes 0xAC 0x02.
                    while (true)
                    {
                        byte sbyte_ = (byte)(length & 0x7F);
                        length >>= 7;
                        if (length == 0x00)
                        {
                            m_Writer.Write(sbyte_);
                            break;
                        }
                        else
                        {
                            m_Writer.Write((byte)(sbyte_ | 0x80));
                        }
                    }
                    m_Writer.Write(bytes);
                    break;
                case VariableType.VT_TPG:
                    m_Writer.Write(6);
                    // The version marker and the special-event block are written only for peers at
                    // version 1.6 or later, matching what ReadTpg expects on the receiving side.
                    if (HasVersionedTpg())
                    {
                        // block with special events
                        m_Writer.Write((short)2);
                    }
                    
                    SplcTpgValue splcTpgValue = ConvertBasicTpgToSplcTpg((RALROVO.JalmeDor.RT2Com.Shared.BasicTpgValue)elementToWrite.Value);

                    WriteTpgItem(splcTpgValue.CurrentValues);

                    m_Writer.Write(splcTpgValue.Items.Length);

                    for (int i = 0; i < splcTpgValue.Items.Length; i++)
                    {
                        WriteTpgItem(splcTpgValue.Items[i]);
                    }

                    if (HasVersionedTpg())
                    {
                        m_Writer.Write(splcTpgValue.SpecialEvents.Length);
                        for (int i = 0; i < splcTpgValue.SpecialEvents.Length; i++)
                        {
                            WriteTpgItem(splcTpgValue.SpecialEvents[i]);
                        }
                    }

                    break;
                default:
                    throw new ArgumentException("SPLC set values. Unsupported type.");
            }

            await m_Channel.WriteAsync(m_WriterStream.GetBuffer(), 0, (int)m_WriterStream.Position);
        }

        /// <summary>
        /// Writes one TPG item in the layout ReadSplcTpgItem reads: the string, when present, uses
        /// BinaryWriter's 7-bit length prefix, which ReadString decodes.
        /// </summary>
        internal void WriteTpgItem(SplcTpgItem valueItem)
        {
            m_Writer.Write(valueItem.Start.Ticks);
            m_Writer.Write(valueItem.End.Ticks);
            m_Writer.Write(valueItem.BoolValue);
            m_Writer.Write(valueItem.DoubleValue);
            m_Writer.Write(valueItem.Int64Value);
            m_Writer.Write(valueItem.StringValue != null);
            if (valueItem.StringValue != null)
            {
                m_Writer.Write(valueItem.StringValue);
            }
            m_Writer.Write( valueItem.ID );
        }

        /// <summary>
        /// True when the major version is above 1, or when it is 1 with a minor of at least 6 and
        /// non-negative last two parts. Before Login all four parts are 0, so this returns false.
        /// </summary>
        private  bool HasVersionedTpg()
        {
            // 1.6.0.0 is needed for versioned tpg

            if (m_RTversion[0] > 1 || (m_RTversion[0] == 1 && m_RTversion[1] >= 6 && m_RTversion[2] >= 0 && m_RTversion[3] >= 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Local and unspecified DateTimes are relabelled as UTC without shifting the clock value,
        /// so the ticks sent are always the value as given.
        /// </summary>
        private long GetTransformedDateTime(WriteQueueItem<SplcReadGroup, SplcReadElement, SplcWriteElement> elementToWrite)
        {
            DateTime dt = (DateTime)elementToWrite.Value;
            if (dt.Kind != DateTimeKind.Utc)
            {
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }
            return dt.Ticks;
        }

        /// <summary>
        /// Matches on the exact runtime type, so short, float, decimal and similar types are
        /// rejected; a null value throws NullReferenceException from GetType.
        /// </summary>
        private SplcNative.VariableType GetVariableType(object value)
        {
            var valueType = value.GetType();

            if (valueType == typeof(double))
                return VariableType.VT_Double;

            if (valueType == typeof(uint) || valueType == typeof(int) ||
                valueType == typeof(ulong) || valueType == typeof(long))
            {
                return VariableType.VT_Int64;
            }

            if (valueType == typeof(DateTime))
            {
                return VariableType.VT_DateTime;
            }

            if (valueType == typeof(bool))
                return VariableType.VT_Bool;

            if (valueType == typeof(BasicTpgValue))
                return VariableType.VT_TPG;

            if (valueType == typeof(string))
                return VariableType.VT_String;

            // A TimeSpan is sent as an Int64 of its ticks.
            if (valueType == typeof(TimeSpan))
                return VariableType.VT_Int64;

            throw new ArgumentException("SPLC Parser: unsupported value type: " + valueType.ToString());
        }

        /// <summary>
        /// Reused for every GUID read in ReadDataResponse instead of allocating a new array per
        /// variable.
        /// </summary>
        byte[] m_GuidTmpHolder = new byte[16];

        private BinaryWriter m_Writer;
        private BinaryReader m_Reader;

        private UnsafeMemoryStream m_WriterStream;
        private UnsafeMemoryStream m_ReaderStream;
        /// <summary>
        /// The peer version parts from Login, in order major, minor, then the last two.
        /// </summary>
        int[] m_RTversion = new int[4];

        /// <summary>
        /// Provided by the creator; Dispose does not close it.
        /// </summary>
        IAsyncCommunicationChannel m_Channel;

        /// <summary>
        /// How far ahead, in years, repeating special events are expanded when written.
        /// </summary>
        private static readonly int m_YearsForwardForRepetitiousSpecialEventGeneration = 5;
    }
}
