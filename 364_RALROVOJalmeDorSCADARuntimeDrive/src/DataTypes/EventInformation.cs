/*
 * Reads one event-information record from a byte buffer. The fields are taken in a fixed order
 * through BacnetClient.UpdateItem: object id, event state, acknowledged transitions, time stamps,
 * notify type, event-enable bits and priorities. The time stamp and priority lists are mapped by
 * position onto OffNormal, Fault and the enum's default value. ToString splits ObjectId into type
 * and instance the same way BacnetDevice does.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion Using Directives

    /// <summary>
    /// EventInformation
    /// </summary>
    public class EventInformation : IBacnetComplexValue
    {
        #region --Private Variables--

        /// <summary>
        /// Packs the object type in the upper 10 bits and the instance in the lower 22 bits.
        /// </summary>
        private int m_ObjectId;
        private BacnetEventState m_EventState;
        private EventFlags m_AcknowledgedTransitions;
        private NotifyType m_NotifyType;
        private EventFlags m_EventEnable;
        /// <summary>
        /// Decode adds to both dictionaries without clearing them. Decoding the same states twice
        /// into one instance therefore makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<BacnetEventState, DateTime> m_EventTimestamp = new Dictionary<BacnetEventState, DateTime>();
        private Dictionary<BacnetEventState, int> m_EventPriorities = new Dictionary<BacnetEventState, int>();

        #endregion

        #region --Public Properties--

        /// <summary>
        /// Gets or sets a value of type <see cref="ObjectId"/>.
        /// </summary>
        public int ObjectId { get { return m_ObjectId; } set { m_ObjectId = value; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="EventState"/>.
        /// </summary>
        public BacnetEventState EventState { get { return m_EventState; } set { m_EventState = value; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="AcknowledgedTransitions"/>.
        /// </summary>
        public EventFlags AcknowledgedTransitions { get { return m_AcknowledgedTransitions; } set { m_AcknowledgedTransitions = value; } }
        /// <summary>
        /// Gets a value of type <see cref="EventTimestamp"/>.
        /// </summary>
        public Dictionary<BacnetEventState, DateTime> EventTimestamp { get { return m_EventTimestamp; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="NotifyType"/>.
        /// </summary>
        public NotifyType NotifyType { get { return m_NotifyType; } set { m_NotifyType = value; } }
        /// <summary>
        /// Gets or sets a value of type <see cref="EventEnable"/>.
        /// </summary>
        public EventFlags EventEnable { get { return m_EventEnable; } set { m_EventEnable = value; } }
        /// <summary>
        /// Gets a value of type <see cref="EventPriorities"/>.
        /// </summary>
        public Dictionary<BacnetEventState, int> EventPriorities { get { return m_EventPriorities; } }
        #endregion

        #region --Publics--

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            int startPos = valuePos;
            // Position decides the key: the first entry goes to OffNormal, the second to Fault,
            // the third to the default value. Any further entries are not stored.
            BacnetEventState[] stateList = { BacnetEventState.OffNormal, BacnetEventState.Fault, default(BacnetEventState) };

            // One boxed slot is reused by every UpdateItem call, each of which overwrites it with
            // its decoded value.
            object temp = 0;

            // Opening tag 0
            if (valuePos == 0)
            {
                // The opening tag is checked only when decoding starts at index 0. A wrong first
                // byte there returns 1, consuming just that byte.
                if (value[valuePos] != 0x0E)
                    return 1;
                valuePos++;
            }

            // ObjectId
            valuePos += client.UpdateItem(value, valuePos, BacnetValueType.ObjId, typeof(int), ref temp);
            m_ObjectId = (int)temp;

            // Event State
            valuePos += client.UpdateItem(value, valuePos, BacnetValueType.UINT, typeof(int), ref temp);
            m_EventState = (BacnetEventState)temp;

            // Bit String
            valuePos += client.UpdateItem(value, valuePos, BacnetValueType.BitString, typeof(int), ref temp);
            // The boxed value is unboxed as int before the enum cast, because a boxed int cannot
            // be unboxed directly to an enum type.
            m_AcknowledgedTransitions = (EventFlags)(int)temp;

            // EventTimeStamps
            if (value[valuePos] == 0x3E)
            {
                int count = 0;
                BacnetDateTime tempTime = new BacnetDateTime(DateTime.Now);

                // Closing tag 3
                for (; valuePos < valueLength && valuePos < value.Length && value[valuePos] != 0x3F; valuePos++)
                {
                    // Opening tag 2
                    if (value[valuePos] != 0x2E) continue;

                    valuePos++;
                    valuePos += tempTime.Decode(client, value, valuePos, valueLength);

                    // At most three stamps are stored. tempTime is reused, but only its DateTime
                    // value, a struct copy, goes into the dictionary.
                    if (count < stateList.Length)
                        m_EventTimestamp.Add(stateList[count++],tempTime.DateTime);
                }
                // Steps over the closing tag 3 that ended the scan.
                valuePos++;
            }

            // notify type 
            valuePos += client.UpdateItem(value, valuePos, BacnetValueType.UINT, typeof(int), ref temp);
            m_NotifyType = (NotifyType)(int)temp;

            // Event eable bits
            valuePos += client.UpdateItem(value, valuePos, BacnetValueType.BitString, typeof(int), ref temp);
            m_EventEnable = (EventFlags)(int)temp;

            // Priorities opening tag
            if (value[valuePos] == 0x6E)
            {
                int prio = 0;
                valuePos++;

                while (valuePos < valueLength && valuePos < value.Length && value[valuePos] != 0x6F && prio < stateList.Length)
                {
                    valuePos += client.UpdateItem(value, valuePos, BacnetValueType.UINT, typeof(int), ref temp);
                    m_EventPriorities.Add(stateList[prio++], (int)temp);
                }
                // Steps over the byte after the last priority read, which is the closing tag when
                // three or fewer were present.
                valuePos++;
            }

            // The result counts from startPos, so a skipped opening tag is included.
            return valuePos - startPos;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region --Overrides--

        public override string ToString()
        {
            // Example: "<notify type> - <object type> / 5 : <event state>" for an object id whose
            // lower 22 bits are 5.
            return m_NotifyType.ToString() + " - " + ((BacnetObject)(m_ObjectId >> 22)).ToString() + " / " + (m_ObjectId & 0x3FFFFF) + " : " + m_EventState.ToString();
        }
        #endregion

    }//~end class
}
