/*
 * Registers a hide rule for the property grid of items defined as "dp_table_template". A property
 * is hidden only if it is in the associated-object list, the template's type is
 * MdtSequencesCrossCompare, and the property is not the associated terminal. In every other case
 * the rule returns false and the property stays visible.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class PropertyGridRules_DpTableTemplate
    {
        /// <summary>
        /// Lists the properties this rule considers; a property missing from this array is never
        /// hidden here, whatever the template type.
        /// </summary>
        private static readonly ApplicationModel.Infrastructure.Document.PropertyDefinitionBase[] m_AssociatedObjectProperties =
            new ApplicationModel.Infrastructure.Document.PropertyDefinitionBase[]
            {
                DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty
            };

        [ItemDefinition]
        [Definition("dp_table_template")]
        private static SimplePropertyGridPart m_DpTableTemplateAssociatedObjectHidingPolicy =
            SimplePropertyGridPart.CreateHide((target, property) =>
            {
                if (!m_AssociatedObjectProperties.Contains(property))
                    return false;
                // The template type is read for each property the grid asks about, so a type
                // change takes effect the next time the rule is evaluated.
                var hmiTemplateType = DpTableTemplateSolutionItemProperties.TypeProperty.Get(target);
                if (hmiTemplateType == HmiTemplateType.MdtSequencesCrossCompare)
                {
                    // For cross-compare templates the associated terminal stays visible, while any
                    // other listed property would be hidden.
                    if (property.Equals(
                        DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty))
                        return false;
                    return true;
                }
                return false;
            });
    }
}
