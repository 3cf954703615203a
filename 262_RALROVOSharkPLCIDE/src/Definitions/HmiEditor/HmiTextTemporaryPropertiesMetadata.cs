/*
 * Attaches property-grid metadata to the three HMI text temporary properties: a translated display
 * name, the shared HMI group path and a sort order.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{

    public static class HmiTextTemporaryPropertiesMetadata
    {
        /// <summary>
        /// This reuses the base HMI group path, so these properties are grouped with the base HMI
        /// properties in the grid.
        /// </summary>
        public static readonly RALROVO.ApplicationModel.Infrastructure.Document.PropertyPath HmiPropertiesPath = RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiTemporaryPropertiesMetadata.HmiPropertiesPath;

        /// <summary>
        /// Order 3 places the default gadget between Display Type (1) and the default template (9).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DefaultTextGadgetMetadata =
            MetadataDefinition.Create(HmiTextTemporaryProperties.DefaultTextGadget,
                MetadataProperties.DisplayName, GT._("Default Text Gadget"),
                MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
                MetadataProperties.PropertyGridOrder, 3
            );

        /// <summary>
        /// Order 9 places it after the other two entries defined here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DefaultHmiTextTemplateMetadata =
            MetadataDefinition.Create(HmiTextTemporaryProperties.DefaultHmiTextTemplate,
                MetadataProperties.DisplayName, GT._("Default HMI Text Template"),
                MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
                MetadataProperties.PropertyGridOrder, 9
            );

        /// <summary>
        /// Order 1 puts Display Type first of the three. Unlike the other two fields, this one is
        /// public.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_TextDisplayTypeMetadata =
            MetadataDefinition.Create(HmiTextTemporaryProperties.TextDisplayType,
                MetadataProperties.DisplayName, GT._("Display Type"),
                MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
                MetadataProperties.PropertyGridOrder, 1
            );
    }




}
