/*
 * Holds a channel's registered communication value properties as a list without duplicates, with a
 * bounds-tolerant indexer.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    internal class OnlineDataRegister
    {
        private string m_ChannelName;

        private List<CommunicationValueProperty> m_CommunicationValueList;
        public int RegisteredPropertiesCount { get { return m_CommunicationValueList.Count; } }
        public CommunicationValueProperty this[int index]
        {
            get
            {
                // An index at or past the end yields null instead of throwing, but a negative
                // index still throws from List.
                return index < m_CommunicationValueList.Count ? m_CommunicationValueList[index] : null;
            }
        }

        public OnlineDataRegister(string channelName)
        {
            m_ChannelName = channelName;
            m_CommunicationValueList = new List<CommunicationValueProperty>();
        }

        /// <summary>
        /// Re-registering a property already in the list has no effect; membership uses the
        /// property's equality.
        /// </summary>
        internal void RegisterProperty(CommunicationValueProperty communicationValueProperty)
        {
            if (!m_CommunicationValueList.Contains(communicationValueProperty))
            {
                m_CommunicationValueList.Add(communicationValueProperty);
            }
        }

        internal void UnregisterProperty(CommunicationValueProperty communicationValueProperty)
        {
            if (m_CommunicationValueList.Contains(communicationValueProperty))
            {
                m_CommunicationValueList.Remove(communicationValueProperty);
            }
        }
    }
}
