/*
 * Stores a data point's tag collection under the property name "Tags_V1", the same name
 * TagValueDataFilter looks up. Setting a value clones the given collection, while getting it
 * returns the stored instance itself. Merge folds another tag property's tuples into this
 * collection when it already has tuples, and otherwise defers to the base class. Content is
 * persisted as base data followed by the "v" object.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

[SerializationGuid("E1B9DDBD-BF76-4C04-9F61-0626D2D774BB")]
public class TagValueProperty : DPValueProperty
{
    public const string PropertyName = "Tags_V1";

    private static readonly Type[] m_SupportedGetTypes = { typeof(TagTupleCollection) };
    private static readonly Type[] m_SupportedSetTypes = { typeof(TagTupleCollection) };
    private TagTupleCollection m_Value;

    public TagValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }
    public TagValueProperty(string name, string unit, DataPoint parentDataPoint)
        : base(name, unit, parentDataPoint)
    {
    }

    public override bool IsServerProperty => false;

    public override bool IsDefinitionProperty => true;

    public override Type[] SupportedGetTypes => m_SupportedGetTypes;

    public override Type[] SupportedSetTypes => m_SupportedSetTypes;

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value,
        ValuePropertyAttributes attributes, bool initOnly)
    {
        CheckSetValue(value);
        // raise starts true when the value attributes changed.
        bool raise = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);

        TagTupleCollection v = (TagTupleCollection)value;
        // A differing collection is cloned before it is stored, so the caller keeps no link to the
        // stored instance.
        if (m_Value != v)
        {
            raise = true;
            m_Value = v.Clone();
        }

        if (raise)
        {
            LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }
    }

    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
        // Unlike the setter, this returns the stored collection, not a copy.
        return m_Value;
    }
    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
        CheckGetValue(t);
        if (t == typeof(TagTupleCollection))
        {
            return m_Value;
        }

        throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }

    /// <summary>
    /// Merges only when the other side is a TagValueProperty and this collection has tuples,
    /// returning the collection's own merge result; otherwise the base decides.
    /// </summary>
    public override bool Merge(Core.Extensibility.IMergeable other)
    {
        if (other is TagValueProperty tp)
        {
            if (m_Value?.TagTuples != null)
            {
                return m_Value.Merge(tp.m_Value);
            }
        }
        return base.Merge(other);
    }

    public override string DefaultName => "tagValue";

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
        base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
        // Base content is read first and then "v", matching the order used by WriteContent.
        m_Value = reader.ReadObject<TagTupleCollection>("http://dev.jalmedor.eu/scada/basic-props", "v");
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
        base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
        writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "v", m_Value);
    }
}

public class TagValuePropertyDescription : DPPropertyDescription
{
    public TagValuePropertyDescription()
        : base("Tag variable")
    {
    }
    public override bool IsActionProperty => false;

    public override DPProperty CreateInstance(params object[] creationParameters)
    {
        return new TagValueProperty((string) creationParameters[0], string.Empty, (DataPoint) creationParameters[1]);
    }
}
