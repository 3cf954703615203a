/*
 * Declares the add-device and remove-device routed commands and exports both through MEF so other
 * parts can import them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class DeviceSelectorCommands
    {
        /// <summary>
        /// The constructor takes the command's name string and this class as its owner type.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddDevice =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Solution.DeviceSelectorCommands.AddDevice", typeof(DeviceSelectorCommands));

        [Export]
        public static readonly RoutedCommand RemoveDevice =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Solution.DeviceSelectorCommands.RemoveDevice", typeof(DeviceSelectorCommands));
    }
}
