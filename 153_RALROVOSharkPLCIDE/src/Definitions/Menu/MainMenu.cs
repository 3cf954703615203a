/*
 * Adds two context-menu items that bind the Modbus import and export commands. Each item is picked
 * up through its Menu attribute and placed under the CM_Specific base path. Each item also passes
 * a predicate from a Modbus predicate class.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using static RALROVO.Core.Gettext.GT;

    static class MainMenu
    {
        // Definitions for menu cmpnents
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ImportDefinitionMenuItem = MenuPart.Define(
           MenuPath.Create(BaseMenuPaths.CM_Specific, "Import Device Definition"),
              ModbusToolsCommands.ImportDefinition,
              _("Import Device Definition"),
              ModbusPredicates.AllModbusChannel);

        /// <summary>
        /// Uses ModbusServerPredicates.AllModbusDevice rather than the ModbusPredicates set the
        /// import item uses.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_ExportServerDeviceDefinitionMenuItem = MenuPart.Define(
           MenuPath.Create(BaseMenuPaths.CM_Specific, "Export Server Device Definition"),
              ModbusToolsCommands.ExportServerDeviceDefinition,
              _("Export Server Device Definition"),
              ModbusServerPredicates.AllModbusDevice);

    }
}
