/*
 * Stores a single string value as a data point property on top of SimpleValueProperty<string>.
 * Every set value is turned into text with ToString before the base class stores it. History items
 * are also converted to text before they are added. Values loaded from storage are interned, and
 * equality is plain string equality.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

[SerializationGuid("177E726A-3180-4152-BEF2-6254E7055E1F")]
public class StringValueProperty : SimpleValueProperty<string>
{
    private static readonly Type[] m_SupportedGetTypes;
    private static readonly Type[] m_SupportedSetTypes;

    static StringValueProperty()
    {
        m_SupportedGetTypes = new[] { typeof(string) };
        m_SupportedSetTypes = new[] { typeof(string) };
        // The logger stays null when no LoggerFactory is configured, which is why every log call
        // uses ?.
        m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<StringValueProperty>();
    }

    public StringValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }
    public StringValueProperty(string name, string unit, DataPoint parentDataPoint)
        : base(name, unit, parentDataPoint)
    {
    }

    public override Type[] SupportedGetTypes => m_SupportedGetTypes;

    public override Type[] SupportedSetTypes => m_SupportedSetTypes;

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value,
        ValuePropertyAttributes attributes, bool initOnly)
    {
        CheckSetValue(value);
        // Any accepted value is stored as its ToString text.
        base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(value.ToString(), attributes, initOnly);
    }

    protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
    {
        try
        {
            // Convert.ToString turns a null history value into an empty string. On any failure the
            // item is logged and dropped, and the method returns false.
            historyItem.Value = Convert.ToString(historyItem.Value);
            m_HistoryEnvironment.History.Add(historyItem);
            return true;
        }
        catch (System.Exception ex)
        {
            m_Logger?.LogWarning("Problem with history conversion: {0}", ex.ToString());
            // HistoryEnvironment weiß ja nicht, dass es ein Value- der ValueProperty- History-Eintrag ist --> daher zusätzliche
            // Exception-Handler-Ebene in dieser Klasse erforderlich!
        }
        return false;
    }

    protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(string newValue)
    {
        return m_Value == newValue; // ordinal comparison due to interning
    }

    public override string DefaultName => "stringValue";

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
        base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
        // Interning after the base read lets equal loaded strings share one instance.
        m_Value = m_Value.InternSafe();
    }

    private static readonly ILogger? m_Logger;
}

public class StringValuePropertyDescription : DPPropertyDescription
{
    public StringValuePropertyDescription()
        : base("String variable")
    {
    }
    public override bool IsActionProperty => false;

    public override DPProperty CreateInstance(params object[] creationParameters)
    {
        // Expects a name string at index 0 and the parent DataPoint at index 1; the unit is always
        // empty.
        return new StringValueProperty((string) creationParameters[0], string.Empty, (DataPoint) creationParameters[1]);
    }
}
