/*
 * Stores an index entry for a region of a time line: its time range from BaseElement plus a
 * BagRegion holding boundary values, the value count, the chunk list and the permanent file
 * offset. Most interface members forward to the bag, while TimeLineId and MaxTs throw. Serialize
 * writes the element header and then the bag, choosing the long offset form from the bag's offset.
 * Deserialize reads them back in the same order and passes readAllChunks to the bag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class DiskRegion : BaseElement, IDataRegion, IIndexItem {
        private readonly BagRegion m_Bag;

        public DiskRegion(DateTime minTs, DateTime maxGt, StoredValue[] minTsValues, StoredValue[] maxGtValues, int valueCount, List<IDataChunk> valueChunks, long permFileOffset)
            : base(minTs, maxGt) {
            m_Bag = new BagRegion(minTsValues, maxGtValues, valueCount, valueChunks, permFileOffset);
        }

        /// <summary>
        /// Creates an empty region for Deserialize to fill; the bag is created here so that
        /// Deserialize has somewhere to read into.
        /// </summary>
        internal DiskRegion()
            : base() {
            m_Bag = new BagRegion();
        }

        #region Implementation of IDataRegion
        string IDataRegion.TimeLineId {
            get { throw new NotSupportedException("TimeLineId"); }
        }

        int IIndexItem.ValueCount {
            get { return m_Bag.ValueCount; }
        }

        DateTime IIndexItem.MaxTs {
            get { throw new NotSupportedException("MaxTs"); }
        }

        long IIndexItem.StartOffset {
            get { return m_Bag.PermFileOffset; }
        }

        StoredValue[] IDataRegion.MinTsValues {
            get { return m_Bag.MinTsValues; }
        }

        StoredValue[] IDataRegion.MaxGtValues {
            get { return m_Bag.MaxGtValues; }
        }

        IDataChunk[] IDataRegion.ValueChunks {
            get {
                IDataChunk[] chunks = m_Bag.ValueChunks;
                return chunks;
            }
        }
        #endregion

        internal BagRegion Bag {
            get { return m_Bag; }
        }

        internal void Serialize(Stream stream) {
            bool hasLongOffset = PersistenceHelpers.NeedsLongOffset(m_Bag.PermFileOffset);
            SerializeAs(stream, ElmType.Region, hasLongOffset);
            m_Bag.Serialize(stream, hasLongOffset);
        }

        /// <summary>
        /// The stream must already be positioned at the region's element header.
        /// </summary>
        internal void Deserialize(Stream stream, bool readAllChunks) {
            bool hasLongOffset;
            DeserializeAs(stream, ElmType.Region, out hasLongOffset);
            m_Bag.Deserialize(stream, hasLongOffset, readAllChunks);
        }

        public void Dump() {
            if (Bag != null) {
                Console.WriteLine(" Permanent File Offset: {0}", Bag.PermFileOffset);
                Console.WriteLine(" Time:   {0} - {1}", MinTs, MaxGt);
                Console.WriteLine(" Values: {0}", Bag.ValueCount);
                Console.Write(" Chunks offsets: ");
                if (Bag.ValueChunks != null) {
                    // Each chunk must be a DiskChunk for the cast in this loop to succeed.
                    foreach (DiskChunk chunk in Bag.ValueChunks) {
                        chunk.Dump();
                    }
                }
                Console.WriteLine();
            }
        }
    }
}
