/*
 * Extends the device context menu's export/import submenu. It first widens when that shared
 * submenu is shown, then adds Modbus table export and import items that run the matching server
 * commands. The two new items are gated by a separate Modbus-server predicate.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static partial class DeviceMenu
    {
        /// <summary>
        /// This modifies rather than defines: it changes the show condition of the existing
        /// export/import path. The submenu then appears for context items flagged as a server
        /// device or a server channel, with the two flags combined by bitwise OR.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_ExportImportServerDevicelMenuItem =
                MenuPart.ModifyShow(BaseMenuPaths.CM_ExportImport,
                    PredicateSources.Contexts.Any(IsItem.ServerDevice | IsItem.ServerChannel));

        /// <summary>
        /// Shown only when the selection includes a Modbus server device, checked by the
        /// predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_ExportModbusTableMenuItem =
                MenuPart.Define(
                    MenuPath.Create(BaseMenuPaths.CM_ExportImport, "HwServerModelExportModbusTable"),
                    ModbusServerCommands.ExportModbusTable,
                    _("Export Modbus Table"),
                    HwBaseMenuPredicates.AnyModbusServerDevice);

        /// <summary>
        /// It uses the same parent path and predicate as the export item, so import and export
        /// always appear together.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_ImportModbusTableMenuItem =
                MenuPart.Define(
                    MenuPath.Create(BaseMenuPaths.CM_ExportImport, "HwServerModelImportModbusTable"),
                    ModbusServerCommands.ImportModbusTable,
                    _("Import Modbus Table"),
                    HwBaseMenuPredicates.AnyModbusServerDevice);


    }
}
