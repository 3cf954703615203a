namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using RALROVO.Core.Configuration;
    using RALROVO.Db.Server.DataStorage;
    using RALROVO.Db.Server.Infrastructure;
    using RALROVO.Db.Server.Infrastructure.FileBackend;
    using RALROVO.Db.Server.Shared;

    /// <summary>
    ///     Describes the obsolete interface to the permanent files.
    /// </summary>
    public class PermanentFile
    {
        /// <summary>
        /// Prefered preallocated size of permanent file.
        /// </summary>
        public static readonly long PreallocatedFileSize = 1L << AppSettingsGetter.GetInt32("PermFileSize", 22, 20, 32);

        /// <summary>
        /// The value will be used when a write operation exceeds existing file space and the file must grow.
        /// </summary>
        private static readonly long PreallocatedFileGrowth = 1L << AppSettingsGetter.GetInt32("PermFileGrowth", 20, 20, 30);

        /// <summary>
        /// The index file size.
        /// </summary>
        internal static readonly long IndexFileSize = 1L << AppSettingsGetter.GetInt32("IndexFileSize", 22, 20, 30);

        /// <summary>
        /// Index file will be extended by this size when needed.
        /// </summary>
        internal static readonly long IndexFileGrowth = 1L << AppSettingsGetter.GetInt32("IndexFileGrowth", 20, 20, 30);

        /// <summary>
        /// Size of the pre-allocated data file.
        /// </summary>
        private long m_SegmentSize;

        /// <summary>
        /// Growth of the pre-allocated data file.
        /// </summary>
        private long m_SegmentGrowth;

        /// <summary>
        /// Size of the pre-allocated index file.
        /// </summary>
        private long m_IndexSegmentSize;

        /// <summary>
        /// Growth of the pre-allocated index file.
        /// </summary>
        private long m_IndexSegmentGrowth;

        /// <summary>
        /// The base path
        /// </summary>
        private readonly string m_BasePath;

        /// <summary>
        /// The index path
        /// </summary>
        private readonly string m_IndexPath;

        /// <summary>
        /// The base file name
        /// </summary>
        private readonly string m_BaseFileName;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PermanentFile"/> class.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="baseFileName">Name of the base file.</param>
        /// <param name="fileSegmentSize">Preallocated size of the data file.</param>
        /// <param name="fileSegmentGrowth">Growth of the data file.</param>
        /// <param name="indexSegmentSize">Preallocated size of the index file.</param>
        /// <param name="indexSegmentGrowth">Growth of the index file.</param>
        /// <param name="indexPath">The index path.</param>
        public PermanentFile(
            string basePath, 
            string baseFileName, 
            long fileSegmentSize,
            long fileSegmentGrowth,
            long indexSegmentSize,
            long indexSegmentGrowth,
            string indexPath)
        {
            m_SegmentSize = fileSegmentSize;
            m_SegmentGrowth = fileSegmentGrowth;
            m_IndexSegmentSize = indexSegmentSize;
            m_IndexSegmentGrowth = indexSegmentGrowth;
            m_BasePath = basePath;
            m_IndexPath = indexPath;
            m_BaseFileName = baseFileName;
            m_PreferredCompressionMethod = null;
        }

        /// <summary>A CompressionMethod? - informs the prefered compression method to use when compressing chunks of data to the permanent file.</summary>
        private CompressionMethod? m_PreferredCompressionMethod;

        /// <summary>
        /// Gets or sets the preferred compression method.
        /// </summary>
        /// <value>
        /// The preferred compression method.
        /// </value>
        public CompressionMethod? PreferredCompressionMethod
        {
            get { return m_PreferredCompressionMethod; }
            set { m_PreferredCompressionMethod = value; }
        }

        /// <summary>
        /// Gets the base path.
        /// </summary>
        internal string BasePath { get { return m_BasePath; } }

        /// <summary>
        /// Gets the index path.
        /// </summary>
        internal string IndexPath { get { return m_IndexPath; } }
        
        /// <summary>
        /// Gets the name of the base file.
        /// </summary>
        internal string BaseFileName { get { return m_BaseFileName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermanentFile"/> class.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="baseFileName">Name of the base file.</param>
        /// <param name="fileSegmentSize">Preallocated size of the data file.</param>
        /// <param name="fileSegmentGrowth">Growth of the data file.</param>
        /// <param name="indexPath">The index path.</param>
        public PermanentFile(
            string basePath,
            string baseFileName,
            long fileSegmentSize,
            long fileSegmentGrowth,
            string indexPath)
            : this(basePath, baseFileName, fileSegmentSize, fileSegmentGrowth, IndexFileSize, IndexFileGrowth, indexPath)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="PermanentFile"/> class.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="baseFileName">Name of the base file.</param>
        /// <param name="indexPath">The index path.</param>
        public PermanentFile(string basePath, string baseFileName, string indexPath)
            : this(
            basePath, 
            baseFileName, 
            PreallocatedFileSize, 
            PreallocatedFileGrowth, 
            IndexFileSize,
            IndexFileGrowth,
            indexPath)
        {}

        /// <summary>
        /// Creates the header of the data file.
        /// </summary>
        /// <param name="dataFile">The data file.</param>
        private static void CreateHeader(PreallocatedFileSet dataFile)
        {
            PersistenceHelpers.WriteHeader(
                dataFile,
                0,
                "pf",
                new HeaderFields(
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.Id, Guid.NewGuid()),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.CreationTimestamp, DateTime.UtcNow),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ContentLength, 0L),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.PreallocatedSpace, 0L),
                    new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.AssemblyVersion, null)));
        }
        
        /// <summary>
        /// Merges the time line with persistent data and save.
        /// </summary>
        /// <param name="treatedTimeLines">The treated time lines.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="persistentDataStream">The persistent data stream.</param>
        /// <param name="persistentData">The persistent data.</param>
        /// <param name="timeLineId">The time line id.</param>
        /// <param name="timeLineValues">The time line values.</param>
        /// <param name="chunkValueCount">The chunk value count.</param>
        /// <param name="regionValueCount">The region value count.</param>
        /// <param name="preIndexData">The pre index data.</param>
        private void MergeTimeLineWithPersistentDataAndSave(
            Dictionary<string, bool> treatedTimeLines,
            PreallocatedFileSet dataFile,
            Stream persistentDataStream,
            PermanentFileItem persistentData,
            string timeLineId,
            IList<StoredValue> timeLineValues,
            int chunkValueCount,
            int regionValueCount,
            PreIndexData preIndexData)
        {
            var tl = new TimeLine(timeLineId);
            FillData(tl, persistentDataStream, persistentData, DateTime.MinValue, DateTime.MaxValue, false);
            tl.Merge(timeLineValues);

            WriteTimeLine(tl.Id, tl.Values, dataFile, chunkValueCount, regionValueCount, preIndexData);
            treatedTimeLines[timeLineId] = true;
        }

        /// <summary>
        /// Writes the time line and fills the pre-index data, if approriate.
        /// </summary>
        /// <param name="timeLineId">The time line identifier.</param>
        /// <param name="timeLineValues">The time line values.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="chunkValueCount">The chunk value count.</param>
        /// <param name="regionValueCount">The region value count.</param>
        /// <param name="preIndexData">The pre index data.</param>
        private void WriteTimeLine(
            string timeLineId, 
            IList<StoredValue> timeLineValues, 
            PreallocatedFileSet dataFile, 
            int chunkValueCount, 
            int regionValueCount, 
            PreIndexData preIndexData)
        {
            int total = timeLineValues.Count;
            int i = 0;

            // With an empty value list the loop never runs and no region is written for this time
            // line.
            while (i < total)
            {
                int remaining = total - i;
                int thisTime;
                
                // Avoid tail region. If the number of remaining values is not > 1.3 region values, do not use the
                // regular region value count, but write all of them in one region.
                if (remaining < 1.3 * regionValueCount)
                {
                    thisTime = remaining;
                }
                else
                {
                    thisTime = regionValueCount;
                }

                WriteTimeLineRegion(timeLineId, timeLineValues, dataFile, chunkValueCount, i, thisTime, preIndexData);
                i += thisTime;
            }
        }

        /// <summary>
        /// Writes a time line region. Fills pre-index data, when preIndexData is not null.
        /// </summary>
        /// <param name="timeLineId">The time line identifier.</param>
        /// <param name="timeLineValues">The time line values.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="chunkValueCount">The chunk value count.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="preIndexData">The pre index data.</param>
        private void WriteTimeLineRegion(
            string timeLineId, 
            IList<StoredValue> timeLineValues, 
            PreallocatedFileSet dataFile, 
            int chunkValueCount, 
            int offset, 
            int count, 
            PreIndexData preIndexData)
        {
            List<IDataChunk> indexList = new List<IDataChunk>();
            long startOffsetOfRegion = dataFile.Position;

            DateTime firstTimestamp = DateTime.MaxValue;
            DateTime lastTimestamp = DateTime.MinValue;
            DateTime goodThroughMax = DateTime.MinValue;
            
            int valueCount = 0;
            
            var valuesWithMinTs = new List<StoredValue>(); // Values with the same timestamp MinTs.
            var valuesWithMaxGt = new List<StoredValue>();
            
            StoredValue? valueWithMinTs = null;
            StoredValue? valueWithMaxGt = null;

            var headerReusableBuffer = new byte[26];
            // The region record begins with a type byte and a reserved zero byte; ReadRegion
            // consumes the type byte itself and then skips the reserved byte before the time line
            // id.
            headerReusableBuffer[0] = (byte)PermanentFileChunkType.TimeLine;
            headerReusableBuffer[1] = 0;
            dataFile.Write(headerReusableBuffer, 0, 2);
            PersistenceHelpers.WriteStringToStream(dataFile, timeLineId);
            // Offset of an 8-byte slot that receives the end position of this region once all of
            // its chunks are written.
            long timeLineNextRegionOffset = dataFile.Position;

            // The slot is reserved here and filled later by WriteCurrentPositionAtOffsetAndGoBack;
            // readers take it as the next time line offset.
            dataFile.Position += 8;

            DateTime minTsInCurrentChunk = DateTime.MaxValue;
            DateTime maxTsInCurrentChunk = DateTime.MinValue;
            DateTime maxGtInCurrentChunk = DateTime.MinValue;
            var valuesInCurrentChunk = new List<StoredValue>();
            
            using (var csBuffer = new CompressedStreamBuffer(CompressionMethod.Uncompressed, System.IO.Compression.CompressionMode.Compress))
            {
                // Important to continue saving the next chunk on the next offset.
                // If that does not happen, saved chunk must contain information on where the next chunk starts.
                int minOffset = Math.Min(timeLineValues.Count, offset + count);

                // Important not to create chunks going over two regions since the two regions must be readable atomical.
                for (int i = offset; i < minOffset; i++)
                {
                    StoredValue value = timeLineValues[i];

                    if (preIndexData != null)
                    {
                        preIndexData.IncrementValues(value);
                    }

                    if (minTsInCurrentChunk > value.Timestamp)
                    {
                        minTsInCurrentChunk = value.Timestamp;
                    }

                    if (firstTimestamp == value.Timestamp)
                    {
                        // If a value has been saved with the minimum first timestamp,
                        // store it as we read more values with the same timestamp. We will 
                        // need this ValueRepresentation in case we need to combine a loosely 
                        // bound query insterval with past values.
                        if (valueWithMinTs.HasValue && valuesWithMinTs.Count == 0)
                        {
                            valuesWithMinTs.Add(valueWithMinTs.Value);
                        }

                        valuesWithMinTs.Add(value);
                    }

                    // The equality check above must come before this one. With the order reversed,
                    // a new minimum would immediately be counted as a duplicate of itself.
                    if (firstTimestamp > value.Timestamp)
                    {
                        firstTimestamp = value.Timestamp;

                        if (valuesWithMinTs.Count > 0)
                        {
                            valuesWithMinTs.Clear();
                        }

                        valueWithMinTs = value;
                    }

                    if (lastTimestamp < value.Timestamp)
                    {
                        lastTimestamp = value.Timestamp;
                    }

                    if (maxTsInCurrentChunk < value.Timestamp)
                    {
                        maxTsInCurrentChunk = value.Timestamp;
                    }

                    // Tracks all values sharing the largest GoodThrough with the same two-step
                    // scheme used for the minimum timestamp.
                    if (goodThroughMax == value.GoodThrough)
                    {
                        if (valueWithMaxGt.HasValue && valuesWithMaxGt.Count == 0)
                        {
                            valuesWithMaxGt.Add(valueWithMaxGt.Value);
                        }

                        valuesWithMaxGt.Add(value);
                    }

                    if (goodThroughMax < value.GoodThrough)
                    {
                        goodThroughMax = value.GoodThrough;

                        if (valuesWithMaxGt.Count > 0)
                        {
                            valuesWithMaxGt.Clear();
                        }

                        valueWithMaxGt = value;
                    }

                    if (maxGtInCurrentChunk < value.GoodThrough)
                    {
                        maxGtInCurrentChunk = value.GoodThrough;
                    }

                    valueCount++;

                    valuesInCurrentChunk.Add(value);
                    // A chunk is flushed as soon as it holds chunkValueCount values, so every
                    // chunk except the last one in a region has exactly that many values.
                    if (valuesInCurrentChunk.Count >= chunkValueCount)
                    {
                        // SaveChunk resets the chunk's min, max and max GoodThrough, and clears
                        // the value list, for the next chunk.
                        SaveChunk(dataFile, csBuffer, indexList, valuesInCurrentChunk, ref minTsInCurrentChunk, ref maxTsInCurrentChunk, ref maxGtInCurrentChunk, ref headerReusableBuffer);
                    }
                }

                // Flushes the partial last chunk. When the count is an exact multiple, the list is
                // already empty and no empty chunk is written.
                if (valuesInCurrentChunk.Count > 0)
                {
                    SaveChunk(dataFile, csBuffer, indexList, valuesInCurrentChunk, ref minTsInCurrentChunk, ref maxTsInCurrentChunk, ref maxGtInCurrentChunk, ref headerReusableBuffer);
                }

                // Terminate region.
                SaveChunk(dataFile, null, indexList, valuesInCurrentChunk, ref minTsInCurrentChunk, ref maxTsInCurrentChunk, ref maxGtInCurrentChunk, ref headerReusableBuffer);
            }

            // Stores the region end position in the slot reserved after the time line id.
            WriteCurrentPositionAtOffsetAndGoBack(dataFile, timeLineNextRegionOffset);

            // Write terminator marker (4-zero bytes).
            headerReusableBuffer[0] = 0;
            headerReusableBuffer[1] = 0;
            headerReusableBuffer[2] = 0;
            headerReusableBuffer[3] = 0;
            // The four zero bytes mark the end of data if no further region follows. They are
            // written but the position is rewound, so the next region overwrites them.
            dataFile.Write(headerReusableBuffer, 0, 4);
            dataFile.Position -= 4; // Go back to overwrite 4-zero markers next time;

            if (preIndexData != null)
            {
                // In case a timestamp valuesWithMinTs or valuesWithMaxGt have not caused a change to the list
                // (e.g. because the second timestamp higher/smaller, or no second value with the same timestamp has
                // been found, at least one value must be saved.
                if (valuesWithMinTs.Count == 0 && valueWithMinTs.HasValue)
                {
                    valuesWithMinTs.Add(valueWithMinTs.Value);
                }
                
                if (valuesWithMaxGt.Count == 0 && valueWithMaxGt.HasValue)
                {
                    valuesWithMaxGt.Add(valueWithMaxGt.Value);
                }
                
                // startOffsetOfRegion points at the type byte, which is where ReadRegion expects
                // to start when it reads from an index entry.
                IDataRegion region = PermanentFileItem.IndexFactory.CreateRegion(
                    timeLineId,
                    valuesWithMinTs.ToArray(),
                    valuesWithMaxGt.ToArray(),
                    firstTimestamp,
                    lastTimestamp,
                    goodThroughMax,
                    valueCount,
                    indexList,
                    startOffsetOfRegion);

                preIndexData.AddRegion(timeLineId, region);
            }
        }

        /// <summary>
        /// Reads the region and prepares the pre-index data.
        /// </summary>
        /// <param name="tlToFill">The time line to fill.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="preIndexData">The pre index data.</param>
        /// <param name="from">From specification.</param>
        /// <param name="to">To specification.</param>
        private static void ReadRegion(ref TimeLine tlToFill, Stream dataFile, PreIndexData preIndexData, DateTime from, DateTime to)
        {
            long startOffsetOfRegion = dataFile.Position;
            // A zero byte here is the terminator written after the last region, so it ends reading
            // without producing a time line.
            PermanentFileChunkType chunkType = (PermanentFileChunkType)dataFile.ReadByte();

            // Returning without filling leaves tlToFill untouched; callers with a null time line
            // use that to detect the end of the file.
            if (chunkType == PermanentFileChunkType.None)
            {
                return;
            }

            if (chunkType != PermanentFileChunkType.TimeLine)
            {
                throw new ArgumentException("Invalid file format");
            }

            long nextTimeLineOffset;
            ReadRegion(out nextTimeLineOffset, ref tlToFill, startOffsetOfRegion, dataFile, preIndexData, from, to, null);
        }

        /// <summary>
        /// Reads the region.
        /// </summary>
        /// <param name="nextTimeLineOffset">The next time line offset.</param>
        /// <param name="tlToFill">The time line to fill.</param>
        /// <param name="startOffset">The start offset.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="preIndexData">The pre index data.</param>
        /// <param name="from">From specification.</param>
        /// <param name="to">To specification.</param>
        /// <param name="chunkLimits">The chunk limits.</param>
        /// <exception cref="System.ArgumentException">Time line IDs do not correspond.</exception>
        private static void ReadRegion(
            out long nextTimeLineOffset, 
            ref TimeLine tlToFill,
            long startOffset, 
            Stream dataFile,
            PreIndexData preIndexData, 
            DateTime from, 
            DateTime to,
            IList<ReadChunkInfo> chunkLimits)
        {
            // One buffer size covers both the 8-byte region offset and a full chunk header plus
            // checksum read in ReadChunks.
            var headerReadBuffer = new byte[9 + StoredValue.HeaderSize];
            
            // Skips the reserved byte that follows the region type byte.
            dataFile.Read(headerReadBuffer, 0, 1);
            string timeLineId = PersistenceHelpers.ReadStringFromStream(dataFile);

            if (tlToFill == null)
            {
                tlToFill = new TimeLine(timeLineId);
            }
            else if (timeLineId != tlToFill.Id)
            {
                throw new ArgumentException("Time line IDs do not correspond.");
            }

            dataFile.Read(headerReadBuffer, 0, 8);
            nextTimeLineOffset = PersistenceHelpers.ReadInt64FromBuffer(headerReadBuffer, 0);
            List<IDataChunk> indexList = preIndexData != null ? new List<IDataChunk>() : null;
            // Chunk index entries are only collected when pre-index data is being built.
            ReadChunks(tlToFill, dataFile, from, to, indexList, chunkLimits, headerReadBuffer);

            if (preIndexData != null)
            {
                var valuesWithMinTs = new List<StoredValue>();
                var valuesWithMaxGt = new List<StoredValue>();
                StoredValue? valueWithMinTs = null, valueWithMaxGt = null;

                DateTime firstTimestamp = DateTime.MaxValue;
                DateTime lastTimestamp = DateTime.MinValue;
                DateTime goodThroughMax = DateTime.MinValue;

                // This recomputes the region statistics from every value of tlToFill. When
                // tlToFill already held values before this region was read, those values are
                // included as well.
                for (int i = 0; i < tlToFill.Values.Count; i++)
                {
                    StoredValue value = tlToFill.Values[i];
                    preIndexData.IncrementValues(value);

                    if (firstTimestamp == value.Timestamp)
                    {
                        // If a value has been saved with the minimum first timestamp,
                        // store it as we read more values with the same timestamp. We will 
                        // need this ValueRepresentation in case we need to combine a loosely 
                        // bound query insterval with past values.
                        if (valueWithMinTs.HasValue && valuesWithMinTs.Count == 0)
                        {
                            valuesWithMinTs.Add(valueWithMinTs.Value);
                        }

                        valuesWithMinTs.Add(value);
                    }

                    if (firstTimestamp > value.Timestamp)
                    {
                        firstTimestamp = value.Timestamp;

                        if (valuesWithMinTs.Count > 0)
                        {
                            valuesWithMinTs.Clear();
                        }

                        valueWithMinTs = value;
                    }

                    if (lastTimestamp < value.Timestamp)
                    {
                        lastTimestamp = value.Timestamp;
                    }

                    if (goodThroughMax == value.GoodThrough)
                    {
                        if (valueWithMaxGt.HasValue && valuesWithMaxGt.Count == 0)
                        {
                            valuesWithMaxGt.Add(valueWithMaxGt.Value);
                        }

                        valuesWithMaxGt.Add(value);
                    }

                    if (goodThroughMax < value.GoodThrough)
                    {
                        goodThroughMax = value.GoodThrough;

                        if (valuesWithMaxGt.Count > 0)
                        {
                            valuesWithMaxGt.Clear();
                        }

                        valueWithMaxGt = value;
                    }
                }

                if (valuesWithMinTs.Count == 0 && valueWithMinTs.HasValue)
                {
                    valuesWithMinTs.Add(valueWithMinTs.Value);
                }
                
                if (valuesWithMaxGt.Count == 0 && valueWithMaxGt.HasValue)
                {
                    valuesWithMaxGt.Add(valueWithMaxGt.Value);
                }

                IDataRegion region = PermanentFileItem.IndexFactory.CreateRegion(
                    timeLineId,
                    valuesWithMinTs.ToArray(),
                    valuesWithMaxGt.ToArray(),
                    firstTimestamp,
                    lastTimestamp,
                    goodThroughMax,
                    tlToFill.Values.Count,
                    indexList,
                    startOffset);

                preIndexData.AddRegion(timeLineId, region);
            }
        }

        /// <summary>
        /// Saves the chunk.
        /// </summary>
        /// <param name="dataFile">The data file.</param>
        /// <param name="csb">The csb.</param>
        /// <param name="chunkIndexes">The chunk indexes.</param>
        /// <param name="values">The values.</param>
        /// <param name="minTs">The minimum ts.</param>
        /// <param name="maxTs">The maximum ts.</param>
        /// <param name="maxGt">The maximum gt.</param>
        /// <param name="reusableBuffer">The reusable buffer.</param>
        private void SaveChunk(PreallocatedFileSet dataFile, CompressedStreamBuffer csb, List<IDataChunk> chunkIndexes, List<StoredValue> values, ref DateTime minTs, ref DateTime maxTs, ref DateTime maxGt, ref byte[] reusableBuffer)
        {
            if (csb != null)
            {
                // Decide compression method
                csb.Init(
                    m_PreferredCompressionMethod ??
                    (values.Count > 20 ? CompressionMethod.DeflateNormal : CompressionMethod.Uncompressed));

                // A 43-byte chunk header is laid out as follows: marker at 0, min timestamp at 1,
                // max timestamp at 9, max GoodThrough at 17, value count at 25, next chunk offset
                // at 29, compressed size at 37, compression at 41 and checksum at 42.
                PersistenceHelpers.EnsureBufferSize(ref reusableBuffer, 43);

                foreach (StoredValue value in values)
                {
                    PersistentLog.WriteValue(csb.Stream, value.Timestamp, value.GoodThrough, value.Interval, value.ForceSave, value.Value, reusableBuffer);
                }

                if (chunkIndexes != null)
                {
                    // The index entry records the chunk start, taken before the header is written,
                    // which matches the offset ReadChunks uses.
                    IDataChunk index = PermanentFileItem.IndexFactory.CreateValueChunk(minTs, maxTs, maxGt, values.Count, 1, dataFile.Position);
                    chunkIndexes.Add(index);
                }

                ChecksumMethod checksumMethod = ChecksumMethod.Sha1;
                reusableBuffer[0] = (byte)PermanentFileValueChunkMarker.DataChunk;
                // All multi-byte fields are little-endian. ReadChunks decodes them from the same
                // offsets.
                reusableBuffer[1] = (byte)(minTs.Ticks);
                reusableBuffer[2] = (byte)(minTs.Ticks >> 8);
                reusableBuffer[3] = (byte)(minTs.Ticks >> 16);
                reusableBuffer[4] = (byte)(minTs.Ticks >> 24);
                reusableBuffer[5] = (byte)(minTs.Ticks >> 32);
                reusableBuffer[6] = (byte)(minTs.Ticks >> 40);
                reusableBuffer[7] = (byte)(minTs.Ticks >> 48);
                reusableBuffer[8] = (byte)(minTs.Ticks >> 56);
                reusableBuffer[9] = (byte)(maxTs.Ticks);
                reusableBuffer[10] = (byte)(maxTs.Ticks >> 8);
                reusableBuffer[11] = (byte)(maxTs.Ticks >> 16);
                reusableBuffer[12] = (byte)(maxTs.Ticks >> 24);
                reusableBuffer[13] = (byte)(maxTs.Ticks >> 32);
                reusableBuffer[14] = (byte)(maxTs.Ticks >> 40);
                reusableBuffer[15] = (byte)(maxTs.Ticks >> 48);
                reusableBuffer[16] = (byte)(maxTs.Ticks >> 56);
                reusableBuffer[17] = (byte)(maxGt.Ticks);
                reusableBuffer[18] = (byte)(maxGt.Ticks >> 8);
                reusableBuffer[19] = (byte)(maxGt.Ticks >> 16);
                reusableBuffer[20] = (byte)(maxGt.Ticks >> 24);
                reusableBuffer[21] = (byte)(maxGt.Ticks >> 32);
                reusableBuffer[22] = (byte)(maxGt.Ticks >> 40);
                reusableBuffer[23] = (byte)(maxGt.Ticks >> 48);
                reusableBuffer[24] = (byte)(maxGt.Ticks >> 56);
                reusableBuffer[25] = (byte)values.Count;
                reusableBuffer[26] = (byte)(values.Count >> 8);
                reusableBuffer[27] = (byte)(values.Count >> 16);
                reusableBuffer[28] = (byte)(values.Count >> 24);
                // Next chunk offset.
                reusableBuffer[29] = 0;
                reusableBuffer[30] = 0;
                reusableBuffer[31] = 0;
                reusableBuffer[32] = 0;
                reusableBuffer[33] = 0;
                reusableBuffer[34] = 0;
                reusableBuffer[35] = 0;
                reusableBuffer[36] = 0;
                // Compressed chunk size.
                reusableBuffer[37] = 0;
                reusableBuffer[38] = 0;
                reusableBuffer[39] = 0;
                reusableBuffer[40] = 0;
                // Compression
                reusableBuffer[41] = (byte)csb.Compression;
                reusableBuffer[42] = (byte)checksumMethod;
                long lastChunkPositionWorkingOffset = dataFile.Position + 29;
                long chunkSizePositionWorkingOffset = dataFile.Position + 37;
                dataFile.Write(reusableBuffer, 0, 43);

                // Write checksum.
                byte[] checksum = csb.FinishAndComputeHash(checksumMethod);
                // The checksum sits between the header and the body, so its length depends on the
                // checksum method.
                dataFile.Write(checksum, 0, checksum.Length);

                // Write compressed chunk.
                long startOfChunk = dataFile.Position;
                csb.SaveToStream(dataFile);

                // Write chunk length.
                long endOfChunk = dataFile.Position;
                dataFile.Position = chunkSizePositionWorkingOffset;
                // Body length as Int32. The cast assumes a compressed chunk stays under 2 GB.
                PersistenceHelpers.WriteInt32ToStream(dataFile, (int)(endOfChunk - startOfChunk));

                // Go back
                dataFile.Position = endOfChunk;
                // The next-chunk offset is set to the end of this chunk. ReadChunks jumps there to
                // skip chunks that do not overlap the query.
                WriteCurrentPositionAtOffsetAndGoBack(dataFile, lastChunkPositionWorkingOffset);
            }
            else
            {
                // Write terminator.
                reusableBuffer[0] = (byte)PermanentFileValueChunkMarker.None;
                dataFile.Write(reusableBuffer, 0, 1);
            }

            // Resets the trackers even for the terminator call, so state never leaks into the next
            // region.
            minTs = DateTime.MaxValue;
            maxTs = DateTime.MinValue;
            maxGt = DateTime.MinValue;
            values.Clear();
        }

        /// <summary>
        /// Writes the current position at offset and go back.
        /// </summary>
        /// <param name="dataFile">The data file.</param>
        /// <param name="offset">The offset.</param>
        private static void WriteCurrentPositionAtOffsetAndGoBack(PreallocatedFileSet dataFile, long offset)
        {
            // Writes the current position as an Int64 at the given offset and restores the
            // position, so sequential writing continues where it stopped.
            var current = dataFile.Position;
            dataFile.Position = offset;
            PersistenceHelpers.WriteInt64ToStream(dataFile, current);
            dataFile.Position = current;
        }

        /// <summary>
        /// Returns the location of the permanent file as base path and base file name.
        /// </summary>
        /// <returns>The base path and the base file name.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", m_BasePath, m_BaseFileName);
        }

        /// <summary>
        /// Assembles the values about a time line found in this file and fills them into the provided time line.
        /// </summary>
        /// <param name="timeLine">Time line to fill with data.</param>
        /// <param name="sourcePfi">Data file item.</param>
        /// <param name="from">Specifies an optional lower limit for the assembly.</param>
        /// <param name="to">Specifies an optional upper limit for the assembly.</param>
        /// <param name="useIndexToOptimizeRead">If set to <c>true</c>, uses index to optimize read anf filling the timeline.</param>
        public static void FillData(TimeLine timeLine, PermanentFileItem sourcePfi, DateTime from, DateTime to, bool useIndexToOptimizeRead)
        {
            FillData(timeLine, null, sourcePfi, from, to, useIndexToOptimizeRead);
        }

        /// <summary>
        /// Assembles the values about a time line found in this file and fills them into the provided time line.
        /// </summary>
        /// <param name="timeLine">Time line to fill with data.</param>
        /// <param name="sourceDataStream">Source data stream.</param>
        /// <param name="sourcePfi">Data file item.</param>
        /// <param name="from">Specifies an optional lower limit for the assembly.</param>
        /// <param name="to">Specifies an optional upper limit for the assembly.</param>
        /// <param name="useIndexToOptimizeRead">If set to <c>true</c>, uses index to optimize read anf filling the timeline.</param>
        internal static void FillData(TimeLine timeLine, Stream sourceDataStream, PermanentFileItem sourcePfi, DateTime from, DateTime to, bool useIndexToOptimizeRead)
        {
            // Argument check.
            if (timeLine == null)
            {
                throw new ArgumentNullException("timeLine");
            }
            
            if (sourcePfi == null)
            {
                throw new ArgumentNullException("sourcePfi");
            }

            // Equal from and to values are allowed and form a single-instant query.
            if (to < from)
            {
                throw new ArgumentOutOfRangeException("from/to");
            }

            if (sourcePfi.Index == null)
            {
                throw new ArgumentNullException("Index must be initialized.");
            }

            IList<IDataRegion> regionList = sourcePfi.Index.GetRegions(timeLine.Id, from, to);
            bool shouldDisposeSourceDataStream = false;

            // When no region of the time line falls in the range, the file is never opened and the
            // time line stays unchanged.
            if (regionList.Count > 0)
            {
                try
                {
                    IList<ReadChunkInfo> chunksToReadDirectly = null;
                    if (useIndexToOptimizeRead)
                    {
                        chunksToReadDirectly = FindAppropriateChunks(from, to, regionList);
                        // With the index optimisation on, an empty chunk list means nothing
                        // overlaps, so the read is skipped.
                        if (chunksToReadDirectly == null || chunksToReadDirectly.Count == 0)
                        {
                            return;
                        }
                    }

                    // Only a stream opened here is closed here. A stream supplied by the caller is
                    // left open for further reads.
                    if (sourceDataStream == null)
                    {
                        sourceDataStream = sourcePfi.PermanentFile.OpenDataFileStream(false);
                        shouldDisposeSourceDataStream = true;
                    }

                    if (useIndexToOptimizeRead)
                    {
                        Debug.Assert(chunksToReadDirectly != null, "chunksToReadDirectly != null");
                        FillDataDirectlyFromChunks(timeLine, sourceDataStream, from, to, chunksToReadDirectly);
                    }
                    else
                    {
                        FillDataFromAllRegions(timeLine, regionList, sourceDataStream, from, to);
                    }
                }
                finally
                {
                    if (shouldDisposeSourceDataStream && sourceDataStream != null)
                    {
                        sourceDataStream.Close();
                    }
                }
            }
        }
        
        /// <summary>
        /// Finds the appropriate chunks - generates a list of chunks that has to be read from disk when filling a timeline.
        /// </summary>
        /// <param name="from">Read from timestamp.</param>
        /// <param name="to">Read to timestamp.</param>
        /// <param name="regionList">The region list.</param>
        /// <returns> Generates a list of chunks that has to be read from disk when filling a timeline.</returns>
        private static IList<ReadChunkInfo> FindAppropriateChunks(DateTime from, DateTime to, IList<IDataRegion> regionList)
        {
            var chunksToReadDirectly = new List<ReadChunkInfo>();

            foreach (IDataRegion region in regionList)
            {
                // Can be 0, if there is only one region (count == 1) and the max ID is from 
                // a time line without any data.
                if (region.ValueChunks != null)
                {
                    int i = region.ValueChunks.Length - 1;
                    for (int j = 0; j < region.ValueChunks.Length; j++)
                    {
                        IDataChunk chunk = region.ValueChunks[j];
                        long nextChunkStartOffset;

                        // A chunk's read range ends at the start of the next chunk. The last chunk
                        // is open-ended, and ReadChunks stops at the region's chunk terminator.
                        if (j != i)
                        {
                            nextChunkStartOffset = region.ValueChunks[j + 1].StartOffset;
                        } 
                        else
                        {
                            nextChunkStartOffset = long.MaxValue;
                        }

                        // Only limit query if the time line is the same and the
                        // intersection of about the intervals concern.
                        if (chunk.IsTimeOverlap(from, to))
                        {
                            // Try glue with the previous limit to minimize segment count.
                            int lastLimitIndex = chunksToReadDirectly.Count - 1;
                            // Adjacent overlapping chunks are joined into one range. For example,
                            // ranges 100-200 and 200-300 become 100-300, which saves one seek and
                            // one loop pass.
                            if (lastLimitIndex >= 0 && chunksToReadDirectly[lastLimitIndex].StopOffset == chunk.StartOffset)
                            {
                                ReadChunkInfo info = chunksToReadDirectly[lastLimitIndex];
                                chunksToReadDirectly[lastLimitIndex] = new ReadChunkInfo(info.StartOffset, nextChunkStartOffset);
                            }
                            else
                            {
                                chunksToReadDirectly.Add(new ReadChunkInfo(chunk.StartOffset, nextChunkStartOffset));
                            }
                        }
                    }
                }
            }

            return chunksToReadDirectly;
        }

        /// <summary>
        /// Fills the data from all regions.
        /// </summary>
        /// <param name="timeLine">The time line.</param>
        /// <param name="regionList">The region list.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="from">From specification.</param>
        /// <param name="to">To specification.</param>
        internal static void FillDataFromAllRegions(TimeLine timeLine, IList<IDataRegion> regionList, Stream stream, DateTime from, DateTime to)
        {
            if (timeLine == null)
            {
                return;
            }

            if (regionList == null)
            {
                return;
            }

            foreach (IDataRegion dataRegion in regionList)
            {
                // Each region is read from its indexed start because regions of one time line are
                // not contiguous in the file.
                stream.Position = dataRegion.StartOffset;
                ReadRegion(ref timeLine, stream, null, from, to);
            }
        }

        /// <summary>
        /// Fills the data directly from chunks.
        /// </summary>
        /// <param name="timeLine">The time line.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="from">From specification.</param>
        /// <param name="to">To specification.</param>
        /// <param name="chunksToReadDirectly">The chunks to read directly.</param>
        private static void FillDataDirectlyFromChunks(TimeLine timeLine, Stream stream, DateTime from, DateTime to, IList<ReadChunkInfo> chunksToReadDirectly)
        {
            if (timeLine == null)
            {
                return;
            }

            if (chunksToReadDirectly == null)
            {
                return;
            }

            var workingBuffer = new byte[9 + StoredValue.HeaderSize];
            ReadChunks(timeLine, stream, from, to, null, chunksToReadDirectly, workingBuffer);
        }

        /// <summary>
        /// Fills the tracker with available time lines that exist.
        /// </summary>
        /// <param name="timeLineTracker">The time line tracker.</param>
        /// <param name="from">From specification.</param>
        /// <param name="to">To specification.</param>
        /// <param name="index">The index.</param>
        /// <exception cref="System.NullReferenceException">Index without VariableNames.</exception>
        internal void FillExistingTimeLines(Dictionary<string, bool> timeLineTracker, DateTime from, DateTime to, IDataFileIndex index)
        {
            if (index == null)
            {
                throw new ArgumentNullException("Index must be initialized.");
            }

            if (index.VariableNames == null)
            {
                // An index without variable names is treated as unusable rather than as empty.
                throw new NullReferenceException("Index without VariableNames.");
            }

            foreach (string id in index.VariableNames)
            {
                if (index.ContainsTimeLine(id, from, to))
                {
                    timeLineTracker[id] = true;
                }
            }
        }

        /// <summary>
        /// Invalidates the permanent file header. This will make it corrupted for any console or producer trying to access it.
        /// </summary>
        /// <param name="invalidateIndexToo">if set to <c>true</c> also invalidates the index.</param>
        /// <exception cref="Exception">The last error that occurred while invalidating.</exception>
        public void Invalidate(bool invalidateIndexToo)
        {
            Exception lastException = null;

            // Prepare invalidation sequence.
            var trash = new byte[200];

            // Invalidate data fileBuffer.
            try
            {
                using (PreallocatedFileSet fileBuffer = OpenDataFileStream(true))
                {
                    fileBuffer.Write(trash, 0, trash.Length);
                }
            }
            catch (Exception ex)
            {
                // Get and overwrite with newer error.
                lastException = ex;
            }

            // The index is invalidated independently of the data file, so a failure on the data
            // file does not stop the index from being overwritten.
            if (invalidateIndexToo)
            {
                // Invalidate index file.
                try
                {
                    using (PreallocatedFileSet fileBuffer = OpenFullIndexStream(true))
                    {
                        fileBuffer.Write(trash, 0, trash.Length);
                    }
                }
                catch (Exception ex)
                {
                    // Get and overwrite with newer error.
                    lastException = ex;
                }
            }

            if (lastException != null)
            {
                // Only the last failure is rethrown; an earlier data-file error is lost if the
                // index also fails.
                throw lastException;
            }
        }
        
        /// <summary>
        /// Writes the file index.
        /// </summary>
        /// <param name="pfIndex">The permanent file index.</param>
        /// <param name="reload">if set to <c>true</c> [reload].</param>
        internal void WriteFileIndex(IDataFileIndex pfIndex, out bool reload)
        {
            using (var stream = OpenFullIndexStream(true))
            {
                PermanentFileItem.IndexFactory.WriteIndex(stream, pfIndex, out reload);
            }
        }

        /// <summary>
        /// Reads the file index.
        /// </summary>
        /// <returns>
        /// Permanent file index.
        /// </returns>
        internal IDataFileIndex ReadFileIndex()
        {                        
            IDataFileIndex index;
            
            using (var stream = OpenFullIndexStream(false))
            {
                index = PermanentFileItem.IndexFactory.ReadIndex(stream);
            }

            return index;
        }

        /// <summary>
        /// Reindexes the permanent file by reading all values.
        /// </summary>
        /// <returns>Newly created index.</returns>
        public IDataFileIndex Reindex()
        {
            PreIndexData preIndexData = new PreIndexData();
            HeaderFields headerReadTemp;
            // Progress is traced because a reindex reads every value in the file.
            ReadAllImpl(null, out headerReadTemp, preIndexData, true);
            IDataFileIndex reindex = PermanentFileItem.IndexFactory.CreateIndexFromData(headerReadTemp, preIndexData);
            bool reload;
            // The index is read back after writing so that the returned object reflects what is
            // stored on disk.
            this.WriteFileIndex(reindex, out reload);

            return this.ReadFileIndex();
        }

        /// <summary>
        /// Dumps the permanent file to the specified <see cref="StreamWriter"/>.
        /// </summary>
        /// <param name="sw">The target <see cref="StreamWriter"/>.</param>
        public void Dump(StreamWriter sw)
        {
            long dataEndPosition;
            PreIndexData preIndexData = new PreIndexData();
            using (PreallocatedFileSet fileBuffer = OpenDataFileStream(false))
            {
                CheckHeader(fileBuffer, out dataEndPosition);

                TimeLine tree;
                // ReadRegion needs a fresh null time line on each pass because regions of
                // different time lines follow one another; a null result marks the terminator.
                do
                {
                    tree = null;
                    ReadRegion(ref tree, fileBuffer, preIndexData, DateTime.MinValue, DateTime.MaxValue);
                } while (tree != null);
            }

            long regionCount = 0;
            foreach (string timeLineId in preIndexData.TimeLineRegions.Keys)
            {
                sw.WriteLine("Time line: {0} ", timeLineId);
                foreach (IDataRegion region in preIndexData.TimeLineRegions[timeLineId])
                {
                    regionCount++;
                    sw.WriteLine("  TlValCnt:{0} [{1}->{2}]", region.ValueCount, region.MinTs, region.MaxGt);

                    // ValueChunks is read here without a null check, although
                    // FindAppropriateChunks allows it to be null.
                    foreach (IDataChunk chunkIndex in region.ValueChunks)
                    {
                        sw.WriteLine("  StartOfs: {0} [{1}->{2}]", chunkIndex.StartOffset, chunkIndex.MinTs, chunkIndex.MaxGt);
                    }
                }
            }

            sw.WriteLine("Stats:");
            sw.WriteLine("Total line region count: {0}", regionCount);
        }

        /// <summary>
        /// Verifies the checksum.
        /// </summary>
        public void VerifyChecksum()
        {
            using (PreallocatedFileSet fileBuffer = OpenDataFileStream(false))
            {
                PersistenceHelpers.VerifyChecksumAndReadAllHeaders(fileBuffer);
            }
        }

        /// <summary>
        /// Merges the old content of persistent with the new content of the locked memory log.
        /// </summary>
        /// <param name="persistentData">The old content of persistent.</param>
        /// <param name="timeLines">The new content from locked memory log.</param>
        /// <param name="chunkValueCount">The chunk value count.</param>
        /// <param name="regionValueCount">The region value count.</param>
        /// <param name="fullIndex">New index of permanent file after merge is performed.</param>
        /// <param name="saveFullIndex">True if the new index will be stored as a file.</param>
        internal void Merge(
            PermanentFileItem persistentData,
            IEnumerable<TimeLine> timeLines,
            int chunkValueCount,
            int regionValueCount,
            out IDataFileIndex fullIndex,
            bool saveFullIndex
            )
        {
            PreallocatedFileSet fileBufferPersistentInput = null;

            try
            {
                if (persistentData != null)
                {
                    // Only source fileBuffer is being used.
                    fileBufferPersistentInput = persistentData.PermanentFile.OpenDataFileStream(false);
                }

                PreIndexData preIndexData = new PreIndexData();
                using (PreallocatedFileSet dataFile = OpenDataFileStream(true))
                {
                    // Create header and set stream at position 0.
                    PrepareMerging(dataFile, this);

                    // Store information about current persisted data.
                    var treatedTimeLines = new Dictionary<string, bool>();

                    // Each time line passed in is written exactly once. Merging pulls its old
                    // values from the persistent file first so that new values override or extend
                    // them.
                    foreach (TimeLine timeLine in timeLines)
                    {
                        // Merge and write data to blob stream while the new index is being created in the same loop. 
                        if (persistentData == null)
                        {
                            // No merge is necessary, since we have no persisted data.
                            this.WriteTimeLine(timeLine.Id, timeLine.Values, dataFile, chunkValueCount, regionValueCount, preIndexData);
                        }
                        else
                        {
                            // Merge needed, load data from older times, merge and save the new data.
                            this.MergeTimeLineWithPersistentDataAndSave(
                                treatedTimeLines,
                                dataFile,
                                fileBufferPersistentInput,
                                persistentData,
                                timeLine.Id,
                                timeLine.Values,
                                chunkValueCount,
                                regionValueCount,
                                preIndexData);
                        }
                    }

                    // Some time lines might not be touched by the memory log. Especially if the service has
                    // been started at a later time than the initial trimming time was. Therefore, we need to 
                    // re-store them.
                    if (persistentData != null)
                    {
                        foreach (string timeLineId in persistentData.Index.VariableNames)
                        {
                            if (!treatedTimeLines.ContainsKey(timeLineId))
                            {
                                var tl = new TimeLine(timeLineId);
                                FillData(tl, fileBufferPersistentInput, persistentData, DateTime.MinValue, DateTime.MaxValue, false);
                                this.WriteTimeLine(tl.Id, tl.Values, dataFile, chunkValueCount, regionValueCount, preIndexData);
                            }
                        }
                    }

                    // All data has been saved. Update the content length field of the header.
                    long endPosition = dataFile.Position;
                    // The content length is the position after the last region, which points at
                    // the rewound four-zero terminator.
                    PersistenceHelpers.UpdateHeader(dataFile, endPosition, dataFile.PreallocatedSpace);
                    // Flushing before the checksum check ensures that verification reads what is
                    // on disk.
                    dataFile.Flush(true);

                    // The index is built only after the checksum check succeeds, so a corrupt
                    // write throws before an index is saved.
                    HeaderFields headerReadTemp = PersistenceHelpers.VerifyChecksumAndReadAllHeaders(dataFile);
                    fullIndex = PermanentFileItem.IndexFactory.CreateIndexFromData(headerReadTemp, preIndexData);
                    if (saveFullIndex)
                    {
                        bool hasToReload;
                        this.WriteFileIndex(fullIndex, out hasToReload); // Write new index.
                        
                        // The index writer may ask for a reload; the stored form then replaces the
                        // in-memory one.
                        if (hasToReload)
                        {
                            fullIndex = this.ReadFileIndex();
                        }
                    }
                }
            }
            finally
            {
                if (fileBufferPersistentInput != null)
                {
                    fileBufferPersistentInput.Close();
                }
            }
        }

        /// <summary>
        /// Prepares the merging.
        /// </summary>
        /// <param name="dataFile">The data file.</param>
        /// <param name="pf">The permanent file.</param>
        private static void PrepareMerging(PreallocatedFileSet dataFile, PermanentFile pf)
        {
            dataFile.Position = 0; // Move to beginning to overwrite any old contents.
            CreateHeader(dataFile);
            // Writes the four-zero end marker so that an empty file reads as having no regions,
            // then rewinds so the first region overwrites it.
            PersistenceHelpers.WriteInt32ToStream(dataFile, 0);
            dataFile.Position -= 4; // Go back to overwrite 4-zero markers next time;
        }

        /// <summary>
        /// Performs a merge of the specified source versus destination.
        /// </summary>
        /// <param name="destination">The description of the destination extents and conditions.</param>
        /// <param name="source">The source description.</param>
        /// <param name="chunkValueCount">Count of the chunk value.</param>
        /// <param name="regionValueCount">Count of the region value.</param>
        /// <param name="preserveTimeLine">A predicate to filter out time lines to use. Optional - if not given, all time lines will be merged.</param>
        /// <param name="cancellationToken">Cancellaton</param>
        /// <exception cref="ArgumentNullException">destination</exception>
        /// <exception cref="ArgumentOutOfRangeException">chunkValueCount</exception>
        /// <exception cref="ArgumentException">Destination permanent file not available.</exception>
        public static void Merge(DestinationMergeDescription destination, SourceMergeDescription source, int chunkValueCount, int regionValueCount, Func<string, bool> preserveTimeLine, CancellationToken? cancellationToken)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            const int MinChunkValueCount = 10;

            // Both limits are exclusive: chunkValueCount must be at least 11 and regionValueCount
            // at least 101, and never smaller than chunkValueCount.
            if (chunkValueCount <= MinChunkValueCount)
            {
                throw new ArgumentOutOfRangeException("chunkValueCount");
            }

            const int MinRegionValueCount = 100;

            if (regionValueCount <= MinRegionValueCount || regionValueCount < chunkValueCount)
            {
                throw new ArgumentOutOfRangeException("regionValueCount");
            }

            // 
            // How the algorithm works: The values that are to be kept, are gathered from sources by time line.
            // They are processed sequentially by time line as values are read in streams. From each read time line
            // the values are written to the destination.
            // 
            try
            {
                // All destinations are emptied and given headers before any source is read,
                // because each one is appended to across all time lines.
                foreach (var destinationAssignment in destination.DestinationAssignments)
                {
                    // Open and prepare empty file for values.
                    destinationAssignment.OpenDataFileStream(true);
                    destinationAssignment.CreatePreIndex();
                    PrepareMerging(destinationAssignment.OpenedDataFile_MustRemainInternal, destinationAssignment.PermanentFileItem.PermanentFile);
                }

                foreach (var sourcePermanentFileItem in source.SourcePermanentFiles)
                {
                    PermanentFileItem pfi = sourcePermanentFileItem.PermanentFileItem;
                    bool lockTaken = false;

                    try
                    {
                        // The source lock is held only while its stream is opened and its index is
                        // checked; later reads go through the helpers that take the locks
                        // themselves.
                        Monitor.Enter(pfi, ref lockTaken);
                        sourcePermanentFileItem.OpenedStream = sourcePermanentFileItem.PermanentFileItem.PermanentFile.OpenDataFileStream(false);
                        if (sourcePermanentFileItem.PermanentFileItem.Index == null)
                        {
                            throw new NullReferenceException("Index missing for '" + sourcePermanentFileItem.PermanentFileItem.PermanentFile.BaseFileName + "'");
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(pfi);
                        }
                    }
                }

                var keptTimeLine = new Dictionary<string, bool>();
                source.FillTimeLineIds_withPfLocks(keptTimeLine);

                foreach (string timeLineId in keptTimeLine.Keys)
                {
                    bool preserve = (preserveTimeLine == null || preserveTimeLine(timeLineId));

                    if (preserve)
                    {
                        // Only time lines that are not purged should be copied to disk.
                        // If the cancellation token is requested, we abort here.
                        if (cancellationToken.HasValue)
                        {
                            cancellationToken.Value.ThrowIfCancellationRequested();
                        }

                        // We will save the values per time line and in time order.
                        AssignmentConditions[] destinations = destination.GetAssignmentConditions(timeLineId, DateTime.MinValue, DateTime.MaxValue).ToArray();
                        if (destinations == null || destinations.Length < 1)
                        {
                            throw new ArgumentException("Destination permanent file not available.");
                        }

                        var values = source.FillData_withPfLocks(timeLineId, DateTime.MinValue, DateTime.MaxValue);

                        // Prepare data that will be all written in a transaction for each file.
                        foreach (StoredValue value in values.Values)
                        {
                            // Each value goes to the first destination that accepts its timestamp;
                            // values that no destination accepts are dropped.
                            for (int i = 0; i < destinations.Length; i++)
                            {
                                // We own the resources internally, so we don't want to lock it again to have optimal performance.
                                if (destinations[i].Accepts(value.Timestamp))
                                {
                                    destinations[i].Parent.TemporaryTimeLine_MustRemainInternal.InsertData(value);
                                    break;
                                }
                            }
                        }
                        
                        // Commit all destination containers.
                        for (int i = 0; i < destinations.Length; i++)
                        {
                            AssignmentConditions destinationItem = destinations[i];
                            // This relies on Accepts or InsertData creating the temporary time
                            // line on its destination; untouched destinations are skipped.
                            if (destinationItem.Parent.TemporaryTimeLine_MustRemainInternal != null)
                            {
                                PermanentFileItem pfi = destinationItem.Parent.PermanentFileItem;
                                bool lockTaken = false;

                                try
                                {
                                    Monitor.Enter(pfi, ref lockTaken);
                                    destinationItem.Parent.PermanentFileItem.PermanentFile.WriteTimeLine(
                                     destinationItem.Parent.TemporaryTimeLine_MustRemainInternal.Id,
                                     destinationItem.Parent.TemporaryTimeLine_MustRemainInternal.Values,
                                     destinationItem.Parent.OpenedDataFile_MustRemainInternal,
                                     chunkValueCount,
                                     regionValueCount,
                                     destinationItem.Parent.PreIndex);
                                }
                                finally
                                {
                                    if (lockTaken)
                                    {
                                        Monitor.Exit(pfi);
                                    }
                                }

                                // Make sure the Dispose method doesn't dispose the wrong time line.
                                destinationItem.Parent.TemporaryTimeLine_MustRemainInternal = null;
                            }
                        }
                    }
                }

                foreach (VariablePermanentFileAssignment destinationAssignment in destination.DestinationAssignments)
                {
                    // Headers are updated for all destinations before any checksum is verified, so
                    // the verification covers the final lengths.
                    destinationAssignment.UpdateHeader();
                }

                // Save pre-indexes, verify checksums etc. on all destinations.
                foreach (VariablePermanentFileAssignment destinationAssignment in destination.DestinationAssignments)
                {
                    // With in mind that other threads might try to access the file and decide to delete it.
                    HeaderFields tempFields = PersistenceHelpers.VerifyChecksumAndReadAllHeaders(destinationAssignment.OpenedDataFile_MustRemainInternal);
                    IDataFileIndex index = PermanentFileItem.IndexFactory.CreateIndexFromData(tempFields, destinationAssignment.PreIndex);
                    destinationAssignment.PermanentFileItem.WriteIndex(index);
                    destinationAssignment.PermanentFileItem.ReloadIndex(); // Also updates the state.

                    // Overwrite state - always manage to maintain the original state in all cases.
                    if (destinationAssignment.PreIndex.VariableCount == 0)
                    {
                        destinationAssignment.MergeStatus = PermanentFileState.Empty;
                    }
                    else
                    {
                        destinationAssignment.MergeStatus = PermanentFileState.ContainsDataAndIsReadyToBeUsed;
                    }
                }
            }
            finally
            {
                foreach (VariablePermanentFileAssignment destinationAssignment in destination.DestinationAssignments)
                {
                    try
                    {
                        destinationAssignment.ClosePreIndex();
                        destinationAssignment.CloseDataFileStream();
                    }
                    catch
                    {
                        // Never fail.
                    }
                }

                foreach (SourceMergeItem sourcePermanentFileItem in source.SourcePermanentFiles)
                {
                    try
                    {
                        if (sourcePermanentFileItem.OpenedStream != null)
                        {
                            sourcePermanentFileItem.OpenedStream.Close();
                        }
                    }
                    catch
                    {
                        // Never fail.
                    }
                }
            }
        }

        /// <summary>
        /// Reads all data from the file to the given memory log.
        /// </summary>
        /// <param name="memoryLog">The target memory log.</param>
        /// <exception cref="System.ArgumentNullException">memoryLog</exception>
        public void ReadAll(MemoryLog memoryLog)
        {
            if (memoryLog == null)
            {
                throw new ArgumentNullException("memoryLog");
            }

            List<TimeLine> readData = ReadAll();
            for (int i = 0; i < readData.Count; i++)
            {
                memoryLog.InsertData(readData[i]);
            }
        }

        /// <summary>
        /// Reads all data of the file.
        /// </summary>
        /// <returns>The full set of data in the permanent file.</returns>
        public List<TimeLine> ReadAll()
        {
            var data = new List<TimeLine>();
            HeaderFields headerReadTemp;
            this.ReadAllImpl(data, out headerReadTemp, null, false);
            return data;
        }

        /// <summary>
        /// Reads all - internal implementation.
        /// </summary>
        /// <param name="timeLines">The time lines.</param>
        /// <param name="permFileHeader">The permanent file header.</param>
        /// <param name="preIndexData">The pre index data.</param>
        /// <param name="showProgress">if set to <c>true</c> [show progress].</param>
        private void ReadAllImpl(List<TimeLine> timeLines, out HeaderFields permFileHeader, PreIndexData preIndexData, bool showProgress)
        {
            using (PreallocatedFileSet fileBuffer = OpenDataFileStream(false))
            {
                long dataEndPosition;
                CheckHeader(fileBuffer, out dataEndPosition);

                double previousProgress = 0;
                // Max with 1 avoids a division by zero when the content length is zero.
                double dataEndDouble = Math.Max(1, dataEndPosition);

                while (true)
                {
                    TimeLine tree = null;
                    ReadRegion(ref tree, fileBuffer, preIndexData, DateTime.MinValue, DateTime.MaxValue);

                    if (showProgress)
                    {
                        // Progress is traced only when it moves by more than five percent since
                        // the last trace, which limits log output on large files.
                        double progress = 100d * fileBuffer.Position / dataEndDouble;
                        if (Math.Abs(progress-previousProgress) > 5d)
                        {
                            previousProgress = progress;
                            RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Reading position: {0:N0}%", progress);
                        }
                    }

                    // The progress trace runs before the end check, so the last position is also
                    // logged once the terminator is reached.
                    if (tree == null)
                    {
                        break;
                    }

                    if (timeLines != null)
                    {
                        timeLines.Add(tree);
                    }
                }

                if (showProgress)
                {
                    RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Reading position: {0:N0}%", 100d * fileBuffer.Position / dataEndDouble);
                }

                // The checksum is verified after all regions are read, so the time lines read from
                // a corrupt file are not returned.
                permFileHeader = PersistenceHelpers.VerifyChecksumAndReadAllHeaders(fileBuffer);
            }
        }

        /// <summary>
        /// Checks the header and returns the content length.
        /// </summary>
        /// <param name="dataFile">The data file.</param>
        /// <param name="contentLength">Length of the content.</param>
        /// <exception cref="System.ArgumentException">Invalid file format.</exception>
        private static void CheckHeader(PreallocatedFileSet dataFile, out long contentLength)
        {
            dataFile.Position = 0;

            byte version;
            string format;
            HeaderFields headerFields;
            
            PersistenceHelpers.ReadHeader(dataFile, out version, out format, out headerFields);
            

            // The content length is read before the format check; a file with a different format
            // still throws.
            contentLength = headerFields.GetValue<long>(RcwDbFileHeaderField.ContentLength);
            
            if (format != "pf")
            {
                throw new ArgumentException("Invalid file format.");
            }
        }
        
        /// <summary>
        /// Reads the chunks of a region matching the provided timestamp bounds.
        /// </summary>
        /// <param name="tlToFill">The time line to fill.</param>
        /// <param name="dataFile">The source data stream.</param>
        /// <param name="from">Lower timestamp bound.</param>
        /// <param name="to">Upper timestamp bound.</param>
        /// <param name="chunkIndexes">Optional list that, when provided, will be filled with chunk indexes of the read chunks.</param>
        /// <param name="chunkLimits">A set of potential limitations of the chunks that should be read..</param>
        /// <param name="workingBuffer">A working buffer.</param>
        private static void ReadChunks(TimeLine tlToFill, Stream dataFile, DateTime from, DateTime to, List<IDataChunk> chunkIndexes, IList<ReadChunkInfo> chunkLimits, byte[] workingBuffer)
        {
            if (chunkLimits == null)
            {
                // Without limits, scanning starts at the current position and runs until the first
                // non-data marker.
                chunkLimits = new [] { new ReadChunkInfo(dataFile.Position, long.MaxValue) };
            }

            for (int j = 0; j < chunkLimits.Count; j++)
            {
                dataFile.Position = chunkLimits[j].StartOffset;
                
                bool invalidChunk = false;

                long chunkStartOffset;
                do
                {
                    chunkStartOffset = dataFile.Position;
                    // A full header and checksum block is read even for the terminator. The
                    // position is then rewound to just after the marker byte.
                    dataFile.Read(workingBuffer, 0, 9 + StoredValue.HeaderSize);
                    var chunkMarker = (PermanentFileValueChunkMarker)workingBuffer[0];

                    if (chunkMarker == PermanentFileValueChunkMarker.DataChunk)
                    {
                        var minTs = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 1), DateTimeKind.Utc);
                        var maxTs = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 9), DateTimeKind.Utc);
                        var maxGt = new DateTime(PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 17), DateTimeKind.Utc);
                        var valueCount = PersistenceHelpers.ReadInt32FromBuffer(workingBuffer, 25);
                        var nextChunkStartOffset = PersistenceHelpers.ReadInt64FromBuffer(workingBuffer, 29);

                        if (chunkIndexes != null)
                        {
                            IDataChunk chunk = PermanentFileItem.IndexFactory.CreateValueChunk(minTs, maxTs, maxGt, valueCount, 1, chunkStartOffset);
                            chunkIndexes.Add(chunk);
                        }
                        
                        // A chunk is skipped only on its min timestamp and max GoodThrough, so
                        // values that start earlier but are still valid in the range are kept.
                        bool isOverlap = TimeLine.IntervalOverlap(from, to, minTs, maxGt);
                        if (!isOverlap)
                        {
                            // No use in reading this chunk. Go to next chunk.
                            dataFile.Position = nextChunkStartOffset;
                            // continue in a do-while still evaluates the loop condition, so the
                            // stop offset also applies to skipped chunks.
                            continue;
                        }

                        // The chunk overlaps the bounds. Load now.
                        var chunkSize = PersistenceHelpers.ReadInt32FromBuffer(workingBuffer, 37);
                        
                        var compressionMethod = (CompressionMethod)workingBuffer[41];
                        var checksumMethod = (ChecksumMethod)workingBuffer[42];
                        ReadDataChunk(tlToFill, valueCount, dataFile, compressionMethod, checksumMethod, chunkSize, from, to);
                    }
                    else
                    {
                        // After rewinding, the stream sits one byte past the terminator, which is
                        // where the next region begins in WriteTimeLineRegion.
                        dataFile.Position -= (9 + StoredValue.HeaderSize) - 1;
                        invalidChunk = true;
                    }
                }
                while (dataFile.Position < chunkLimits[j].StopOffset && !invalidChunk);
            }
        }
        
        /// <summary>
        /// Reads and inserts values in a data chunk.
        /// </summary>
        /// <param name="tl">The time line.</param>
        /// <param name="valueCount">The value count.</param>
        /// <param name="dataFile">The data file.</param>
        /// <param name="compressionMethod">The compression method.</param>
        /// <param name="checksumMethod">The checksum method.</param>
        /// <param name="chunkSize">Size of the chunk.</param>
        /// <param name="from">From specification.</param>
        /// <param name="to">To specification.</param>
        private static void ReadDataChunk(TimeLine tl, int valueCount, Stream dataFile, CompressionMethod compressionMethod, ChecksumMethod checksumMethod, int chunkSize, DateTime from, DateTime to)
        {
            using (var readBuffer = new MemoryStream(5000))
            {
                byte[] tmp = new byte[26];
                CompressedStreamBuffer.ReadChunkFromStream(dataFile, readBuffer, checksumMethod, compressionMethod, chunkSize,
                    stream =>
                    {
                        // Every stored value is decoded, because the checksum covers the whole
                        // body; the range filter is applied only when values are inserted.
                        while (valueCount-- > 0)
                        {
                            StoredValue value = default(StoredValue);
                            PersistentLog.ReadValue(stream, out value.Timestamp, out value.GoodThrough, out value.Interval, out value.ForceSave, out value.Value, ref tmp);
                            
                            // The prolongation limit is not stored in the file and is recomputed
                            // after each value is read.
                            value.CalculateProlongationLimit();

                            bool insert = TimeLine.IntervalOverlap(value.Timestamp, value.GoodThrough, from, to);
                            if (insert)
                            {
                                tl.InsertData(value);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Opens the pre-allocated filestreams for data.
        /// </summary>
        /// <param name="write">if set to <c>true</c> acticates write mode..</param>
        /// <returns>A set of preallocated files.</returns>
        internal PreallocatedFileSet OpenDataFileStream(bool write)
        {
            var pfs = new PreallocatedFileSet(m_BasePath, m_BaseFileName, write, m_SegmentSize, m_SegmentGrowth);
            return pfs;
        }

        /// <summary>
        /// Opens the preallocated filestream for index.
        /// </summary>
        /// <param name="write">if set to <c>true</c> activates write mode..</param>
        /// <returns>A pre-alllocated file.</returns>
        internal PreallocatedFileSet OpenFullIndexStream(bool write)
        {
            string indexType = PermanentFileItem.IndexFactory.IndexType;
            var pfs = new PreallocatedFileSet(m_IndexPath, m_BaseFileName + indexType, write, m_IndexSegmentSize, m_IndexSegmentGrowth);
            return pfs;
        }

        /// <summary>
        /// Deletes the PF.
        /// </summary>
        /// <param name="throwException">if set to <c>true</c> will throw if the deletion cannot be performed.</param>
        /// <returns>True if the deletion succeeds, false otherwise.</returns>
        internal bool Delete(bool throwException)
        {
            try
            {
                // The data file is deleted before the index. A failure on the data file leaves the
                // index in place.
                using (var pfsData = new PreallocatedFileSet(m_BasePath, m_BaseFileName, true, m_SegmentSize, m_SegmentGrowth))
                {
                    pfsData.Delete();
                }

                string indexType = PermanentFileItem.IndexFactory.IndexType;
                using (var pfsIndex = new PreallocatedFileSet(m_IndexPath, m_BaseFileName + indexType, true, m_IndexSegmentSize, m_IndexSegmentGrowth))
                {
                    pfsIndex.Delete();
                }
            }
            catch
            {
                if (throwException)
                {
                    throw;
                }

                // A partial deletion also returns false, even when the data file was already
                // removed.
                return false;
            }

            return true;
        }
    }
}
