/*
 * Adds a property-grid rule for terminal items that turns the SCADA project time-zone parameter
 * into a drop-down. The choices are the names from TimeZoneHub, sorted with OrderBy, and the
 * chosen name string becomes the property value. Every other property receives default rules.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Time;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesTerminalParametersProperties
    {
        [ItemDefinition]
        [Definition("terminal")]
        private static ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridPart m_TerminalParametersPropertiesGenerator =
            new TerminalParametersPropertiesGenerator();

        public class TerminalParametersPropertiesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(Terminal.SCADATerminalParameters.ScadaProjectTimeZone))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        OptionGenerator = x => TimeZoneHub.TimeZoneNames.OrderBy(i => i),
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }
                // Properties other than the time zone keep default grid behavior.
                return new SimplePropertyGridRules<T>();
            }
        }
    }

}
