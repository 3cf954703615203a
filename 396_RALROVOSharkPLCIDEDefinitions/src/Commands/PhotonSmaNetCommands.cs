/*
 * Declares two routed commands, exported through MEF composition, that the context menu and the
 * SmaNet command implementations bind to by object reference.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class PhotonSmaNetCommands
    {
        [Export]
        public static readonly RoutedCommand CreateSmaNetDevice =
          new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.SmaNet.PhotonCreateSmaNetDevice", typeof(PhotonSmaNetCommands));

        [Export]
        public static readonly RoutedCommand SearchForDevices =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.SmaNet.PhotonSearchForDevices", typeof(PhotonSmaNetCommands));
    }
}
