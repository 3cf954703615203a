/*
 * Connects the disk-based index to the file backend through IIndexFactory. It creates DiskRegion
 * and DiskChunk entries, builds a PermanentFileDiskIndex from pre-index data, and reads or writes
 * that index. Names registered through AddVariableName go into one VariableNameCache. That cache,
 * together with the last CacheMaxGtTimes setting, is passed to every index that ReadIndex creates.
 */
using System;
using System.Collections.Generic;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class DiskIndexFactory : IIndexFactory {
        private readonly VariableNameCache m_VariableNameCache;
        private bool m_CacheMaxGtTimes;

        public DiskIndexFactory() {
            m_VariableNameCache = new VariableNameCache();
        }

        string IIndexFactory.IndexType {
            get { return "_pfdx"; }
        }

        bool IIndexFactory.CacheMaxGtTimes {
            set { m_CacheMaxGtTimes = value; }
        }

        void IIndexFactory.AddVariableName(string variableId) {
            m_VariableNameCache.AddUniqueName(variableId);
        }

        /// <summary>
        /// timeLineId and maxTs are not stored; the region keeps only minTs and maxGt as its time
        /// range.
        /// </summary>
        IDataRegion IIndexFactory.CreateRegion(string timeLineId, StoredValue[] minTsValues, StoredValue[] maxGtValues, DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, List<IDataChunk> chunkList, long permFileOffset) {
            return new DiskRegion(minTs, maxGt, minTsValues, maxGtValues, valueCount, chunkList, permFileOffset);
        }

        /// <summary>
        /// Keeps only minTs, maxGt and the offset; maxTs, valueCount and valueChunkSpan are
        /// dropped.
        /// </summary>
        IDataChunk IIndexFactory.CreateValueChunk(DateTime minTs, DateTime maxTs, DateTime maxGt, int valueCount, int valueChunkSpan, long permFileOffset) {
            return new DiskChunk(minTs, maxGt, permFileOffset);
        }

        /// <summary>
        /// Makes one DiskVariable per time line that has at least one region, then builds the
        /// name-ordered tree and the overall time range. The cast to DiskRegion requires every
        /// region to have come from CreateRegion.
        /// </summary>
        IDataFileIndex IIndexFactory.CreateIndexFromData(HeaderFields permFileHeader, PreIndexData preIndexData) {
            List<BaseVariable> variables = new List<BaseVariable>(preIndexData.TimeLineRegions.Count);
            foreach (string timeLineId in preIndexData.TimeLineRegions.Keys) {
                List<IDataRegion> regions = preIndexData.TimeLineRegions[timeLineId];
                if (regions.Count > 0) {
                    var dregions = new List<DiskRegion>(regions.Count);
                    for (int i = 0; i < regions.Count; i++) {
                        dregions.Add((DiskRegion)regions[i]);
                    }
                    DiskVariable variable = new DiskVariable(timeLineId, dregions);
                    variables.Add(variable);
                }
            }
            if (variables.Count > 0) {
                DateTime minTimestamp;
                DateTime maxGoodThrough;
                DiskVariable.GetTimeRange(variables, out minTimestamp, out maxGoodThrough);
                var tree = BinaryTree<BaseVariable, BaseVariableIdComparer>.CreateTree(variables, BaseVariableIdComparer.Default);
                return new PermanentFileDiskIndex(permFileHeader, minTimestamp, maxGoodThrough, preIndexData, tree);
            }
            else {
                // With no variables, the tree holds one nameless DiskVariable and the range spans
                // DateTime.MinValue to DateTime.MaxValue.
                var tree = BinaryTree<BaseVariable, BaseVariableIdComparer>.CreateEmptyTree(new DiskVariable(), BaseVariableIdComparer.Default);
                return new PermanentFileDiskIndex(permFileHeader, DateTime.MinValue, DateTime.MaxValue, preIndexData, tree);
            }
        }

        IDataFileIndex IIndexFactory.ReadIndex(PreallocatedFileSet stream) {
            return new PermanentFileDiskIndex(stream, m_VariableNameCache, m_CacheMaxGtTimes);
        }

        void IIndexFactory.WriteIndex(PreallocatedFileSet stream, IDataFileIndex index, out bool reload) {
            PermanentFileDiskIndex diskIndex = (PermanentFileDiskIndex)index;
            PermanentFileDiskIndex.WriteIndex(stream, diskIndex);
            reload = true;
        }
    }
}
