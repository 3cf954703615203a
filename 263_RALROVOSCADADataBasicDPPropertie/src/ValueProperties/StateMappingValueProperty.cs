/*
 * Maps raw data point values to named display states and stores a list of such mappings as a data
 * point property. StateMapping matches a value either against one exact decimal Value or through
 * an AND mask and an ignore mask, and it can also build masked output words. StateMappings bundles
 * an array of mappings with an optional unknown state and an optional default state.
 * StateMappingValueProperty holds one StateMappings and clones it on every set and every get, so
 * its stored mapping array is never handed out. All types read and write their fields under one
 * namespace URI, using the same names in both directions.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

/// <summary>
/// Settings for the unknown state, persisted as three attributes.
/// </summary>
[SerializationGuid("3EBBDBB3-2C10-4B49-96E8-43E899F0D75B")]
public class UnknownMappingState : IRalrovoSerializable
{
    /// <summary>
    /// Key to identify this state in the App
    /// </summary>
    public string Id;

    /// <summary>
    /// Text for showing the Unkown state.
    /// </summary>
    public string Text;

    public UnknownMappingStateType Show;

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    public string DefaultName => "unknownMappingState";

    /// <summary>
    /// Missing attributes read as id "unknown", show UnknownMappingStateType.Text and an empty
    /// text.
    /// </summary>
    public void ReadFrom(IReader reader)
    {
        Id = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "id", "unknown").InternSafe();
        Show = reader.ReadValueAsAttribute<UnknownMappingStateType>("http://dev.jalmedor.eu/scada/basic-props", "show", UnknownMappingStateType.Text);
        Text = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "text", string.Empty).InternSafe();
    }

    public void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props","id", Id);
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props","show", Show);
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props","text", Text);
    }
}

/// <summary>
/// Names the mapping used by default through its Id alone, stored as the "sId" attribute; a missing
/// attribute reads as an empty string.
/// </summary>
[SerializationGuid("EF0ED8D5-0393-450A-9C90-51C481DF21FE")]
public class DefaultMappingState : IRalrovoSerializable
{
    /// <summary>
    /// Key to identify the default state in the App
    /// </summary>
    public string StateId; //sId

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    public string DefaultName => "defaultMappingState";

    public void ReadFrom(IReader reader)
    {
        StateId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "sId", string.Empty).InternSafe();
    }

    public void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props","sId", StateId);
    }
}

/// <summary>
/// One state: when Type is StateMappingType.Value a value matches only the exact Value, and for
/// every other Type it is matched through AndMask and NopMask.
/// </summary>
[SerializationGuid("6532001F-B3CA-410f-8341-3BEFDC464B6A")]
public struct StateMapping : IRalrovoSerializable
{
    /// <summary>
    /// The default struct: both masks zero, Text, Id and Value null, AlarmState false, and Type the
    /// enum's default.
    /// </summary>
    public static readonly StateMapping Empty;

    /// <summary>
    /// tag and
    /// </summary>
    public ulong AndMask;  //and

    /// <summary>
    /// tag nop
    /// </summary>
    public ulong NopMask;  //nop

    /// <summary>
    /// tag text
    /// </summary>
    public string Text;  //text

    /// <summary>
    /// tag alr
    /// </summary>
    public bool AlarmState;  //alr

    /// <summary>
    /// Key to identify the state in the App
    /// </summary>
    public string Id; //id
    /// <summary>
    /// Value to compare with
    /// </summary>
    public decimal? Value; //value
    /// <summary>
    /// Comparison-Type
    /// </summary>
    public StateMappingType Type;

    /// <summary>
    /// Builds a mask mapping whose Id is its own text and which has no Value.
    /// </summary>
    public StateMapping(ulong andMask, ulong nopMask, string text, bool alarmState)
    {
        AndMask = andMask;
        NopMask = nopMask;
        Text = text;
        AlarmState = alarmState;
        Id = text;
        Value = null;
        Type = StateMappingType.Mask;
    }

    public StateMapping(ulong andMask, ulong nopMask, string text, bool alarmState, decimal? value, StateMappingType type, string id)
    {
        AndMask = andMask;
        NopMask = nopMask;
        Text = text;
        AlarmState = alarmState;
        Value = value;
        Type = type;
        Id = id;
    }

    /// <summary>
    /// AlarmState, the masks, Text, Id, Value and Type all take part in equality.
    /// </summary>
    public static bool operator ==(StateMapping x, StateMapping y)
    {
        // Value is compared as a lifted nullable, so two null Values are equal and a null Value
        // never equals a set one.
        return  x.AlarmState == y.AlarmState
               && x.AndMask == y.AndMask
               && x.NopMask == y.NopMask
               && x.Text == y.Text
               && x.Id == y.Id
               && x.Value == y.Value
               && x.Type == y.Type;
    }

    public static bool operator !=(StateMapping x, StateMapping y) { return !(x == y); }


    /// <summary>
    /// Shorthand for the non-exact mask match.
    /// </summary>
    public bool ValueFits(decimal value)
    {
        return ValueFits(value, false);
    }
    /// <summary>
    /// With Type Value, a null Value never fits. In mask mode the decimal is converted to ulong,
    /// which drops any fraction and throws OverflowException for negative values or values above
    /// ulong.MaxValue.
    /// </summary>
    public bool ValueFits(decimal value, bool exactMatch)
    {
        switch(Type)
        {
            case StateMappingType.Value:
            {
                return Value == value;
            }
            default:
            {
                // An exact match compares the whole value to AndMask and ignores NopMask.
                if (exactMatch)
                {
                    return ((ulong)value) == AndMask;
                }
                // Bits set in NopMask are ignored and every other bit must equal AndMask, e.g. And
                // 0b0100 and Nop 0b0011: value 0b0110 gives 0b0111 == 0b0111 and fits, while
                // 0b1100 gives 0b1111 and does not.
                return (((ulong)value) | NopMask) == (AndMask | NopMask);
            }
        }
    }

    public bool ValueFits(ulong value)
    {
        return ValueFits(value, false);
    }
    /// <summary>
    /// Same rules as the decimal overload, without the conversion step.
    /// </summary>
    public bool ValueFits(ulong value, bool exactMatch)
    {
        switch (Type)
        {
            case StateMappingType.Value:
            {
                return Value == value;
            }
            default:
            {
                if(exactMatch)
                {
                    return value == AndMask;
                }
                return (value | NopMask) == (AndMask | NopMask);
            }
        }
    }

    /// <summary>
    /// Forces the AndMask bits on and copies the NopMask bits from value, e.g. And 0x4, Nop 0x3,
    /// value 0xFF gives 0x7.
    /// </summary>
    public ulong ProduceMaskedOutput(ulong value) { return AndMask | (value & NopMask); }

    /// <summary>
    /// Sets every bit outside both masks, clears the AndMask bits and copies the NopMask bits from
    /// value, e.g. And 0x4, Nop 0x3, value 0x1 gives 0xFFFFFFFFFFFFFFF9.
    /// </summary>
    public ulong ProduceInvertedMaskedOutput(ulong value) { return (~AndMask & ~NopMask) | (value & NopMask); }

        /// <summary>
        /// Only a boxed StateMapping of exactly this type can be equal; any other object gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
    {
        if (obj == null) { return false; }
        if (obj.GetType() != typeof(StateMapping)) { return false; }
        return this == (StateMapping)obj;
    }

    public override int GetHashCode()
    {
        // Only the masks feed the hash. Equal mappings have equal masks, so they always hash
        // alike.
        return (int)(AndMask + NopMask);
    }

    public override string ToString()
    {
        // Formats as text plus both masks in hex, e.g. "Run [0x5|0x2|alr: False]" for And 5 and
        // Nop 2.
        return string.Format("{0} [0x{1:X}|0x{2:X}|alr: {3}]", Text, AndMask, NopMask, AlarmState);
    }

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    public string DefaultName => "stateMapping";

    public void ReadFrom(IReader reader)
    {
        AlarmState = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/basic-props", "alr",false);
        AndMask = reader.ReadValueAsElement<ulong>("http://dev.jalmedor.eu/scada/basic-props", "and", 0);
        NopMask = reader.ReadValueAsElement<ulong>("http://dev.jalmedor.eu/scada/basic-props", "nop", 0);
        Text = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "text", "???").InternSafe();
        // If "value" cannot be read, the mapping still loads with Value left null instead of
        // failing as a whole.
        try
        {
            Value = reader.ReadValueAsElement<decimal?>("http://dev.jalmedor.eu/scada/basic-props", "value", null);
        }
        catch
        {
            Value = null;
        }
        Type = reader.ReadValueAsElement<StateMappingType>("http://dev.jalmedor.eu/scada/basic-props", "type",StateMappingType.Mask);
        // Id must be read after Text because its default is the Text just read, so data without an
        // id gets the text as its id, as the short constructor does.
        Id = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "id",Text).InternSafe();
    }

    public void WriteTo(IWriter writer)
    {
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props","alr", AlarmState);
        writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props","and", AndMask);
        writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props","nop", NopMask);
        writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props","text", Text);
        // The value element is written only when Value is set; reading data without it gives null
        // again.
        if(Value != null)
        {
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props","value", (decimal)Value);
        }
        writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props","type", Type);
        writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props","id", Id);
    }
}

/// <summary>
/// An ordered set of mappings plus the optional unknown and default states; the struct's default
/// has all three null.
/// </summary>
[SerializationGuid("7A927CA8-F0B3-4c64-B4F4-410E04BFF24A")]
public struct StateMappings : IRalrovoSerializable
{
    public StateMapping[] Mappings;
    public UnknownMappingState UnknownState;
    public DefaultMappingState DefaultState;

    /// <summary>
    /// StateMapping is a struct, so the new array holds independent copies. UnknownState and
    /// DefaultState are classes, so the clone shares those same objects.
    /// </summary>
    public StateMappings Clone()
    {
        StateMappings result;
        if(Mappings != null)
        {
            int len = Mappings.Length;
            result.Mappings = new StateMapping[len];
            for (int a = 0; a < len; ++a)
            {
                result.Mappings[a] = Mappings[a];
            }
        }
        else
        {
            result.Mappings = null;
        }
        result.UnknownState = UnknownState;
        result.DefaultState = DefaultState;

        return result;
    }
    public static bool operator ==(StateMappings x, StateMappings y)
    {
        // Two null mapping arrays compare equal at once when the unknown and default states are
        // the same references.
        if (x.Mappings == null && y.Mappings == null
            && ReferenceEquals(x.UnknownState, y.UnknownState)
            && ReferenceEquals(x.DefaultState, y.DefaultState))
        {
            return true;
        }
        if(x.Mappings == null && y.Mappings != null)
        {
            return false;
        }
        if (x.Mappings != null && y.Mappings == null)
        {
            return false;
        }
        if ((x.UnknownState != null && y.UnknownState == null) || (x.UnknownState == null && y.UnknownState != null))
        {
            return false;
        }
        if ((x.DefaultState != null && y.DefaultState == null) || (x.DefaultState == null && y.DefaultState != null))
        {
            return false;
        }
        // Neither state class defines ==, so these compare references: states with equal content
        // but separate instances count as different.
        if ((x.UnknownState != null && y.UnknownState != null && x.UnknownState != y.UnknownState))
        {
            return false;
        }
        if ((x.DefaultState != null && y.DefaultState != null && x.DefaultState != y.DefaultState))
        {
            return false;
        }
        // Both arrays are non-null here, because every case with two null arrays has already
        // returned above.
        int len;
        // Arrays must have the same length and match element by element in the same order, using
        // StateMapping ==.
        if ((len = x.Mappings.Length) == y.Mappings.Length)
        {
            for (int a = 0; a < len; ++a)
            {
                if (x.Mappings[a] != y.Mappings[a])
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    public static bool operator !=(StateMappings x, StateMappings y) { return !(x == y); }

    public override bool Equals(object obj)
    {
        if (obj == null) { return false; }
        if (obj.GetType() != typeof(StateMappings)) { return false; }
        return this == (StateMappings)obj;
    }

    public override int GetHashCode()
    {
        // The array length is the hash, which agrees with ==, since equal sets always have equal
        // lengths.
        if(Mappings != null)
        {
            return Mappings.Length;
        }
        return 0;
    }

    /// <summary>
    /// Linear search that returns the first mapping whose Id matches by ordinal string comparison;
    /// it returns null when nothing matches or Mappings is null.
    /// </summary>
    public StateMapping? GetState(string id)
    {
        if (Mappings != null)
        {
            foreach(StateMapping s in Mappings)
            {
                if(s.Id == id)
                {
                    return s;
                }
            }
        }
        return null;
    }

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    public string DefaultName => "stateMappings";

    public void ReadFrom(IReader reader)
    {
        // Mappings are read as list "m" of "s" items; when the reader returns no list, Mappings
        // keeps its previous value.
        var lst = reader.ReadListOfObjects<StateMapping>("http://dev.jalmedor.eu/scada/basic-props", "m","s");
        if(lst != null)
        {
            Mappings = new StateMapping[lst.Count];
            lst.CopyTo(Mappings, 0);
        }
        DefaultState = reader.ReadObject<DefaultMappingState>("http://dev.jalmedor.eu/scada/basic-props","d");
        UnknownState = reader.ReadObject<UnknownMappingState>("http://dev.jalmedor.eu/scada/basic-props","u");
    }

    public void WriteTo(IWriter writer)
    {
        // A null array and an empty array both write nothing.
        if(Mappings != null)
        {
            if(Mappings.Length > 0)
            {
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props","m","s", Mappings);
            }
        }
        if(DefaultState != null)
        {
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props","d", DefaultState);
        }
        if (UnknownState != null)
        {
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props","u", UnknownState);
        }
    }
}

/// <summary>
/// Data point property that holds a StateMappings value; the value starts as the default, with a
/// null array and null states.
/// </summary>
[SerializationGuid("67815FC4-00AE-418b-BD2B-99A7114DA8F8")]
public class StateMappingValueProperty : DPValueProperty
{
    private static readonly Type[] m_SupportedGetTypes = {typeof(StateMappings)};
    private static readonly Type[] m_SupportedSetTypes = {typeof(StateMappings)};
    private StateMappings m_Value;

    public StateMappingValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }
    public StateMappingValueProperty(string name, string unit, DataPoint parentDataPoint)
        : base(name, unit, parentDataPoint)
    {
    }

    public override bool IsServerProperty => true;

    public override bool IsDefinitionProperty => true;

    public override Type[] SupportedGetTypes => m_SupportedGetTypes;

    public override Type[] SupportedSetTypes => m_SupportedSetTypes;

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value,
        ValuePropertyAttributes attributes, bool initOnly)
    {
        CheckSetValue(value);
        // raise starts true when the value attributes changed, even if the mappings themselves are
        // unchanged.
        bool raise = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);

        StateMappings v = (StateMappings)value;
        // Compares with StateMappings ==, then stores a clone, so later edits to the caller's
        // array do not reach the stored value.
        if (m_Value != v)
        {
            raise = true;
            m_Value = v.Clone();
        }

        // The change event fires once, whether the attributes, the value or both changed.
        if (raise)
        {
            LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }
    }

    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
        // Callers get a fresh array, so their edits never reach the stored mappings.
        return m_Value.Clone();
    }
    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
        CheckGetValue(t);
        if (t == typeof(StateMappings))
        {
            return m_Value.Clone();
        }

        // StateMappings is the only listed get type, so any other type that gets past
        // CheckGetValue ends here.
        throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }

    public override string DefaultName => "stateMappingValue";

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
        // Base content is read first and then "v", the same order in which WriteContent writes
        // them.
        base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
        m_Value = reader.ReadObject<StateMappings>("http://dev.jalmedor.eu/scada/basic-props","v");
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
        base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
        writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props","v", m_Value);
    }
}

public class StateMappingValuePropertyDescription : DPPropertyDescription
{
    public StateMappingValuePropertyDescription()
        : base("State mapping variable")
    {
    }
    public override bool IsActionProperty => false;

    /// <summary>
    /// Expects a name string at index 0 and the parent DataPoint at index 1; the unit is always
    /// empty.
    /// </summary>
    public override DPProperty CreateInstance(params object[] creationParameters)
    {
        return new StateMappingValueProperty((string) creationParameters[0], string.Empty, (DataPoint) creationParameters[1]);
    }
}
