/*
 * Routed commands for the user rights editor cover adding users and groups, bulk selection of read
 * and write group assignments, and committing group edits. Each is exported through MEF and owned
 * by this class. WPF command bindings match the RoutedCommand instance, not its name string, so
 * each field acts as a separate command wherever a binding names it. Only the two add commands
 * carry keyboard gestures.
 */
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class UserRightsEditorCommands
    {
        #region Routed commands
        /// <summary>
        /// Alt+U is the default gesture, so the command can be triggered from the keyboard while
        /// focus is inside a handler's route.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand AddUser =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.AddUser", typeof(UserRightsEditorCommands),
                new InputGestureCollection(new[] { new KeyGesture(Key.U, ModifierKeys.Alt) }));

        /// <summary>
        /// Alt+G is the default gesture for adding a group.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand AddGroup =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.AddGroup", typeof(UserRightsEditorCommands),
                new InputGestureCollection(new[] { new KeyGesture(Key.G, ModifierKeys.Alt) }));

        /// <summary>
        /// The read and write select and deselect commands take no gestures and are driven from UI
        /// elements.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand SelectAllReadGroups =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.SelectAllReadGroups", typeof(UserRightsEditorCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand DeselectAllReadGroups =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.DeselectAlleadGroups", typeof(UserRightsEditorCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand SelectAllWriteGroups =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.SelectAllReadGroups", typeof(UserRightsEditorCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand DeselectAllWriteGroups =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.DeselectAlleadGroups", typeof(UserRightsEditorCommands));

        /// <summary>
        /// This commits group editor changes.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand GroupEditorCommitChanges =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.GroupEditorCommitChanges", typeof(UserRightsEditorCommands));

        /// <summary>
        /// The name extends GroupEditorCommitChanges with an UpdateGroupReferences suffix, which
        /// keeps it separate from that commit command in the name namespace.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand GroupEditorCommitChanges_UpdateGroupReferences =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Hmi.Base.UserRightsEditorCommands.GroupEditorCommitChanges.UpdateGroupReferences", typeof(UserRightsEditorCommands));
        #endregion
    }
}
