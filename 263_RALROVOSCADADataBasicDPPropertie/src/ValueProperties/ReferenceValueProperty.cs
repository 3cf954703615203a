/*
 * Forwards every read, write, type list, unit and attribute request on this property to a value
 * property of another data point. The target is named by a data point id and a property name,
 * which come from the constructor, InitializeReferenceData or ReadFrom. Initialize then turns them
 * into a live reference by looking them up in a DataPointsCollection. Until a target is set, by
 * Initialize or by an embedded target read in ReadFrom, the forwarding members throw through
 * CheckReferencedProperty. The description class creates instances whose reference is empty and
 * must be filled in before Initialize.
 */
using System;
using System.Linq;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  [SerializationGuid("D9AA3A08-0635-4556-8F38-E9D8179F7D09")]
  public class ReferenceValueProperty : DPValueProperty
  {
    private Guid m_ReferencedDpId;
    public Guid ReferencedDpId { get { return m_ReferencedDpId; } private set { m_ReferencedDpId = value; } }
    private string m_ReferencedPropertyName;
    public string ReferencedPropertyName { get { return m_ReferencedPropertyName; } private set { m_ReferencedPropertyName = value; } }
    /// <summary>
    /// Null until Initialize or ReadFrom sets it; returns the target object itself.
    /// </summary>
    public DPValueProperty ReferencedValueProperty { get { return m_ReferencedValueProperty; } }

    private DPValueProperty m_ReferencedValueProperty;

    /// <summary>
    /// Leaves the reference empty (Guid.Empty and a null name), so it must be filled by ReadFrom or
    /// InitializeReferenceData before Initialize can resolve it.
    /// </summary>
    public ReferenceValueProperty(DataPoint parentDataPoint)
      : this(@"???", string.Empty, parentDataPoint, Guid.Empty, null)
    {
    }

    public ReferenceValueProperty(string name, string unit, DataPoint parentDataPoint, 
      Guid referencedDpId, string referencedPropertyName)
      : base(name, unit, parentDataPoint)
    {
      // Without a parent data point the reference fields keep their defaults, Guid.Empty and null,
      // whatever arguments were passed.
      if (parentDataPoint != null)
      {
        m_ReferencedDpId = referencedDpId;
        m_ReferencedPropertyName = referencedPropertyName;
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

    /// <summary>
    /// Guard called by every forwarding member; it throws while no target has been resolved or
    /// read.
    /// </summary>
    private void CheckReferencedProperty()
    {
      if (m_ReferencedValueProperty == null)
      {
        throw new ArgumentNullException("m_ReferencedValueProperty cannot be null.");
      }
    }

    public override Type[] SupportedGetTypes
    {
      get
      {
        CheckReferencedProperty();
        return m_ReferencedValueProperty.SupportedGetTypes;
      }
    }

    public override Type[] SupportedSetTypes
    {
      get
      {
        CheckReferencedProperty();
        return m_ReferencedValueProperty.SupportedSetTypes;
      }
    }

    public override string Unit
    {
      get
      {
        CheckReferencedProperty();
        return m_ReferencedValueProperty.Unit;
      }
      // Setting the unit is ignored; the unit is always read from the target.
      set
      {
        // This is not supported by this type.
      }
    }

    /// <summary>
    /// Only for ReferenceValueProperty. The references need to be resolved specially.
    /// </summary>
    public override void Initialize(DataPointsCollection dpCollection)
    {
      // Resolution takes two lookups: the data point by id, then its value property by name.
      // Either lookup returning null stops with a message naming the parent data point and the
      // missing id or property name.
      DataPoint referencedDp = dpCollection[m_ReferencedDpId];
      if (referencedDp == null)
      {
        throw new ArgumentNullException(string.Format(@"Reference property from ""{0}"" - ""{1}"" references nonexisting DP {2} looking for it's ""{3}"" property.", 
          m_ParentDataPoint.Name, m_ParentDataPoint.Id, m_ReferencedDpId, m_ReferencedPropertyName));
      }
      // A successful call replaces any target read earlier by ReadFrom with the live property from
      // the collection.
      m_ReferencedValueProperty = referencedDp.ValueProperties[m_ReferencedPropertyName];
      if (m_ReferencedValueProperty == null)
      {
        throw new ArgumentNullException(string.Format(@"Reference property from ""{0}"" references DP's {1} nonexisting property ""{2}"".",
          m_ParentDataPoint.Name, m_ReferencedDpId, m_ReferencedPropertyName));
      }
    }

    /// <summary>
    /// Only stores the id and name; nothing is looked up or checked until Initialize runs, and an
    /// already resolved target stays in place.
    /// </summary>
    public void InitializeReferenceData(Guid referencedDpId, string referencedPropertyName)
    {
      m_ReferencedDpId = referencedDpId;
      m_ReferencedPropertyName = referencedPropertyName;
    }

    /// <summary>
    /// The public getters below forward to the target and do not call this lock-path hook, so
    /// reaching it throws.
    /// </summary>
    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
      throw new MissingMethodException(@"ReferenceValueProperty", @"GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()");
    }

    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
      throw new MissingMethodException(@"ReferenceValueProperty", @"GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)");
    }

    /// <summary>
    /// This property stores no value of its own, so every reference to the same target reads the
    /// same value.
    /// </summary>
    public override object GetValue()
    {
      CheckReferencedProperty();
      return m_ReferencedValueProperty.GetValue();
    }

    public override object GetValue(out ValuePropertyAttributes attributes)
    {
      CheckReferencedProperty();
      return m_ReferencedValueProperty.GetValue(out attributes);
    }

    public override T GetTypedValue<T>()
    {
      CheckReferencedProperty();
      return m_ReferencedValueProperty.GetTypedValue<T>();
    }

    public override T GetTypedValue<T>(out ValuePropertyAttributes attributes)
    {
      CheckReferencedProperty();
      return m_ReferencedValueProperty.GetTypedValue<T>(out attributes);
    }

    /// <summary>
    /// The write lands on the target, so it shows through the target and through every reference to
    /// it; attributes and initOnly are passed on unchanged.
    /// </summary>
    public override void SetValue(object value, ValuePropertyAttributes attributes, bool initOnly)
    {
      CheckReferencedProperty();
      m_ReferencedValueProperty.SetValue(value, attributes, initOnly);
    }
    public override object GetTypedValue(Type[] prioritiezedAllowedTypes, out ValuePropertyAttributes attributes)
    {
      CheckReferencedProperty();
      return m_ReferencedValueProperty.GetTypedValue(prioritiezedAllowedTypes, out attributes);
    }

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
    {
      throw new MissingMethodException(@"ReferenceValueProperty", @"SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes)");
    }

    public override ValuePropertyAttributes GetAttributes()
    {
      CheckReferencedProperty();
      return m_ReferencedValueProperty.GetAttributes();
    }

    #region Xml serialization

    public override string DefaultName
    {
      get
      {
        return @"reference";
      }
    }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      throw new MissingMethodException(@"ReferenceValueProperty", @"ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess()");
    }

    /// <summary>
    /// Reads the name, then the id (Guid.Empty if absent) and the interned property name (empty if
    /// absent). An optional embedded referencedProperty becomes the target; it is null when the
    /// element is absent or when the object is not a DPValueProperty.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
      base.DeserializeName(reader);
      m_ReferencedDpId = reader.ReadValueAsAttribute(@"http://schemas.example/scada/basic-props", @"refDpId", Guid.Empty);
      m_ReferencedPropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute(@"http://schemas.example/scada/basic-props", @"refPropName", string.Empty));
      m_ReferencedValueProperty = reader.ReadAbstractObjectProperty(@"http://schemas.example/scada/basic-props", @"referencedProperty", (object)null) as DPValueProperty;
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      throw new MissingMethodException(@"ReferenceValueProperty", @"WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess()");
    }

    /// <summary>
    /// Mirrors ReadFrom: the id and name are always written, and the embedded target only once it
    /// is set.
    /// </summary>
    public override void WriteTo(IWriter writer)
    {
      base.SerializeNameIfNeeded(writer);
      writer.WriteValueAsAttribute(@"http://schemas.example/scada/basic-props", @"refDpId", m_ReferencedDpId);
      writer.WriteValueAsAttribute(@"http://schemas.example/scada/basic-props", @"refPropName", m_ReferencedPropertyName);
      if (m_ReferencedValueProperty != null)
      {
        writer.WriteAbstractObjectProperty(@"http://schemas.example/scada/basic-props", @"referencedProperty",
          @"http://schemas.example/scada/datapoints", @"p", m_ReferencedValueProperty);
      }
    }

    #endregion Xml serialization
  }

  public class ReferenceValuePropertyDescription : DPPropertyDescription
  {
    public ReferenceValuePropertyDescription()
      : base(@"Reference value property")
    {
    }

    public override bool IsActionProperty
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Expects the name at index 0 and the parent data point at index 1; the reference starts
    /// empty.
    /// </summary>
    public override DPProperty CreateInstance(params object[] creationParameters)
    {
      return new ReferenceValueProperty((string)creationParameters[0], string.Empty,
        (DataPoint)creationParameters[1], Guid.Empty, null);
    }
  }
}
