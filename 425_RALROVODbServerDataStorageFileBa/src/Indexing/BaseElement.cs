/*
 * Base for index elements that cover a UTC time span from MinTs to MaxGt. It offers an inclusive
 * overlap test and writes and reads a shared header: one byte carrying the element type and a
 * long-offset flag, then both times as ticks. Derived classes call SerializeAs and DeserializeAs
 * with their own type.
 */
using System;
using System.IO;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing
{
    abstract class BaseElement
    {
        #region Fields

        DateTime m_MinTs;
        DateTime m_MaxGt;

        #endregion

        #region Construction

        /// <summary>
        /// Leaves both times at their default until DeserializeAs fills them.
        /// </summary>
        protected BaseElement() { }

        /// <summary>
        /// Both times must be UTC, and MinTs may not lie after MaxGt; equal times form a valid span
        /// of a single instant.
        /// </summary>
        protected BaseElement(DateTime minTs, DateTime maxGt)
        {
            if (minTs.Kind != DateTimeKind.Utc)
                throw new ArgumentException("minTs should be UTC time");
            if (maxGt.Kind != DateTimeKind.Utc)
                throw new ArgumentException("maxGt should be UTC time");
            if (minTs > maxGt)
                throw new ArgumentException("time mismatch");

            m_MinTs = minTs;
            m_MaxGt = maxGt;
        }

        #endregion

        #region Properties

        public DateTime MinTs
        {
            get { return m_MinTs; }
        }

        public DateTime MaxGt
        {
            get { return m_MaxGt; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both ends are inclusive: an element spanning 10:00 to 11:00 overlaps a search from 11:00
        /// to 12:00, because 11:00 is not earlier than 11:00.
        /// </summary>
        public bool IsTimeOverlap(DateTime seekFrom, DateTime seekTo)
        {
            // No overlap possible
            if (m_MaxGt < seekFrom)
                return false;
            if (seekTo < m_MinTs)
                return false;
            return true;
        }

        protected void SerializeAs(Stream stream, ElmType elmType, bool needsLongOffset)
        {
            byte elmOffsetCombination = (byte)elmType;
            // Bit 128 of the header byte flags a long offset; DeserializeAs tests the same bit.
            if (needsLongOffset)
                elmOffsetCombination |= 128;
            PersistenceHelpers.WriteByteToStream(stream, elmOffsetCombination);
            // Only ticks are written and the kind is lost, so DeserializeAs marks both times as
            // UTC again.
            PersistenceHelpers.WriteInt64ToStream(stream, MinTs.Ticks); // this should be in UTC
            PersistenceHelpers.WriteInt64ToStream(stream, MaxGt.Ticks); // this should be in UTC
        }

        protected void DeserializeAs(Stream stream, ElmType elmType, out bool isLongOffset)
        {
            isLongOffset = false;
            byte elmOffsetCombination = PersistenceHelpers.ReadByteFromStream(stream);
            // The byte is masked with the expected type, so the check passes when every bit of
            // that type is set in it.
            byte elmTypeByte = (byte)(elmOffsetCombination & (byte)elmType);
            if (elmTypeByte != (byte)elmType)
                throw new InvalidOperationException("Read type '" + elmTypeByte + "' differs from expected type '" + elmType + "'");
            if ((elmOffsetCombination & 128) == 128)
            {
                isLongOffset = true;
            }
            long timestamp = PersistenceHelpers.ReadInt64FromStream(stream);
            m_MinTs = new DateTime(timestamp, DateTimeKind.Utc);
            timestamp = PersistenceHelpers.ReadInt64FromStream(stream);
            m_MaxGt = new DateTime(timestamp, DateTimeKind.Utc);
        }

        /// <summary>
        /// Rejects a negative size; the returned slots hold default values for the caller to fill.
        /// </summary>
        internal static T[] CreateArray<T>(int size)
        {
            if (size < 0)
                throw new ArgumentException("Array size '" + size + "' < 0");

            var itemArray = new T[size];

            for (int i = 0; i < size; i++)
            {
                itemArray[i] = default(T);
            }
            return itemArray;
        }

        #endregion
    }
}
