/*
 * Adds an Add Variable entry to the specific context menu that runs the SSCP add-variable command,
 * shown only when SscpMenuPredicates.HwEditorWithSscpDevice holds for the current contexts.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	static class SscpMenuContextmenu {
		[Menu(MenuType = MenuType.ContextMenu)]
		private static readonly MenuPartDefinition m_Context_AddVariableMenuItem
			= MenuPart.Define(
				BaseMenuPaths.CM_Specific >> "AddSSCPVariable",
				SscpCommands.AddVariable,
				GT._("Add Variable"),
				SscpMenuPredicates.HwEditorWithSscpDevice
			);
	}
}
