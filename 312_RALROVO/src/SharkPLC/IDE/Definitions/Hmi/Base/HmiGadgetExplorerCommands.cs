using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Commands of the gadget explorer's items: AddGadget pastes a copy of the item's gadget into the active
    /// template editors (each editor kind's gadget view binds it).
    /// </summary>
    public static class HmiGadgetExplorerCommands
    {
        [Export]
        public static readonly RoutedCommand AddGadget = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGadgetExplorerCommands.AddGadget", typeof(HmiGadgetExplorerCommands));
    }
}
