/*
 * Registers a property-grid rules generator under the "device" definition. The generator gives
 * Iec6205621DeviceParameters.BaudRateProperty a list of SerialPortBaudRates names with the "CBR_"
 * prefix removed, and converts between those strings and the enum value.
 */
#region Using Directives

using System;
using System.Linq;

using CompositionAttributes = RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class PropertyGridRulesIec62056
    {
		#region Definitions

        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition("device")]        
        static SimplePropertyGridPart propgen3 = new RulesGenerator();

        public class RulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, object target)
            {
                if (prop.Equals(Iec6205621DeviceParameters.BaudRateProperty))
                {
                    // The user sees names without "CBR_", and the setter adds it back before
                    // Enum.Parse: a member CBR_9600 shows as "9600", and choosing "9600" stores
                    // CBR_9600. A string matching no member makes Enum.Parse throw.
                    return new SimplePropertyGridRules<string>
                           {                               
                               OptionGenerator = x => Enum.GetNames(typeof(SerialPortBaudRates)).Select(v => v.Substring("CBR_".Length)),
                               View = new EnumeratedPropertyView<string>(target, prop),
                               Setter = (x, val) => ((PropertyDefinitionBase)Iec6205621DeviceParameters.BaudRateProperty).Set(x, Enum.Parse(typeof(SerialPortBaudRates), ("CBR_" + val))),
                               Getter = x => Iec6205621DeviceParameters.BaudRateProperty.Get(x).ToString().Substring("CBR_".Length),
                           };
                }

                // Any other property gets rules with no options, view, getter or setter assigned.
                return new SimplePropertyGridRules<T>
                       {
                       };
            }
        }

        #endregion		
	}
}
