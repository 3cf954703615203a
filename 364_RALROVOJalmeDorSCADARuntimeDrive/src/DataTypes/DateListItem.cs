/*
 * One entry of a date list: a single date, a date range, or a week-and-day pattern, selected by
 * Type. Decode picks the case from the context tag number in the high nibble of the first byte.
 * Encode writes the case's tag bytes itself and passes the date content to BacnetDate and
 * BacnetWeekNDay. The static factories build each kind with Type already set. DateList and
 * ExceptionSchedule call the internal Decode and Encode.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    #region Using Directives

    using System;

    #endregion Using Directives

    /// <summary>
    /// DateListItem
    /// </summary>
    public class DateListItem
    {
        #region --Private Variables--

        /// <summary>
        /// Backing field of <see cref="Date"/>.
        /// </summary>
        private BacnetDate m_Date;
        /// <summary>
        /// Backing field of <see cref="EndDate"/>.
        /// </summary>
        private BacnetDate m_EndDate;
        /// <summary>
        /// Backing field of <see cref="Type"/>.
        /// </summary>
        private DateListItemType m_Type;
        /// <summary>
        /// Backing field of <see cref="WeekNDay"/>.
        /// </summary>
        private BacnetWeekNDay m_WeekNDay;

        #endregion --Private Variables--

        #region --Public Instance Properties--

        /// <summary>
        /// Gets or sets a value of type <see cref="Date"/>.
        /// </summary>
        public BacnetDate Date { get { return m_Date; } set { m_Date = value; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="EndDate"/>.
        /// </summary>
        public BacnetDate EndDate { get { return m_EndDate; } set { m_EndDate = value; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="Type"/>.
        /// </summary>
        public DateListItemType Type { get { return m_Type; } set { m_Type = value; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="WeekNDay"/>.
        /// </summary>
        public BacnetWeekNDay WeekNDay { get { return m_WeekNDay; } set { m_WeekNDay = value; } }

        #endregion --Public Instance Properties--

        #region --Overrides--

        /// <summary>
        /// Any Type value outside the three cases prints "?".
        /// </summary>
        public override string ToString()
        {
            switch (m_Type)
            {
                case DateListItemType.SingleDate:
                    return m_Date.ToString();
                case DateListItemType.DateRange:
                    return m_Date.ToString() + " - " + m_EndDate.ToString();
                case DateListItemType.WeekNDay:
                    return "WeekNDay " + m_WeekNDay.ToString();
            }
            return "?";
        }
        #endregion

        #region --Internals--

        internal int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            int retVal = valuePos;
            int endPos = valuePos + valueLength;
            // The first byte is read without a bounds check, so valuePos must lie inside the
            // array.
            byte tagIndex = value[retVal];

            // Context tag?
            if ((tagIndex & 8) == 8)
            {
                // The high nibble is the tag number. Example: 0x1E gives 1 (range) and 0x2B gives
                // 2 (week-and-day).
                switch (tagIndex >> 4)
                {
                    // Single date
                    case 0:
                        m_Type = DateListItemType.SingleDate;
                        m_Date = new BacnetDate();
                        // No byte is skipped first. BacnetDate.Decode starts on the tag byte
                        // itself, unlike the other two cases.
                        retVal += m_Date.Decode(client, value, retVal, endPos - retVal);
                        break;
                    // Date range
                    case 1:
                        // Skips the opening tag of the range.
                        retVal++;
                        m_Type = DateListItemType.DateRange;
                        m_Date = new BacnetDate();
                        retVal += m_Date.Decode(client, value, retVal, endPos - retVal);
                        m_EndDate = new BacnetDate();
                        // The trailing +1 steps over the closing tag after the end date.
                        retVal += m_EndDate.Decode(client, value, retVal, endPos - retVal) + 1;
                        break;
                    // WeekNDay
                    case 2:
                        // Skips the single context tag header that precedes the week-and-day
                        // bytes.
                        retVal++;
                        m_Type = DateListItemType.WeekNDay;
                        m_WeekNDay = new BacnetWeekNDay();
                        retVal += m_WeekNDay.Decode(client, value, retVal, endPos - retVal);
                        break;
                }
            }
            // A first byte without the context bit, or a tag number above 2, consumes 0 bytes. A 0
            // result makes DateList.Decode stop.
            return retVal - valuePos;
        }

        internal int Encode(BacnetClient client, byte[] value, int offset)
        {
            int retVal = offset;

            switch (m_Type)
            {
                case DateListItemType.SingleDate:
                    // The single date uses the four-argument Encode with 0; the two range dates
                    // use the three-argument form.
                    retVal += m_Date.Encode(client, value, retVal, 0);
                    break;
                case DateListItemType.DateRange:
                    // Opening tag 1
                    value[retVal++] = 0x1E;
                    retVal += m_Date.Encode(client, value, retVal);
                    retVal += m_EndDate.Encode(client, value, retVal);
                    // Closing tag 1
                    value[retVal++] = 0x1F;
                    break;
                case DateListItemType.WeekNDay:
                    // Context tag 2, length 3
                    value[retVal++] = 0x2B;
                    retVal += m_WeekNDay.Encode(client, value, retVal);
                    break;
            }

            // An unrecognised Type writes nothing and returns 0.
            return retVal - offset;
        }
        #endregion

        #region --Public Static Methods--

        public static DateListItem CreateSingleDate(BacnetDate date)
        {
            DateListItem retVal = new DateListItem();

            retVal.Type = DateListItemType.SingleDate;
            retVal.Date = date;

            return retVal;
        }

        /// <summary>
        /// No check is made that the start date precedes the end date, or that either date is
        /// non-null.
        /// </summary>
        public static DateListItem CreateDateRange(BacnetDate startDate, BacnetDate endDate)
        {
            DateListItem retVal = new DateListItem();

            retVal.Type = DateListItemType.DateRange;
            retVal.Date = startDate;
            retVal.EndDate = endDate;

            return retVal;
        }

        public static DateListItem CreateWeekNDay(BacnetWeekNDay weekNDay)
        {
            DateListItem retVal = new DateListItem();

            retVal.Type = DateListItemType.WeekNDay;
            retVal.WeekNDay = weekNDay;

            return retVal;
        }
        #endregion

    }//~end class
}
