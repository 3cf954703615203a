/*
 * Stores an index entry for a chunk of values: its time range from BaseElement and its offset in
 * the permanent file. Serialize writes the element header followed by the offset, using the long
 * form only when the offset needs it. Deserialize reads them back in the same order. Of the
 * interface members shown, only StartOffset returns a value; the others throw.
 */
using System;
using System.IO;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class DiskChunk : BaseElement, IDataChunk, IIndexItem {
        private long m_PermFileOffset;

        public DiskChunk(DateTime minTs, DateTime maxGt, long permFileOffset)
            : base(minTs, maxGt) {
            if (permFileOffset < 0) {
                throw new ArgumentException("permFileOffset cannot be negative");
            }
            m_PermFileOffset = permFileOffset;
        }

        public DiskChunk()
            : base() {
        }

        #region Implementation of IIndexItem
        long IIndexItem.StartOffset {
            get { return m_PermFileOffset; }
        }

        DateTime IIndexItem.MaxTs {
            get { throw new NotImplementedException("MaxTs"); }
        }

        int IIndexItem.ValueCount {
            get { throw new NotImplementedException("ValueCount"); }
        }
        #endregion

        #region Implementation of IDataChunk
        int IDataChunk.ValueChunkSpan {
            get { throw new NotSupportedException("ValueChunkSpan"); }
        }
        #endregion

        internal void Serialize(Stream stream) {
            // The flag from NeedsLongOffset is recorded in the element header, so Deserialize
            // knows which offset width to read back.
            bool hasLongOffset = PersistenceHelpers.NeedsLongOffset(m_PermFileOffset);
            SerializeAs(stream, ElmType.Chunk, hasLongOffset);
            PersistenceHelpers.WriteFileOffsetToStream(stream, m_PermFileOffset, hasLongOffset);
        }

        internal void Deserialize(Stream stream) {
            bool hasLongOffset;
            DeserializeAs(stream, ElmType.Chunk, out hasLongOffset);
            m_PermFileOffset = PersistenceHelpers.ReadFileOffsetFromStream(stream, hasLongOffset);
            // Zero is rejected here as well as negatives, whereas the constructor accepts 0.
            if (m_PermFileOffset <= 0) {
                throw new InvalidDataException("Permanent file offset: '" + m_PermFileOffset + "'");
            }
        }

        public void Dump() {
            Console.Write(" {0}", m_PermFileOffset);
        }
    }
}
