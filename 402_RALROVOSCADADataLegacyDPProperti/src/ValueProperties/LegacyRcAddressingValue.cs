/*
 * Defines a legacy equip/group/number address, a value that joins that address to an optional
 * array of interface-number mappings, and a data-point value property that stores this value and
 * persists it under the library's namespace. The property's getters and its setter copy the value
 * with Clone, so the mapping array handed in or out is not the stored one. The setter raises a
 * change notification only when the attributes or the value differ. A matching description class
 * builds the property from a name and a parent data point.
 */
using System;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties
{
  /// <summary>
  /// Equality and hashing use only Equip, Group and Number. DefaultOutputInterface is carried along
  /// but never compared.
  /// </summary>
  [Serializable]
  public struct RcDpAddr
  {
    public int Equip;
    public int Group;
    public int Number;
    public int DefaultOutputInterface;

    public RcDpAddr(int eq, int gr, int nm)
    {
      this.Equip = eq;
      this.Group = gr;
      this.Number = nm;
      // The three-argument form marks "no output interface" with -1.
      this.DefaultOutputInterface = -1;
    }

    public RcDpAddr(int eq, int gr, int nm, int outputInterface)
    {
      this.Equip = eq;
      this.Group = gr;
      this.Number = nm;
      this.DefaultOutputInterface = outputInterface;
    }

    #region Equals/GetHashCode/==/!=

    public static bool operator ==(RcDpAddr x, RcDpAddr y)
    {
      return x.Number == y.Number && x.Group == y.Group && x.Equip == y.Equip;
    }

    public static bool operator !=(RcDpAddr x, RcDpAddr y)
    {
      return !(x == y);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is RcDpAddr))
        return false;
      return this == (RcDpAddr)obj;
    }

    public override int GetHashCode()
    {
      // Example: Equip 1, Group 2, Number 3 gives 1048576 + 131072 + 3 = 1179651. Fields overlap
      // once Group reaches 16 or Number reaches 65536, which only causes hash collisions and does
      // not affect equality.
      return (this.Equip << 20) + (this.Group << 16) + this.Number;
    }
    #endregion

    public override string ToString()
    {
      return string.Format("{0},{1},{2}", this.Equip, this.Group, this.Number);
    }
  }


  [SerializationGuid("97CE997B-3311-4FCD-A585-4ADED2EF5A63")]
  public struct LegacyRcAddressingValue
    : IRalrovoSerializable
  {
    public RcDpAddr DpAddr;
    /// <summary>
    /// Null means no mappings. Null and an empty array are not equal under AreTheSame.
    /// </summary>
    public InterfaceNumberPropertyMapping[] InterfaceMapping;

    public LegacyRcAddressingValue(RcDpAddr dpAddr)
    {
      this.DpAddr = dpAddr;
      this.InterfaceMapping = null;
    }


    /// <summary>
    /// The array is new, and because InterfaceNumberPropertyMapping is a struct, its elements are
    /// copied by value. The clone and the original therefore never share mapping storage.
    /// </summary>
    public LegacyRcAddressingValue Clone()
    {
      LegacyRcAddressingValue  clone = new LegacyRcAddressingValue();
      clone.DpAddr = this.DpAddr;
      if (this.InterfaceMapping != null)
      {
        clone.InterfaceMapping = new InterfaceNumberPropertyMapping[this.InterfaceMapping.Length];
        Array.Copy(this.InterfaceMapping, clone.InterfaceMapping, this.InterfaceMapping.Length);
      }
      else
        clone.InterfaceMapping = null;

      return clone;
    }

    #region Equals/GetHashCode/==/!=

    public static bool operator ==(LegacyRcAddressingValue x, LegacyRcAddressingValue y)
    {
      // Mappings are compared without regard to order, and the address comparison ignores
      // DefaultOutputInterface.
      return x.DpAddr == y.DpAddr && InterfaceNumberPropertyMapping.AreTheSame(x.InterfaceMapping, y.InterfaceMapping);
    }

    public static bool operator !=(LegacyRcAddressingValue x, LegacyRcAddressingValue y)
    {
      return !(x == y);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is LegacyRcAddressingValue))
        return false;
      return this == (LegacyRcAddressingValue)obj;
    }

    public override int GetHashCode()
    {
      // Only DpAddr feeds the hash, which stays consistent with equality because equal values
      // always have equal addresses.
      return this.DpAddr.GetHashCode();
    }
    #endregion

    public override string ToString()
    {
      return this.DpAddr.ToString();
    }

    #region IRalrovoSerializable Members
    public string DefaultName
    {
      get 
      { 
        return "legacyRcAddressingValue";
      }
    }

    /// <summary>
    /// Fills this struct in place from attributes "e", "g", "n" and "o" and a child list "m".
    /// </summary>
    public void ReadFrom(IReader reader)
    {
      this.DpAddr.Equip = reader.ReadValueAsAttribute<int>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "e", 0);
      this.DpAddr.Group = reader.ReadValueAsAttribute<int>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "g", 0);
      this.DpAddr.Number = reader.ReadValueAsAttribute<int>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "n", 0);
      // A missing "o" attribute reads as 0, the same default WriteTo uses.
      this.DpAddr.DefaultOutputInterface = reader.ReadValueAsAttribute<int>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "o", 0);
      var mappings = reader.ReadListOfObjects<InterfaceNumberPropertyMapping>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "m");
      // When the list is absent or empty, InterfaceMapping keeps its previous content, which is
      // null for a freshly created value.
      if (mappings != null && mappings.Count > 0)
      {
        this.InterfaceMapping = new InterfaceNumberPropertyMapping[mappings.Count];
        for (int i = 0; i < this.InterfaceMapping.Length; i++)
          this.InterfaceMapping[i] = mappings[i];
      }
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "e", this.DpAddr.Equip , 0);
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "g", this.DpAddr.Group, 0);
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "n", this.DpAddr.Number, 0);
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "o", this.DpAddr.DefaultOutputInterface, 0);
      // A null array writes no "m" list, so reading it back leaves the mappings null again.
      if (this.InterfaceMapping != null)
        writer.WriteListOfObjects(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "m", this.InterfaceMapping);
    }
    #endregion

    /// <summary>
    /// Default value: all four address fields are 0, including DefaultOutputInterface, and
    /// InterfaceMapping is null.
    /// </summary>
    public static readonly LegacyRcAddressingValue Empty;

    static LegacyRcAddressingValue()
    {
    }
  }

  [SerializationGuid("F426F6D7-8DD5-40A3-AC73-DD98E927FD74")]
  public class LegacyRcAddressingValueProperty : DPValueProperty
  {
    public const string PropertyName = "LegacyRcAddress_V1";

    private LegacyRcAddressingValue m_Value;
    public LegacyRcAddressingValue Value
    {
      get { return this.m_Value; }
      private set { this.m_Value = value; }
    }

    #region Construction Functions

    public LegacyRcAddressingValueProperty(DataPoint parentDataPoint)
      : this("???", parentDataPoint)
    {
    }

    public LegacyRcAddressingValueProperty(string name, DataPoint parentDataPoint)
      : base(name, string.Empty, parentDataPoint)
    {
    }

    public LegacyRcAddressingValueProperty(string name, DataPoint parentDataPoint, LegacyRcAddressingValue legacyRcAddressingValue)
      : base(name, string.Empty, parentDataPoint)
    {
      // This constructor stores the given value as is, without Clone, so it shares the caller's
      // mapping array.
      this.Value = legacyRcAddressingValue;
    }
    #endregion
    
    public override bool IsServerProperty
    {
      get { return false; }
    }

    public override bool IsDefinitionProperty
    {
      get { return true; }
    }

    /// <summary>
    /// Both type lists are static and returned directly, so they are shared by every instance.
    /// </summary>
    private static readonly Type[] m_SupportedGetTypes = { typeof(LegacyRcAddressingValue) };
    public override Type[] SupportedGetTypes
    {
      get { return m_SupportedGetTypes; }
    }

    private static readonly Type[] m_SupportedSetTypes = { typeof(LegacyRcAddressingValue) };
    public override Type[] SupportedSetTypes
    {
      get { return m_SupportedSetTypes; }
    }

    #region DPValueProperty Members

    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
      this.CheckGetValue(t);
      Type theType = t;

      // After CheckGetValue, LegacyRcAddressingValue is the only type handled, and the result is a
      // copy.
      if (theType == typeof(LegacyRcAddressingValue))
        return this.m_Value.Clone();
      else
        throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }
    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
    {
      CheckSetValue(value);

      // The attribute change is recorded first, so a new attribute set alone is enough to raise
      // the notification.
      bool changed = this.m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);

      LegacyRcAddressingValue myValue = (LegacyRcAddressingValue)value;

      // Because of the relaxed equality, a value that differs only in DefaultOutputInterface, or
      // only in mapping order, counts as unchanged and is not stored.
      if (this.m_Value != myValue)
      {
        changed = true;
        this.m_Value = myValue.Clone();
      }
      
      // The notification fires at most once per call, even when both the attributes and the value
      // changed, and it passes initOnly on.
      if (changed)
        this.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
    }

    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
      return this.m_Value.Clone();
    }
    #endregion

    #region IRunnable Members
    public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
    {
      // On the server, starting and stopping do nothing for this property.
      if (serverEnvironment == null) throw new ApplicationException("Cannot start project on a client.");
    }
    public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
    {
    }
    #endregion

    #region IRalrovoSerializable Members
    public override string DefaultName
    {
      get 
      {
        return "legacyRcAddressingValueProp";
      }
    }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
      // Replaces the whole stored value with the object read from child element "v".
      this.m_Value = reader.ReadObject<LegacyRcAddressingValue>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "v");
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
      writer.WriteObject(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "v", this.m_Value);
    }
    #endregion

    public override string ToString()
    {
      return this.m_Value.ToString();
    }

  }


  public class LegacyRcAddressingValuePropertyDescription : DPPropertyDescription
  {
    public LegacyRcAddressingValuePropertyDescription()
      : base("Legacy JalmeDor Addressing")
    {
    }

    public override bool IsActionProperty
    {
      get { return false; }
    }

    /// <summary>
    /// Expects the name at index 0 and the parent DataPoint at index 1. Any further parameters are
    /// ignored, and wrong types throw InvalidCastException.
    /// </summary>
    public override DPProperty CreateInstance(params object[] creationParameters)
    {
      return new LegacyRcAddressingValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
    }
  }
}
