/*
 * Adds a Modbus Scanner folder to the main menu's Tools scanner path with two entries, one opening
 * a serial scanner and one opening a TCP scanner.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	internal static class ModbusScannerMenu {
		[Menu(MenuType = MenuType.MainMenu)]
		private static readonly MenuPartDefinition m_Main_Tools_Layout_MenuFolder
			= MenuPart.Define(
				BaseMenuPaths.Tools_Scanner,
				GT._("Modbus Scanner"),
				GT._("Modbus Scanner")
			);
	
		/// <summary>
		/// Entries are placed below the folder path with &gt;&gt;; each passes null before its
		/// command and repeats the same translated text for both labels.
		/// </summary>
		[Menu(MenuType = MenuType.MainMenu)]
		private static readonly MenuPartDefinition m_Main_Tools_ModbusScanner_SerialScanner
			= MenuPart.Define(
				BaseMenuPaths.Tools_Scanner >> "0 SerialScanner",
				null,
				ModbusScannerCommands.OpenSerialScanner,
				GT._("Modbus Serial Scanner"),
				GT._("Modbus Serial Scanner")
			);

		[Menu(MenuType = MenuType.MainMenu)]
		private static readonly MenuPartDefinition m_Main_Tools_ModbusScanner_TcpScanner
			= MenuPart.Define(
				BaseMenuPaths.Tools_Scanner >> "1 TcpScanner",
				null,
				ModbusScannerCommands.OpenTcpScanner,
				GT._("Modbus TCP Scanner"),
				GT._("Modbus TCP Scanner")
			);
	}
}
