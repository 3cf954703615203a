/*
 * Overrides the code-unit language-type property so that structured-text documents and code editor
 * views report the language of the code unit they belong to instead of holding a value of their
 * own. An StDocument takes the value from its Parent item, and a CodeEditorView takes it from its
 * WrappedItem. Both overrides are registered through the definition attributes for their target
 * type.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// Property overrides exposing the language of the owning code-unit on documents and views.
    /// </summary>
    public static class StDocumentProperties
    {
        [ItemDefinition]
        [Definition(typeof(StDocument))]
        private static readonly SimplePropertyDefinition<string> m_CodeUnitLanguageTypeProperty_DocOverride =
            PropertyDefinitions.Override<string>(CodeUnitProperties.CodeUnitLanguageTypeProperty, null,
                x => CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(((StDocument)x).Parent));

        [ItemDefinition]
        [Definition(typeof(CodeEditorView))]
        private static readonly SimplePropertyDefinition<string> m_CodeUnitLanguageTypeProperty_ViewOverride =
            PropertyDefinitions.Override<string>(CodeUnitProperties.CodeUnitLanguageTypeProperty, null,
                x => CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(((CodeEditorView)x).WrappedItem));
    }
}
