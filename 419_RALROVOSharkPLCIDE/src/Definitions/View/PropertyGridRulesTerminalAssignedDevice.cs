/*
 * Gives items defined as "terminalAssignedDevice" their property-grid rules. Only the connection
 * name gets a custom rule: an editable text view whose setter writes the new name only if
 * SolutionRules.IsUnique accepts it among the item's first "deploy" ancestor. Otherwise it shows
 * an error message. Every other property gets the generator's empty rules.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesTerminalAssignedDevice
    {
        #region TerminalAssignedDeviceRulesGenerator

        private class TerminalAssignedDeviceRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(TerminalAssignedDeviceProperties.ConnectionNameProperty))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
                        Setter = (x, value) =>
                        {
                            var item = x as Item;

                            // The item must have a "deploy" ancestor, since First throws on an
                            // empty sequence; uniqueness is judged within that first one.
                            if (SolutionRules.IsUnique<string>(value, TerminalAssignedDeviceProperties.ConnectionNameProperty, item, item.Parents("deploy").First()))
                            {
                                TerminalAssignedDeviceProperties.ConnectionNameProperty.Set(x, value);
                            }
                            else
                            { 
                                // The rejected value is dropped, so the property keeps its
                                // previous name.
                                MessageBox.Show(_("There already exists a Controller Reference with this Connection Name. Can not change the Connection Name."), _("Error"));
                            }
                        }
                    };
                }
                return EmptyRules<T>();
            }
        }

        #endregion

        /// <summary>
        /// The attributes on this static field register the generator for the
        /// "terminalAssignedDevice" definition; the field is not read elsewhere here.
        /// </summary>
        [ItemDefinition()]
        [Definition("terminalAssignedDevice")]
        private static SimplePropertyGridPart m_TerminalAssignedDeviceRules_1 = new TerminalAssignedDeviceRulesGenerator();
    }
}
