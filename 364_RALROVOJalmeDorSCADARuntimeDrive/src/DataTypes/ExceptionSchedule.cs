/*
 * Models a BACnet exception schedule: a list of special events. Each item picks its days either by
 * an inline DateListItem or by a calendar object instance, and carries a list of time-value pairs
 * and a priority. Decode walks context tags 0 to 3 in order. Tags 0 and 1 start a new item; tags 2
 * and 3 fill the current one; time values are parsed by WeeklySchedule.ProcessItemList. Encode
 * writes each item in the same order: day selector, time values bracketed by tag 2, then priority
 * as tag 3.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion Using Directives

    /// <summary>
    /// ExceptionScheduleItem
    /// </summary>
    public class ExceptionScheduleItem
    {
        #region --Private Variables--

        /// <summary>
        /// With these defaults a new item is a reference to calendar instance 1 at priority 15.
        /// </summary>
        private int m_Priority = 15;
        private int m_Reference = 1;
        private DateListItem m_CalendarEntry;
        private List<WeeklyScheduleItem> m_Values;
        private ExceptionScheduleItemType m_Type = ExceptionScheduleItemType.CalendarReference;

        #endregion

        #region --Public Properties--

        /// <summary>
        /// Gets or sets a value of type <see cref="CalendarEntry"/>.
        /// </summary>
        public DateListItem CalendarEntry 
        { 
            get { return m_CalendarEntry; } 
            set { m_CalendarEntry = value; } 
        }
        /// <summary>
        ///  Gets or sets a value of type <see cref="Priority"/>.
        /// </summary>
        public int Priority 
        { 
            get { return m_Priority; } 
            set { m_Priority = value; } 
        }
        /// <summary>
        /// Gets or sets a value of type <see cref="Reference"/>.
        /// </summary>
        public int Reference 
        { 
            get { return m_Reference; } 
            set { m_Reference = value; } 
        }
        /// <summary>
        /// Gets or sets a value of type <see cref="Type"/>.
        /// </summary>
        public ExceptionScheduleItemType Type 
        { 
            get { return m_Type; } 
            set { m_Type = value; } 
        }
        /// <summary>
        /// Gets a value of type <see cref="Values"/>.
        /// </summary>
        public List<WeeklyScheduleItem> Values { get { return m_Values; } }

        #endregion

        #region --Constructors--

        public ExceptionScheduleItem()
        {
            // Both objects are created up front so ToString and Encode can use them at once.
            // Values has no setter, so entries are added to the list itself.
            m_CalendarEntry = new DateListItem();
            m_Values = new List<WeeklyScheduleItem>();
        }

        #endregion

        #region --Overrides--

        public override string ToString()
        {
            switch (m_Type)
            {
                case ExceptionScheduleItemType.CalendarEntry:
                    // Example: "<date entry> -> 2 items, priority 15".
                    return m_CalendarEntry != null ? m_CalendarEntry.ToString() + " -> " + m_Values.Count + " items, priority " + m_Priority : "?";
                case ExceptionScheduleItemType.CalendarReference:
                    // A freshly constructed item prints "Calendar(1) -> 0 items, priority 15".
                    return "Calendar(" + m_Reference + ") -> " + m_Values.Count + " items, priority " + m_Priority;
            }
            return "?";
        }

        #endregion
    }

    /// <summary>
    /// ExceptionSchedule
    /// </summary>
    public class ExceptionSchedule : IBacnetComplexValue
    {
        #region --Private Variables--

        /// <summary>
        /// Backing field of <see cref="Items"/>.
        /// </summary>
        private List<ExceptionScheduleItem> m_Items;

        #endregion --Private Variables--

        #region --Public Instance Properties--

        /// <summary>
        /// Gets the exception schedule items.
        /// </summary>
        /// <value>The exception schedule items.</value>
        public List<ExceptionScheduleItem> Items { get { return m_Items; } }

        #endregion --Public Instance Properties--

        #region --Constructors--

        public ExceptionSchedule()
        {
            m_Items = new List<ExceptionScheduleItem>();
        }

        #endregion --Constructors--

        #region --Public Methods--

        /// <summary>
        /// Gets the length of the value.
        /// </summary>
        /// <param name="client">The <see cref="BacnetClient"/> instance.</param>
        /// <param name="value">The byte[] value.</param>
        /// <param name="valuePos">The value position.</param>
        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        /// <summary>
        /// Decodes the value using the specified <see cref="BacnetClient"/> instance.
        /// </summary>
        /// <param name="client">The <see cref="BacnetClient"/> instance.</param>
        /// <param name="value">The byte[] value.</param>
        /// <param name="valuePos">The value position.</param>
        /// <param name="valueLength">Length of the value.</param>
        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            // Clears the list so a repeated decode replaces the items.
            m_Items.Clear();

            int retVal = valuePos;
            int endPos = Math.Min(valuePos + valueLength, value.Length);

            // Holds the item being filled. It joins the list only when the next tag 0 or 1 starts
            // a new item, or after the loop ends.
            ExceptionScheduleItem item = null;

            while ((retVal < endPos) && ((value[retVal] & 0x0F) != 15))
            {
                byte tagIndex = value[retVal];

                // Only context tags 0..3 are part of an exception schedule
                if ((tagIndex & 8) != 8 || (tagIndex >> 4) > 3 || (item == null && (tagIndex >> 4) > 1))
                    break;

                // Context tag?
                if ((tagIndex & 8) == 8)
                {
                    object temp;

                    switch (tagIndex >> 4)
                    {
                        // Calendar entry
                        case 0:
                            // Stores the finished previous item before replacing it.
                            if (item != null) m_Items.Add(item);
                            item = new ExceptionScheduleItem();
                            item.Type = ExceptionScheduleItemType.CalendarEntry;
                            item.CalendarEntry = new DateListItem();
                            // Skips opening tag 0, decodes the date entry, and then the next
                            // increment skips closing tag 0.
                            retVal++;
                            retVal += item.CalendarEntry.Decode(client, value, retVal, endPos - retVal);
                            retVal++;
                            break;
                        // Calendar object reference
                        case 1:
                            if (item != null) m_Items.Add(item);
                            item = new ExceptionScheduleItem();
                            temp = (int)0;
                            retVal += client.UpdateItem(value, retVal, BacnetValueType.ObjId, typeof(int), ref temp);
                            item.Type = ExceptionScheduleItemType.CalendarReference;
                            // Only the instance part of the decoded object id is kept; the object
                            // type bits are discarded.
                            item.Reference = Helpers.GetObjectInstance((int)temp);
                            break;
                        // Time values
                        case 2:
                            retVal ++;
                            // The opening tag is skipped first. ProcessItemList returns the bytes
                            // it consumed into item.Values, and the +1 steps over closing tag 2.
                            retVal += WeeklySchedule.ProcessItemList(client, value, retVal, endPos - retVal, TimeSpan.FromSeconds(0), item.Values) + 1;
                            break;
                        // Priority
                        case 3:
                            temp = (int)0;
                            retVal += client.UpdateItem(value, retVal, BacnetValueType.UINT, typeof(int), ref temp);
                            item.Priority = (int)temp;
                            break;
                    }
                }
            }
            if (item != null) m_Items.Add(item);
            return retVal - valuePos;
        }

        /// <summary>
        /// Encodes the value using the specified <see cref="BacnetClient"/> instance.
        /// </summary>
        /// <param name="client">The <see cref="BacnetClient"/> instance.</param>
        /// <param name="value">The byte[] value.</param>
        /// <param name="offset">The offset.</param>
        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            int retVal = offset;

            if (m_Items == null) return 0;

            for (int i = 0; i < m_Items.Count; i++)
            {
                switch (m_Items[i].Type)
                {
                    case ExceptionScheduleItemType.CalendarEntry:
                        // Open tag 0
                        value[retVal++] = 0x0E;
                        retVal += m_Items[i].CalendarEntry.Encode(client, value, retVal);
                        // Close tag 0
                        value[retVal++] = 0x0F;
                        break;
                    case ExceptionScheduleItemType.CalendarReference:
                        // EncodeValueAsContextTag returns the new position, not a length, so it is
                        // assigned rather than added. The object id combines the Calendar type
                        // with the stored instance.
                        retVal = client.EncodeValueAsContextTag(value, retVal, BacnetValueType.ObjId, 1, 4, Helpers.GetObjectId(BacnetObject.Calendar, m_Items[i].Reference));
                        break;
                }

                // Opening tag 2
                value[retVal++] = 0x2E;

                // An item with no values still gets an empty pair of tag 2 brackets.
                for (int j = 0; j < m_Items[i].Values.Count; j++)
                {
                    retVal += m_Items[i].Values[j].Encode(client, value, retVal);
                }

                // Closing tag 2
                value[retVal++] = 0x2F;

                // The priority goes out as context tag 3 with length argument 1, and the call
                // again returns the new position.
                retVal = client.EncodeValueAsContextTag(value, retVal, BacnetValueType.UINT, 3, 1, m_Items[i].Priority);
            }

            // Returns the total bytes written for all items.
            return retVal - offset;
        }

        #endregion --Public Methods--
    } //~end class
}
