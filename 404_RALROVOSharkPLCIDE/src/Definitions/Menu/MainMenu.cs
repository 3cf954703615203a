/*
 * Registers two context-menu entries for OneWire sensors under the CM_Specific path. Detect is
 * offered only when every selected item is a PlatformIO OneWire channel, and Assign only when
 * every selected item is a device on such a channel.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    static class MainMenu
    {
        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_DetectOneWireMenuItem = MenuPart.Define
        (
            MenuPath.Create(BaseMenuPaths.CM_Specific, "Detect One Wire Sensors"),
            PlatformIOCommands.DetectOneWireSensors,
            GT._("Detect One Wire Sensors"),
            PlatformIOMenuPredicates.AlllPlatformIOOneWireChannel
        );

        [Menu(MenuType = MenuType.Context)]
        static readonly MenuPartDefinition m_Context_AssignOneWireMenuItem = MenuPart.Define
        (
            MenuPath.Create(BaseMenuPaths.CM_Specific, "Assign One Wire Sensors"),
            PlatformIOCommands.AssignOneWireSensors,
            GT._("Assign One Wire Sensors"),
            PlatformIOMenuPredicates.AllPlatformIOOneWireDevice
        );
    }
}
