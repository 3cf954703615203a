/*
 * Declares the routed commands for controller operations and exports each one through MEF, so
 * other parts can import a command and bind handlers and menu items to it. Every command is a
 * static RoutedCommand built from a dotted name string and the owner type ControllerCommands. The
 * fields hold no state beyond these instances. Five of them, the three start variants,
 * commissioning mode and stop, get a state-change category in ControllerCommandsMetadata.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	internal static class ControllerCommands
	{
		/// <summary>
		/// Because the field is exported with a plain [Export], it is published under the
		/// RoutedCommand type, and an importer tells the commands apart by instance or by the name
		/// string.
		/// </summary>
		[Export]
		public static readonly RoutedCommand AttachController = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.AttachController", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand SetParameters = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.SetParameters", typeof(ControllerCommands));


		// The configuration export (the controller configuration item's command: the upload's file without
		// sending it); named as its siblings
		[Export]
		public static readonly RoutedCommand ExportParameters = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.ExportParameters", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand GetParameters = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.GetParameters", typeof(ControllerCommands));


		[Export]
		public static readonly RoutedCommand UploadRt = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.UploadRt", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand CreateBootProject = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.CreateBootProject", typeof(ControllerCommands));

		/// <summary>
		/// The three start variants share the "StartPlcApplication." prefix and differ only in the
		/// last segment of the name.
		/// </summary>
		[Export]
		public static readonly RoutedCommand StartPlcApplicationFullRun = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.StartPlcApplication.FullRun", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand StartPlcApplicationEvaluationOnly = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.StartPlcApplication.EvaluationOnly", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand StartPlcApplicationCommunicationOnly = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.StartPlcApplication.CommunicationOnly", typeof(ControllerCommands));

		/// <summary>
		/// The routed name here is spelled "StartPlcCommissioningMode" while the field is named
		/// StartPlcCommissiongMode, so anything that matches commands by name must use the string.
		/// </summary>
		[Export]
		public static readonly RoutedCommand StartPlcCommissiongMode = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.StartPlcCommissioningMode", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand StopPlcApplication = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.StopPlcApplication", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand RebootPlc = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.RebootPlc", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand TimeSetup = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.TimeSetup", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand ResetToFactoryDefaults = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.ResetToFactoryDefaults", typeof(ControllerCommands));


        [Export]
        public static readonly RoutedCommand DownloadSystemLog = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.DownloadSystemLog", typeof(ControllerCommands));
        /// <summary>
        /// This is a separate command from DownloadSystemLog, with its own name, so each can have
        /// its own handler.
        /// </summary>
        [Export]
        public static readonly RoutedCommand DownloadSystemLog_TechSupport = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.DownloadSystemLog_TechSupport", typeof(ControllerCommands));

        [Export]
		public static readonly RoutedCommand DaylightApplyTimezone = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.DaylightApplyTimezone", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand ShowCompiledRtVersions = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.ShowCompiledRtVersions", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand DownloadAlarmLog = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.DownloadAlarmLog", typeof(ControllerCommands));

		[Export]
		public static readonly RoutedCommand ManageCertificates= new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Controller.ManageCertificates", typeof(ControllerCommands));
	}
}
