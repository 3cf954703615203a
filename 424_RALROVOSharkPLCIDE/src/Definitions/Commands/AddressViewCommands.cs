/*
 * Declares the address view's routed commands. Each one is fetched once from CommandProvider when
 * the class is first initialised, using a name string equal to its field name. Every field carries
 * an Export attribute with no contract name, so MEF exports each one under the RoutedCommand type
 * contract. An importer of many RoutedCommand instances therefore receives all nineteen of them,
 * not just the ones from this view.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    static class AddressViewCommands
    {
        /// <summary>
        /// The six reset commands cover a single counter up to all counters, and they are told
        /// apart only by their name strings. When renaming a field, keep its string equal to it.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ResetOkCounter = CommandProvider.GetCommand("ResetOkCounter");
        [Export]
        public static readonly RoutedCommand ResetErrorCounter = CommandProvider.GetCommand("ResetErrorCounter");
        [Export]
        public static readonly RoutedCommand ResetCounters = CommandProvider.GetCommand("ResetCounters");
        [Export]
        public static readonly RoutedCommand ResetOkCounters = CommandProvider.GetCommand("ResetOkCounters");
        [Export]
        public static readonly RoutedCommand ResetErrorCounters = CommandProvider.GetCommand("ResetErrorCounters");
        [Export]
        public static readonly RoutedCommand ResetAllCounters = CommandProvider.GetCommand("ResetAllCounters");

        [Export]
        public static readonly RoutedCommand OpenPortMonitor = CommandProvider.GetCommand("OpenPortMonitor");

        /// <summary>
        /// Start and stop are separate command instances, so each has its own CanExecute and
        /// Executed handling wherever it is bound.
        /// </summary>
        [Export]
        public static readonly RoutedCommand StartCommunication = CommandProvider.GetCommand("StartCommunication");
        [Export]
        public static readonly RoutedCommand StopCommunication = CommandProvider.GetCommand("StopCommunication");

        [Export]
        public static readonly RoutedCommand WriteValue = CommandProvider.GetCommand("WriteValue");


        [Export]
        public static readonly RoutedCommand ReplicateValue = CommandProvider.GetCommand("ReplicateValue");
        [Export]
        public static readonly RoutedCommand CommunicateBlock = CommandProvider.GetCommand("CommunicateBlock");

        [Export]
        public static readonly RoutedCommand StartReplication = CommandProvider.GetCommand("StartReplication");
        [Export]
        public static readonly RoutedCommand CancelAction = CommandProvider.GetCommand("CancelAction");


        /// <summary>
        /// Select, SelectRange, DeselectRange and Refresh are exported under the same RoutedCommand
        /// contract as the rest, so the field they are imported from matters, not their type.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Select = CommandProvider.GetCommand("Select");
        [Export]
        public static readonly RoutedCommand SelectRange = CommandProvider.GetCommand("SelectRange");
        [Export]
        public static readonly RoutedCommand DeselectRange = CommandProvider.GetCommand("DeselectRange");
        [Export]
        public static readonly RoutedCommand Refresh = CommandProvider.GetCommand("Refresh");

        [Export]
        public static readonly RoutedCommand ToggleEditorLayout = CommandProvider.GetCommand("ToggleEditorLayout");
    }
}
