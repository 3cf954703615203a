/*
 * Declares the routed commands raised when a user interacts with HMI content: a click and a popup
 * request. Unlike the other command classes, these fields carry no MEF Export attribute.
 */
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class HmiInteractionCommands
    {
        public static readonly RoutedCommand Click = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Commands.Click", typeof(HmiInteractionCommands));

        public static readonly RoutedCommand PopupRequest = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Commands.TogglePopup", typeof(HmiInteractionCommands));
    }
}
