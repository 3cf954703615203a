/*
 * Defines the exported routed commands for variables: manual-mode set, retrieving variables
 * directly or through a wizard, adding to and deleting from the saved-variables collection, and
 * uploading that collection. None of them has a default key gesture. Each uses a fixed name and
 * has this type as its owner.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class VariableCommands
  {
    [Export]
    public static readonly RoutedCommand ManualModeSet = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.ManualModeSet", typeof(VariableCommands));

    [Export]
	public static readonly RoutedCommand RetrieveVariables = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.RetrieveVariables", typeof(VariableCommands));

	[Export]
	public static readonly RoutedCommand RetrieveVariablesWithWizard = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.RetrieveVariablesWithWizard", typeof(VariableCommands));

	[Export]
    public static readonly RoutedCommand AddToSavedVariablesCollection = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.AddToSavedVariablesCollection", typeof(VariableCommands));

    [Export]
    public static readonly RoutedCommand DelFromSavedVariablesCollection = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.DelFromSavedVariablesCollection", typeof(VariableCommands));

    [Export]
    public static readonly RoutedCommand UploadVariableCollection = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Variable.UploadVariableCollection", typeof(VariableCommands));
  }
}
