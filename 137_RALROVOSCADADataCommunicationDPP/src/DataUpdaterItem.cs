/*
 * Pairs a communication value property with its variable and with the UpdaterItem handed to the
 * driver, and decides on each call whether the variable's update period has elapsed.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    internal class DataUpdaterItem
    {
        private CommunicationValueProperty m_ValueProperty;

        private CommunicationVariable m_CommVar;

        private UpdaterItem m_UpdaterItem;

        private DateTime m_NextUpdate;

        public CommunicationValueProperty ValueProperty => m_ValueProperty;

        public CommunicationVariable CommVar => m_CommVar;

        public UpdaterItem UpdaterItem
        {
            get
            {
                return m_UpdaterItem;
            }

            set
            {
                m_UpdaterItem = value;
            }
        }

        public DataUpdaterItem(CommunicationValueProperty valueProperty)
        {
            m_ValueProperty = valueProperty;
            m_CommVar = valueProperty.CommVariable;
            m_UpdaterItem = new UpdaterItem(m_CommVar);
            m_NextUpdate = DateTime.MinValue;
        }

        /// <summary>
        /// Returns true at most once per UpdatePeriod and moves the due time forward from utcNow.
        /// Example: with a 1 s period, a call at 10:00:00 returns true and sets 10:00:01 as due, so
        /// a call at 10:00:00.5 returns false. A communication timestamp later than utcNow clears
        /// the schedule so the item is due at once, and the initial MinValue makes the first call
        /// true.
        /// </summary>
        internal bool ShouldBeUpdated(DateTime utcNow)
        {
            if (m_CommVar.GetValueData(ValueSelection.Comm).Time > utcNow)
            {
                m_NextUpdate = DateTime.MinValue;
            }

            if (m_NextUpdate <= utcNow)
            {
                m_NextUpdate = utcNow + m_CommVar.UpdatePeriod;
                return true;
            }

            return false;
        }
    }
}
