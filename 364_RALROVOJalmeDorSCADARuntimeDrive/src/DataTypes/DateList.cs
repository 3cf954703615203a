/*
 * Holds a list of BACnet date entries and converts it to and from tagged bytes, delegating each
 * entry to DateListItem. Decode reads entries until a closing tag, the end of the byte window, or
 * an entry that consumes no bytes. Encode writes the entries back to back. Both return the number
 * of bytes they read or wrote.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    #region Using Directives

    using System.Collections.Generic;

    #endregion Using Directives

    /// <summary>
    /// DateList
    /// </summary>
    public class DateList : IBacnetComplexValue
    {
        #region --Private Variables--

        /// <summary>
        /// Backing field of <see cref="Items"/>.
        /// </summary>
        private List<DateListItem> m_Items;

        #endregion --Private Variables--

        #region --Public Instance Properties--

        /// <summary>
        /// Gets the date list.
        /// </summary>
        /// <value>The date list.</value>
        public List<DateListItem> Items { get { return m_Items; } }

        #endregion --Public Instance Properties--

        #region --Constructors--
        public DateList()
        {
            m_Items = new List<DateListItem>();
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
            // Always returns 0; this type does not report its length in advance.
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
            // The list is cleared so that decoding into the same instance replaces entries instead
            // of appending them.
            m_Items.Clear();

            int retVal = valuePos;
            // The window is clamped to the array. Example: valuePos 10, valueLength 50 and a
            // 40-byte array give endPos 40.
            int endPos = System.Math.Min(valuePos + valueLength, value.Length);

            // A low nibble of 15 marks a closing tag, for example 0x0F. The loop stops in front of
            // it without consuming it, so the caller can handle its own closing tag.
            while ((retVal < endPos) && ((value[retVal] & 0x0F) != 15))
            {
                DateListItem item = new DateListItem();

                int length = item.Decode(client, value, retVal, endPos - retVal);
                // An item that consumes nothing, such as an unrecognised tag, ends the loop.
                // Without this check it would spin forever at the same position.
                if (length <= 0)
                    break;
                retVal += length;
                m_Items.Add(item);
            }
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
            if (m_Items == null) return 0;

            int retVal = offset;

            for (int i = 0; i < m_Items.Count; i++)
            {
                // Each item writes at the running position and returns its length. The buffer must
                // be large enough, because nothing here checks bounds.
                retVal += m_Items[i].Encode(client, value, retVal);
            }

            return retVal - offset;
        }


        #endregion --Public Methods--
    }//~end class
}
