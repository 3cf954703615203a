using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    ///   Defines commands related to the Refactor menu.
    /// </summary>
    public static class RefactorCommands
    {
        /// <summary>
        ///     Export declaration for Refactor.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Refactor =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Editor.Refactor.Refactor", typeof(RefactorCommands));

        /// <summary>
        ///     Export declaration for Rename.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Rename =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Editor.Refactor.Rename", typeof(RefactorCommands));

        /// <summary>
        ///   Export declaration for Create Global.
        /// </summary>
        [Export]
        [CommandMetadataAttribute(false)]
        public static readonly RoutedCommand CreateGlobal =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Editor.Refactor.CreateGlobal", typeof(RefactorCommands));

        /// <summary>
        ///   Export declaration for Remove Global.
        /// </summary>
        [Export]
        public static readonly RoutedCommand RemoveGlobal =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Editor.Refactor.RemoveGlobal", typeof(RefactorCommands));

        /// <summary>
        /// Export declaration for Change definitions. 
        /// </summary>
        [Export]
        public static readonly RoutedCommand ChangeDefinition =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Editor.Refactor.ChangeDefinition", typeof(RefactorCommands));

        /// <summary>
        /// Export declaration for Make Initial.
        /// </summary>
        [Export]
        public static readonly RoutedCommand MakeInitialValue =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Editor.Refactor.MakeInitialValue", typeof(RefactorCommands));
    }

    /// <summary>
    /// Routed command metadata exported along side commands
    /// in <see cref="RefactorCommands"/>.
    /// </summary>
    internal static class RefactorCommandsMetadata
    {
        /// <summary>
        ///   Menu item definition for change def.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(RoutedCommand))]
        private static readonly MetadataDefinition m_ChangeDefinitionMetadata =
            MetadataDefinition.Create(
                RefactorCommands.ChangeDefinition,
                MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);

        /// <summary>
        /// Like the other refactor commands, this command is placed in the SetCompile build command
        /// category.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(RoutedCommand))]
        private static readonly MetadataDefinition m_CreateGlobalMetadata =
            MetadataDefinition.Create(
                RefactorCommands.CreateGlobal,
                MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);

        [ItemDefinition]
        [Definition(typeof(RoutedCommand))]
        private static readonly MetadataDefinition m_RenameMetadata =
            MetadataDefinition.Create(
                RefactorCommands.Rename,
                MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);

        /// <summary>
        /// Remove Global, Make Initial Value and Ref commands without an entry here get no command
        /// category metadata from this class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(RoutedCommand))]
        private static readonly MetadataDefinition m_RefactorMetadata =
            MetadataDefinition.Create(
                RefactorCommands.Refactor,
                MetadataProperties.CommandCategories, BuildCommandsCategory.SetCompile);
    }
}
