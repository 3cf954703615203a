/*
 * Defines the serializable value held by StandardVisualPropertiesValueProperty: an array of
 * StandardProperties, each pairing a data point property name with analog, graph or alarm visual
 * settings. Lookups find the settings by property name and, if asked, by kind. Each struct writes
 * itself through IWriter; scalar fields read back with defaults when missing, and the list readers
 * swallow exceptions, leaving the field as it was. The value property holds one such value and
 * reports itself as a definition property. It raises a change event when the attributes change or
 * the Properties array reference differs.
 */
using System;
using System.Collections.Generic;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  [SerializationGuid("033DD98A-337F-4908-9866-55961696F646")]
  public struct AnalogVisualProperties : IRalrovoSerializable, IStandardVisualProperties
  {
    /// <summary>
    /// Read back as 1 when the dec element is missing, although the struct default is 0.
    /// </summary>
    public int DecimalPlaces;

    /// <summary>
    /// Explicit implementation, so the kind is visible only through IStandardVisualProperties;
    /// GetStandardVisualPropertyForDpProperty matches on it.
    /// </summary>
    StandardVisualPropertyType IStandardVisualProperties.PropertyType { get { return StandardVisualPropertyType.Analog; } }

    public AnalogVisualProperties(int decimalPlaces)
    {
      DecimalPlaces = decimalPlaces;
    }

    #region Xml serialization

    public string DefaultName
    {
      get { return @"anaProps"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(IReader reader)
    {
      DecimalPlaces = reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"dec", 1);
    }
  
    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"dec", DecimalPlaces);
    }

    #endregion Xml serialization
  }

  [SerializationGuid("CA6860C0-0CE7-4012-B471-B9B6837DE991")]
  public struct GraphOrderMapping : IRalrovoSerializable
  {
    /// <summary>
    /// Text is interned on read; missing elements give an empty text and order 0.
    /// </summary>
    public string Text;
    public int Order;

    #region Xml serialization

    public string DefaultName
    {
      get { return @"grOrd"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(IReader reader)
    {
      Text = StringHelper.InternSafe(reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"t", ""));
      Order = reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"o", 0);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"t", Text);
      writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"o", Order);
    }

    #endregion Xml serialization

    /// <summary>
    /// For example, Order 2 and Text "Flow" give "2 - Flow".
    /// </summary>
    public override string ToString()
    {
      return string.Format(@"{0} - {1}", Order, Text);
    }
  }

  [SerializationGuid("256A44F6-32E4-4A75-B7C2-08EED38F151D")]
  public struct GraphProperties : IRalrovoSerializable, IStandardVisualProperties
  {
    public List<GraphOrderMapping> OrderMapping;

    /// <summary>
    /// Creates the list on first use. Because this is a struct, calling it on a copy whose list is
    /// still null gives only that copy the new list; once the list exists, copies share it and see
    /// the added entries.
    /// </summary>
    public void AddOrderMapping(string text, int order)
    {
      if (OrderMapping == null)
      {
        OrderMapping = new List<GraphOrderMapping>();
      }
      OrderMapping.Add(new GraphOrderMapping() { Text = text, Order = order });
    }

    StandardVisualPropertyType IStandardVisualProperties.PropertyType { get { return StandardVisualPropertyType.Graph; } }

    #region Xml serialization

    public string DefaultName
    {
      get { return @"graphProps"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(IReader reader)
    {
      try
      {
        // Any exception, including a failed cast when the reader returns another IList type, is
        // swallowed, and OrderMapping keeps its previous value.
        OrderMapping = (List<GraphOrderMapping>)reader.ReadListOfObjects<GraphOrderMapping>(@"http://schemas.example/scada/basic-props",
          @"ordMap");
      }
      catch (Exception)
      { }
    }

    public void WriteTo(IWriter writer)
    {
      // An empty list is treated like null, and no ordMap element is written.
      if (OrderMapping != null && OrderMapping.Count > 0)
      {
        writer.WriteListOfObjects(@"http://schemas.example/scada/basic-props", @"ordMap", OrderMapping);
      }
    }

    #endregion Xml serialization
  }

  [SerializationGuid("475E9780-FD7F-40EA-91BF-475AE002E33A")]
  public struct AlarmProperties : IRalrovoSerializable, IStandardVisualProperties
  {
    /// <summary>
    /// Read as false when the sms element is missing.
    /// </summary>
    public bool SendSMS;

    public AlarmProperties(bool sendSms)
    {
      SendSMS = sendSms;
    }

    StandardVisualPropertyType IStandardVisualProperties.PropertyType { get { return StandardVisualPropertyType.Alarm; } }

    #region Xml serialization

    public string DefaultName
    {
      get { return @"alrProps"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(IReader reader)
    {
      SendSMS = reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"sms", false);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"sms", SendSMS, false);
    }

    #endregion Xml serialization
  }

  [SerializationGuid("1264A39E-7B21-40B1-9303-79590586DFB5")]
  public struct StandardProperties : IRalrovoSerializable
  {
    public string PropertyName;
    public IStandardVisualProperties[] Properties;

    #region Xml serialization

    public string DefaultName
    {
      get { return @"stdProps"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(IReader reader)
    {
      // The name is read and interned before the list, so it is kept even when reading the list
      // throws and the exception is swallowed.
      PropertyName = StringHelper.InternSafe(reader.ReadValueAsElement(@"http://schemas.example/scada/basic-props", @"pn", ""));
      try
      {
        IList<IRalrovoSerializable> props = reader.ReadListOfAbstractObjects(@"http://schemas.example/scada/basic-props",
          @"props", @"p");
        if (props != null)
        {
          // The array is sized to all read items, filled only with IStandardVisualProperties,
          // then trimmed to the items kept, e.g. 3 read with 1 unrelated gives 2 values.
          Properties = new IStandardVisualProperties[props.Count];
          int i = 0;
          foreach (IRalrovoSerializable p in props)
          {
            if (p is IStandardVisualProperties)
            {
              Properties[i++] = (IStandardVisualProperties)p;
            }
          }
          Array.Resize(ref Properties, i);
        }
      }
      catch (Exception)
      { }
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsElement(@"http://schemas.example/scada/basic-props", @"pn", PropertyName);
      // Nothing is written for a null or empty array.
      if (Properties != null && Properties.Length > 0)
      {
        writer.WriteListOfAbstractObjects(@"http://schemas.example/scada/basic-props", @"props", @"p", Properties);
      }
    }

    #endregion Xml serialization
  }

  [SerializationGuid("C030D551-95F0-40A0-9969-0878DE791CEB")]
  public struct StandardVisualPropertiesValue : IRalrovoSerializable
  {
    /// <summary>
    /// The default value: Properties is null, so it equals any other value whose array is null.
    /// </summary>
    public static readonly StandardVisualPropertiesValue Empty;

    public StandardProperties[] Properties;

    /// <summary>
    /// Two values are equal when both arrays are null or both refer to the same array instance.
    /// Arrays compare by reference, so separate arrays with equal contents are unequal.
    /// </summary>
    public static bool operator ==(StandardVisualPropertiesValue x, StandardVisualPropertiesValue y)
    {
      if ((x.Properties == null && y.Properties == null) || (x.Properties == null && y.Properties == null))
      {
        return true;
      }
      if ((x.Properties == null && y.Properties != null) || (x.Properties != null && y.Properties == null))
      {
        return false;
      }
      return x.Properties.Equals(y.Properties);
    }

    public static bool operator !=(StandardVisualPropertiesValue x, StandardVisualPropertiesValue y)
    {
      return !(x == y);
    }

    /// <summary>
    /// Only a boxed StandardVisualPropertiesValue can be equal; null or any other type gives false,
    /// and otherwise the == rule applies.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null || obj.GetType() != typeof(StandardVisualPropertiesValue))
      {
        return false;
      }
      return this == (StandardVisualPropertiesValue)obj;
    }

    public override string ToString()
    {
      if (Properties != null)
      {
        return Properties.ToString();
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the first entry whose PropertyName matches by ordinal, case-sensitive comparison.
    /// With no match or a null array, props is a default StandardProperties and the result is
    /// false.
    /// </summary>
    public bool GetStandardVisualPropertiesForDpProperty(string propName, out StandardProperties props)
    {
      if (Properties != null)
      {
        foreach (StandardProperties p in Properties)
        {
          if (p.PropertyName == propName)
          {
            props = p;
            return true;
          }
        }
      }
      props = new StandardProperties();
      return false;
    }

    /// <summary>
    /// Checks every entry with the given name, not just the first, and returns the first setting of
    /// the wanted kind. For example, two entries for "Level" where only the second holds an Alarm
    /// setting still give that setting. Returns null when nothing matches.
    /// </summary>
    public IStandardVisualProperties GetStandardVisualPropertyForDpProperty(string propName, StandardVisualPropertyType propType)
    {
      if (Properties != null)
      {
        foreach (StandardProperties p in Properties)
        {
          if (p.PropertyName == propName)
          {
            if (p.Properties != null)
            {
              foreach (IStandardVisualProperties props in p.Properties)
              {
                if (props.PropertyType == propType)
                {
                  return props;
                }
              }
            }
          }
        }
      }
      return null;
    }

    #region Xml serialization

    public string DefaultName
    {
      get { return @"stdVis"; }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(IReader reader)
    {
      try
      {
        // The list is copied into a new array; a null list or a swallowed exception leaves
        // Properties unchanged.
        IList<StandardProperties> l = reader.ReadListOfObjects<StandardProperties>(@"http://schemas.example/scada/basic-props",
          @"props", @"p");
        if (l != null)
        {
          Properties = new StandardProperties[l.Count];
          l.CopyTo(Properties, 0);
        }
      }
      catch (Exception)
      {}
    }

    public void WriteTo(IWriter writer)
    {
      if (Properties != null && Properties.Length > 0)
      {
        writer.WriteListOfObjects(@"http://schemas.example/scada/basic-props", @"props", @"p", Properties);
      }
    }

    #endregion Xml serialization
  }

  [SerializationGuid("B0DB7BD7-0375-4830-90F2-6D918BAC41EE")]
  public class StandardVisualPropertiesValueProperty : DPValueProperty
  {
    public const string PropertyName = @"StdVis_V1";

    private StandardVisualPropertiesValue m_Value;

    public StandardVisualPropertiesValue Value { get { return m_Value; } private set { m_Value = value; } }

    public StandardVisualPropertiesValueProperty(DataPoint parentDataPoint)
      : this(@"???", parentDataPoint)
    {
    }

    public StandardVisualPropertiesValueProperty(string name, DataPoint parentDataPoint)
      : base(name, string.Empty, parentDataPoint)
    {
    }

    public StandardVisualPropertiesValueProperty(string name, DataPoint parentDataPoint, StandardVisualPropertiesValue standardVisualPropertiesValue)
      : base(name, string.Empty, parentDataPoint)
    {
      Value = standardVisualPropertiesValue;
    }

    public override bool IsServerProperty
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Unlike the other value properties here, this one is a definition property.
    /// </summary>
    public override bool IsDefinitionProperty
    {
      get
      {
        return true;
      }
    }

    private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(StandardVisualPropertiesValue) };
    private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(StandardVisualPropertiesValue) };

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
    /// Returns the struct boxed; the Properties array inside it is the same array as in the stored
    /// value, not a copy.
    /// </summary>
    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
      CheckGetValue(t);
      if (t == typeof(StandardVisualPropertiesValue))
      {
        return m_Value;
      }
      throw new ApplicationException(@"Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, 
      bool initOnly)
    {
      CheckSetValue(value);
      // Attributes are updated first; a change of attributes alone raises the event.
      bool changedByStatus = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
      StandardVisualPropertiesValue v = (StandardVisualPropertiesValue)value;
      // Uses the == operator above. A value with a different array instance counts as a change
      // even with identical contents, and the same array instance counts as unchanged even if its
      // items were changed in place.
      if (m_Value != v)
      {
        changedByStatus = true;
        m_Value = v;
      }
      if (changedByStatus)
      {
        LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
      }
    }

    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
      return m_Value;
    }

    public override string DefaultName
    {
      get
      {
        return @"stdVisValueProp";
      }
    }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
      m_Value = reader.ReadObject<StandardVisualPropertiesValue>(@"http://schemas.example/scada/basic-props",
        @"v");
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
      // The cast boxes the struct so that the IRalrovoSerializable overload is used.
      writer.WriteObject(@"http://schemas.example/scada/basic-props", @"v", (IRalrovoSerializable)m_Value);
    }

    /// <summary>
    /// Gives an empty string when the value's Properties array is null.
    /// </summary>
    public override string ToString()
    {
      return m_Value.ToString();
    }
  }
}
