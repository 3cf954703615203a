/*
 * Adds two context menu entries under the specific context menu path. They run the Modbus download
 * and upload value list commands, and both are gated by the same device predicate.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static partial class DeviceMenu
    {
        /// <summary>
        /// ModbusPredicates.AllModbusDevice decides when this entry applies, and the title goes
        /// through the gettext _ call so it is translated.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition s_Context_DownloadValuesMenuItem
    = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "67 DownloadValueList"),
                      ModbusCommands.DownloadValues,
                      _("Download Value List"),
                      ModbusPredicates.AllModbusDevice
                     );

        /// <summary>
        /// It shares the download entry's predicate and parent path, so the two items appear for
        /// the same selections.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition s_Context_UploadValuesMenuItem
            = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "68 UploadValueList"),
                              ModbusCommands.UploadValues,
                              _("Upload Value List"),
                              ModbusPredicates.AllModbusDevice
                             );
    }
}
