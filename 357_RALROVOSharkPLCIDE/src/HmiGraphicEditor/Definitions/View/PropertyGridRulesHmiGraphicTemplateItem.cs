/*
 * Registers a property-grid hiding rule for items of the hmi_graphic_template definition, so that
 * of the five associated-object properties only the one matching the item's template type stays
 * visible. The rule function is wrapped by SimplePropertyGridPart.CreateHide. The resulting part
 * is exposed through the ItemDefinition and Definition attributes on a static field, and the grid
 * applies the rule to each target and property pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views;
using Strings = RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources.Strings;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.View
{
    internal static class PropertyGridRulesHmiGraphicTemplateItem
    {
        /// <summary>
        /// Maps each template type to the single associated-object property that belongs to it. The
        /// map's values also decide which properties this rule governs at all.
        /// </summary>
        private static readonly IReadOnlyDictionary<HmiTemplateType, PropertyDefinitionBase>
            sTypeToAssociatedObjectProperty = new Dictionary<HmiTemplateType, PropertyDefinitionBase>
                                                  {
                                                      { HmiTemplateType.Pou, HmiGraphicTemplateItemProperties.AssociatedFunctionBlockProperty },
                                                      { HmiTemplateType.Program, HmiGraphicTemplateItemProperties.AssociatedProgramProperty },
                                                      { HmiTemplateType.Plc, HmiGraphicTemplateItemProperties.AssociatedPlcProperty },
                                                      { HmiTemplateType.Terminal, HmiGraphicTemplateItemProperties.AssociatedTerminalProperty },
                                                      { HmiTemplateType.UserDataSet, HmiGraphicTemplateItemProperties.AssociatedUserDatasetProperty },
                                                  };

        /// <summary>
        /// Returns true to hide property on target. Example: for a Program template,
        /// AssociatedPlcProperty is hidden and AssociatedProgramProperty is not. An unrelated
        /// property such as TypeProperty is never hidden here.
        /// </summary>
        private static bool HideAssociatedObjectPropertiesNotFittingTemplateType(object target, PropertyDefinitionBase property)
        {
            // Properties outside the map's values are left alone, so the template type is read
            // only for the five governed properties.
            if (!sTypeToAssociatedObjectProperty.Values.Contains(property)) return false;

            var type = HmiGraphicTemplateItemProperties.TypeProperty.Get(target);

            PropertyDefinitionBase correctProperty;
            // A template type without a map entry hides none of the five properties, so all of
            // them stay visible.
            if (!sTypeToAssociatedObjectProperty.TryGetValue(type, out correctProperty))
            {
                return false;
            }

            return !property.Equals(correctProperty);
        }

        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        private static readonly SimplePropertyGridPart s_HmiTextTemplateAssociatedObjectHidingPolicy = SimplePropertyGridPart.CreateHide(HideAssociatedObjectPropertiesNotFittingTemplateType);
    }
}
