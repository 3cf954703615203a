using System;
using System.Collections.Generic;
using RALROVO.Core.Configuration;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
    /// <summary>
    /// Stores last polled data for Strategy 2 readings
    /// </summary>
    internal class CachedValues
    {
        /// <summary>
        /// Builds a cache entry right away; an empty or null list leaves every time at MinValue, so
        /// the entry counts as expired at once.
        /// </summary>
        public CachedValues(DateTime getDataFrom, int valueOffset, bool noMoreDataAfterOriginalEnd, List<ValueItem> values)
        {
            SetValues(getDataFrom, valueOffset, noMoreDataAfterOriginalEnd, values);
        }

        /// <summary>
        /// Create empty
        /// </summary>
        public CachedValues()
        {
            ResetTimes();
            m_Values = null;
        }

        /// <summary>
        /// Clears the time window and validity, so Expired reports true for any current time.
        /// </summary>
        private void ResetTimes()
        {
            m_RealFrom = DateTime.MinValue;
            m_RealTo = DateTime.MinValue;
            m_GetDataFrom = DateTime.MinValue;
            m_GetDataValueOffset = 0;
            m_NoMoreDataAfterQueryEnd = false;
            m_ValidityLimit = DateTime.MinValue;
        }

        public DateTime ValidityLimit
        {
            get
            {
                return m_ValidityLimit;
            }
        }

        /// <summary>
        /// How long can be values cached
        /// </summary>
        static readonly TimeSpan m_ValidityPeriod = TimeSpan.FromSeconds(AppSettingsGetter.GetInt32("cachedValuesValidityPeriod", 120, 1, 3600));

        /// <summary>
        /// Use this date+offset to estimate wheter requested reading is really inside this cached data.
        /// </summary>
        DateTime m_GetDataFrom;

        /// <summary>
        /// Use this date+offset to estimate wheter requested reading is really inside this cached data.
        /// </summary>
        int m_GetDataValueOffset;

        /// <summary>
        /// Is really inside.
        /// </summary>
        DateTime m_RealFrom;

        /// <summary>
        /// Is really inside.
        /// </summary>
        DateTime m_RealTo;

        /// <summary>
        /// When is dat ainvalid
        /// </summary>
        DateTime m_ValidityLimit;

        /// <summary>
        /// If the offset of request reached end there us no more data, and is requests count is greater than cached data count, we can return count active flag
        /// </summary>
        bool m_NoMoreDataAfterQueryEnd;

        List<ValueItem> m_Values;

        /// <summary>
        /// Gives -1 when no list is held, which tells "never filled" apart from a list with no
        /// items.
        /// </summary>
        public int Count
        {
            get
            {
                if (m_Values == null)
                    return -1;
                return m_Values.Count;
            }
        }

        /// <summary>
        /// The time window and validity are taken only from a non-empty list; the first item's
        /// timestamp and the last item's GoodThrough bound it, so the list must be sorted by time.
        /// </summary>
        private void SetValues(DateTime getDataFrom, int valueOffset, bool noMoreDataAfterOriginalEnd, List<ValueItem> values)
        {
            m_Values = values;
            if (m_Values != null && m_Values.Count > 0)
            {
                m_RealFrom = m_Values[0].UtcTimeStamp;
                m_RealTo = m_Values[m_Values.Count - 1].GoodThrough;
                m_GetDataFrom = getDataFrom;
                m_GetDataValueOffset = valueOffset;
                m_NoMoreDataAfterQueryEnd = noMoreDataAfterOriginalEnd;
                // Validity runs from the moment of storing, not from the data times; with the
                // default 120 s, a store at 10:00:00 UTC stays valid until 10:02:00.
                m_ValidityLimit = DateTime.UtcNow + m_ValidityPeriod;
            }
            else
                ResetTimes();
        }

        /// <summary>
        /// Get data
        /// </summary>
        /// <param name="getDataFrom">From time</param>
        /// <param name="getDataTo">To time</param>
        /// <param name="valueOffset">Offset</param>
        /// <param name="valueCount">Count</param>
        /// <param name="valuesToFill">Fill values to this list</param>
        /// <param name="nextValueOffset">next offset (to reach more available data)</param>
        /// <returns>True if any data fulfilling request is available</returns>
        public bool GetData(DateTime getDataFrom, DateTime getDataTo, int valueOffset, int valueCount, List<ValueItem> valuesToFill, out int nextValueOffset)
        {
            // A hit by time needs the requested start to fall inside the cached window; the offset
            // is then counted from the item at that time.
            bool sameTime = getDataTo >= getDataFrom && getDataFrom >= m_RealFrom && getDataFrom <= m_RealTo;
            // A hit by offset needs the same start as the stored query and an offset still inside
            // the stored block, for example a stored offset of 100 with 50 items covers offsets
            // 100 to 149.
            bool sameOffset = getDataFrom == m_GetDataFrom && m_GetDataValueOffset + m_Values.Count > valueOffset;

            int index = -1;

            if (sameTime)
            {
                index = FindIndex(getDataFrom);
                if (index < 0)
                    index = ~index;
                index += valueOffset;
            }

            // Time matching wins when both match; the offset path is used only when the time does
            // not fall in the window.
            if (sameOffset && !sameTime)
            {
                index = valueOffset - m_GetDataValueOffset;
            }

            if (index >= 0 && index < m_Values.Count - 1)
            {
                nextValueOffset = 0; // be optimistic

                // The request is cut to the items that remain; when the stored query already
                // reached the end, -1 tells the caller there is nothing more to fetch.
                if (valueCount >= m_Values.Count - index)
                {
                    valueCount = m_Values.Count - index;

                    if (m_NoMoreDataAfterQueryEnd)
                    {
                        nextValueOffset = -1;
                    }
                }

                if (nextValueOffset != -1)
                {
                    nextValueOffset = valueOffset + valueCount;
                }

                valuesToFill.AddRange(m_Values.GetRange(index, valueCount));
                return valueCount > 0;
            }
            else
            {
                nextValueOffset = -1;
                return false;
            }
        }

        /// <summary>
        /// Binary search over item intervals; returns the index whose interval holds the time, or
        /// the complement of the nearest index when none does.
        /// </summary>
        private int FindIndex(DateTime time)
        {
            int fromIndex = 0;
            int toIndex = m_Values.Count - 1;

            while (fromIndex < toIndex)
            {
                int midle = (fromIndex + toIndex) / 2;
                ValueItem mid = m_Values[midle];

                if (mid.UtcTimeStamp <= time && time <= mid.GoodThrough)
                    return midle;

                if (time > mid.GoodThrough)
                    fromIndex = midle + 1;
                else
                    toIndex = midle - 1;
            }

            return ~fromIndex;
        }

        /// <summary>
        /// Replaces the stored block as a whole rather than combining it, and always reports
        /// success.
        /// </summary>
        internal bool Merge(DateTime getDataFrom, int valueOffset, bool noMoreDataAfterOriginalEnd, List<ValueItem> values)
        {
            this.SetValues(getDataFrom, valueOffset, noMoreDataAfterOriginalEnd, values);
            return true;
        }

        internal bool Expired(DateTime utcNow)
        {
            return m_ValidityLimit <= utcNow;
        }
    }
}
