/*
 * Declares the simple-mode solution commands as WPF routed commands and exports each one through
 * MEF under the RoutedCommand contract, so other parts can import and bind them. A RoutedCommand
 * carries no logic: its name string and its owner type, SolutionItemCommands, identify it, and
 * execution comes from whatever command binding handles it along the element tree.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// All fields are readonly statics created once, when the class is first used, so every
    /// importer gets the same instance and any binding keyed on that instance keeps matching.
    /// </summary>
    public static class SolutionItemCommandsSimpleMode
    {
        // SimpleMode
        [Export]
        public readonly static RoutedCommand AddCodeUnit
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddCodeUnit.SimpleMode", typeof(SolutionItemCommands));

        /// <summary>
        /// Like every command here, its owner type is SolutionItemCommands and not this class, so
        /// only the name string tells these commands apart from others with the same owner.
        /// </summary>
        [Export]
        public readonly static RoutedCommand AddExec
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddExec.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddLibrary
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddLibrary.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddDirectory
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddDirectory.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddProgram
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddProgram.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddExisting
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddExisting.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddFunctionBlock
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddFunctionBlock.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddFunction
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddFunction.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddController
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddController.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddChannel
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddChannel.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddDevice
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddDevice.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddLibraryDevice
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddLibraryDevice.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddConfiguration
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddConfiguration.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddDerivedConfiguration
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddDerivedConfiguration.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand SetActiveConfiguration
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.SetActiveconfiguration.SimpleMode", typeof(SolutionItemCommands));

        /// <summary>
        /// AddDataPoint and AddGroup, like the other Add commands, only announce intent; their
        /// handlers decide which item type gets created.
        /// </summary>
        [Export]
        public readonly static RoutedCommand AddDataPoint
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddDataPoint.SimpleMode", typeof(SolutionItemCommands));

        [Export]
        public readonly static RoutedCommand AddGroup
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddGroup.SimpleMode", typeof(SolutionItemCommands));

        /// <summary>
        /// Used by the HwEditor ribbon item "Add couple", which adds a new coupling item; unlike
        /// most commands here, its name has no .SimpleMode suffix.
        /// </summary>
        [Export]
        public readonly static RoutedCommand AddDataPointCouple
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.AddDataPointCouple ", typeof(SolutionItemCommands));

        /// <summary>
        /// Also named without the .SimpleMode suffix, as is SwitchToFullMode below.
        /// </summary>
        [Export]
        public readonly static RoutedCommand SetAutogen
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.SetAutogen", typeof(SolutionItemCommands));

        /// <summary>
        /// A command becomes usable only when some view adds a CommandBinding for it; without one,
        /// WPF reports that it cannot execute, and menu items bound to it are disabled.
        /// </summary>
        [Export]
        public readonly static RoutedCommand SwitchToFullMode
            = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.SwitchToFullMode", typeof(SolutionItemCommands));

    }
}
