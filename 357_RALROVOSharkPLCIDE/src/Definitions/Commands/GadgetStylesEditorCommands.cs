/*
 * Declares two routed commands for the gadget styles editor: adding a graphic gadget style and
 * updating the selection. Each is owned by this class and exported through MEF under the default
 * RoutedCommand contract, because no contract name is given.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class GadgetStylesEditorCommands
    {
        [Export]
        public static readonly RoutedCommand AddHmiGraphicGadgetStyle =
            new RoutedCommand("RALROVO.SharkPLC.IDE.GadgetStylesEditorCommands.AddHmiGraphicGadgetStyle", typeof(GadgetStylesEditorCommands));

        [Export]
        public static readonly RoutedCommand UpdateSelection =
           new RoutedCommand("RALROVO.SharkPLC.IDE.GadgetStylesEditorCommands.UpdateSelection", typeof(GadgetStylesEditorCommands));
    }
}
