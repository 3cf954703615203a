/*
 * Keeps value history providers keyed by their descriptor's Id. Add ignores an Id that is already
 * present, so the first registration wins. GetProvider returns null for an unknown Id, and
 * HistoryProvidersRegisterWorker relies on that null to skip unregistered providers.
 */
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Server.History
{
  class ValuePropertyHistoryRegister : IValuePropertyHistoryRegister
  {
    private Dictionary<Guid, ValuePropertyHistoryRegisterItem> m_Providers;

    public ValuePropertyHistoryRegister()
    {
      m_Providers = new Dictionary<Guid, ValuePropertyHistoryRegisterItem>();
    }

    public void Add(ValueHistoryDescriptor descriptor, IValuePropertyHistoryProvider provider)
    {
      if (!m_Providers.ContainsKey(descriptor.Id))
        m_Providers.Add(descriptor.Id, new ValuePropertyHistoryRegisterItem(descriptor, provider));
    }

    internal IValuePropertyHistoryProvider GetProvider(Guid providerId)
    {
      ValuePropertyHistoryRegisterItem item;
      if (m_Providers.TryGetValue(providerId, out item))
        return item.Provider;
      return null;
    }
  }

  /// <summary>
  /// Pairs a provider with the descriptor it was registered under. ToString shows only the
  /// descriptor.
  /// </summary>
  struct ValuePropertyHistoryRegisterItem
  {
    public ValueHistoryDescriptor Descriptor;
    public IValuePropertyHistoryProvider Provider;

    public ValuePropertyHistoryRegisterItem(ValueHistoryDescriptor descriptor, IValuePropertyHistoryProvider provider)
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
