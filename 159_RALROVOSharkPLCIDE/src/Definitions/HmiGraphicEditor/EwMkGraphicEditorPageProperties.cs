using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Contains standard properties for ew graphic editor pages.
    /// </summary>
    public static class EwMkGraphicEditorPageProperties
    {
        /// <summary>
        /// Defines the page pin type property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<PinType> PinTypeProperty = PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.PinType", PinType.None, flags: PropertyFlags.Normal | PropertyFlags.Serializable | PropertyFlags.Clonable);

        /// <summary>
        /// Defines the page pin text property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<string> PinTextProperty = PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.PinText", string.Empty, flags: PropertyFlags.Normal | PropertyFlags.Serializable | PropertyFlags.Clonable);

        /// <summary>
        /// Defines the page pin variable property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<HmiLinkBase> PinVariableProperty = PropertyDefinitions.DefineSimple<HmiLinkBase>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.PinVariable", default, flags: PropertyFlags.Normal | PropertyFlags.Serializable | PropertyFlags.Clonable);

        /// <summary>
        /// Defines the page type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<PageType> PageTypeProperty = PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.PageType", PageType.Page, flags: PropertyFlags.Normal | PropertyFlags.Serializable | PropertyFlags.Clonable);
    }
}
