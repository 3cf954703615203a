/*
 * Declares the variable browser's routed commands as static fields, each exported through MEF so
 * composed components import the same instances to bind or raise them.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    public static class VariableBrowserCommands
    {
        /// <summary>
        /// Export without a contract name exports under the field type, RoutedCommand, so an
        /// importer of that type sees all eight fields and must import many and pick among them.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ShowGenerated =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.ShowGenerated", typeof (VariableBrowserCommands));

        [Export]
        public static readonly RoutedCommand HideGenerated =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.HideGenerated", typeof (VariableBrowserCommands));

        [Export]
        public static readonly RoutedCommand FindDefinition =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.FindDefinition", typeof (VariableBrowserCommands));

        [Export]
        public static readonly RoutedCommand FindReference =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.FindReference",
                              typeof (VariableBrowserCommands));

        [Export]
        public static readonly RoutedCommand TrackValue =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.TrackValue",
                              typeof(VariableBrowserCommands));

        [Export]
        public static readonly RoutedCommand ShowTrackedValues =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.ShowTrackedValues",
                              typeof(VariableBrowserCommands));

        /// <summary>
        /// Its name ends in Expand rather than the field name, so find it by field, not by name
        /// suffix.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ExpandVariableArraySegment =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.Expand",
                              typeof(VariableBrowserCommands));

        [Export]
        public static readonly RoutedCommand CopyName =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.CopyName", typeof(VariableBrowserCommands));
    }
}
