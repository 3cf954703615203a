/*
 * Scans a byte range for groups that begin after a 0x0E byte and end at a 0x0F byte, reading each
 * entry through BacnetClient.UpdateItem and adding one list item per entry; the list is cleared
 * first, so each Decode replaces earlier results.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    public class PropertyValueListItem
    {
        public BacnetProperty Property;
        public object Value;
    }

    public class PropertyValueList : IBacnetComplexValue
    {
        private List<PropertyValueListItem> m_Items = new List<PropertyValueListItem>();

        public int GetValueLength(BacnetClient client, byte[] value, int valuePos)
        {
            return 0;
        }

        public int Decode(BacnetClient client, byte[] value, int valuePos, int valueLength)
        {
            m_Items.Clear();
            int pos = valuePos;
            // Keeps the scan inside the buffer, e.g. valuePos 10 and valueLength 50 on a 40-byte
            // array give end 40.
            int end = Math.Min(valuePos + valueLength, value.Length);
            while (pos < end)
            {
                // search for a "ref Values"
                while ((pos < end) && (value[pos++] != 0x0E))
                    ;
                while ((pos < end) && (value[pos] != 0x0F))
                {
                    PropertyValueListItem item = new PropertyValueListItem();
                    object y = "";
                    // UpdateItem returns how many bytes it consumed, which advances pos.
                    int len = client.UpdateItem(value, pos, typeof(string), ref y);
                    // A non-positive length ends the group, so the scan cannot stall.
                    if (len <= 0)
                        break;
                    pos += len;
                    m_Items.Add(item);
                    // unfortunately we don't know the value type, so we have to invent dedicated complex types...
                }
                // Steps past the 0x0F byte before searching for the next group.
                pos++;
            }

            return pos - valuePos;
        }

        #region IBacnetComplexValue Members


        public int Encode(BacnetClient client, byte[] value, int offset)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
