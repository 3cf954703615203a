/*
 * In-memory index of a permanent file that maps each timeline id to its collection of region
 * indexes and keeps the file's header fields beside it. ReadIndex verifies the stream, rewinds it
 * and reads the region collection followed by the header fields. WriteIndex writes them in that
 * same order, then seals the header, flushes and verifies again, so the two methods must change
 * together. Queries for regions, containment and the earliest or latest stored values look up the
 * timeline's collection and scan its regions. Disk-space figures come from the header fields, and
 * the time-range members never narrow a search.
 */
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public class PermanentFileIndex : IDataFileIndex
    {
        private HeaderFields m_PermFileHeaderFields;    // may be null
        /// <summary>
        /// Keyed by timeline id; each collection lists that timeline's regions in stored order.
        /// </summary>
        private Dictionary<String, TimeLineRegionIndexCollection> m_RegionIndexes;

        /// <summary>
        /// Might be null.
        /// </summary>
        public HeaderFields PermFileHeaderFields
        {
            get { return m_PermFileHeaderFields; }
            set { m_PermFileHeaderFields = value; }
        }

        /// <summary>
        /// Both arguments are required here, although the PermFileHeaderFields setter may later
        /// store null.
        /// </summary>
        internal PermanentFileIndex(HeaderFields permFileHeader, Dictionary<String, TimeLineRegionIndexCollection> regionIndexes)
        {
            if (permFileHeader == null) { throw new ArgumentNullException("permFileHeader"); }
            if (regionIndexes == null) { throw new ArgumentNullException("regionIndexes"); }

            m_PermFileHeaderFields = permFileHeader;
            m_RegionIndexes = regionIndexes;
        }

        /// <summary>
        /// Together with MaxGoodThrough and IsTimeOverlap this reports the widest possible range,
        /// so a caller can never rule out this file by time and always has to consult the regions.
        /// </summary>
        DateTime IDataFileIndex.MinTimestamp
        {
            get { return DateTime.MinValue; }
        }

        DateTime IDataFileIndex.MaxGoodThrough
        {
            get { return DateTime.MaxValue; }
        }

        bool IDataFileIndex.IsTimeOverlap(DateTime seekFrom, DateTime seekTo)
        {
            return true; // cannot predecide any more
        }

        /// <summary>
        /// Exposes the live dictionary values, which WriteIndex serializes and the converter walks.
        /// </summary>
        internal IEnumerable<TimeLineRegionIndexCollection> AllVariables
        {
            get { return m_RegionIndexes.Values; }
        }

        ICollection<String> IDataFileIndex.VariableNames
        {
            get { return m_RegionIndexes.Keys; }
        }

        ITimeLineVariable IDataFileIndex.this[string name]
        {
            get { return m_RegionIndexes[name]; }
        }

        public int VariableCount
        {
            get { return m_RegionIndexes.Count; }
        }

        /// <summary>
        /// Returns an empty array for an unknown timeline id rather than null.
        /// </summary>
        IList<IDataRegion> IDataFileIndex.GetRegions(string timeLineId)
        {
            TimeLineRegionIndexCollection tlrics;
            if (m_RegionIndexes.TryGetValue(timeLineId, out tlrics))
            {
                return ((ITimeLineVariable)tlrics).Regions;
            }
            return new IDataRegion[0];
        }

        IList<IDataRegion> IDataFileIndex.GetRegions(string timeLineId, DateTime from, DateTime to)
        {
            List<IDataRegion> regions = new List<IDataRegion>();
            // A null id gathers the matching regions of every timeline into one list; an unknown
            // id yields an empty list.
            if (timeLineId == null)
            {
                foreach (TimeLineRegionIndexCollection data in m_RegionIndexes.Values)
                {
                    data.FillRegions(regions, from, to);
                }
            }
            else
            {
                TimeLineRegionIndexCollection data;
                if (m_RegionIndexes.TryGetValue(timeLineId, out data))
                {
                    data.FillRegions(regions, from, to);
                }
            }
            return regions;
        }

        bool IDataFileIndex.ContainsTimeLine(string timeLineId, DateTime from, DateTime to)
        {
            // Here a null id means no timeline and gives false, unlike GetRegions where null means
            // all timelines.
            if (timeLineId == null) { return false; }

            TimeLineRegionIndexCollection data;
            return m_RegionIndexes.TryGetValue(timeLineId, out data) && data.ContainsInterval(from, to);
        }

        /// <summary>
        /// Collects the values at the earliest timestamp over all regions of the timeline,
        /// comparing only the first entry of each region's MinTsValues. Example: first entries at
        /// 10, 5 and 5 take region one's values, then region two's replace them, then region
        /// three's are appended.
        /// </summary>
        public IList<StoredValue> GetMinTimestampValues(String timeLineId)
        {
            return GetMinMaxValue(timeLineId, delegate(IDataRegion idx, List<StoredValue> result)
            {
                if (idx.MinTsValues != null && idx.MinTsValues.Length > 0)
                {
                    if (result.Count > 0 && result[0].Timestamp == idx.MinTsValues[0].Timestamp)
                    {
                        result.AddRange(idx.MinTsValues);
                    }
                    else if (result.Count == 0 || result[0].Timestamp > idx.MinTsValues[0].Timestamp)
                    {
                        result.Clear();
                        result.AddRange(idx.MinTsValues);
                    }
                }
            });
        }

        /// <summary>
        /// Mirror of GetMinTimestampValues for the latest GoodThrough: a larger first GoodThrough
        /// replaces the result, an equal one appends, and regions without MaxGtValues are skipped.
        /// </summary>
        public IList<StoredValue> GetMaxGoodThroughValues(String timeLineId)
        {
            return GetMinMaxValue(timeLineId, delegate(IDataRegion idx, List<StoredValue> result)
            {
                if (idx.MaxGtValues != null && idx.MaxGtValues.Length > 0)
                {
                    if (result.Count > 0 && result[0].GoodThrough == idx.MaxGtValues[0].GoodThrough)
                    {
                        result.AddRange(idx.MaxGtValues);
                    }
                    else if (result.Count == 0 || result[0].GoodThrough < idx.MaxGtValues[0].GoodThrough)
                    {
                        result.Clear();
                        result.AddRange(idx.MaxGtValues);
                    }
                }
            });
        }

        /// <summary>
        /// Like GetMaxGoodThroughValues but keeps a single fictive value carrying the largest
        /// GoodThrough; ties add nothing, so the result holds at most one value.
        /// </summary>
        public IList<StoredValue> GetMaxGoodThroughAsValue(String timeLineId)
        {
            return GetMinMaxValue(timeLineId, delegate(IDataRegion idx, List<StoredValue> result)
            {
                if (idx.MaxGtValues != null && idx.MaxGtValues.Length > 0)
                {
                    if (result.Count == 0 || result[0].GoodThrough < idx.MaxGtValues[0].GoodThrough)
                    {
                        StoredValue sv = StoredValue.CreateFictive(idx.MaxGtValues[0].GoodThrough);
                        result.Clear();
                        result.Add(sv);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the accumulator over every region of the timeline in order, sharing one result
        /// list; a null or empty id throws ArgumentNullException and an unknown id returns an empty
        /// list.
        /// </summary>
        private IList<StoredValue> GetMinMaxValue(String timeLineId, Action<IDataRegion, List<StoredValue>> action)
        {
            List<StoredValue> result = new List<StoredValue>();
            if (String.IsNullOrEmpty(timeLineId)) { throw new ArgumentNullException("timeLineId"); }
            TimeLineRegionIndexCollection regions;
            if (m_RegionIndexes.TryGetValue(timeLineId, out regions))
            {
                foreach (IDataRegion idx in ((ITimeLineVariable)regions).Regions)
                {
                    action(idx, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes every timeline entry, so VariableNames and AllVariables then report nothing,
        /// while the header fields are kept.
        /// </summary>
        internal void Clear()
        {
            m_RegionIndexes.Clear();
        }

        /// <summary>
        /// Reads one variable entry: the timeline id string, a four-byte region count, then that
        /// many region indexes, and adds the collection under the id. A duplicate id in the stream
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static bool DeserializeIndexVariable(Stream stream, byte version, Dictionary<string,TimeLineRegionIndexCollection> fullIndexRegions)
        {
            // Note: version is unused, because the collection does not have a version info
            byte[] b4 = new byte[40];

            string timeLineId = PersistenceHelpers.ReadStringFromStream(stream);
            stream.Read(b4, 0, 4);
            Int32 regionCount = PersistenceHelpers.ReadInt32FromBuffer(b4, 0);
            List<TimeLineRegionIndex> regions = new List<TimeLineRegionIndex>(regionCount);
            for (int i = 0; i < regionCount; i++)
            {
                TimeLineRegionIndex regionIndex = TimeLineRegionIndex.Read(timeLineId, stream, ref b4);
                regions.Add(regionIndex);
            }

            TimeLineRegionIndexCollection variableData = new TimeLineRegionIndexCollection(timeLineId, regions);
            fullIndexRegions.Add(timeLineId, variableData);

            return false;
        }

        public static PermanentFileIndex ReadIndex(Stream stream)
        {
            PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
            // Verification reads through the stream, so it is moved back to the start before the
            // collection is parsed.
            stream.Position = 0L;

            Dictionary<String, TimeLineRegionIndexCollection> fullIndexRegions = new Dictionary<string, TimeLineRegionIndexCollection>();
            PersistenceHelpers.LoadCollection(DeserializeIndexVariable, fullIndexRegions, stream, 0, "pfi", RalrovoDbTraceSource.Engine);
            HeaderFields indexHeader = HeaderFields.ReadFromStream(stream);
            return new PermanentFileIndex(indexHeader, fullIndexRegions);
        }

        /// <summary>
        /// Writes the exact layout DeserializeIndexVariable reads: id string, region count, then
        /// each region.
        /// </summary>
        private static void SerializeIndexVariable(Stream stream, TimeLineRegionIndexCollection indexCollection)
        {
            byte[] b4 = new byte[40];

            PersistenceHelpers.WriteStringToStream(stream, indexCollection.TimeLineId);
            PersistenceHelpers.WriteInt32ToStream(stream, indexCollection.Regions.Count);
            foreach (TimeLineRegionIndex regionIndex in indexCollection.Regions)
            {
                regionIndex.Write(stream, ref b4);
            }
        }

        /// <summary>
        /// Ends the file at current position, updates header (checksum, ...) and flushes it.
        /// Add a verification of the checksum after all has been persisted. (This proved to be effectual for recognizing damaged index files.)
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "RALROVO.Db.Server.Infrastructure.FileBackend.PersistenceHelpers.VerifyChecksumAndReadAllHeaders(System.IO.Stream)", Justification = "This seems needed in order to fix a long-standing bug, but we leave it at a low-profile spot.")]
        internal static void WriteIndex(PreallocatedFileSet stream, PermanentFileIndex pfIndex)
        {
            PersistenceHelpers.SaveCollection(pfIndex.AllVariables, SerializeIndexVariable, stream, 0, "pfi", RalrovoDbTraceSource.Engine);
            HeaderFields.SaveToStream(pfIndex.PermFileHeaderFields, stream);
            // UpdateHeader takes the current position as the end of the file, so it has to run
            // after both the collection and the header fields are written.
            PersistenceHelpers.UpdateHeader(stream, stream.Position, stream.PreallocatedSpace);
            stream.Flush(true);

            // Testing showed that this is needed in order to fix a long-standing bug.
            // See comment of SuppressMessage attribute for details).
            PersistenceHelpers.VerifyChecksumAndReadAllHeaders(stream);
        }

        public override string ToString()
        {
            // The number shown is the count of timelines held in the index.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Regions: {0}", m_RegionIndexes.Count);
        }

        #region IDataFileIndex members that rely on file header fields - hooray!

        /// <summary>
        /// Returns null when no header fields are held or when GetValue throws for any reason, so
        /// callers see a missing value instead of an exception.
        /// </summary>
        private T? GetPermHeaderValue<T>(RcwDbFileHeaderField headerField) where T : struct
        {
            if (m_PermFileHeaderFields != null)
            {
                try { return m_PermFileHeaderFields.GetValue<T>(headerField); }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Both disk-space queries read the header, so they return null until header fields
        /// carrying these entries are set.
        /// </summary>
        Int64? IDataFileIndex.GetUsedDiskSpace()
        {
            return GetPermHeaderValue<Int64>(RcwDbFileHeaderField.UsedSpace);
        }

        Int64? IDataFileIndex.GetAllocatedDiskSpace()
        {
            return GetPermHeaderValue<Int64>(RcwDbFileHeaderField.AllocatedSpace);
        }

        // nb: deprecated (according to requirements)
        Int64? IDataFileIndex.GetValuesTotal()
        {
            return null;
        }

        // nb: deprecated (according to requirements)
        Int64? IDataFileIndex.GetValuesUncompressed()
        {
            return null;
        }

        void IDataFileIndex.Close()
        {
            // we do not need this as we use memory-based index
        }

        #endregion
    }
}
