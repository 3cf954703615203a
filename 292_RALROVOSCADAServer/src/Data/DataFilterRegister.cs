/*
 * Keeps data filter providers keyed by the id of their descriptor. Add registers a provider, and
 * GetFilterProvider looks it up by that id. The first provider registered under an id is kept, and
 * later ones with the same id are silently ignored.
 */
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Server.Data
{
    class DataFilterRegister : IDataFilterRegister
    {
        private Dictionary<Guid, DataFilterRegisterItem> m_Providers;

        public DataFilterRegister()
        {
            m_Providers = new Dictionary<Guid, DataFilterRegisterItem>();
        }

        #region IEventSystemsList

        public void Add(DataFilterDescriptor descriptor, IDataFilterProvider provider)
        {
            // A duplicate id is not an error. The earlier registration stays in place and the new
            // provider is dropped.
            if(!m_Providers.ContainsKey(descriptor.Id))
            {
                m_Providers.Add(descriptor.Id, new DataFilterRegisterItem(descriptor, provider));
            }
        }

        #endregion

        internal IDataFilterProvider GetFilterProvider(Guid providerId)
        {
            DataFilterRegisterItem dataFilterRegisterItem;
            if(m_Providers.TryGetValue(providerId, out dataFilterRegisterItem))
            {
                return dataFilterRegisterItem.Provider;
            }
            // An unknown id yields null, so callers must check the result before use.
            return null;
        }
    }

    /// <summary>
    /// The descriptor is kept next to the provider, but ToString shows only the descriptor.
    /// </summary>
    struct DataFilterRegisterItem
    {
        public DataFilterDescriptor Descriptor;
        public IDataFilterProvider Provider;

        public DataFilterRegisterItem(DataFilterDescriptor descriptor, IDataFilterProvider provider)
        {
            Descriptor = descriptor;
            Provider = provider;
        }

        public override string ToString()
        {
            return string.Format("Desc: {0}", Descriptor);
        }
    }
}
