/*
 * Builds the in-memory index objects for a permanent data file and reads or writes that index
 * through PermanentFileIndex. CreateRegion and CreateValueChunk produce the concrete region and
 * chunk entries. CreateIndexFromData later casts the regions collected in PreIndexData back to
 * TimeLineRegionIndex. Regions passed in there must therefore come from this factory. Every
 * interface member is implemented explicitly, so callers reach them only through IIndexFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    class IndexFactory : IIndexFactory
    {
        bool m_CacheMaxGtTimes;

        #region IIndexFactory Members

        /// <summary>
        /// A constant tag that names this index type.
        /// </summary>
        string IIndexFactory.IndexType
        {
            get
            {
                return "_fidx";
            }
        }

        bool IIndexFactory.CacheMaxGtTimes
        {
            set
            {
                m_CacheMaxGtTimes = value;
            }
        }

        void IIndexFactory.AddVariableName(string variableId)
        {
            throw new NotImplementedException("AddVariableName");
        }

        /// <summary>
        /// Returns the concrete TimeLineRegionIndex that CreateIndexFromData expects when it casts
        /// the regions back.
        /// </summary>
        IDataRegion IIndexFactory.CreateRegion(
            string timeLineId,
            StoredValue[] minTsValues,
            StoredValue[] maxGtValues,
            DateTime minTs,
            DateTime maxTs,
            DateTime maxGt,
            int valueCount,
            List<IDataChunk> chunkList,
            long permFileOffset)
        {
            return new TimeLineRegionIndex(timeLineId, minTsValues, maxGtValues, minTs, maxTs, maxGt,
                valueCount, chunkList, permFileOffset);
        }

        IDataChunk IIndexFactory.CreateValueChunk(
            DateTime minTs,
            DateTime maxTs,
            DateTime maxGt,
            int valueCount,
            int valueChunkSpan,
            long permFileOffset)
        {
            // The passed valueChunkSpan is forwarded; every value chunk is created with the given
            // span.
            return new ValueChunkIndex(minTs, maxTs, maxGt, valueCount, valueChunkSpan, permFileOffset);
        }

        /// <summary>
        /// Groups the regions of each timeline into a TimeLineRegionIndexCollection keyed by
        /// timeline id.
        /// </summary>
        IDataFileIndex IIndexFactory.CreateIndexFromData(HeaderFields permFileHeader, PreIndexData preIndexData)
        {
            // Create object with index entries.
            Dictionary<string, TimeLineRegionIndexCollection> index = new Dictionary<string, TimeLineRegionIndexCollection>(preIndexData.TimeLineRegions.Count);
            foreach (string timeLineId in preIndexData.TimeLineRegions.Keys)
            {
                List<IDataRegion> regions = preIndexData.TimeLineRegions[timeLineId];
                // Timelines without regions get no entry, so they are absent from the index rather
                // than present and empty.
                if (regions.Count == 0)
                {
                    continue;
                }
                List<TimeLineRegionIndex> regs = new List<TimeLineRegionIndex>(regions.Count);
                for (int i = 0; i < regions.Count; i++)
                {
                    // The cast throws InvalidCastException for any region not created by
                    // CreateRegion.
                    regs.Add((TimeLineRegionIndex)regions[i]);
                }
                TimeLineRegionIndexCollection indColl = new TimeLineRegionIndexCollection(timeLineId, regs);
                index.Add(timeLineId, indColl);
            }
            // Returns null when no timeline had regions, so callers must handle a missing index.
            if (index.Count > 0)
            {
                return new PermanentFileIndex(permFileHeader, index);
            }
            return null;
        }

        IDataFileIndex IIndexFactory.ReadIndex(PreallocatedFileSet stream)
        {
            return PermanentFileIndex.ReadIndex(stream);
        }

        /// <summary>
        /// The index must be a PermanentFileIndex, as the cast shows; reload is always reported
        /// false after the write.
        /// </summary>
        void IIndexFactory.WriteIndex(PreallocatedFileSet stream, IDataFileIndex index, out bool reload)
        {
            PermanentFileIndex permIndex = (PermanentFileIndex)index;
            PermanentFileIndex.WriteIndex(stream, permIndex);
            reload = false;
        }

        #endregion
    }
}
