/*
 * Declares the stored properties of a mirrored page: a graphic template link, the source page id
 * and a variable link. All three are flagged as content and excluded from modification tracking. A
 * temporary template property holds no state, since its getter always yields null and its setter
 * discards the value. The metadata class places the mirrored page type in the regular page
 * properties group of the property grid and gives each property a display name and a grid order of
 * 120, 130 or 140.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class MirroredGraphicEditorPageProperties
    {

        /// <summary>
        /// Defaults to null, meaning no template is linked.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(MirroredGraphicEditorPage))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        public static readonly PropertyDefinitionBase<GraphicTemplateLink> GraphicalTemplateProperty =
           PropertyDefinitions.DefineSimple<GraphicTemplateLink>("MirroredGraphicEditorPage.GraphicalTemplate", null,
               null, PropertyFlags.ModificationTrackingIgnored | PropertyFlags.Content);

        /// <summary>
        /// Guid.Empty is the default and stands for no source page.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(MirroredGraphicEditorPage))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        public static readonly PropertyDefinitionBase<Guid> SourcePageIdProperty =
           PropertyDefinitions.DefineSimple<Guid>("MirroredGraphicEditorPage.SourcePageId", Guid.Empty,
               null, PropertyFlags.ModificationTrackingIgnored | PropertyFlags.Content);

        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(MirroredGraphicEditorPage))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        public static readonly SimplePropertyDefinition<HmiLinkBase> VariableProperty =
            PropertyDefinitions.DefineSimple<HmiLinkBase>("MirroredGraphicEditorPage.Variable", null, null, PropertyFlags.ModificationTrackingIgnored | PropertyFlags.Content);

        /// <summary>
        /// The getter always returns null and the setter ignores its value, so nothing written
        /// through this property is kept.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<GraphicTemplateLink, object> VirtualGraphicalTemplateProperty =
            new TemporaryPropertyDefinition<GraphicTemplateLink, object>(
                "Temporary.GraphicEditorPageProperties.GraphicalTemplate",
                (x) => null,
                (x, value) => { });
    }

    internal static class MirroredGraphicEditorPagePropertiesMetadata
    {
        /// <summary>
        /// Keyed on the page type itself, this puts mirrored pages in the same grid category as
        /// ordinary pages and makes them editable there.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        private static readonly MetadataDefinition m_MirroredPageTypeMetadata = MetadataDefinition.Create(typeof(MirroredGraphicEditorPage),
            MetadataProperties.PropertyGridGroupName, GraphicEditorPageProperties.PagePropertiesCategory,
            MetadataProperties.EditableInPropertyGrid, true);

        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(PropertyDefinitionBase))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        private static readonly MetadataDefinition m_GraphicalTemplateMetadata = MetadataDefinition.Create(MirroredGraphicEditorPageProperties.GraphicalTemplateProperty,
            MetadataProperties.DisplayName, GT._("Graphical Template"),
            MetadataProperties.PropertyGridOrder, 120,
            MetadataProperties.EditableInPropertyGrid, true);

        /// <summary>
        /// Shares the display name and order 120 with the stored template property, so both appear
        /// under the same label at the same spot in the grid.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(PropertyDefinitionBase))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        private static readonly MetadataDefinition m_VirtualGraphicalTemplateMetadata = MetadataDefinition.Create(MirroredGraphicEditorPageProperties.VirtualGraphicalTemplateProperty,
            MetadataProperties.DisplayName, GT._("Graphical Template"),
            MetadataProperties.PropertyGridOrder, 120,
            MetadataProperties.EditableInPropertyGrid, true);

        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(PropertyDefinitionBase))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        private static readonly MetadataDefinition m_SourcePageIdMetadata = MetadataDefinition.Create(MirroredGraphicEditorPageProperties.SourcePageIdProperty,
            MetadataProperties.DisplayName, GT._("Source Page"),
            MetadataProperties.PropertyGridOrder, 130,
            MetadataProperties.EditableInPropertyGrid, true);

        /// <summary>
        /// Order 140 places the variable after the source page at 130 and the template at 120.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(PropertyDefinitionBase))]
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        private static readonly MetadataDefinition m_VariableMetadata = MetadataDefinition.Create(MirroredGraphicEditorPageProperties.VariableProperty,
            MetadataProperties.DisplayName, GT._("Variable"),
            MetadataProperties.PropertyGridOrder, 140,
            MetadataProperties.EditableInPropertyGrid, true);
    }
}
