/*
 * Describes the "Standard visual properties" value property, which is not an action property.
 * CreateInstance builds a StandardVisualPropertiesValueProperty from a name string at index 0 and
 * a parent DataPoint at index 1.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

public class StandardVisualPropertiesValuePropertyDescription : DPPropertyDescription
{
    public StandardVisualPropertiesValuePropertyDescription() : base("Standard visual properties") { }
    public override bool IsActionProperty => false;
    public override DPProperty CreateInstance(params object[] creationParameters)
    {
        return new StandardVisualPropertiesValueProperty((string)creationParameters[0],
            (DataPoint)creationParameters[1]);
    }
}
