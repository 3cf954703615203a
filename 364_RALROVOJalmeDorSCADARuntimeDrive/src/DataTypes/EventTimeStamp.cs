/*
 * Decodes a list of event time stamps into a dictionary keyed by event state. The stamps are
 * assigned by position to OffNormal, Fault and the enum's default value, the same mapping
 * EventInformation uses. Each Decode replaces the previous result.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion Using Directives

    /// <summary>
    /// Event time stamps per event state.
    /// </summary>
    public class EventTimeStamp : IBacnetComplexValue
    {

        #region --Private Variables--

        private Dictionary<BacnetEventState, DateTime> m_EventTimestamp = new Dictionary<BacnetEventState, DateTime>();

        #endregion

        #region --Public Properties--

        public Dictionary<BacnetEventState, DateTime> EventTimestamp 
        { 
            get { return m_EventTimestamp; }  
        }

        #endregion

        #region --Constructors--

        public EventTimeStamp()
        {
            m_EventTimestamp = new Dictionary<BacnetEventState, DateTime>();
        }

        #endregion

        #region --Publics--

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            // The position in this array decides the key for each decoded stamp; at most three are
            // kept per call.
            BacnetEventState[] stateList = { BacnetEventState.OffNormal, BacnetEventState.Fault, default(BacnetEventState) };

            // Clearing first allows the same instance to be decoded more than once without Add
            // throwing on a duplicate key.
            m_EventTimestamp.Clear();
            int retVal = valuePos;
            int endPos = Math.Min(valuePos + valueLength, value.Length);

            int stateIndex = 0;
            // The loop stops at a closing tag (low nibble 15) or at the clamped end of the window.
            while ((retVal < endPos) && ((value[retVal] & 0x0F) != 15))
            {
                // Opening tag 2
                while (retVal < endPos && value[retVal++] != 0x2E) { }

                // stateIndex is never reset inside the call, so the limit of three stamps applies
                // across all opening tags together.
                while (retVal < endPos && value[retVal] != 0x2F && stateIndex < stateList.Length)
                {
                    BacnetDateTime temp = new BacnetDateTime();
                    retVal += temp.Decode(client, value, retVal, valueLength);
                    m_EventTimestamp.Add(stateList[stateIndex++], temp.DateTime);
                }

                // skip closing tag 2
                retVal++;
            }

            return retVal - valuePos;
        }

        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            return offset;
        }

        #endregion

    }//~end class
}
