using System;

using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using RALROVO.JalmeDor.SCADA.Prototype.MDIForms;

namespace RALROVO.JalmeDor.SCADA.Prototype
{
	/// <summary>
	/// The program's start: the project form on the project file named on the command line (by its
	/// full path: 020's loader makes the file's folder the working directory), or on a new project
	/// without one. The forms take their message captions from APPLICATION_NAME.
	/// </summary>
	public class MainForm
	{
		public const string APPLICATION_NAME = "JalmeDor HMI Editor";

		[STAThread]
		public static void Main(string[] args)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.Run(args.Length > 0 ? new ProjectForm(System.IO.Path.GetFullPath(args[0])) : new ProjectForm(TouchEditProject.GetDefaultInstance()));
		}
	}
}
