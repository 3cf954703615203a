/*
 * Declares six WPF routed commands owned by ArchiveSolutionCommands, each with its own dotted
 * name, and exports every field through MEF so composed parts can import them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class ArchiveSolutionCommands
    {
        /// <summary>
        /// An Export on a field with no arguments uses the field's type as the contract, so an
        /// ImportMany of RoutedCommand collects all six of these.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddName = new("RALROVO.SharkPLC.IDE.Solution.ArchiveSolutionCommands.AddName", typeof(ArchiveSolutionCommands));
        [Export]
        public static readonly RoutedCommand AddDate = new("RALROVO.SharkPLC.IDE.Solution.ArchiveSolutionCommands.AddDate", typeof(ArchiveSolutionCommands));
        [Export]
        public static readonly RoutedCommand AddTime = new("RALROVO.SharkPLC.IDE.Solution.ArchiveSolutionCommands.AddTime", typeof(ArchiveSolutionCommands));
        [Export]
        public static readonly RoutedCommand AddSequence = new("RALROVO.SharkPLC.IDE.Solution.ArchiveSolutionCommands.AddSequence", typeof(ArchiveSolutionCommands));
        [Export]
        public static readonly RoutedCommand NameFormLock = new("RALROVO.SharkPLC.IDE.Solution.ArchiveSolutionCommands.NameFormLock", typeof(ArchiveSolutionCommands));
        [Export]
        public static readonly RoutedCommand SequenceFormLock = new("RALROVO.SharkPLC.IDE.Solution.ArchiveSolutionCommands.SequenceFormLock", typeof(ArchiveSolutionCommands));
    }
}
