/*
 * Runs at upload time for a terminal. It stops with an error if earlier steps failed. When the
 * device has a web definition directory and the "web" deploy platform is enabled, it prepares that
 * directory's files for upload to the remote path given by the hardware capabilities. After that,
 * it queues the remote web directory for deletion only if preparation raised no error.
 */
using System.Linq.Expressions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Services;
using RALROVO.ApplicationModel.Infrastructure.Type;
using RALROVO.Core.Execution;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static partial class HmiWebTemplateExportTask
	{
		[Task("RALROVO.SharkPLC.IDE.Definitions.UploadTerminalImage", "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle")]
		static void UploadTerminalImageImpl(TerminalDeployAndUploadTaskParameters param)
		{
			if (param.ContainsError)
			{
				DeployTask.EmitError(param.Device, null, GT._("Upload of terminal interrupted due to errors."));
				return;
			}

			var webDirectory = ControllerPropertiesWebEditor.DefinitionDirectory.Get(param.Device);
			var pluginTaskEnabled = param.DeployPlatforms.TryGetValue("web", false);
			if (webDirectory != null && pluginTaskEnabled)
			{
				var hwCapabilities = TerminalProperties.HwCapabilities.Get(param.Device);

				// Missing capabilities or a missing key give an empty remote directory name.
				string remoteWebDirectoryName = hwCapabilities != null ? hwCapabilities.TryGetValue<string>("capabilities.hmi.web.uploadpath", "") : string.Empty;
				DeployTaskUploadGraphicsHmi.PrepareFilesForUpload_Directory(param, 
					ControllerPropertiesWebEditor.DefinitionDirectory, 
					ControllerPropertiesWebEditor.DeviceTemplate, 
					remoteWebDirectoryName, 
					"web");

				// Checked again because preparing the files can itself record errors.
				if(!param.ContainsError)
					param.DeleteRemoteDirectories.Add(KnownDirectoryId.Web);
			}
		}
	}
}
