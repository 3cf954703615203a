/*
 * Declares the WPF routed commands for acting on items inside a solution. They cover adding code
 * units, folders, hardware items, configurations and data points, opening and closing editors,
 * library and version operations, GSM alarm channels, saved-variable collections and export. Every
 * field is a static readonly RoutedCommand exported to MEF without a contract name, so the
 * contract is the RoutedCommand type itself. No handlers are attached here; execution depends on
 * command bindings met along the routed path.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SolutionItemCommands
	{
		/// <summary>
		/// Each command's name string equals its field name, and its owner type is this class. WPF
		/// matches routed commands by instance, so this static instance is the identity that every
		/// binding, input gesture and XAML reference must share.
		/// </summary>
		[Export] public static readonly RoutedCommand AddExec = new RoutedCommand("AddExec", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddLibrary = new RoutedCommand("AddLibrary", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddDirectory = new RoutedCommand("AddDirectory", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddProgram = new RoutedCommand("AddProgram", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddExisting = new RoutedCommand("AddExisting", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddFunctionBlock = new RoutedCommand("AddFunctionBlock", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddFunction = new RoutedCommand("AddFunction", typeof(SolutionItemCommands));
		/// <summary>
		/// AddDataSource, AddController and AddTerminal also exist on SolutionCommands. Those are
		/// separate instances, so a binding for one of them does not handle the other, even though
		/// their name strings are equal.
		/// </summary>
		[Export] public static readonly RoutedCommand AddDataSource = new RoutedCommand("AddDataSource", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddController = new RoutedCommand("AddController", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddChannel = new RoutedCommand("AddChannel", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddDevice = new RoutedCommand("AddDevice", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddDevices = new RoutedCommand("AddDevices", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddTerminal = new RoutedCommand("AddTerminal", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddTerminalChannel = new RoutedCommand("AddTerminalChannel", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddTerminalAssignedDevice = new RoutedCommand("AddTerminalAssignedDevice", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddConfiguration = new RoutedCommand("AddConfiguration", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddDerivedConfiguration = new RoutedCommand("AddDerivedConfiguration", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand SetActiveConfiguration = new RoutedCommand("SetActiveConfiguration", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddDataPoint = new RoutedCommand("AddDataPoint", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddGroup = new RoutedCommand("AddGroup", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand OpenEditor = new RoutedCommand("OpenEditor", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand CloseEditor = new RoutedCommand("CloseEditor", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand MakeCustom = new RoutedCommand("MakeCustom", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand UpdateFromLibrary = new RoutedCommand("UpdateFromLibrary", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand MakeLibrary = new RoutedCommand("MakeLibrary", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand CreateVersion = new RoutedCommand("CreateVersion", typeof(SolutionItemCommands));
		/// <summary>
		/// These command fields and their name strings both keep the Command suffix, so a lookup by
		/// name must include it.
		/// </summary>
		[Export] public static readonly RoutedCommand AddAlarmGsmChannelCommand = new RoutedCommand("AddAlarmGsmChannelCommand", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand DelAlarmGsmChannelCommand = new RoutedCommand("DelAlarmGsmChannelCommand", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand ApplyProfileAlarmGsmCommand = new RoutedCommand("ApplyProfileAlarmGsmCommand", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddSavedVariablesCollectionCommand = new RoutedCommand("AddSavedVariablesCollectionCommand", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand ShowSavedVariablesCommand = new RoutedCommand("ShowSavedVariablesCommand", typeof(SolutionItemCommands));
		[Export] public static readonly RoutedCommand AddLibraryDevice = new RoutedCommand("AddLibraryDevice", typeof(SolutionItemCommands));
		/// <summary>
		/// Because the exports use the default contract, one ImportMany of RoutedCommand gathers
		/// these commands together with the SolutionCommands fields; telling them apart then needs
		/// the instance itself or its Name.
		/// </summary>
		[Export] public static readonly RoutedCommand ExportItem = new RoutedCommand("ExportItem", typeof(SolutionItemCommands));
	}
}
