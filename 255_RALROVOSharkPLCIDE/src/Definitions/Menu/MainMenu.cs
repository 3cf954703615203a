/*
 * Registers BACnet context-menu entries for EDE import and export and for resetting variable
 * identifiers. Each entry is gated by a BACnet predicate on the selected item.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    internal static class MainMenu
    {
        /// <summary>
        /// Applies the BACnet server-channel predicate to the shared export/import path instead of
        /// defining a command.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition
            m_Context_ExportIntoControllerChannelMenuItem = MenuPart.ModifyShow(BaseMenuPaths.CM_ExportImport, BacnetMenuPredicates.AllBacnetServerChannel);

        /// <summary>
        /// Import is offered on any BACnet channel, while export below needs a server channel.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition
            m_Context_ImportEDEMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_ExportImport, new[] { "Import EDE file" }), BacnetCommands.ImportEDECommand, GT._("Import EDE file"), BacnetMenuPredicates.AllBacnetChannel);

        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition
            m_Context_ExportEDEMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_ExportImport, new[] { "Export EDE file" }), BacnetCommands.ExportEDECommand, GT._("Export EDE file"), BacnetMenuPredicates.AllBacnetServerChannel);


        /// <summary>
        /// Placed under the specific-actions path and shown only for BACnet server devices.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition
            m_Context_ResetVariableIdentifiersMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "Reset Variable Identifiers" }), BacnetCommands.ResetVariableIdentifiers, GT._("Reset Variable Identifiers"), BacnetMenuPredicates.AllBacnetServerDevice);
    }
}
