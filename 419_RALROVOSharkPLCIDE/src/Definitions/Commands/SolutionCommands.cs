/*
 * Declares solution-level WPF routed commands. Each one is exported to MEF, so composition can
 * import it. Each command's name string matches its field name, and its owner type is
 * SolutionCommands.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SolutionCommands
	{
		/// <summary>
		/// A RoutedCommand does no work itself. A CommandBinding on the routed path must supply its
		/// Executed and CanExecute handlers; without one, the command stays disabled.
		/// </summary>
		[Export] public static readonly RoutedCommand NewSolution = new RoutedCommand("NewSolution", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand AddProject = new RoutedCommand("AddProject", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand AddNewProject = new RoutedCommand("AddNewProject", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand AddLibraryProject = new RoutedCommand("AddLibraryProject", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand AddDataSource = new RoutedCommand("AddDataSource", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand AddController = new RoutedCommand("AddController", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand AddTerminal = new RoutedCommand("AddTerminal", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand CloseSolution = new RoutedCommand("CloseSolution", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand Archive = new RoutedCommand("Archive", typeof(SolutionCommands));
		[Export] public static readonly RoutedCommand MakeInitialValuesWorkaround = new RoutedCommand("MakeInitialValuesWorkaround", typeof(SolutionCommands));
	}
}
