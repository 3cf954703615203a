/*
 * Runs the web template export for a terminal during deploy, but only when no earlier error was
 * recorded and the "web" platform is enabled.
 */
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Services;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Execution;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static partial class HmiWebTemplateExportTask
	{
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTerminalTask", "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalCheckTask")]
		static void DeployTerminalTaskImpl(TerminalDeployAndUploadTaskParameters param)
		{
			if (param.ContainsError)
				return;
			
			// The export's success result is ignored here, whereas the controller path uses it.
			if (param.DeployPlatforms.TryGetValue("web", false))
				ExportTemplate(param.Device, param);
		}
	}
}
