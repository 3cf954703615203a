using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;


using MT = RALROVO.ApplicationModel.Infrastructure.MenuType;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	static class BaseMenuContextMenuExportImportOpc
	{
        /// <summary>
        /// This context-menu entry invokes the ExportToOpc command at a path nested under the
        /// export/import submenu.
        /// </summary>
        [Menu(MenuType = MT.Context)]
		static readonly MenuPartDefinition m_ExportToOpcMenuItem = MenuPart.Define
			(
			BaseMenuMenuPathExportImportOpc.ExportToOpcMenuPath,
			Commands.ExportImportCommandsOpc.ExportToOpc,
			GT._("_Export to OPC")
			);

		// The surce menu items are disabled if command could not be executed,
		// but with more source menu items with one disabled the menu item could not be executed
		// at all, so disable the menu paths here, if they are not enabled by its source items.
		[Menu(MenuType = MT.Context)]
		static readonly MenuPartDefinition m_ExportToOpcMenuItem_Hidden = MenuPart.ModifyShow(BaseMenuMenuPathExportImportOpc.ExportToOpcMenuPath,
			PredicateSources.Contexts.Any(IsItem.Deploy)
		);
		/// <summary>
		/// The parent export/import submenu is shown only when some context item is a Deploy item,
		/// matching the rule for the entry above.
		/// </summary>
		[Menu(MenuType = MT.Context)]
		static readonly MenuPartDefinition m_ExportImport_Hidden = MenuPart.ModifyShow(BaseMenuPaths.CM_ExportImport,
			PredicateSources.Contexts.Any(IsItem.Deploy)
		);
	}

	class BaseMenuMenuPathExportImportOpc
	{
		/// <summary>
		/// Nesting under CM_ExportImport means the entry is visible only when that submenu is
		/// shown.
		/// </summary>
		public static readonly MenuPath ExportToOpcMenuPath = MenuPath.Create(BaseMenuPaths.CM_ExportImport, "ExportToOpc");
	}
}
