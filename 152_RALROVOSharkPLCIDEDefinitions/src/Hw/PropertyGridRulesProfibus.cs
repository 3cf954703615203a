/*
 * Supplies property grid rules for items under the "device" and "datapoint" definitions. The ID
 * number property is shown and edited as a hexadecimal string and converted to and from its
 * unsigned integer value; any other property gets default rules.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    static class PropertyGridRulesProfibus
    {
        [ItemDefinition]
        [Definition("device")]
        [Definition("datapoint")]
        static SimplePropertyGridPart _rules = new RulesGenerator();

        public class RulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop,
                object targetSource, object target)
            {
                if (prop.Equals(EnoceanDeviceParameters.IdNumberProperty))
                {
                    var rule = new SimplePropertyGridRules<string>()
                    {
                        Setter = (x, val) =>
                        {
                            // If the text is invalid or too large, the exception is swallowed
                            // below and this stays 0, so the stored ID becomes 0 rather than
                            // keeping its old value.
                            uint idNumber = 0;
                            try
                            {
                                // Parses the text as base 16, so "1A2B" gives 6699.
                                idNumber = Convert.ToUInt32(val,16);
                            }
                            catch (Exception) { }
                            EnoceanDeviceParameters.IdNumberProperty.Set(x, idNumber);
                        },
                        Getter = x =>
                        {
                            var id = EnoceanDeviceParameters.IdNumberProperty.Get(x);
                            // Pads to eight uppercase hex digits, so 6699 becomes "00001A2B".
                            return String.Format("{0:X8}",id);
                        },
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };

                    return rule;
                }

                return new SimplePropertyGridRules<T>();
            }
        }
    }
}
