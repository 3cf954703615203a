using System;
using System.Linq;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence;
using RALROVO.Core.Runtime;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.DeviceAccess.Driver;
using System.Collections.Generic;
using System.Security.Cryptography;
using RALROVO.Core;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Abstract device class serializable through IRalrovoSerializable interface.
  /// </summary>
  public abstract class Device<RGT, RGET, WET> : IRalrovoSerializable, IDevice // WET: shall be implemented by drivers
    where RGT : ReadGroup<RGET>
    where RGET : ReadElement
    where WET : WriteElement
  {
    #region READ ELEMENTS

    /// <summary>
    /// Enumerates all read elements in all read groups.
    /// </summary>
    public IEnumerable<ReadElement> ReadElements
    {
      // Assumes the group array is non-null; this throws after ReadFrom with no "rgs" list.
      get { return from rg in m_ReadGroups from re in rg.ReadElements select re; }
    } // ReadElements

    /// <summary>
    /// Enumerates all read groups defined for this device.
    /// </summary>
    public IEnumerable<RGT> ReadGroups
    {
      get { return this.m_ReadGroups; }
    } // ReadGroups

    /// <summary>
    /// This function returns reg group instance for the passed index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public RGT GetReadGroupByIndex(int index)
    {
      // Throws when the index is out of range or no groups are set.
      return this.m_ReadGroups[index];
    }

    /// <summary>
    /// Enumerates all write elements defined for this device.
    /// </summary>
    public IEnumerable<WriteElement> WriteElements
    {
      get { return this.m_WriteElements; }
    } // WriteElements

    /// <summary>
    /// Initialize device before first use in the communication environment.
    /// </summary>
    public virtual void Init(AsyncDriverBase baseDriver)
    {
      if (this.m_ReadGroups != null)
      {
        for (int i = 0; i < this.m_ReadGroups.Length; i++)
        {
          // Groups are initialised before write elements.
          m_ReadGroups[i].Init(baseDriver, this);
        } // foreach readGroup
      }

      if (this.m_WriteElements != null)
      {
        for (int i = 0; i < m_WriteElements.Length; i++)
        {
          this.m_WriteElements[i].Init(this, baseDriver);
        } // foreach writeElement
      }
    } // Init

    public virtual void InitGroup(AsyncDriverBase baseDriver, RGT readGroup)
    {
      if (readGroup != null)
      {
        readGroup.Init(baseDriver, this);
      }

    } // InitGroup

    public virtual void InitWrites(AsyncDriverBase baseDriver)
    {
      if (this.m_WriteElements != null)
      {
        for (int i = 0; i < m_WriteElements.Length; i++)
        {
          this.m_WriteElements[i].Init(this, baseDriver);
        } // foreach writeElement
      }
    } // InitWrites
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// Checks if device contains a read group instance.
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    public bool ContainsGroup(RGT group)
    {
      if (group == null) return false;

      if (m_ReadGroups != null)
      {
        for (int i = 0; i < m_ReadGroups.Length; i++)
        {
          if (m_ReadGroups[i] == group)
          {
            return true;
          }
        }
      }

      return false;
    } // ContainsGroup

    public bool Contains(WET writeElement)
    {
      if (writeElement == null) return false;

      // Unlike ContainsGroup this has no null check on the array and throws if no write elements
      // are set.
      for (int i = 0; i < this.m_WriteElements.Length; i++)
      {
        if (this.m_WriteElements[i] == writeElement)
        {
          return true;
        }
      }
      return false;
    } // Contains

    internal void FillGroupsContainingReadElement(ReadElement readElement, ICollection<RGT> priorityGroups)
    {
      // cast to concrete type
      RGET cast = readElement as RGET;
      if (cast != null)
      {
        // A group that holds the element is added each time; duplicates depend on the collection
        // passed in.
        for (int rg = 0; rg < this.m_ReadGroups.Length; rg++)
        {
          if (this.m_ReadGroups[rg].Contains(cast))
          {
            priorityGroups.Add(this.m_ReadGroups[rg]); // collection implements "Add" therefore can be called here
          }
        }
      }
    } // FillGroupsContainingReadElement

    public void ClearGroups()
    {
      // An empty array, not null, so later Add calls and loops work without null checks.
      this.m_ReadGroups = new RGT[] { };
    }
    public void AddReadGroup(RGT group)
    {
      Extensions.Add(ref this.m_ReadGroups, group);
    }
    public void ClearWrites()
    {
      this.m_WriteElements = new WET[] { };
    }

    public bool HasWrites
    {
      get
      {
        return (m_WriteElements != null) && (m_WriteElements.Length > 0);
      }
    }

    public void AddWriteElement(WET writeElement)
    {
      Extensions.Add(ref this.m_WriteElements, writeElement);
    } // AddWriteElement
    #endregion

    #region IESGSERIALIZABLE

    /// <summary>
    /// Read device from the persistency
    /// </summary>
    /// <param name="reader"></param>
    public virtual void ReadFrom(IReader reader)
    {
      // Both arrays become null when the stored lists are absent, which differs from the empty
      // arrays set by ClearGroups.
      this.m_ReadGroups = null;
      this.m_WriteElements = null;

      this.m_Name = reader.ReadValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "name", string.Empty);
      this.m_Note = reader.ReadValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "note", string.Empty);

      // Read read groups
      var readGroupsList = reader.ReadListOfAbstractObjects(Extensions.Rt2ComsXmlNamespace, "rgs", "g");
      if (readGroupsList != null)
      {
        // Stored objects that are not RGT are dropped silently.
        this.m_ReadGroups = readGroupsList.OfType<RGT>().ToArray();
      }

      // Read write elements
      var writeElementsList = reader.ReadListOfAbstractObjects(Extensions.Rt2ComsXmlNamespace, "wes", "e");
      if (writeElementsList != null)
      {
        this.m_WriteElements = writeElementsList.OfType<WET>().ToArray();
      }
    }

    /// <summary>
    /// Write device into the persistency
    /// </summary>
    /// <param name="writer"></param>
    public virtual void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "name", m_Name);
      writer.WriteValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "note", m_Note);

      if (this.m_ReadGroups != null)
      {
        writer.WriteListOfAbstractObjects(Extensions.Rt2ComsXmlNamespace, "rgs", "g", this.m_ReadGroups);
      }

      if (this.m_WriteElements != null)
      {
        writer.WriteListOfAbstractObjects(Extensions.Rt2ComsXmlNamespace, "wes", "e", this.m_WriteElements);
      }
    }

    /// <summary>
    /// Default name of an object used during serialization/deserialization process.
    /// </summary>
    public virtual string DefaultName { get { return "dev"; } }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }
    #endregion

    /// <summary>
    /// Can be null or empty; counts and searches here treat null as no groups.
    /// </summary>
    internal RGT[] m_ReadGroups; // internal for derived class
    private WET[] m_WriteElements;

    private string m_Name;
    /// <summary>
    /// Name of the device
    /// </summary>
    public string Name
    {
      get { return m_Name; }
      set { m_Name = value; }
    }

    private string m_Note;
    /// <summary>
    /// Short note describing the device
    /// </summary>
    public string Note
    {
      get { return m_Note; }
      set { m_Note = value; }
    }

    /// <summary>
    /// Delivers non-negative count of read groups defined for the device.
    /// </summary>
    public int ReadGroupsCount
    {
      get { return ((m_ReadGroups == null) ? (0) : (m_ReadGroups.Length)); }
    }

    /// <summary>
    /// Finds RGT read group according to a specified predicate.
    /// </summary>
    /// <param name="match">Predicate for searching.</param>
    /// <returns>Found group.</returns>
    public RGT FindGroup(Predicate<RGT> match)
    {
      return (m_ReadGroups != null) ? (Array.Find(m_ReadGroups, match)) : (default(RGT));
    }
  } // class Device

} // namespace RALROVO.JalmeDor.RT2Com.Shared
