/*
 * Two routed commands start and stop HMI commissioning communication, and MEF exports them so that
 * parts importing RoutedCommand can bind handlers.
 */
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class HmiCommissioningCommands
    {

        #region Routed commands
        /// <summary>
        /// The owner type passed to the constructor is this class, and the name string is
        /// namespace-qualified.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand StartCommunication =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiCommissioningCommands.StartCommunication", typeof(HmiCommissioningCommands));

        [System.ComponentModel.Composition.Export]
        public static readonly RoutedCommand StopCommunication =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiCommissioningCommands.StopCommunication", typeof(HmiCommissioningCommands));
        #endregion

    }
}
