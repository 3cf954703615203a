/*
 * Two static classes group exported routed commands for HMI work. One holds solution-level actions
 * such as adding HMI projects and libraries and opening the groups editor. The other holds
 * per-item actions on HMI definitions. Each field is a RoutedCommand with this assembly's owner
 * type and a namespace-qualified name. No gestures are attached, so these fire only when menus or
 * code invoke them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// These are solution-level commands whose names share the Hmi.Base prefix.
    /// </summary>
    public static class SolutionCommandsHmi
    {

        #region Routed commands
        [Export]
        public static readonly RoutedCommand AddNewHmiProject =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.AddNewHmiProject", typeof(SolutionCommandsHmi));

        [Export]
        public static readonly RoutedCommand AddExistingHmiProject =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.AddExistingHmiProject", typeof(SolutionCommandsHmi));

        [Export]
        public static readonly RoutedCommand AddNewHmiLibrary =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.AddNewHmiLibrary", typeof(SolutionCommandsHmi));

        [Export]
        public static readonly RoutedCommand GroupsEditor =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.GroupsEditor", typeof(SolutionCommandsHmi));

        #endregion

    }

    /// <summary>
    /// These are per-item commands whose names carry the Definitions.Hmi.Base prefix.
    /// </summary>
    public static class SolutionItemCommandsHmi
    {
        #region Routed commands
        /// <summary>
        /// This command is the entry point whose run-time results AddNewHmiTemplateCommandContract
        /// stores per command context.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand AddNewHmiTemplate =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.AddNewHmiTemplate", typeof(SolutionItemCommandsHmi));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand ExportDefinition =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.ExportDefinition", typeof(SolutionItemCommandsHmi));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand ShowPreview =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.ShowPreview", typeof(SolutionItemCommandsHmi));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand HasMenuDefinitionPathCheck =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HasMenuDefinitionPathCheck", typeof(SolutionItemCommandsHmi));
        #endregion
    }
}
