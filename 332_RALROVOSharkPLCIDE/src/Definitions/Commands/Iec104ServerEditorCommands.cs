/*
 * Declares three routed commands of the IEC104 server editor and exports each one through MEF
 * composition. Their routed names share one prefix and differ only in the last segment;
 * ExportDevice and ImportDevice are handled in CommandImplIec104Server.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands {
	/// <summary>
	/// Provides commands for the IEC104 Server Editor
	/// </summary>
	public static class Iec104ServerEditorCommands {
		[Export]
		public static readonly RoutedCommand AddVariable = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Iec104ServerEditor.AddVariable", typeof(Iec104ServerEditorCommands));

		[Export]
		public static readonly RoutedCommand ExportDevice = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Iec104ServerEditor.ExportDevice", typeof(Iec104ServerEditorCommands));

		[Export]
		public static readonly RoutedCommand ImportDevice = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Iec104ServerEditor.ImportDevice", typeof(Iec104ServerEditorCommands));
	}
}
