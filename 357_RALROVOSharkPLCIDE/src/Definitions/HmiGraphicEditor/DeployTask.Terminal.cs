/*
 * Hooks HMI template export into two task pipelines: one for controller deploy parameters and one
 * for deploying to a terminal device. Each handler returns early if its parameters already report
 * an error. Otherwise it passes its device to ExportDevice, which looks up the "display" deploy
 * platform registration and calls that registration's exporter.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class HmiGraphicTemplateExportTask
	{
		public const string HmiGraphicTemplateExportCategory = "HMI Graphic Template Export";
		
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi", 15, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateCommUidMap")]
		private static void PostCompileExportHmiTemplatesForPlc(DeployTaskParameters param)
		{
			if (param.ContainsError)
				return;
			
			ExportDevice(param.Controller, param);
		}
		
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTerminalTask", 28, "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalCheckTask")]
		private static void DeployTerminalTaskImpl(TerminalDeployAndUploadTaskParameters param)
		{
			if (param.ContainsError)
				return;
			
			ExportDevice(param.Device, param);
		}

		private static void ExportDevice(Item device, ApplicationModel.Infrastructure.TaskBundleParameters parentParameters)
		{
			DeployPlatformRegistration registration = null;
			// Only the two parameter types handled here carry DeployPlatforms, so any other
			// TaskBundleParameters leaves registration null and nothing is exported.
			if (parentParameters is DeployTaskParameters)
				registration = (parentParameters as DeployTaskParameters).DeployPlatforms.TryGetRegistration("display", true);
			else if (parentParameters is TerminalDeployAndUploadTaskParameters)
				registration = (parentParameters as TerminalDeployAndUploadTaskParameters).DeployPlatforms
					.TryGetRegistration("display", true);
			
			// A missing registration or exporter is skipped without reporting an error.
			if (registration != null && registration.Exporter != null)
				registration.Exporter.Export(registration, device, parentParameters);
		}
	}
}
