/*
 * Keeps a priority-ordered list of history provider entries, each a provider GUID plus an integer
 * priority, and stores it in the serialization format under its own XML namespace. Reading and
 * merging both leave the list sorted by descending priority, so the first entry has the highest
 * number. Merging appends entries from another register, so several sources can be combined into
 * one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.Core.Extensibility;

namespace RALROVO.SCADA.Shared.History
{
  [SerializationGuid("9DD7E5E7-9595-4719-ACFF-BB81C0328AC9")]
  public struct HistoryProviderItem: IRalrovoSerializable
  {
    public Guid HistoryProviderId;

    public int Priority;

    #region IRalrovoSerializable Members

    /// <summary>
    /// If an attribute is missing, the id falls back to Guid.Empty and the priority falls back to
    /// -1.
    /// </summary>
    public void ReadFrom(IReader reader)
    {
      HistoryProviderId = reader.ReadValueAsAttribute(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "id", Guid.Empty);
      Priority = reader.ReadValueAsAttribute(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "p", -1);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "id", HistoryProviderId);
      writer.WriteValueAsAttribute(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "p", Priority);
    }

    public string DefaultName
    {
      get { return "histProvItem"; }
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    #endregion
  }

  [SerializationGuid("FC3717C0-FDF6-44E4-8C3D-409F5FB49E58")]
   public class HistoryProvidersRegister: IMergeableAndSerializable
  {
    public const string HistoryProvidersRegisterXmlNamespace = "http://dev.jalmedor.eu/scada/history-providers";

    /// <summary>
    /// This is null until read or merged, and ReadFrom can set it back to null. A list assigned
    /// through the property is not re-sorted.
    /// </summary>
    private List<HistoryProviderItem> m_HistoryProvidersPriorityList;

    public List<HistoryProviderItem> HistoryProvidersPriorityList
    {
      get { return m_HistoryProvidersPriorityList; }
      set { m_HistoryProvidersPriorityList = value; }
    }

    #region IRalrovoSerializable Members

    public void ReadFrom(IReader reader)
    {
      var readOutData = reader.ReadListOfObjects<HistoryProviderItem>(HistoryProvidersRegisterXmlNamespace, "providers", "provider");
      if(readOutData != null)
      {
        m_HistoryProvidersPriorityList = readOutData.ToList();
        // OrderByDescending is stable, so entries with equal priority keep their read order;
        // priorities 1, 5, 3 become 5, 3, 1.
        m_HistoryProvidersPriorityList = m_HistoryProvidersPriorityList.OrderByDescending(x => x.Priority).ToList();
      }
      else
      {
        m_HistoryProvidersPriorityList = null;
      }
    }

    public void WriteTo(IWriter writer)
    {
      // A null list writes no providers element at all.
      if(m_HistoryProvidersPriorityList != null)
      {
        writer.WriteListOfAbstractObjects(HistoryProvidersRegisterXmlNamespace, "providers", "provider", m_HistoryProvidersPriorityList);
      }
    }

    public string DefaultName
    {
      get { return "historyProvidersRegister"; }
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    /// <summary>
    /// This is the static form of TypeId and can be used without an instance.
    /// </summary>
    public static Guid PluginDataTypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(typeof(HistoryProvidersRegister)); }
    }

    #endregion

    /// <summary>
    /// For any other mergeable type it returns false and changes nothing. For a register it appends
    /// every entry and re-sorts, keeping entries that repeat a provider id. Because the sort is
    /// stable, existing entries stay ahead of appended ones with equal priority.
    /// </summary>
    public bool Merge(IMergeable other)
    {
      if(other is HistoryProvidersRegister)
      {
        var otherTyped = (HistoryProvidersRegister)other;
        if(m_HistoryProvidersPriorityList == null)
        {
          m_HistoryProvidersPriorityList = new List<HistoryProviderItem>();
        }        
        if(otherTyped != null && otherTyped.HistoryProvidersPriorityList != null)
        {
          m_HistoryProvidersPriorityList.AddRange(otherTyped.HistoryProvidersPriorityList);
          m_HistoryProvidersPriorityList = m_HistoryProvidersPriorityList.OrderByDescending(x => x.Priority).ToList();
        }

        return true;
      }
      return false;
    }

    public HistoryProvidersRegister()
    {

    }
  }
}
