/*
 * Attaches property-grid metadata to the commissioning dataset and template properties. Each gets
 * a translated display name and hint, and both share the same grid order and the "Prototype
 * definition" group. When prototyped, they stay visible but cannot be edited.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    internal static class DevicePrototypePropertiesHmiCommissioningMetadata
    {
        /// <summary>
        /// Both entries use this same value, so the constant alone does not decide which of the two
        /// comes first in the grid.
        /// </summary>
        private const int ArbitrarilyChosenPropertyGridOrder = 12;

        /// <summary>
        /// After the target property, the arguments are listed as a key followed by its value. The
        /// last two pairs keep the property shown but read-only once a prototype applies.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        internal static readonly MetadataDefinition s_CommissioningDatasetMetadata =
            MetadataDefinition.Create(DevicePrototypePropertiesHmi.CommissioningDataset,
                MetadataProperties.DisplayName, GT._("Commissioning Dataset"),
                MetadataProperties.Hint, GT._("Dataset to be used with device commissioning"),
                MetadataProperties.PropertyGridOrder, ArbitrarilyChosenPropertyGridOrder,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Prototype definition") },
                MetadataProperties.IsHiddenWhenPrototyped, false,
                MetadataProperties.IsWritableWhenPrototyped, false
                );

        /// <summary>
        /// This mirrors the dataset entry in every key except the display name and the hint.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        internal static readonly MetadataDefinition s_CommissioningTemplateMetadata =
            MetadataDefinition.Create(DevicePrototypePropertiesHmi.CommissioningTemplate,
                MetadataProperties.DisplayName, GT._("Commissioning Template"),
                MetadataProperties.Hint, GT._("Template to be used with device commissioning"),
                MetadataProperties.PropertyGridOrder, ArbitrarilyChosenPropertyGridOrder,
                MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Prototype definition") },
                MetadataProperties.IsHiddenWhenPrototyped, false,
                MetadataProperties.IsWritableWhenPrototyped, false
                );
    }
}
