/*
 * Keeps a table of alarm history providers keyed by the Id of their descriptor. Each entry pairs
 * the descriptor with its provider in a small struct, so a later lookup by Guid can return the
 * provider. The first registration for an Id wins: a later Add with the same Id is ignored without
 * error.
 */
using System;
using System.Collections.Generic;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Alarms;

namespace RALROVO.SCADA.Server.Alarms
{
    internal class AlarmHistoryRegister : IAlarmHistoryRegister
    {
        private Dictionary<Guid, AlarmHistoryRegisterItem> m_Providers;

        public AlarmHistoryRegister()
        {
            m_Providers = new Dictionary<Guid, AlarmHistoryRegisterItem>();
        }

        public void Add(AlarmHistoryDescriptor descriptor, IAlarmHistoryProvider provider)
        {
            // Duplicate Ids are skipped rather than replaced, so the provider registered first for
            // an Id stays in effect.
            if (!m_Providers.ContainsKey(descriptor.Id))
            {
                m_Providers.Add(descriptor.Id, new AlarmHistoryRegisterItem(descriptor, provider));
            }
        }

        /// <summary>
        /// Gets provider by identifier
        /// </summary>
        /// <param name="providerId">Provider ID</param>
        /// <returns>Provider or null if does not exist.</returns>
        internal IAlarmHistoryProvider GetProvider(Guid providerId)
        {
            AlarmHistoryRegisterItem item;
            if (m_Providers.TryGetValue(providerId, out item))
            {
                return item.Provider;
            }
            // An unknown Id yields null instead of throwing, so callers must check the result.
            return null;
        }
    }

    internal struct AlarmHistoryRegisterItem
    {
        public AlarmHistoryDescriptor Descriptor;
        public IAlarmHistoryProvider Provider;

        public AlarmHistoryRegisterItem(AlarmHistoryDescriptor descriptor, IAlarmHistoryProvider provider)
        {
            Descriptor = descriptor;
            Provider = provider;
        }

        public override string ToString()
        {
            return String.Format("Desc: {0}", Descriptor);
        }
    }
}
