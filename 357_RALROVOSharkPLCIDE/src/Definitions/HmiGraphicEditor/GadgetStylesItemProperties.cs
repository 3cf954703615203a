/*
 * Declares the item properties for gadget style items, which use the definitions
 * hmi_graphic_gadget_styles and hmi_default_graphic_gadget_styles. It adds a background colour and
 * a selection-highlight flag and overrides shared item properties, so that the item's document is
 * a GadgetStyles built from the item. A second class attaches metadata that hides the two new
 * properties from the property grid.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public static class GadgetStylesItemProperties
    {
        /// <summary>
        /// Defaults to opaque white and carries the DoNotCopy flag; ShowSelectionHighlight below
        /// follows the same pattern with a default of true.
        /// </summary>
        [ItemDefinition, Definition("hmi_graphic_gadget_styles")]
        public static readonly PropertyDefinitionBase<Color> BackgroundColorProperty = PropertyDefinitions.DefineSimple<Color>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStylesItemProperties.BackgroundColor",
            Colors.White, null, PropertyFlags.DoNotCopy);

        [ItemDefinition, Definition("hmi_graphic_gadget_styles")]
        public static readonly PropertyDefinitionBase<bool> ShowSelectionHighlightProperty = PropertyDefinitions.DefineSimple<bool>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStylesItemProperties.ShowSelectionHighlight",
            true, null, PropertyFlags.DoNotCopy);

        // ****************************************************************
        // Item property overrides
        // ****************************************************************
        [ItemDefinition]
        [Definition("hmi_graphic_gadget_styles")]
        [Definition("hmi_default_graphic_gadget_styles")]
        private static PropertyDefinitionBase m_DocumentLazyProperty = PropertyDefinitions.Override(ItemProperties.DocumentLazyProperty,
            null,
            x => new Lazy<IDocument>(() => new GadgetStyles((Item)x)));

        /// <summary>
        /// Only the regular styles definition is marked editable here; the default styles
        /// definition keeps the shared default.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_gadget_styles")]
        private static PropertyDefinitionBase m_SupportsEditProperty = PropertyDefinitions.Override(ItemProperties.SupportsEditProperty,
           defaultValue: true);

        /// <summary>
        /// The shared definitions are listed unchanged, with no override, under the regular styles
        /// definition; the next field does the same for copy-paste content.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_gadget_styles")]
        private static readonly PropertyDefinitionBase<string> m_DocumentStreamPathProperty = ItemProperties.DocumentStreamPathProperty;

        [ItemDefinition]
        [Definition("hmi_graphic_gadget_styles")]
        private static readonly PropertyDefinitionBase<string> m_CopyPasteDocumentContentProperty = ItemProperties.CopyPasteDocumentContentProperty;

        [ItemDefinition]
        [Definition("hmi_graphic_gadget_styles")]
        private static readonly SimplePropertyDefinition<bool> m_SupportsAutoDocumentContentCopyProperty = PropertyDefinitions.Override(ItemProperties.SupportsAutoDocumentContentCopyProperty,
            defaultValue: true);

        /// <summary>
        /// Only the default styles definition overrides saving, and it sets it to false.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_default_graphic_gadget_styles")]
        private static PropertyDefinitionBase SupportsSaveProperty = PropertyDefinitions.Override(ItemProperties.SupportsSaveProperty,
            defaultValue: false);
    }

    /// <summary>
    /// Sets HideInPropertyGrid to true for both properties declared above, keyed by their
    /// definition objects.
    /// </summary>
    internal static class GadgetStylesItemPropertiesMetadata
    {
        // No browsable metadata for these properties
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition BackgroundColorMetadata = MetadataDefinition.Create(GadgetStylesItemProperties.BackgroundColorProperty,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ShowSelectionHighlightMetadata = MetadataDefinition.Create(GadgetStylesItemProperties.ShowSelectionHighlightProperty,
             MetadataProperties.HideInPropertyGrid, true);
    }
}
