/*
 * Declares the routed command that CommandImplDaikinITc handles to add units under a group,
 * exported for composition.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class DaikinITcCommands
    {
        [Export]
        public static readonly RoutedCommand AddDaikinUnit = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.DaikinITc.AddDaikinUnit", typeof(DaikinITcCommands));
    }
}
