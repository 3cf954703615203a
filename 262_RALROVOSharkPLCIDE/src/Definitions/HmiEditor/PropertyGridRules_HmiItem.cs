/*
 * For hmi_text_template items, hides the association properties that do not fit the template's
 * TypeProperty, leaving only the matching one of the four visible. Properties outside the
 * association set are never hidden, and an unrecognized template type shows all four.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    internal static class PropertyGridRules_HmiItem
    {
        /// <summary>
        /// Only these four properties are subject to the hiding rule below. Adding an association
        /// kind means extending both this array and the switch.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_AssociatedObjectProperties = new PropertyDefinitionBase[]
        {
           HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty,
           HmiTextTemplateItemProperties.AssociatedProgramProperty,
           HmiTextTemplateItemProperties.AssociatedPlcProperty,
           HmiTextTemplateItemProperties.AssociatedTerminalProperty,
        };

        [ItemDefinition]
        [Definition("hmi_text_template")]
        private static SimplePropertyGridPart m_HmiTextTemplateAssociatedObjectHidingPolicy = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // Returning false means visible, so unrelated properties always stay shown.
            if (!m_AssociatedObjectProperties.Contains(property))
                return false;

            var type = HmiTextTemplateItemProperties.TypeProperty.Get(target);

            switch (type)
            {
                // Example: a FunctionBlock template shows AssociatedFunctionBlockProperty and
                // hides the program, PLC and terminal associations.
                case HmiTemplateType.FunctionBlock:
                    if (property.Equals(HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty))
                        return false;
                    return true;
                case HmiTemplateType.Program:
                    if (property.Equals(HmiTextTemplateItemProperties.AssociatedProgramProperty))
                        return false;
                    return true;
                case HmiTemplateType.PlcRoot:
                    if (property.Equals(HmiTextTemplateItemProperties.AssociatedPlcProperty))
                        return false;
                    return true;
                case HmiTemplateType.Terminal:
                    if (property.Equals(HmiTextTemplateItemProperties.AssociatedTerminalProperty))
                        return false;
                    return true;
                // Template types without a case here leave every association property visible.
                default:
                    return false;
            }
        });

    }
}
