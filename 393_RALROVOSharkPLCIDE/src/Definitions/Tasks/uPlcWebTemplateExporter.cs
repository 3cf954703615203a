/*
 * Declares the task graph that exports a uPLC web template. Each task is registered by attribute
 * under a string id, tied to other task ids, and takes the shared bundle parameters; most tasks
 * hand straight off to PlcWebTemplateExporter. Tasks exchange data through keyed work items in the
 * parameters' workspace, such as HmiSettings, the web config and per-page models, and each item
 * comes with its own lock. The work done here is turning off two HMI handlers, removing a font
 * directory, writing each page model as an XML .cgi file, and writing schema and variable
 * responses for one default user as JSON files. Write failures become validation results.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Core.Service;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel.WebPanel;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel.WebPanel.UPLC;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Holds no state of its own. Everything a task needs comes from the bundle parameters, and the
	/// Bundle field names CreateuPlcWebTemplateStartTask as the bundle's entry task.
	/// </summary>
	public static class uPlcWebTemplateExporter
	{
		#region API

		// ReSharper disable InconsistentNaming

		public const string CreateuPlcWebTemplateStartTask              = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.CreateuPlcWebTemplateStart";
		public const string InitExportDirectoryTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.InitExportDirectory";
		public const string RegisterPlcWebFeaturesTask                  = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.RegisterPlcWebFeatures";
		public const string RegisterPlcWebPagesTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.RegisterPlcWebPages";
		public const string ValidateDataModelTask                       = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ValidateDataModel";
		public const string RegisterPageVariablesTask                   = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.RegisterPageVariables";
		public const string RegisterPageResourcesTask                   = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.RegisterPageResources";
		public const string ValidateExportModelTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ValidateExportModel";
		public const string ClosePageVariablesStorageTask               = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ClosePageVariablesStorage";
		public const string CreateWebConfigTask                         = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.CreateWebConfig";
		public const string WriteAlarmPointsToWebConfigTask             = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.WriteAlarmPointsToWebConfig";
		public const string WriteVariablesToWebConfigTask               = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.WriteVariablesToWebConfig";
		public const string CreatePageExportModelsTask                  = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.CreatePageExportModels";
		/// <summary>
		/// The string ends in WriteWebConfigUsers, not in the constant's name. Anything that looks
		/// tasks up by string must use this text.
		/// </summary>
		public const string WriteUsersToWebConfigTask                   = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.WriteWebConfigUsers";
		public const string ExportWebConfigTask                         = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ExportWebConfig";
		public const string UpdateResourcePathsTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.UpdateResourcePaths";
		public const string ExportRequestResponsesTask                  = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ExportRequestResponses";
		public const string ExportHmiSettingsTask                       = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ExportHmiSettings";
		public const string ExportTemplatePagesTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ExportTemplatePages";
		/// <summary>
		/// The string ends in CreateZippedExport, which differs from the constant's name.
		/// </summary>
		public const string ZipWorkingDirectoryTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.CreateZippedExport";
		public const string ValidateExportFilesTask                     = "RALROVO.SharkPLC.IDE.Definitions.Tasks.uPlcWebTemplateExporter.ValidateExportFiles";

		// ReSharper restore InconsistentNaming

		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> Bundle =
			new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(CreateuPlcWebTemplateStartTask);

		#endregion API

		#region Tasks

		/// <summary>
		/// Runs the shared start step first, then switches off the Schemas and Variables handlers
		/// in HmiSettings. ExportRequestResponsesImpl in this class writes schemas.cgi and
		/// variables.cgi as files.
		/// </summary>
		[Task(CreateuPlcWebTemplateStartTask, 60)]
		static void CreatePlcWebTemplateStartImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			PlcWebTemplateExporter.CreatePlcWebTemplateStartImpl(parameters);
			// Creates HmiSettings if no task has stored it yet. Other tasks reach the same
			// instance by key, so the flags are changed only under the lock returned with it.
			var hmiSettings = parameters.Workspace.GetCreateWorkItem(WebTemplateExportWorkspaceKeys.HmiSettingsKey, () => new HmiSettings(), out var hmiSettingsLock);
			lock (hmiSettingsLock)
			{
				hmiSettings.Handlers.Schemas    = false;
				hmiSettings.Handlers.Variables = false;
			}
		}

		/// <summary>
		/// Ties to the start task, so the shared export directory setup runs after the start step.
		/// </summary>
		[Task(InitExportDirectoryTask, CreateuPlcWebTemplateStartTask, 75)]
		static void InitExportDirectoryImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			PlcWebTemplateExporter.InitExportDirectoryImpl(parameters);

			// With no working directory there is no parent to clean, so the font removal is
			// skipped.
			var workDir = parameters.WorkingDirectory;
			if (workDir != null)
			{
				// Deletes the font folder next to the working directory, not inside it.
				workDir.Parent.GetDirInfo("font").DeleteDirectory();
			}
		}

		[Task(RegisterPlcWebFeaturesTask, CreateuPlcWebTemplateStartTask, 88)]
		static void RegisterPlcWebFeaturesImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.RegisterPlcWebFeaturesImpl(parameters);

		[Task(RegisterPlcWebPagesTask, CreateuPlcWebTemplateStartTask, 94)]
		static void RegisterPlcWebPagesImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.RegisterPlcWebPagesImpl(parameters);

		[Task(ValidateDataModelTask, RegisterPlcWebPagesTask, 100)]
		static void ValidateDataModelImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.ValidateDataModelImpl(parameters);

        [Task(RegisterPageVariablesTask, RegisterPlcWebPagesTask, 106)]
        static void ProcessPageVariablesImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.RegisterPageVariablesImpl(parameters);

        /// <summary>
        /// Needs both the registered pages and an initialised export directory, because resources
        /// are tied to pages and placed on disk.
        /// </summary>
        [Task(RegisterPageResourcesTask, RegisterPlcWebPagesTask, InitExportDirectoryTask, 112)]
		static void RegisterPageResourcesImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.RegisterPageResourcesImpl(parameters);

		[Task(ClosePageVariablesStorageTask, RegisterPageVariablesTask, 118)]
		static void ClosePageVariablesStorageImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.ClosePageVariablesStorageImpl(parameters);

		[Task(CreateWebConfigTask, RegisterPlcWebPagesTask, RegisterPlcWebFeaturesTask, 124)]
		static void CreateWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.CreateWebConfigImpl(parameters);

		[Task(WriteAlarmPointsToWebConfigTask, CreateWebConfigTask, 130)]
		static void WriteAlarmPointsToWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.WriteAlarmPointsToWebConfigImpl(parameters);

		/// <summary>
		/// Waits for the validated data model, the closed variable storage and the registered
		/// features before page export models are built.
		/// </summary>
		[Task(CreatePageExportModelsTask, ValidateDataModelTask, ClosePageVariablesStorageTask, RegisterPlcWebFeaturesTask, 136)]
		static void CreatePageExportModelsImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.CreatePageExportModelsImpl(parameters);

		[Task(UpdateResourcePathsTask, CreatePageExportModelsTask, RegisterPageResourcesTask, 142)]
		static void UpdateResourcePathsImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.UpdateResourcePathsImpl(parameters);

		/// <summary>
		/// Depends on the closed variable storage and the created web config, and
		/// WriteUsersToWebConfigTask follows it.
		/// </summary>
		[Task(WriteVariablesToWebConfigTask, ClosePageVariablesStorageTask, CreateWebConfigTask, 148)]
		static void WriteVariablesToWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.WriteVariablesToWebConfigImpl(parameters);

		[Task(WriteUsersToWebConfigTask, WriteVariablesToWebConfigTask, 154)]
		static void WriteUsersToWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.WriteUsersToWebConfigImpl(parameters);

		/// <summary>
		/// Joins the users-written branch and the resource-path branch. ZipWorkingDirectoryTask
		/// waits on it.
		/// </summary>
		[Task(ValidateExportModelTask, WriteUsersToWebConfigTask, UpdateResourcePathsTask, 160)]
		public static void ValidateExportModelImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.ValidateExportModelImpl(parameters);

		[Task(ExportWebConfigTask, WriteAlarmPointsToWebConfigTask, WriteUsersToWebConfigTask, InitExportDirectoryTask, 166)]
		static void ExportWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.ExportWebConfigImpl(parameters);

		/// <summary>
		/// Writes one file per registered page into the working directory. A page with Id "main"
		/// gives "main.cgi", or "main.cgi.gz" when gzip is on. A failed page is reported and the
		/// loop moves on to the next page.
		/// </summary>
		[Task(ExportTemplatePagesTask, UpdateResourcePathsTask, 172)]
		static void ExportTemplatePagesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			var pages = parameters.GetRegisteredPages();

			var workDir = parameters.WorkingDirectory;
			// The gzip choice depends on the target device and the web platform's caps key.
			// ExportRequestResponsesImpl computes it the same way, so all .cgi files share one
			// suffix.
			var gzip    = PlcWebTemplateExporter.GetIsUsingGZip(parameters.TargetDevice, parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform));

			foreach (var page in pages)
			{
				// Pages without a model work item are skipped silently and produce no file.
				if (parameters.TryGetPageWorkItem<IRalrovoSerializable>(page, HmiGraphicalTemplateExportTasks.PageModelKey, out var pageModel, out var modelLock))
				{
					var name     = SH.Format("{0}.cgi{1}", page.Id, gzip ? ".gz" : string.Empty);
					var pageFile = workDir.GetFileInfo(name);
					// The file is registered before the write is tried, so it stays registered
					// even when saving fails.
					PlcWebTemplateExporter.RegisterExportFile(pageFile, parameters);

					try
					{
						// Holds the page model's lock for the whole serialization, so no other
						// task changes the model mid-write.
						lock (modelLock)
						{
							// FileMode.Create truncates an existing file. The handler rethrows
							// when the option is Throw, so such errors reach the catch below
							// instead of being swallowed.
							FileAccessLock.PerformActionSafe(pageFile, fs =>
							{
								// A null stream means the file could not be opened; throwing turns
								// that into the validation error below.
								if (fs == null)
								{
									throw new FileNotFoundException(string.Empty, pageFile.FullName);
								}

								// Directly proceed to (gzip compressed) file 
								Stream stream = fs;
								if (gzip)
								{
									// Compresses while the serializer writes, so no uncompressed
									// copy of the page is ever written to disk.
									stream = new GZipStream(fs, System.IO.Compression.CompressionMode.Compress);
								}

								try
								{
									var serializer = new RalrovoXmlSerializer(stream); // We do not care if model is compatible
									// Uses the model's DefaultName as the root element name, under
									// a fixed namespace string.
									serializer.WriteRoot("http://dev.jalmedor.eu/shark-hmi", pageModel.DefaultName, pageModel);
								}
								finally
								{
									// Only the wrapping GZipStream is disposed here, which
									// finishes the compressed data. In the plain case the stream
									// stays with PerformActionSafe.
									if (gzip)
									{
										stream.Dispose();
									}
								}
							}, FileMode.Create, FileAccess.ReadWrite, FileShare.None, default, static (opt, e) => { if (opt == ExceptionHandlingOption.Throw) e.ThrowPreserved(); });
						}
					}
					catch (Exception e)
					{
						// The error carries the full file path and the exception text, and the
						// task goes on with the remaining pages.
						parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, pageFile.FullName, e.ToString())));
					}
				}
			}
		}

		/// <summary>
		/// Builds the schemas and variables responses as one default user would get them, and saves
		/// them as static JSON files. Without a web config work item it returns without writing
		/// anything.
		/// </summary>
		[Task(ExportRequestResponsesTask, WriteVariablesToWebConfigTask, WriteUsersToWebConfigTask, InitExportDirectoryTask, 239)]
		static void ExportRequestResponsesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			var pages  = parameters.GetRegisteredPages();
			var workDir = parameters.WorkingDirectory;
			var device = parameters.TargetDevice;
			if (!parameters.Workspace.TryGetWorkItem(WebTemplateExportWorkspaceKeys.WebConfigKey, out HmiWebConfig webConfig, out var webConfigLock))
			{
				return;
			}
			// The preferred default user is the first user marked IsDefault. If there is none,
			// defaultUser stays null and the fallback below applies.
			var users = UserRightsExporter.GetUsers(device);
			string defaultUser = null;
			if (users != null)
			{
				var defaultUserModel = users.FirstOrDefault(u => u.IsDefault);
				if (defaultUserModel != null)
				{
					defaultUser = defaultUserModel.Name;
				}
			}

			UPLCVariablesResponse uplcVariables;
			UPLCSchemasResponse uplcSchemas;
			// The credential lookup and the filtering read the web config, so they run under its
			// lock.
			lock (webConfigLock)
			{
				// Find default user, or first user available
				var defaultUserModel =
					webConfig.Credentials.FirstOrDefault(u => string.Equals(u.Name, defaultUser)) ??
					webConfig.Credentials.FirstOrDefault();

				var defaultConnection = webConfig.Connections.FirstOrDefault();

				uplcVariables =
					new UPLCVariablesResponse
					{
						Version    = webConfig.Version,
						Code       = "ok",
						Connection = new UPLCConnection {Name = "DefaultConnection"}
					};

				// With no credentials at all, an error is emitted and the task returns. Neither
				// file is then registered or written.
				if (defaultUserModel == null)
				{
					parameters.EmitValidationResult(ValidationResult.CreateError(GT.@_("No used user found in Template")));
					return;
				}

				// Only the first connection is exported, always under the name
				// "DefaultConnection".
				if (defaultConnection != null)
				{
					// Write access gives "rw", read-only access gives "r", and neither gives null,
					// which the Where drops. For example, a user listed only in ReadAccess gets
					// "r", and a variable naming the user in neither list is left out.
					uplcVariables.Connection.Variables =
						defaultConnection.Variables
							.Select(v => new UPLCVariable
							{
								Name      = v.Name,
								Access    = v.WriteAccess.Contains(defaultUserModel.Name) ? "rw" :
									v.ReadAccess.Contains(defaultUserModel.Name) ? "r" : null,
								CommId    = v.CommId,
								Length    = v.Length,
								Offset    = v.Offset,
								Type      = v.Type
							})
							.Where(v => v.Access != null)
							.ToList();
				}

				// Keeps only schemas whose Access list contains the chosen user, copying just
				// Title and Id.
				uplcSchemas =
					new UPLCSchemasResponse
					{
						Version = webConfig.Version,
						Code    = "ok",
						Schemas =
							webConfig.Schemas
								.Where(s => s.Access.Contains(defaultUserModel.Name))
								.Select(s => new UPLCSchema {Title = s.Title, Id = s.Id})
								.ToArray()
					};
			}

			// Save UPLCSchemas and UPLCVariables responses (JSON-compliant)
			var gzip        = PlcWebTemplateExporter.GetIsUsingGZip(device, parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform));
			// With gzip on, the names become "schemas.cgi.gz" and "variables.cgi.gz".
			var schemasFile = $"schemas.cgi{(gzip ? ".gz" : string.Empty)}";
			var variablesFile = $"variables.cgi{(gzip ? ".gz" : string.Empty)}";

			var schemasPath = workDir.GetFileInfo(schemasFile);
			var variablesPath = workDir.GetFileInfo(variablesFile);
			// Both files are registered before saving, as page files are.
			PlcWebTemplateExporter.RegisterExportFile(schemasPath, parameters);
			PlcWebTemplateExporter.RegisterExportFile(variablesPath, parameters);

			PlcWebTemplateExporter.SaveToJson(uplcSchemas, schemasPath, parameters, gzip);
			PlcWebTemplateExporter.SaveToJson(uplcVariables, variablesPath, parameters, gzip);
		}
        

		/// <summary>
		/// Runs after page files, request responses and the web config are exported. It writes the
		/// HmiSettings whose handler flags the start task changed.
		/// </summary>
		[Task(ExportHmiSettingsTask, ExportRequestResponsesTask, ExportTemplatePagesTask, ExportWebConfigTask, InitExportDirectoryTask, 344)]
		static void ExportHmiSettingsImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.ExportHmiSettingsImpl(parameters);

        /// <summary>
        /// Packs the working directory only after settings are exported and the export model has
        /// been validated.
        /// </summary>
        [Task(ZipWorkingDirectoryTask, ExportHmiSettingsTask, ValidateExportModelTask, 350)]
		static void ZipWorkingDirectoryImpl(BuildHmiGraphicTemplateBundleParameters parameters) => PlcWebTemplateExporter.ZipWorkingDirectoryImpl(parameters);

		/// <summary>
		/// The final file check uses TerminalDisplayTemplateExporter's implementation on the same
		/// parameters.
		/// </summary>
		[Task(ValidateExportFilesTask, ZipWorkingDirectoryTask, 356)]
		public static void ValidateExportFilesImpl(BuildHmiGraphicTemplateBundleParameters parameters) => TerminalDisplayTemplateExporter.ValidateExportFilesImpl(parameters);

		#endregion Tasks
	}
}
