// The CTP ribbon (Microsoft.Windows.Controls.Ribbon) is the framework's System.Windows.Controls.Ribbon,
// whose buttons take plain commands: its RibbonCommand is a RoutedUICommand
using RibbonCommand = System.Windows.Input.RoutedUICommand;

namespace RALROVO.AlarmServer.Editor
{
	/// <summary>
	/// Command wrapper. Encapsulates all RoutedCommands for easy access
	/// </summary>
	/// <remarks>Commands and references to resources are static. 
	/// Resources are looked up in the application resources</remarks>
	public static class ApplicationCommands
	{
		/// <summary>
		/// Each property looks up its command by key in the current application's resources on
		/// every access and casts it to RoutedUICommand, so nothing is cached here.
		/// Application.Current must exist before any of these properties are read. A key that is
		/// missing from the resources yields null, and a resource of another type makes the cast
		/// throw.
		/// </summary>
		public static RibbonCommand Menu { get { return (RibbonCommand)System.Windows.Application.Current.Resources["MenuCommand"]; } }
		public static RibbonCommand About { get { return (RibbonCommand)System.Windows.Application.Current.Resources["AboutCommand"]; } }
		public static RibbonCommand Exit { get { return (RibbonCommand)System.Windows.Application.Current.Resources["ExitCommand"]; } }

		/// <summary>
		/// The ribbon group keys follow the same pattern as the other keys: the property name
		/// followed by "Command". Renaming a resource key in XAML therefore means changing the
		/// string here too.
		/// </summary>
		public static RibbonCommand RibbonGroup_Help { get { return (RibbonCommand)System.Windows.Application.Current.Resources["RibbonGroup_HelpCommand"]; } }
		public static RibbonCommand RibbonGroup_AlarmServerData { get { return (RibbonCommand)System.Windows.Application.Current.Resources["RibbonGroup_AlarmServerDataCommand"]; } }
		public static RibbonCommand RibbonGroup_StateRefresh { get { return (RibbonCommand)System.Windows.Application.Current.Resources["RibbonGroup_StateRefreshCommand"]; } }
		public static RibbonCommand RibbonGroup_Tools { get { return (RibbonCommand)System.Windows.Application.Current.Resources["RibbonGroup_ToolsCommand"]; } }


		/// <summary>
		/// The file commands are matched in MainWindow by CanExecute and Executed handler pairs
		/// named after the same keys. Those handlers forward the work to the editor control's
		/// command logic.
		/// </summary>
		public static RibbonCommand NewConfiguration { get { return (RibbonCommand)System.Windows.Application.Current.Resources["NewConfigurationCommand"]; } }
		public static RibbonCommand Open { get { return (RibbonCommand)System.Windows.Application.Current.Resources["OpenCommand"]; } }
		public static RibbonCommand Save { get { return (RibbonCommand)System.Windows.Application.Current.Resources["SaveCommand"]; } }
		public static RibbonCommand SaveAs { get { return (RibbonCommand)System.Windows.Application.Current.Resources["SaveAsCommand"]; } }

		/// <summary>
		/// Download and Upload are routed through MainWindow to the shared command objects in the
		/// same way as the file commands.
		/// </summary>
		public static RibbonCommand Download { get { return (RibbonCommand)System.Windows.Application.Current.Resources["DownloadCommand"]; } }
		public static RibbonCommand Upload { get { return (RibbonCommand)System.Windows.Application.Current.Resources["UploadCommand"]; } }

		/// <summary>
		/// StartRefresh and StopRefresh are also forwarded to the shared command objects. Those
		/// objects decide which of the two is enabled.
		/// </summary>
		public static RibbonCommand StartRefresh { get { return (RibbonCommand)System.Windows.Application.Current.Resources["StartRefreshCommand"]; } }
		public static RibbonCommand StopRefresh { get { return (RibbonCommand)System.Windows.Application.Current.Resources["StopRefreshCommand"]; } }

		/// <summary>
		/// MainWindow's handlers always report these two as enabled, without looking at the editor
		/// state.
		/// </summary>
		public static RibbonCommand ConnectionProfilesEditor { get { return (RibbonCommand)System.Windows.Application.Current.Resources["ConnectionProfilesEditorCommand"]; } }
		public static RibbonCommand MessageLog { get { return (RibbonCommand)System.Windows.Application.Current.Resources["MessageLogCommand"]; } }
	}

}
