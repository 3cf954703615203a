/*
 * Receives history data that a PLC posts over HTTP, decodes it into value records and saves them
 * through the TorsaRix client. ProcessRequestAsync reads the user, password, version and byte
 * order from the request headers. In version 0 the metadata and history sections are read from the
 * body ahead of the data. In version 1 they are either read from the body and stored in a
 * SectionCache held in application state, or looked up there by user, runtime ID and hash.
 * CreateRecordList then walks the binary packets, CreateRecord decodes each value by its declared
 * type, and AddSpecificKeysGetIntervalAndDoStateMapping adds keys, state text, rounding and the
 * interval. The response is 200 on success, 403 when the cached sections are unknown and 500 on
 * any exception.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Platforms;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.SharkPLC.ExecutableImage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Globalization;
using System.Web;
using System.Text;
using History = RALROVO.SharkPLC.ExecutableImage.History;
using Task = System.Threading.Tasks.Task;

namespace RALROVO.SharkPLC.GalriVia
{
    /// <summary>
    /// Because IsReusable returns true, one instance and its TorsaRix client can serve many
    /// requests in turn, and the client's credentials are replaced at the start of each one.
    /// </summary>
    public class AdapterHttpHandler : HttpTaskAsyncHandler
    {
        #region Static variables

        /// <summary>
        /// Key of the section cache in the application state
        /// </summary>
        private const string SectionCacheStringKey = "RALROVO.SectionInfoCache";

        /// <summary>
        /// Static, so every handler instance shares it; it guards only the one-time creation of the
        /// section cache in GetSectionInfoCache.
        /// </summary>
        private static object m_CacheCreationLock = new object();

        #endregion

        #region Variables

        /// <summary>
        /// Client for saving data
        /// </summary>
        private TorsaRixClient m_TorsaRix;

        #endregion

        #region Construction

        /// <summary>
        /// The client is created once per handler instance; credentials are assigned per request in
        /// ProcessRequestAsync, before anything is saved.
        /// </summary>
        public AdapterHttpHandler()
        {
            // The Db server's address comes from the settings (the client takes no address of its own).
            m_TorsaRix = new TorsaRixClient(true, "TorsaRixAccess", new Uri(Core.Configuration.AppSettingsGetter.GetString(
                    "TorsaRixAccessUrl", "http://127.0.0.1:8031/HistoryDbAccess")));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Leaves value untouched when text is null or not an integer, so the caller's starting
        /// value acts as the default. NumberStyles.Number with the invariant culture accepts a
        /// sign, surrounding spaces and thousands separators: "1,000" gives 1000 and "1.0" gives 1,
        /// while "1.5" fails and changes nothing.
        /// </summary>
        private static void GetInt32(string text, ref int value)
        {
            if(text != null)
            {
                int intValue;
                if (int.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out intValue))
                    value = intValue;
            }
        }

        /// <summary>
        /// Returns 0 for null or unparsable text; for the RCWDB_F header that means neither flag is
        /// set.
        /// </summary>
        private static int GetInt32(string text)
        {
            int value = 0;
            GetInt32(text, ref value);
            return value;
        }

        /// <summary>
        /// An empty header value is returned as is; only a missing header throws, and
        /// ProcessRequestAsync answers that with status 500.
        /// </summary>
        private string GetHeaderTextOrThrowIfDoesNotExist(HttpRequest request, string headerName)
        {
            string headerValue = request.Headers[headerName];

            if(headerValue == null)
                throw new ArgumentException($"Value of header {headerName} must be specified");

            return headerValue;
        }

        /// <summary>
        /// All four headers must be present. If RCWDB_VER is not an integer, version keeps the
        /// caller's value, -1, which later reaches the invalid-version branch. Only "B" or "b"
        /// switches to big endian; any other text leaves the caller's little-endian default.
        /// </summary>
        private void GetHeaderProperties(HttpRequest request,
                                                ref int version,
                                                ref Endianness endianness,
                                                out string user,
                                                out string password)
        {
            // The null check runs before any header is read, so a missing header collection ends
            // in this exception rather than a null dereference.
            if (request == null || request.Headers == null)
                throw new ArgumentNullException("headers");

            user = GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_USER");
            password = GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_PSW");

            GetInt32(GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_VER"), ref version);
            string endian = GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_ENDIAN");
            if (endian == "B" || endian == "b")
                endianness = Endianness.BigEndian;
        }

        /// <summary>
        /// All three version 1 headers are required. RCWDB_F is cast to PostContent without a range
        /// check, so "3" means sections plus data, "1" data only and "0" neither.
        /// </summary>
        private Version1RequestHeaders GetVersion1HeaderProperties(HttpRequest request)
        {
            Version1RequestHeaders retval;
            retval.RtId = GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_ID");
            retval.MetaAndHistHash = GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_H");
            retval.PostContent = (PostContent)GetInt32(GetHeaderTextOrThrowIfDoesNotExist(request, "RCWDB_F"));

            return retval;
        }

        /// <summary>
        /// Changes rec in place. An Int64 value, or a Boolean counted as 1 for true and 0 for
        /// false, that has an entry in stateMap turns into a String record holding the mapped text.
        /// For example, Int64 2 with a map entry 2 → "Running" becomes the string "Running". Other
        /// value types, or values without an entry, stay unchanged.
        /// </summary>
        private void ModifyRecordAccordingToStateMapIfPossible(ValueRecord rec,
                                                                            Dictionary<ulong, string> stateMap)
        {
            // Integer and boolean values that have an entry in the state map
            // are replaced by the text assigned to them.
            if (stateMap != null && rec != null)
            {
                long? lValue = null;
                switch (rec.HistoryValueType)
                {
                    case HistoryValueType.Int64:
                        lValue = rec.Int64Value;
                        break;

                    case HistoryValueType.Boolean:
                        lValue = rec.BooleanValue ? 1 : 0;
                        break;
                }

                string stringValue;
                // The long is cast to ulong unchecked, so a negative value such as -1 is looked up
                // as 18446744073709551615.
                if (lValue != null && stateMap.TryGetValue((ulong)lValue, out stringValue))
                {
                    rec.HistoryValueType = HistoryValueType.String;
                    rec.StringValue = stringValue;
                }
            }
        }

        /// <summary>
        /// Adds the keys defined in the history metadata, applies the state mapping
        /// and the rounding of double values.
        /// </summary>
        /// <param name="historyLogId"></param>
        /// <param name="historyId"></param>
        /// <param name="imageHistorySection">The section with the histories and their metadata.</param>
        /// <param name="keys">Key list the specific keys are appended to.</param>
        /// <param name="rec"></param>
        /// <returns>Sample duration in seconds</returns>
        private double AddSpecificKeysGetIntervalAndDoStateMapping(int historyLogId,
                                                  uint historyId,
                                                  History.HistorySection imageHistorySection,
                                                  List<KeyValuePair> keys,
                                                  ValueRecord rec
            )
        {
            // Any exception raised from here on propagates to CreateRecordList, which discards
            // only this one value.
            History.History imageOfHistory = imageHistorySection.HistoryDefinition[historyLogId];
            imageOfHistory.GetMetadataByHistoryId_AvailableOnlyWhenReadWithoutImageContex(
                                                                          historyId,
                                                                          out var conditionalKeyAndValues,
                                                                          out var stateMap);

            // Mapping runs first, so the type checks further down see the mapped type, and a
            // mapped value is never a Double.
            ModifyRecordAccordingToStateMapIfPossible(rec, stateMap);

            // Number of decimals double values are rounded to.
            int nDecimalPlacestoBeRetained = 2;

            // Each metadata entry is a tuple of name, kind and value. Key and NonKey entries
            // become record keys, flagged as key or not. System entries carry settings, of which
            // only DP is read here.
            if (conditionalKeyAndValues != null)
            {
                foreach (var keyAndValue in conditionalKeyAndValues)
                {
                    switch (keyAndValue.Item2)
                    {
                        case History.MetadataType.Key:
                        case History.MetadataType.NonKey:
                            keys.Add(new KeyValuePair(
                                    keyAndValue.Item2 == History.MetadataType.Key,
                                    keyAndValue.Item1,
                                    keyAndValue.Item3));
                            break;
                        case History.MetadataType.System:

                            switch (keyAndValue.Item1)
                            {
                                case "DP":
                                    // DP counts only for Double records. An unparsable DP keeps
                                    // the default of 2, or the value of an earlier valid DP entry.
                                    if(rec.HistoryValueType == HistoryValueType.Double)
                                    {
                                        try
                                        {
                                            // Number of decimals set in the metadata.
                                            nDecimalPlacestoBeRetained = XmlConvert.ToInt32(keyAndValue.Item3);
                                        }
                                        catch { }
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
            else
            {
                // A history without a metadata list throws, which drops this value in
                // CreateRecordList.
                throw new ArgumentException("No keys specified for history ID: " + historyId);
            }

            // DecimalPlaces are relevant only for Vars that have double Values
            if(rec.HistoryValueType == HistoryValueType.Double)
            {
                try
                {
                    // Math.Round throws for a digit count below 0 or above 15, and the empty catch
                    // then keeps the unrounded value. Example: 3.14159 with DP 2 gives 3.14.
                    rec.DoubleValue = Math.Round(rec.DoubleValue, nDecimalPlacestoBeRetained);
                }
                catch { }
            }

            // A synchronous history reports its period in seconds as the interval; for example, a
            // one-minute period gives 60.
            if (imageOfHistory.GetHistoryType() == RALROVO.SharkPLC.ExecutableImage.History.HistoryType.Synchronous)
                return ((RALROVO.SharkPLC.ExecutableImage.History.SynchronousHistory)imageOfHistory).Period.TotalSeconds;

            // Histories without a period get a fixed interval
            return 1440d;
        }

        /// <summary>
        /// Turns the raw value bytes into a record by the declared PLC type. Signed and unsigned
        /// integers become Int64 records, Bool becomes a boolean, Real and Lreal become doubles,
        /// and String becomes an ASCII zero-terminated string; unknown types keep the raw bytes.
        /// The fixed keys, the history-specific keys and the interval are then attached. Returns
        /// null when one key or fewer results.
        /// </summary>
        private ValueRecord CreateRecord(Endianness endianness,
                                                    int historyLogId,
                                                    IEnumerable<KeyValuePair> fixedKeyValues,
                                                    History.HistorySection imageHistorySection,
                                                    DateTime timestamp,
                                                    uint historyId,
                                                    StTargetType historyType,
                                                    byte[] varValue)
        {
            ValueRecord rec;

            switch (historyType)
            {
                case StTargetType.Bool:
                    rec = new ValueRecord(timestamp, GenericBitConverter.ReadUInt8(endianness, varValue, 0) > 0);
                    break;
                case StTargetType.Sint:
                    // Single-byte types read varValue[0] directly, so byte order does not matter
                    // for them; Sint is sign-extended through sbyte.
                    rec = new ValueRecord(timestamp, (long)(sbyte)varValue[0]);
                    break;
                case StTargetType.Int:
                    rec = new ValueRecord(timestamp, (long)GenericBitConverter.ReadInt16(endianness, varValue, 0));
                    break;
                case StTargetType.Dint:
                    rec = new ValueRecord(timestamp, (long)GenericBitConverter.ReadInt32(endianness, varValue, 0));
                    break;
                case StTargetType.Lint:
                    rec = new ValueRecord(timestamp, GenericBitConverter.ReadInt64(endianness, varValue, 0));
                    break;
                case StTargetType.Usint:
                case StTargetType.Byte:
                    rec = new ValueRecord(timestamp, (long)varValue[0]);
                    break;
                case StTargetType.Uint:
                case StTargetType.Word:
                    rec = new ValueRecord(timestamp, (long)GenericBitConverter.ReadUInt16(endianness, varValue, 0));
                    break;
                case StTargetType.Udint:
                case StTargetType.Dword:
                    rec = new ValueRecord(timestamp, (long)GenericBitConverter.ReadUInt32(endianness, varValue, 0));
                    break;
                case StTargetType.Ulint:
                case StTargetType.Lword:
                    // Ulint and Lword values above long.MaxValue wrap to negative numbers in this
                    // unchecked cast.
                    rec = new ValueRecord(timestamp, (long)GenericBitConverter.ReadUInt64(endianness, varValue, 0));
                    break;
                case StTargetType.Real:
                    rec = new ValueRecord(timestamp, (double)GenericBitConverter.ReadFloat32(endianness, varValue, 0));
                    break;
                case StTargetType.Lreal:
                    rec = new ValueRecord(timestamp, GenericBitConverter.ReadFloat64(endianness, varValue, 0));
                    break;
                case StTargetType.String:
                    rec = new ValueRecord(timestamp, GenericBitConverter.ReadZeroTerminatedString(
                                                                endianness, varValue, true /* ascii only */, 0));
                    break;
                default:
                    rec = new ValueRecord(timestamp, varValue);
                    break;
            }

            // The fixed keys are copied so that each record owns its list and the shared
            // fixedKeyValues stays unchanged.
            List<KeyValuePair> keys = new List<KeyValuePair>(fixedKeyValues);
            rec.Interval = AddSpecificKeysGetIntervalAndDoStateMapping(historyLogId, historyId, imageHistorySection, keys, rec);
            // Returning null here makes CreateRecordList skip the value without raising an error.
            if (keys.Count > 1)  // Fixed reference part + one record
            {
                rec.Keys = keys.ToArray();
                return rec;
            }
            return null;
        }

        /// <summary>
        /// Builds the keys shared by every record of one request: the project name and the runtime
        /// ID, both as key entries. V1 sections are matched by pair name. V2 sections are queried
        /// by XPath on the metadata XML, and missing or blank values are skipped. A null section
        /// gives an empty list; any other section type throws.
        /// </summary>
        private List<KeyValuePair> CreateFixedKeys(
                    RALROVO.SharkPLC.ExecutableImage.MetadataSection metadataSection)
        {
            List<KeyValuePair> retval = new List<KeyValuePair>();

            if (metadataSection != null)
            {
                if (metadataSection is RALROVO.SharkPLC.ExecutableImage.MetadataSectionV1)
                {
                    foreach(var pair in metadataSection.GetAllPairs())
                    {
                        switch(pair.Key)
                        {
                            case "ProjectName":
                                retval.Add(new KeyValuePair(true, "AlvoTixProject", pair.Value));
                                break;

                            case "RuntimeId":
                                retval.Add(new KeyValuePair(true, "AlvoTixRtId", pair.Value));
                                break;
                        }
                    }
                }
                else if(metadataSection is RALROVO.SharkPLC.ExecutableImage.MetadataSectionV2)
                {
                    var mdv2 = metadataSection as RALROVO.SharkPLC.ExecutableImage.MetadataSectionV2;
                    var projectNameNode = mdv2.MetadataDocument.SelectSingleNode("/metadata/project/@name");
                    var runtimeIdNode = mdv2.MetadataDocument.SelectSingleNode("/metadata/device/@runtimeId");
                    if(projectNameNode != null && !string.IsNullOrWhiteSpace(projectNameNode.Value))
                        retval.Add(new KeyValuePair(true, "AlvoTixProject", projectNameNode.Value));
                    if(runtimeIdNode != null && !string.IsNullOrWhiteSpace(runtimeIdNode.Value))
                        retval.Add(new KeyValuePair(true, "AlvoTixRtId", runtimeIdNode.Value));
                }
                else
                {
                    throw new ArgumentException("Unsupported metadata section type.");
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads packets until the stream ends. In version 0 each packet starts with a length byte,
        /// and that many bytes are skipped. Next come 8 bytes of UTC ticks and a 4-byte history log
        /// ID, then entries that each start with a nonzero marker byte; a zero marker or the end of
        /// the stream closes the packet. A bad value is skipped on its own, while any other
        /// exception stops parsing and returns the records gathered so far.
        /// </summary>
        private List<ValueRecord> CreateRecordList(
                Endianness endianness,
                System.IO.Stream rpc,
                int version,
                RALROVO.SharkPLC.ExecutableImage.MetadataSection metadataSection,
                RALROVO.SharkPLC.ExecutableImage.History.HistorySection histSection)
        {
            // Disposing this BinaryReader also closes rpc; reading itself goes straight through
            // rpc.
            using (var binReader = new System.IO.BinaryReader(rpc))
            {
                var fixedKeyValues = CreateFixedKeys(metadataSection);
                var retval = new List<ValueRecord>();
                // Scratch space for the fixed-size fields; each read overwrites it, which is why
                // value bytes get their own array below.
                var buffer = new byte[8 + 4 + 256 + 10]; // Just to be sure to have enough space during read of a number

                try
                {
                    // Needs a stream that supports Position and Length.
                    while (rpc.Position < rpc.Length)
                    {
                        if (version == 0)
                        {
                            if (rpc.Read(buffer, 0, 1) == 0)
                                break;
                            byte numLength = buffer[0];
                            rpc.Read(buffer, 0, numLength);
                        }

                        // The 8 bytes are read in the request's byte order and used as DateTime
                        // ticks, with the kind set to UTC.
                        rpc.Read(buffer, 0, 8);  // will be interpreted as date in ticks
                        DateTime timestamp = new DateTime(
                                GenericBitConverter.ReadInt64(endianness, buffer, 0),
                                DateTimeKind.Utc);

                        rpc.Read(buffer, 0, 4);
                        int historyLogId = GenericBitConverter.ReadInt32(endianness, buffer, 0);

                        while (true)
                        {
                            // a zero byte or the end of the stream completes a history packet
                            if (rpc.Read(buffer, 0, 1) == 0 || buffer[0] == 0)
                                break;

                            // Entry header: bytes 0–3 hold the history ID, byte 4 the type and
                            // byte 5 the value length. In little endian, 05 00 00 00 0B 04 gives
                            // ID 5, type 11 and 4 value bytes.
                            rpc.Read(buffer, 0, 6);  // Id and variable type, length
                            uint historyId = GenericBitConverter.ReadUInt32(endianness, buffer, 0);
                            StTargetType historyType = (StTargetType)GenericBitConverter.ReadUInt8(endianness, buffer, 4);
                            byte historyLength = GenericBitConverter.ReadUInt8(endianness, buffer, 5);

                            // A length above 32 throws outside the per-value catch, so it ends
                            // parsing of the whole request and keeps only the records already
                            // read.
                            if (historyLength > 32)
                                throw new ArgumentOutOfRangeException("variableLength");

                            // IMPORTANT: mustn't reuse buffer contents as there is captured byte[] value
                            var varValBuffer = new byte[historyLength];

                            rpc.Read(varValBuffer, 0, varValBuffer.Length);

                            ValueRecord rec = null;
                            try
                            {
                                rec = CreateRecord(endianness,
                                                            historyLogId,
                                                            fixedKeyValues,
                                                            histSection,
                                                            timestamp,
                                                            historyId,
                                                            historyType,
                                                            varValBuffer);
                            }
                            catch(Exception) { } // Ignore invalid values encoded in a package

                            if(rec != null)
                                retval.Add(rec);
                        }
                    }
                }
                catch (Exception) { }

                return retval;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles one upload: reads the headers, sets the client credentials, builds the records
        /// for the given version, saves them and sets the status code. The request input stream is
        /// disposed when the using block ends.
        /// </summary>
        public override async Task ProcessRequestAsync(HttpContext context)
        {
            try
            {
                if (context == null)
                    throw new ArgumentNullException("context");

                // -1 remains when the version header does not parse, which leads to the default
                // branch and status 500.
                int version = -1;
                Endianness endianness = Endianness.LittleEndian;
                string user, password;
                string rtId = string.Empty;

                GetHeaderProperties(context.	Request,
                                                              ref version,
                                                              ref endianness,
                                                              out user,
                                                              out password);

                // Set before any save, so SaveDataAsync below runs with this request's user.
                m_TorsaRix.Credentials = new Credentials(user, password);

                SharkPlcDbAdapterTraceSource.Engine.TraceEvent(
                                                System.Diagnostics.TraceEventType.Verbose,
                                                0,
                                                "Processing data of user {0}. Request version: {1}",
                                                user, version);

                using (System.IO.Stream inStream = context.Request.InputStream)
                {
                    ValueRecord[] data;

                    switch (version)
                    {
                        case 0:
                            // Version 0: the metadata and history sections precede the data
                            // in every request.
                            RALROVO.SharkPLC.ExecutableImage.MetadataSection metadataSection;
                            RALROVO.SharkPLC.ExecutableImage.History.HistorySection histSection;
                            // leaveOpen is true so inStream stays open after the reader is
                            // disposed, and CreateRecordList continues right where the sections
                            // ended.
                            using (var inBinReader = new System.IO.BinaryReader(inStream, Encoding.UTF8, true))
                            {
                                metadataSection = RALROVO.SharkPLC.ExecutableImage.MetadataSection.ReadFromReader(
                                                endianness, inBinReader,
                                                false,
                                                null);
                                histSection = History.HistorySection.ReadFromReader(
                                                endianness, inBinReader,
                                                false);
                            }
                            data = CreateRecordList(endianness,
                                                              inStream,
                                                              version,
                                                              metadataSection,
                                                              histSection).ToArray();
                            break;

                        case 1:
                            // In version 1 further parameters are passed in http headers:
                            // - ID - runtime ID of the PLC.
                            // - H - hash of the metadata and history sections. The sections are
                            //       cached under this hash; requests without sections use the cached ones
                            //       and get an error status if they are unknown.
                            // - F - ContentFlags - tells whether the sections and/or the data follow.

                            Version1RequestHeaders headers = GetVersion1HeaderProperties(context.Request);

                            rtId = headers.RtId;

                            SectionCache sectionCache = GetSectionInfoCache(context);

                            SectionCacheItem retrievedOrAddedSectionCacheItem;

                            // Without the sections flag the body holds no sections, so they must
                            // come from the cache. An empty runtime ID or hash makes the cache
                            // throw, and the request gets 500.
                            if ((headers.PostContent & PostContent.MetaAndHistSections)
                                    != PostContent.MetaAndHistSections)
                            {
                                // PLC has not sent any meta and hist sections

                                if (!sectionCache.TryGetItem(user, headers.RtId,
                                            headers.MetaAndHistHash,
                                            out retrievedOrAddedSectionCacheItem) ||
                                        headers.MetaAndHistHash != retrievedOrAddedSectionCacheItem.MetaAndHistHash)
                                {
                                    SharkPlcDbAdapterTraceSource.Engine.TraceEvent(
                                            System.Diagnostics.TraceEventType.Information,
                                            0,
                                            "Unknown metadata for RT ID {0} [user {1}]",
                                            headers.RtId,
                                            user);

                                    // Ends with 403 without reading the body any further; no data
                                    // is saved.
                                    context.Response.StatusCode = (int)System.Net.HttpStatusCode.Forbidden;
                                    return;
                                }
                            }
                            else
                            {
                                // Metadata set transmitted from PLC, it is stored in the cache.

                                SharkPlcDbAdapterTraceSource.Engine.TraceEvent(
                                            System.Diagnostics.TraceEventType.Information,
                                            0,
                                            "New metadata arrived for RT ID {0} [user {1}]",
                                            headers.RtId,
                                            user);

                                using (var inBinReader = new System.IO.BinaryReader(inStream, Encoding.UTF8, true))
                                {
                                    long pos1, pos2, pos3;
                                    // The positions before and after each section mark their raw
                                    // bytes, which are read again below and kept for persistence.
                                    // This requires a seekable input stream.
                                    pos1 = inStream.Position;

                                    RALROVO.SharkPLC.ExecutableImage.MetadataSection newMetadataSection
                                            = RALROVO.SharkPLC.ExecutableImage.MetadataSection.ReadFromReader(
                                                    endianness, inBinReader,
                                                    false,
                                                     // The WBXML is decoded without token definitions, so the
                                                     // element token 63 of code page 0 is named 'runtimeId' here.
                                                     (xmlDoc, kind, codePage, tokenId, autoGenName) =>
                                                                    ((kind == System.Xml.WBXmlDocument.TokenKind.Tag &&
                                                                    codePage == 0 && tokenId == 63) ? "runtimeId" : autoGenName));

                                    pos2 = inStream.Position;

                                    History.HistorySection newHistSection =History.HistorySection.ReadFromReader(
                                                    endianness, inBinReader,
                                                    false);
                                    pos3 = inStream.Position;

                                    // Example: a metadata section from position 0 to 120 and a
                                    // history section from 120 to 300 give arrays of 120 and 180
                                    // bytes.
                                    byte[] FirstSectionInByteArray =
                                            new byte[pos2 - pos1];
                                    inStream.Position = pos1;
                                    inStream.Read(FirstSectionInByteArray, 0, FirstSectionInByteArray.Length);

                                    byte[] SecondSectionInByteArray
                                            = new byte[pos3 - pos2];
                                    inStream.Position = pos2;
                                    inStream.Read(SecondSectionInByteArray, 0, SecondSectionInByteArray.Length);

                                    // Moving back to pos3 is needed because CreateRecordList
                                    // starts reading at the current position, where the data
                                    // begins.
                                    inStream.Position = pos3;

                                    // Replaces any entry for this user and runtime ID, in memory
                                    // and in the store, with the new hash and sections, and
                                    // returns it for the data parsing below.
                                    retrievedOrAddedSectionCacheItem = sectionCache.Set(user,
                                            headers.RtId,
                                            headers.MetaAndHistHash,
                                            endianness,
                                            newMetadataSection,
                                            FirstSectionInByteArray,
                                            newHistSection,
                                            SecondSectionInByteArray);
                                }
                            }

                            // When the data flag is absent, only sections were sent; data stays
                            // null, and the request still ends with 200.
                            if ((headers.PostContent & PostContent.Data) == PostContent.Data)
                            {
                                data = CreateRecordList(endianness,
                                                                  inStream,
                                                                  version,
                                                                  retrievedOrAddedSectionCacheItem.MetadataSection,
                                                                  retrievedOrAddedSectionCacheItem.HistorySection).ToArray();
                            }
                            else
                            {
                                data = null;
                            }

                            break;

                        default:
                            throw new ArgumentOutOfRangeException("Invalid version");
                    }

                    // Saving happens only when there is at least one record; otherwise an
                    // information trace is written and the status is still 200.
                    if (data != null && data.Length > 0)
                    {
                        SharkPlcDbAdapterTraceSource.Engine.TraceEvent(
                                            System.Diagnostics.TraceEventType.Verbose,
                                            0,
                                            "Saving {0} records for RT ID {1} [user {2}]",
                                            data.Length, rtId, user);

                        int saved = await m_TorsaRix.SaveDataAsync(data);

                        // A partial save counts as a failure: this exception leads to status 500,
                        // although the records that were saved remain.
                        if(saved != data.Length)
                            throw new ArgumentException(
                                    System.String.Format(CultureInfo.InvariantCulture,
                                    "Save failed on data count mismatch. Only {0} from {1} saved.",
                                    saved, data.Length));
                    }
                    else
                    {
                        SharkPlcDbAdapterTraceSource.Engine.TraceEvent(
                                            System.Diagnostics.TraceEventType.Information,
                                            0,
                                            "No data to save for RT ID {0} [user {1}]",
                                            rtId, user);
                    }

                    SharkPlcDbAdapterTraceSource.Engine.Flush();

                    context.Response.StatusCode = (int)System.Net.HttpStatusCode.OK;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including missing headers, an invalid version and a save
                // mismatch, is traced at Verbose level and answered with 500.
                SharkPlcDbAdapterTraceSource.Engine.TraceEvent(
                                           System.Diagnostics.TraceEventType.Verbose,
                                           0,
                                           "Problem processing request: {0}",
                                           ex.ToString());
                SharkPlcDbAdapterTraceSource.Engine.Flush();

                context.Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// Double-checked lazy creation: one SectionCache is kept in application state for all
        /// handler instances, and the lock lets only one thread create it. The storage root comes
        /// from the settings.
        /// </summary>
        private SectionCache GetSectionInfoCache(HttpContext context)
        {
            SectionCache cache = context.Application[SectionCacheStringKey] as SectionCache;

            if (cache == null)
            {
                lock (m_CacheCreationLock)
                {
                    cache = context.Application[SectionCacheStringKey] as SectionCache;

                    // Check again that noone else created the cache while
                    // we waited for the lock.
                    if (cache == null)
                    {
                        cache = new SectionCache(
                                Core.Configuration.AppSettingsGetter.GetString(
                                        "KeyValuePersistentStorageRoot",
                                        "c:\\temp"));
                        context.Application[SectionCacheStringKey] = cache;
                    }
                }
            }

            return cache;
        }

        #endregion

        #region HttpTaskAsyncHandler Members

        /// <summary>
        /// True lets ASP.NET reuse this instance for later requests, so m_TorsaRix lives across
        /// requests.
        /// </summary>
        public override bool IsReusable
        {
            get
            {
                return true;
            }
        }

        #endregion



        #region Disabled synchronous code invocation
        /// <summary>
        /// Requests are served only through ProcessRequestAsync; any synchronous call throws.
        /// </summary>
        public override void ProcessRequest(HttpContext context)
        {
            throw new InvalidOperationException("We have an async handler");
        }
        #endregion

    }
}
