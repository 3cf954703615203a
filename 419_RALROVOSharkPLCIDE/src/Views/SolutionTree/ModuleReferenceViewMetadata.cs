/*
 * Registers item definition metadata for ModuleReferenceView in one private static field, tagged
 * as an item definition. The metadata holds two icons as WPF pack URIs from the same resource
 * assembly, one under Icon0 and one under Icon1.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    /// <summary>
    /// Keys and values alternate in the Create call. Unlike the library projects metadata, no
    /// weight key is passed here, only the two icon keys, each followed by its URI.
    /// </summary>
    internal static class ModuleReferenceViewMetadata
    {
        /// <summary>
        /// Define the ModuleReferenceView item definition metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ModuleReferenceView))]
        private static readonly MetadataDefinition m_ModuleReferenceViewMetadata = MetadataDefinition.Create(typeof(ModuleReferenceView),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/projectReference_16_enabled.png",
            MetadataProperties.Icon1, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/libraryReference_16_enabled.png");
    }
}
