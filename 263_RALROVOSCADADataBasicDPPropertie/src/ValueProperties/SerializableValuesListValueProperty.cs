/*
 * Keeps a list of IRalrovoSerializable items as a data point value property. GetValue and the
 * typed getter return a new list built from the stored one, and SetValue stores a fresh copy of
 * the caller's list, so the list object is not shared; the items themselves are not copied. A
 * change event fires when the attributes change or when a list object other than the stored one is
 * passed. The list is written and read as abstract objects, and ToString and XML writing allow for
 * a null list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  /// <summary>
  /// WARNING!!! Only !!!IRalrovoSerializable!!! values are supported.
  /// </summary>
  [SerializationGuid("8FFA97E6-D36F-4269-83C9-EA676A86E97C")]
  public class SerializableValuesListValueProperty : DPValueProperty
  {
    /// <summary>
    /// Holds a list of IRalrovoSerializable values; getters hand out copies so callers cannot
    /// change the stored list.
    /// </summary>
    public const string PropertyName = @"SerializableValuesList";

    /// <summary>
    /// A single list type is offered for both reading and writing, held in shared static arrays.
    /// </summary>
    private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(List<IRalrovoSerializable>) };
    private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(List<IRalrovoSerializable>) };

    private List<IRalrovoSerializable> m_Value;

    public SerializableValuesListValueProperty(DataPoint parentDataPoint)
      : this(@"???", string.Empty, parentDataPoint)
    {
    }

    public SerializableValuesListValueProperty(string name, string unit, DataPoint parentDataPoint)
      : base(name, unit, parentDataPoint)
    {
      // Without a parent data point the list stays null.
      if (parentDataPoint != null)
      {
        m_Value = new List<IRalrovoSerializable>();
      }
    }

    public override bool IsServerProperty
    {
      get
      {
        return false;
      }
    }

    public override bool IsDefinitionProperty
    {
      get
      {
        return false;
      }
    }

    public override Type[] SupportedGetTypes
    {
      get
      {
        return m_SupportedGetTypes;
      }
    }

    public override Type[] SupportedSetTypes
    {
      get
      {
        return m_SupportedSetTypes;
      }
    }

    /// <summary>
    /// Returns the stored list itself, while GetValue and the typed getter return copies.
    /// </summary>
    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
      return m_Value;
    }

    /// <summary>
    /// Once CheckGetValue passes, only the exact List&lt;IRalrovoSerializable&gt; type is served;
    /// any other type ends in ApplicationException.
    /// </summary>
    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
      CheckGetValue(t);
      if (t == typeof(List<IRalrovoSerializable>))
      {
        return new List<IRalrovoSerializable>(m_Value);
      }
      throw new ApplicationException(@"Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }

    public override object GetValue()
    {
      return new List<IRalrovoSerializable>(m_Value);
    }

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, 
      bool initOnly)
    {
      CheckSetValue(value);
      // Attributes are updated first, so a change of attributes alone still raises the event when
      // the same list is passed.
      bool changedByStatus = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
      var v = (List<IRalrovoSerializable>)value;
      // This compares references: a different list object with identical items counts as a change,
      // so passing a fresh copy of the current contents raises the event.
      if (m_Value != v)
      {
        changedByStatus = true;
        // The list of values is imutable. The new list of values is created
        // if the new value is different.
        m_Value = new List<IRalrovoSerializable>(v);
      }
      if (changedByStatus)
      {
        LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
      }
    }

    #region Xml serialization

    public override string DefaultName
    {
      get
      {
        return @"serializableValuesListProperty";
      }
    }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
      // When no list is read, the current value stays; a list that is read is copied into a new
      // List.
      IList<IRalrovoSerializable> v = reader.ReadListOfAbstractObjects(@"http://schemas.example/scada/basic-props", @"vals", @"v", (object[])null);
      if (v != null)
      {
        m_Value = v.ToList();
      }
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
      if (m_Value != null)
      {
        writer.WriteListOfAbstractObjects<IRalrovoSerializable>(@"http://schemas.example/scada/basic-props", @"vals",
          @"v", m_Value);
      }
    }
    #endregion Xml serialization

    /// <summary>
    /// List&lt;T&gt;.ToString gives the type name, not the items.
    /// </summary>
    public override string ToString()
    {
      if (m_Value != null)
      {
        return m_Value.ToString();
      }
      else
      {
        return @"Value: null";
      }
    }
  }

  public class SerializableValuesListValuePropertyDescription : DPPropertyDescription
  {
    public SerializableValuesListValuePropertyDescription()
      : base(@"Serializable values list value property")
    {
    }

    public override bool IsActionProperty
    {
      get
      {
        return false;
      }
    }

    public override DPProperty CreateInstance(params object[] creationParameters)
    {
      // Expects the name at index 0 and the parent data point at index 1.
      return new SerializableValuesListValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
    }
  }
}
