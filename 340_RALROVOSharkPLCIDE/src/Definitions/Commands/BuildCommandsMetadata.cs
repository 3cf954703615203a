/*
 * Tags four build commands with the Compile category by pairing each RoutedCommand from
 * BuildCommands with MetadataProperties.CommandCategories and BuildCommandsCategory.SetCompile.
 * Each pairing lives in a private static field that this class never reads; the ItemDefinition and
 * Definition(typeof(RoutedCommand)) attributes mark it as RoutedCommand metadata.
 */
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Menus;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands {
  internal static class BuildCommandsMetadata {
    [ItemDefinition]
    [Definition(typeof(RoutedCommand))]
    private static readonly MetadataDefinition m_CompileProjectMetadata =
      MetadataDefinition.Create(BuildCommands.CompileProject,
        MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);
    [ItemDefinition]
    [Definition(typeof(RoutedCommand))]
    private static readonly MetadataDefinition m_CompileSolutionMetadata =
      MetadataDefinition.Create(BuildCommands.CompileSolution,
        MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);
    /// <summary>
    /// The deploy commands share the Compile category too, so any grouping or filtering by that
    /// category covers deploying as well as compiling.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(RoutedCommand))]
    private static readonly MetadataDefinition m_DeployControllerMetadata =
      MetadataDefinition.Create(BuildCommands.DeployController,
        MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);
    [ItemDefinition]
    [Definition(typeof(RoutedCommand))]
    private static readonly MetadataDefinition m_DeploySolutionMetadata =
      MetadataDefinition.Create(BuildCommands.DeploySolution,
        MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);
  }
}
