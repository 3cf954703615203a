/*
 * Declares two static RoutedCommand objects, for one-wire sensor detection and assignment, and
 * exports each through MEF's [Export] so composed parts can import them; each gets a name string
 * and PlatformIOCommands as its owner type.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	/// <summary>
	/// Summary description for PlatformIO specific commands.
	/// </summary>
	internal static class PlatformIOCommands
	{
        [Export]
        public static readonly RoutedCommand DetectOneWireSensors = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.PlatformIo.DetectOneWireSensors", typeof(PlatformIOCommands));

        [Export]
        public static readonly RoutedCommand AssignOneWireSensors = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.PlatformIo.AssignOneWireSensors", typeof(PlatformIOCommands));
    }
}
