/*
 * Describes one region of a permanent file in the index: its offset in that file, two lists of
 * stored values, a value count and an array of disk chunks that the full constructor sorts with
 * BaseElementTimeComparer. Serialize writes the offset, both value lists, the count, the chunk
 * count and each chunk in that order, and Deserialize reads them back in the same order. When
 * Deserialize is told not to read all chunks, it stops after the second value list. ValueCount and
 * ValueChunks then stay untouched, and the stream is left at the count.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing
{
    class BagRegion
    {
        #region Fields

        long m_PermFileOffset;
        StoredValue[] m_MinTsValues;
        StoredValue[] m_MaxGtValues;
        int m_ValueCount; // Doesn't include values in the two values lists.
        /// <summary>
        /// After the full constructor this array is sorted in place; after a Deserialize with
        /// readAllChunks set it holds the chunks in stream order.
        /// </summary>
        DiskChunk[] m_ValueChunks;

        #endregion

        #region Construction

        // Creates the BagRegion from it's Serialized Form

        internal BagRegion() { }

        /// <summary>
        /// Only a null chunk list or a negative offset is rejected; the two value lists may be null
        /// and are stored as given.
        /// </summary>
        internal BagRegion(StoredValue[] minTsValues, StoredValue[] maxGtValues, int valueCount, List<IDataChunk> valueChunks, long permFileOffset)
        {
            if (valueChunks == null)
                throw new ArgumentNullException("valueChunks");

            if (permFileOffset < 0)
                throw new ArgumentException("permFileOffset cannot be negative");

            m_PermFileOffset = permFileOffset;
            m_MinTsValues = minTsValues;
            m_MaxGtValues = maxGtValues;
            m_ValueCount = valueCount;
            m_ValueChunks = CreateChunksArray(valueChunks);

            // The cast is array covariance, so Array.Sort reorders m_ValueChunks itself rather
            // than a copy.
            BaseElement[] array = m_ValueChunks;
            Array.Sort(array, BaseElementTimeComparer.Default);
        }

        #endregion

        #region Properties

        // Offset of the region within the PF file

        internal long PermFileOffset
        {
            get { return m_PermFileOffset; }
        }

        internal StoredValue[] MinTsValues
        {
            get { return m_MinTsValues; }
        }

        internal StoredValue[] MaxGtValues
        {
            get { return m_MaxGtValues; }
        }

        internal int ValueCount
        {
            get { return m_ValueCount; }
        }

        internal DiskChunk[] ValueChunks
        {
            get { return m_ValueChunks; }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Each entry is cast to DiskChunk, so a list holding any other IDataChunk implementation
        /// throws InvalidCastException; a null list yields an empty array.
        /// </summary>
        private static DiskChunk[] CreateChunksArray(List<IDataChunk> chunkIndexes)
        {
            if (chunkIndexes != null)
            {
                var valueArray = new DiskChunk[chunkIndexes.Count];

                for (int i = 0; i < chunkIndexes.Count; i++)
                {
                    valueArray[i] = (DiskChunk)chunkIndexes[i];
                }
                return valueArray;
            }
            return new DiskChunk[0];
        }

        #endregion

        #region Methods

        #region Stored Values Serialization and Deserialization

        private static void WriteStoredValues(Stream stream, byte[] workingBuffer, StoredValue[] values)
        {
            // A null list is written as count zero, so after a round trip it comes back as an
            // empty array rather than null.
            int valuesCount = values != null ? values.Length : 0;
            PersistenceHelpers.WriteArraySizeToStream(stream, valuesCount);

            if (values != null)
            {
                foreach (var storedValue in values)
                {
                    PersistentLog.WriteValue(stream, storedValue.Timestamp, storedValue.GoodThrough,
                        storedValue.Interval, storedValue.ForceSave, storedValue.Value, workingBuffer);
                }
            }
        }

        /// <summary>
        /// Reads the count written by WriteStoredValues and then that many values; a negative count
        /// means the bytes do not follow that layout, and the read is aborted.
        /// </summary>
        private static StoredValue[] ReadStoredValues(Stream stream, byte[] workingBuffer)
        {
            int valuesCount = PersistenceHelpers.ReadArraySizeFromStream(stream);
            if (valuesCount < 0)
                throw new InvalidOperationException("Stored values count '" + valuesCount + "'");

            var values = new StoredValue[valuesCount];

            for (int j = 0; j < valuesCount; j++)
            {
                StoredValue storedValue = new StoredValue();
                // workingBuffer goes by ref, so ReadValue may hand back a different buffer, which
                // the following values in this loop then reuse.
                PersistentLog.ReadValue(stream, out storedValue.Timestamp, out storedValue.GoodThrough,
                    out storedValue.Interval, out storedValue.ForceSave, out storedValue.Value, ref workingBuffer);
                // The prolongation limit is not among the fields WriteValue stores, so it is
                // rebuilt after each value is read.
                storedValue.CalculateProlongationLimit();

                values[j] = storedValue;
            }
            return values;
        }

        #endregion

        internal void Serialize(Stream stream, bool needsLongOffset)
        {
            // needsLongOffset chooses the width of the stored offset; Deserialize must get the
            // same flag as expectLongOffset, or every later field is read from the wrong position.
            PersistenceHelpers.WriteFileOffsetToStream(stream, m_PermFileOffset, needsLongOffset);

            // One scratch buffer serves both value lists.
            var workingBuffer = new byte[40];
            WriteStoredValues(stream, workingBuffer, m_MinTsValues);
            WriteStoredValues(stream, workingBuffer, m_MaxGtValues);

            // The count is written even when there are no chunks, so a reader always finds it
            // ahead of the chunk count.
            PersistenceHelpers.WriteInt32ToStream(stream, m_ValueCount);
            int disksChunksCount = m_ValueChunks != null ? m_ValueChunks.Length : 0;
            PersistenceHelpers.WriteArraySizeToStream(stream, disksChunksCount);
            if (m_ValueChunks != null)
            {
                foreach (var diskChunk in m_ValueChunks)
                {
                    diskChunk.Serialize(stream);
                }
            }
        }

        internal void Deserialize(Stream stream, bool expectLongOffset, bool readAllChunks)
        {
            m_PermFileOffset = PersistenceHelpers.ReadFileOffsetFromStream(stream, expectLongOffset);
            // A stored offset of zero or less is treated as corrupt data.
            if (m_PermFileOffset <= 0)
                throw new InvalidDataException("Permanent file offset: '" + m_PermFileOffset + "'");

            var workingBuffer = new byte[40];
            m_MinTsValues = ReadStoredValues(stream, workingBuffer);
            m_MaxGtValues = ReadStoredValues(stream, workingBuffer);
            // Skipping this block serves readers that only need the offset and the two value
            // lists; the stream then stays at the start of the value count.
            if (readAllChunks)
            {
                m_ValueCount = PersistenceHelpers.ReadInt32FromStream(stream);
                int counUints = PersistenceHelpers.ReadArraySizeFromStream(stream);
                // CreateArray rejects a negative size; each slot is then filled with a new chunk
                // read from the stream, and no sorting is applied.
                m_ValueChunks = BaseElement.CreateArray<DiskChunk>(counUints);
                for (int j = 0; j < m_ValueChunks.Length; j++)
                {
                    m_ValueChunks[j] = new DiskChunk();
                    m_ValueChunks[j].Deserialize(stream);
                }
            }
        }

        #endregion
    }
}
