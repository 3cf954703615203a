/*
 * Registers four context-menu entries under the specific-context path. Each entry binds a Modbus
 * command to a translated label and to a predicate from ModbusPredicates that decides when the
 * entry is shown.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	internal static class MainMenu {
		/// <summary>
		/// Autodetection needs every selected context to be a Modbus channel, so a mixed selection
		/// of channels and devices hides it.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_CaldelioDetectionMenuItem
			= MenuPart.Define(
				BaseMenuPaths.CM_Specific >> "Caldelio modules detect",
				ModbusCommands.DetectCaldelioModules,
				GT._("Caldelio - Modules autodetect"),
				ModbusPredicates.AllModbusChannel
			);
	
		/// <summary>
		/// Upload and download appear only when every selected device is a Caldelio device under a
		/// Modbus channel.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_CaldelioModuleConfigurationUploadMenuItem
			= MenuPart.Define(
				BaseMenuPaths.CM_Specific >> "Caldelio module configuration upload",
				ModbusCommands.CaldelioModuleConfigurationUpload,
				GT._("Caldelio - Upload module configuration"),
				ModbusPredicates.AllCaldelioModbusDevice
			);
			
		/// <summary>
		/// Shares the upload entry's predicate, so the two entries appear and disappear together.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_CaldelioModuleConfigurationDownloadMenuItem
			= MenuPart.Define(
				BaseMenuPaths.CM_Specific >> "Caldelio module configuration download",
				ModbusCommands.CaldelioModuleConfigurationDownload,
				GT._("Caldelio - Download module configuration"),
				ModbusPredicates.AllCaldelioModbusDevice
			);

		/// <summary>
		/// The address view also requires each selected channel to have a link protocol set, so a
		/// Modbus channel without one hides the entry.
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddressView_OpenEditor_MenuItem
			= MenuPart.Define(
				BaseMenuPaths.CM_Specific >> "Caldelio address view",
				ModbusCommands.CaldelioOpenAddressView,
				GT._("Caldelio - Address View"),
				ModbusPredicates.AllModbusChannelWithLinkProtocol
			);
	}
}
