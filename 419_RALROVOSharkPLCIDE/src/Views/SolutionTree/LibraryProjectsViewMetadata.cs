/*
 * Registers item definition metadata for LibraryProjectsView in one private static field, tagged
 * with the ItemDefinition and Definition attributes. The metadata holds a WPF pack URI icon and a
 * weight of 20.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    /// <summary>
    /// Create receives keys and values in alternating order: the Icon0 key with its pack URI, then
    /// the WeightProperty key with 20.
    /// </summary>
    internal static class LibraryProjectsViewMetadata
    {
        /// <summary>
        /// Define the LibraryProjectsView item definition metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(LibraryProjectsView))]
        private static readonly MetadataDefinition m_LibraryProjectsViewMetadata = MetadataDefinition.Create(typeof(LibraryProjectsView),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/projectLibrary_16_enabled.png",
            MetadataProperties.WeightProperty, 20);
    }
}
