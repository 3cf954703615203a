/*
 * Abstract description of a data point property module; subclasses must say whether the property
 * is an action property, and a shared XML namespace constant is exposed.
 */
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Plugins.DPProperties
{
    public abstract class DPPropertyDescription : ModuleDescription<DPProperty>
    {
        public const string BasicPropertiesXmlNamespace = "http://dev.vendor.example/scada/basic-props";

        public abstract bool IsActionProperty { get; }

        public DPPropertyDescription(string name)
            : base(name)
        {
        }
    }
}
