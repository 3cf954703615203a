using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands {
	/// <summary>
	/// Provides commands for the IEC104 variables import.
	/// </summary>
	public static class Iec104VariablesImportCommands {
		/// <summary>
		/// Provides commit for variable import
		/// </summary>
		[Export]
		public static readonly RoutedCommand CommitVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.IecDialog.CommitVariable", typeof(Iec104VariablesImportCommands));

		/// <summary>
		/// Provides commit for type import
		/// </summary>
		[Export]
		public static readonly RoutedCommand CommitType = new RoutedCommand("RALROVO.SharkPLC.IDE.IecDialog.CommitType", typeof(Iec104VariablesImportCommands));
	}
}
