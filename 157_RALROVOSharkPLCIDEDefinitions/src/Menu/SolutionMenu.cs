/*
 * Places the three export commands in context menus: Export I/O to CSV under the CM_Specific base
 * path, and the I/O/L and enum exports under the variable browser's export submenu. Each entry
 * combines a menu path, a command, a translated label and a visibility predicate.
 */
using System.ComponentModel.Design;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	internal static class SolutionMenu
	{
		/// <summary>
		/// Shown only when some current context is a controller item, the item kind the CSV command
		/// implementation is defined for.
		/// </summary>
		[Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_Context_ExportControllerVariablesToCSV = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "012 Export I/O to CSV"),
			SimpleExportCommands.ExportPlcIo2CSV, GT._("Export I/O to CSV"),
			MenuPredicateExtensions.Any(PredicateSources.Contexts, IsItem.Controller)
		);


		/// <summary>
		/// Shown for any variable context; the command's can-execute predicate then narrows it to
		/// function block types.
		/// </summary>
		[Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_Context_ExportFB = MenuPart.Define(MenuPath.Create(VariableBrowserMenuPaths.CM_Export, "01 Export I/O/L"),
			SimpleExportCommands.ExportFBIOL, GT._("Export I/O/L"),
			MenuPredicateExtensions.Any(PredicateSources.Contexts, x => x is VariableModel)
		);

		/// <summary>
		/// Likewise shown for any variable; its can-execute predicate enables it only for
		/// enumerated types.
		/// </summary>
		[Menu(MenuType = ApplicationModel.Infrastructure.MenuType.ContextMenu)]
		static readonly MenuPartDefinition m_Context_ExportEnum = MenuPart.Define(MenuPath.Create(VariableBrowserMenuPaths.CM_Export, "02 Export enum states"),
			SimpleExportCommands.ExportEnum, GT._("Export enum states"),
			MenuPredicateExtensions.Any(PredicateSources.Contexts, x => x is VariableModel)
		);
	}
}
