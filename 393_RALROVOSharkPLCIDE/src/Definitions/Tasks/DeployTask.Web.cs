/*
 * Runs the registered "web" platform exporter for a controller after compilation. Only when an
 * exporter actually ran does it prepare the web working directory and write credentials.cfg there
 * from the controller's user rights. Failures in that second step become warnings rather than
 * errors. ExportTemplate is shared with the terminal deploy task.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Services;
using RALROVO.Core.Execution;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static partial class HmiWebTemplateExportTask
	{
		public const string HmiWebTemplateExportCategory = "HMI Web Template Export";
		public const string HwResource_WebFilesCount = "webFilesCount";
		public const string HwResource_WebFilesSize = "webFilesSize";

		/// <summary>
		/// Writes one line, "name:password", for the default user, or for the first user when none
		/// is marked default. For example, admin with 1234 gives "admin:1234", and no users gives
		/// ":". An existing file is kept unless legacyDefinition is true.
		/// </summary>
		static void CreateCredentialsFile(Item plc, string webWorkDirectory, bool legacyDefinition)
		{
			var file = new FileInfo(Path.Combine(webWorkDirectory, "credentials.cfg"));

			if (!legacyDefinition && file.Exists)
				return;

			using (var writer = new StreamWriter(file.FullName))
			{
				var users = UserRightsProperties.UserRightProperty.Get(plc);

				// Prefers the user flagged as default; an empty list leaves userPar null and both
				// fields empty.
				var userPar = users.FirstOrDefault(u => u.IsDefault) ?? users.FirstOrDefault();

				string parName = string.Empty;
				string parPass = string.Empty;

				if (userPar != null)
				{
					parName = UserRightsParameters.NameProperty.Get(userPar);
					parPass = UserRightsParameters.PasswordProperty.Get(userPar);
				}

				writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", parName, parPass));
			}
		}

		[Task(
			"RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi", // všechny tasky v této kategorii se poběží před ...
			"RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateCommUidMap"  // ... tímto deploy taskem
		)]
		static void PostCompileExportHmiTemplatesForPlc(DeployTaskParameters param)
		{
			if (param.ContainsError)
				return;

			// The short-circuit means no export is attempted when web is disabled, and credentials
			// are written only when an exporter ran.
			if (param.DeployPlatforms.TryGetValue("web", false) && ExportTemplate(param.Controller, param))
			{
				try
				{
					bool created, legacy = false;
					// legacy stays false, so an existing credentials.cfg in the working directory
					// is left unchanged.
					string webWD = DeployTaskWeb.PrepareWebWorkingDirectory(param.Controller, false, byte.MaxValue, out created);

					// Generate credentials.cfg
					if (!string.IsNullOrEmpty(webWD) && Directory.Exists(webWD))
						CreateCredentialsFile(param.Controller, webWD, legacy);
				}
				catch (Exception exc)
				{
					// just warning
					DeployTask.EmitWarning(param.Controller, null, SH.Format(GT._("Web statistics problem: {0}"), exc.ToString()));
				}
			}
		}

		/// <summary>
		/// Looks up the "web" registration from either supported parameter type; any other type
		/// finds none. Returns true after the exporter's Export runs, and false when there is no
		/// registration or no exporter.
		/// </summary>
		static bool ExportTemplate(Item device, TaskBundleParameters parentParameters)
		{
			DeployPlatformsModel.DeployPlatformRegistration webRegistration = null;
			if (parentParameters is DeployTaskParameters)
			{
				webRegistration = (parentParameters as DeployTaskParameters).DeployPlatforms.TryGetRegistration("web", true);
			}
			else if (parentParameters is TerminalDeployAndUploadTaskParameters)
			{
				webRegistration = (parentParameters as TerminalDeployAndUploadTaskParameters).DeployPlatforms.TryGetRegistration("web", true);
			}

			if (webRegistration != null && webRegistration.Exporter != null)
			{
				webRegistration.Exporter.Export(webRegistration, device, parentParameters);
				return true;
			}

			return false;
		}
	}
}
