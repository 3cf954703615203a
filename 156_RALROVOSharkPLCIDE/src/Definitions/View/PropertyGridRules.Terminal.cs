/*
 * Supplies property-grid rules for terminal items and customizes only the DeviceTemplate property.
 * The grid edits that property as a reference to a dp_table_template solution item, while the
 * stored value is a TemplateExportInfo. The setter and getter translate between the two. The
 * property is shown only when the terminal's hardware capabilities report the dp table as
 * available, and all other properties get default rules.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesTerminal
    {
        [ItemDefinition]
        [Definition("terminal")]
        private static ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridPart m_GraphicTerminalRules =
            new SCADATerminalPropertyGridRulesGenerator();

        public class SCADATerminalPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            private static bool IsDpTableAvailable(object item)
            {
                ApplicationModel.Infrastructure.Document.Item target = item as ApplicationModel.Infrastructure.Document.Item;
                // The capability key is read as an int with default 0. A missing key, a zero
                // value, or a target that is not an Item gives false, which hides the property.
                return target != null && TerminalProperties.HwCapabilities.Get(target).TryGetValue<int>("capabilities.hmi.dptable.available", 0) != 0;
            }

            protected override SimplePropertyGridRules GenerateRulesFor<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(SCADATerminalProperties.DeviceTemplate))
                {
                    // Options are references to each Item in the global "solution_items" lookup
                    // whose definition is dp_table_template. The view is an enumerated drop-down
                    // wrapped for reset, and the reset callback does nothing.
                    return new SimplePropertyGridRules<ItemReference>
                    {
                        Setter = (obj, value) =>
                        {
                            // Wraps the current value in a new TemplateExportInfo, sets its
                            // template reference to the chosen item, and stores that object as the
                            // property value.
                            var exportInfo = new TemplateExportInfo(SCADATerminalProperties.DeviceTemplate.Get(obj));
                            TemplateExportInfoProperties.TemplateReference.Set(exportInfo, value);
                            SCADATerminalProperties.DeviceTemplate.Set(obj, exportInfo);
                        },
                        Getter = obj =>
                        {
                            var exportInfo = SCADATerminalProperties.DeviceTemplate.Get(obj);
                            // A terminal with no export info yet shows an empty selection instead
                            // of failing on the missing wrapper.
                            return exportInfo == null 
                                ? null 
                                : exportInfo.TemplateReference;
                        },
                        OptionGenerator =
                            obj =>
                                ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<ApplicationModel.Infrastructure.Document.Item>().WhereIsItem("dp_table_template").Select(
                                    item => item.GetRef()).ToArray(),
                        View = new ResetPropertyViewWrapper<ItemReference>(new EnumeratedPropertyViewWrapper<ItemReference>(new SimplePropertyView<ItemReference>(target, prop)), obj => { }),
                        VisibilityPredicate = IsDpTableAvailable
                    };

                }
                // Any property other than DeviceTemplate keeps the grid's default behavior.
                return new SimplePropertyGridRules<T>();
            }

        }
    }

}
