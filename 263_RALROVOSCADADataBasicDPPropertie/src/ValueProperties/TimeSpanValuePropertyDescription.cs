/*
 * Describes the "TimeSpan variable" property, which is not an action property. CreateInstance
 * builds a TimeSpanValueProperty from a name string at index 0 and a parent DataPoint at index 1,
 * always with an empty unit.
 */
using System;
using System.Xml.Schema;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

public class TimeSpanValuePropertyDescription : DPPropertyDescription
{
    public TimeSpanValuePropertyDescription()
        : base("TimeSpan variable")
    {
    }
    public override bool IsActionProperty => false;


    public override DPProperty CreateInstance(params object[] creationParameters)
    {
        return new TimeSpanValueProperty((string) creationParameters[0], string.Empty, (DataPoint) creationParameters[1]);
    }
}
