/*
 * Registers one CommonMetadataRules instance as the property grid rules for FbdNode items, through
 * the ItemDefinition and Definition attributes on a static field.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
	using static RALROVO.SharkPLC.IDE.Definitions.PropertyGridRulesCommonMetadata;

	public static class PropertyGridRulesCommonMetadataFbdEditor
    {
        [ItemDefinition]
        [Definition(typeof(FbdNode))]
        static SimplePropertyGridPart m_FbdEditorRules = new CommonMetadataRules();
    }
}
