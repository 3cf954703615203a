/*
 * Creates three WPF routed commands whose fixed names refer to channels, devices and data points,
 * each registered with this class as its owner type.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SolutionItemCommandsHwServerModel
	{
		/// <summary>
		/// The MEF Export attribute publishes each command field for composition under its field
		/// type, RoutedCommand.
		/// </summary>
		[Export]
		public static readonly RoutedCommand AddChannel = new RoutedCommand( "RALROVO.SharkPLC.IDE.Infrastructure.HwServerModel.AddChannel",
				typeof( SolutionItemCommandsHwServerModel ) );

		[Export]
		public static readonly RoutedCommand AddDevice = new RoutedCommand( "RALROVO.SharkPLC.IDE.Infrastructure.HwServerModel.AddDevice",
				typeof( SolutionItemCommandsHwServerModel ) );

		[Export]
		public static readonly RoutedCommand AddDataPoint = new RoutedCommand( "RALROVO.SharkPLC.IDE.Infrastructure.HwServerModel.AddDataPoint",
				typeof( SolutionItemCommandsHwServerModel ) );
	}
}
