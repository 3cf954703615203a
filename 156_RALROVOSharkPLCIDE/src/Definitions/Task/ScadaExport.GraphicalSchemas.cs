/*
 * Exports a device's graphical SCADA schemas as a chain of tasks ordered by their Task attributes.
 * It wraps each HMI graphic template in an editor view and validates rights, groups and data
 * models. It copies the resource files used by gadgets into a "schemas" directory, rewrites image
 * sources to the exported locations and serializes each visible page and a schemas.config file.
 * Last, it turns the data points registered from gadgets into a DpTableTemplate. Tasks pass state
 * mainly through workspace items named by the key constants, each guarded by the lock the
 * workspace returns with it. RegisterScadaPartsImpl runs this whole bundle as one step of a wider
 * export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Serialization.Xml;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.StringHelper;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared.Rights;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.CompileModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Folders;
using RALROVO.SharkPLC.IDE.Definitions.Helpers;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.ZipArchives;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Properties;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	public static class ScadaExportTaskGraphicalSchemas
	{
		/// <summary>
		/// Picks the SCADA-specific view for ten gadget type ids. Any other type id, or an item
		/// that is not a GadgetBase, goes to the default template editor factory. The string
		/// comparisons are exact and case-sensitive, so "dateTimeSetter" matches but
		/// "DateTimeSetter" would fall through to the default view.
		/// </summary>
		private static IGraphicGadgetView CreateGadgetView(object item, IGraphicEditorPageView pageView)
		{
			if (item is GadgetBase)
			{
				GadgetBase gadget = (GadgetBase)item;

				if (gadget.TypeId == "alarm") return new AlarmScadaView(gadget, pageView);
				if (gadget.TypeId == "alarmpoint") return new AlarmPointScadaView(gadget, pageView);
				if (gadget.TypeId == "digitalsetter") return new DigitalSetterScadaView(gadget, pageView);
				if (gadget.TypeId == "digitalsettercombobox") return new DigitalSetterComboScadaView(gadget, pageView);
				if (gadget.TypeId == "digitalsetterbuttons") return new DigitalSetterButtonsScadaView(gadget, pageView);
				if (gadget.TypeId == "digitalindicator") return new DigitalIndicatorScadaView(gadget, pageView);
				if (gadget.TypeId == "tpgbool") return new BoolTpgScadaView(gadget, pageView);
				if (gadget.TypeId == "tpgint") return new IntTpgScadaView(gadget, pageView);
				if (gadget.TypeId == "tpgreal") return new RealTpgScadaView(gadget, pageView);
				if (gadget.TypeId == "dateTimeSetter") return new DateTimeSetterScadaView(gadget, pageView);
			}

			return GraphicTemplateEditorViewFactory.DefaultFactory.CreateGadgetView(item, pageView);
		}

		/// <summary>
		/// Ordinary graphic pages get ScadaExportViewFactory, so their gadgets are built through
		/// CreateGadgetView. Mirrored pages are built without that factory. Any other page type
		/// yields null.
		/// </summary>
		private static IGraphicEditorPageView CreatePageView(GraphicEditorPageBase page)
		{
			if (page is GraphicEditorPage)
				return new GraphicEditorPageView((GraphicEditorPage)page, ScadaExportViewFactory);

			if (page is MirroredGraphicEditorPage)
				return new MirroredGraphicEditorPageView((MirroredGraphicEditorPage)page);

			return null;
		}

		/// <summary>
		/// The factory is passed into every GraphicEditorPageView made by CreatePageView. That
		/// reference is read only when a page view is created, which happens after this static
		/// field has been initialized.
		/// </summary>
		public static readonly GraphicTemplateEditorViewFactory ScadaExportViewFactory = new GraphicTemplateEditorViewFactory(CreatePageView, CreateGadgetView);

		/// <summary>
		/// Task names are matched as exact strings between the Task attributes and their dependency
		/// lists. The differing ".Task." and ".Tasks." segments are part of the identifiers, so a
		/// rename must change every use of the same string.
		/// </summary>
		public const string ExportScadaSchemasStartTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.StartTask";

		public const string InitExportDirectoryTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.InitExportDirectory";
		public const string RegisterSchemasTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.RegisterScadaParts";
		public const string ValidateDataModelTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTaskGraphicalSchemas.ValidateDataModel";
		public const string RegisterResourcesTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.RegisterResources";
		public const string RegisterResourcesPhase2Task = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.RegisterResourcesPhase2";
		public const string RegisterResourcesPhase3Task = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTaskGraphicalSchemas.RegisterResourcesPhase3";
		public const string RegisterResourcesPhase4Task = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTaskGraphicalSchemas.RegisterResourcesPhase4";
		public const string RegisterDataPointsTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.RegisterSchemasDataPoints";
		public const string RegisterDpTablesTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.RegisterDpTables";

		public const string CreateExportModelTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.CreateExportModels";
		public const string UpdateResourcePathsTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.UpdateResourcePaths";
		public const string ValidateExportModelTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.ValidateExportModel";
		public const string ExportModelsTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.ExportModels";

		public const string CreateSchemasConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.CreateSchemasConfig";
		public const string ExtendSchemasConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.ExtendSchemasConfig";
		public const string ExportSchemasConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.ExportSchemasConfig";

		public const string FinalizeDpTableTemplateTask = "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTaskGraphicalSchemas.Schemas.FinalizeDpTableTemplate";

		/// <summary>
		/// Workspace keys for state shared between tasks. GraphicalSchemas holds template to editor
		/// view. RelatedFiles holds every collected file reference. DuplicitFiles maps a file path
		/// to the path whose export it reuses. UniqueRelatedFiles and DuplicitRelatedFiles hold the
		/// two sorted sets. ResourceFilePaths maps a source full path to its exported content URI.
		/// </summary>
		public const string GraphicalSchemasKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.GraphicalSchemas";
		public const string RelatedFilesKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.RelatedFiles";
		public const string DuplicitFilesKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.DuplicitFiles";
		public const string UniqueRelatedFilesKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.UniqueRelatedFiles";
		public const string DuplicitRelatedFilesKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.DuplicitRelatedFiles";
		public const string ResourceFilePathsKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.ResourceFilePaths";

		/// <summary>
		/// PageModelDictionary and PageFileNameDictionary are both keyed by page view, and a page
		/// is exported only when it has an entry in both. SchemasDirectory is the export target,
		/// and SchemasConfig holds the ProjectSchemas being built. PageDataPoints is only read in
		/// this code, by RegisterDpTableGadget.
		/// </summary>
		public const string PageModelDictionaryKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.PageModelDictionary";
		public const string PageFileNameDictionaryKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.PageFileNameDictionary";
		public const string SchemasDirectoryKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.SchemasDirectory";
		public const string SchemasConfigKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.SchemasConfig";
		public const string PageDataPointsKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.PageDataPointsKey";

		internal const string HMISchemaGeneratedDataPointsKey = "HMI"; // NOTE: keys of generated data point of HMI has not to be translated

		/// <summary>
		/// Runs the schema bundle as a nested step of the wider export, after its
		/// RegisterConnections and InitExportDirectory tasks. The nested bundle runs only when the
		/// device capabilities report schemas as available and the terminal has a schema template.
		/// Its table is kept only if the bundle succeeds and produces at least one item.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.RegisterScadaParts", "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.RegisterConnections", "RALROVO.SharkPLC.IDE.Definitions.Task.ScadaExportTask.InitExportDirectory")]
		public static void RegisterScadaPartsImpl(BuildScadaBundleParameters parameters)
		{
			var terminal = parameters.TargetDevice;
			var deviceCaps = TerminalProperties.HwCapabilities.Get(terminal);

			var capsKey = parameters.GetCapsKey();
			// The capability key is "<capsKey>.schemas.available". A missing key reads as 0, so
			// only an explicit value of 1 enables the schema export.
			var schemasAvailable = deviceCaps.TryGetValue(SH.Format("{0}.schemas.available", capsKey), 0) == 1;

			if (schemasAvailable)
			{
				var sp = SCADATerminalProperties.SchemaProperty.Get(terminal);
				if (sp != null)
				{
					var templateExportInfo = sp;
					var scadaGraphicalTemplateItem = templateExportInfo.Template;
					if (scadaGraphicalTemplateItem != null)
					{
						var scadaGraphicalTemplate = scadaGraphicalTemplateItem.GetDocument() as HmiGraphicTemplate;

						var scadaDataPointsBundle = Bundle.Build(parameters, new HmiGraphicTemplate[] { scadaGraphicalTemplate });

						// Tracking ties the nested bundle to the bundle currently running. When no
						// bundle is current, the nested one runs untracked.
						if (TaskInstance.CurrentBundle != null)
							TaskInstance.CurrentBundle.TrackOtherBundle(scadaDataPointsBundle);

						// Join blocks this task until the nested bundle ends, so OperationResult
						// and Result are read only after FinalizeDpTableTemplate has returned its
						// table.
						scadaDataPointsBundle.Start();
						scadaDataPointsBundle.Join();

						if (scadaDataPointsBundle.OperationResult == TaskOperationResult.Succeeded)
						{
							var scadaData = scadaDataPointsBundle.Result;
							if (scadaData?.Items?.Count > 0)
							{
								// The generated table gets the fixed "HMI" visual tree key and no
								// hierarchy before it joins the shared set of data point tables.
								DpTableTemplateProperties.VisualTreeKeyProperty.Set(scadaData, HMISchemaGeneratedDataPointsKey);
								DpTableTemplateProperties.HierarchyProperty.Set(scadaData, null);

								// The set is shared with other export tasks under its literal key,
								// and every add happens under its lock. Being a HashSet, it holds
								// the same table instance once.
								var dptSet = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.ScadaExportTask.WorkSpaceKeys.DpTables", () => new HashSet<DpTableTemplate>(), out object dptSetLock);

								lock (dptSetLock)
								{
									dptSet.Add(scadaData);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Entry task of the bundle; it receives the bundle input array. Each template gets one
		/// editor view, stored under the template. A template already present in the dictionary
		/// keeps its existing view and is not prepared again.
		/// </summary>
		[Task(ExportScadaSchemasStartTask)]
		private static void ExportScadaSchemasStartImpl(BuildScadaBundleParameters parameters, HmiGraphicTemplate[] schemas)
		{
			TaskInstance.Current.CompletionStatus = 0;

			var views = parameters.Workspace.GetCreateWorkItem(GraphicalSchemasKey, () => new Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView>(), out object viewsLock);

			lock (viewsLock)
			{
				foreach (var graphicTemplate in schemas)
				{
					HmiGraphicTemplateEditorView editor;
					if (!views.TryGetValue(graphicTemplate, out editor))
					{
						editor = new HmiGraphicTemplateEditorView(graphicTemplate, ScadaExportViewFactory);

						// Every page view is told the export has started before any later task
						// reads it.
						foreach (var page in editor.Pages.OfType<IGraphicEditorPageView>())
							page.ExportStarted();

						views.Add(graphicTemplate, editor);

						// The editor is disposed in a continuation of the parent bundle's task.
						// The view therefore stays alive for every later step of the bundle and is
						// released only after that task ends.
						var parentTask = TaskInstance.Current.ParentBundle.Task;
						parentTask.ContinueWith((t) => { editor.Dispose(); editor = null; });
					}
				}
			}

			TaskInstance.Current.CompletionStatus = 100;
		}

		/// <summary>
		/// Runs after the start task. The platform validator is tried in two separate roles, user
		/// rights and SCADA schemas, and it may take either role, both or neither.
		/// </summary>
		[Task(ValidateDataModelTask, ExportScadaSchemasStartTask)]
		private static void ValidateDataModelTaskImpl(BuildScadaBundleParameters parameters)
		{
			var validatorScadaUI = parameters.DeployPlatform.Validator as IUserRightsValidator;
			if (validatorScadaUI != null)
			{
				// A missing user-rights property becomes an empty array, so ValidateUsers is still
				// called with no users.
				var usersRights = (UserRightsProperties.UserRightProperty.Get(parameters.TargetDevice) ?? Enumerable.Empty<UserRightsParameters>()).ToArray();

				var usersRightValidationResults = validatorScadaUI.ValidateUsers(parameters.TargetDevice, usersRights);

				foreach (var validationResult in usersRightValidationResults)
					parameters.EmitValidationResult(validationResult, null, -1, -1, null, GraphicalTemplateValidationHelpers.UserRightsValidatorTags);

				var groups = (GroupsEditorHelpers.GetGroups(true) ?? Enumerable.Empty<GroupsParameters>()).ToArray();

				var groupsValidationResult = validatorScadaUI.ValidateGroups(parameters.TargetDevice, groups);

				foreach (var validationResult in groupsValidationResult)
					parameters.EmitValidationResult(validationResult, null, -1, -1, null, GraphicalTemplateValidationHelpers.GroupsEditorValidatorTags);
			}


			var validatorScadaPlatform = parameters.DeployPlatform.Validator as IScadaValidator;
			if (validatorScadaPlatform != null)
			{
				// Each template is validated against its editor view. Its results go through a
				// proxy emitter that attaches the template's parent item when a result names no
				// item of its own.
				if (parameters.Workspace.TryGetWorkItem(GraphicalSchemasKey, out Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView> schemasDics, out object dictionaryLock) && schemasDics.Count > 0)
				{
					foreach (var graphicalSchemaItem in schemasDics)
					{
						IValidationResultEmitter proxyResultEmitter = new SchemaProxyResultEmitter(parameters, graphicalSchemaItem.Key.ParentItem);

						validatorScadaPlatform.ValidateSchemaDataModel(proxyResultEmitter, parameters, graphicalSchemaItem.Key, graphicalSchemaItem.Value);
					}
				}
			}
		}

		/// <summary>
		/// Prepares an empty export directory. The directory is deleted and then recreated, so
		/// files from an earlier run never mix with this one. A failure in either step is reported
		/// with the message passed in.
		/// </summary>
		[Task(InitExportDirectoryTask, ExportScadaSchemasStartTask)]
		private static void InitExportDirectoryImpl(BuildScadaBundleParameters parameters)
		{
			TaskInstance.Current.CompletionStatus = 0;

			var terminal = parameters.TargetDevice;
			var defaultWorkingDirectory = parameters.WorkingDirectory;
			// The factory runs only the first time. If the key already holds a directory, that one
			// is cleaned and reused instead of WorkingDirectory\schemas.
			var schemasDirectory = parameters.Workspace.GetCreateWorkItem(SchemasDirectoryKey, () => defaultWorkingDirectory.GetDirInfo("schemas"), out object schemasDirectoryLock);

			FileAccessLock.DeleteDirectory(schemasDirectory, GT._("Error during cleanup of export directory"));
			FileAccessLock.CreateDirectory(schemasDirectory, GT._("Error during creation of export directory"));

			TaskInstance.Current.CompletionStatus = 100;
		}

		/// <summary>
		/// First resource phase. It gathers every non-null related file from the gadgets on visible
		/// graphic pages into one list. The same file can appear many times in that list, because
		/// duplicates are sorted out in the later phases.
		/// </summary>
		[Task(RegisterResourcesTask, InitExportDirectoryTask)]
		private static void RegisterResourcesImpl(BuildScadaBundleParameters parameters)
		{
			// The lazy work item yields a pair: Item1 is the list and Item2 is the lock that
			// guards it. Every add below takes that lock.
			var relatedFiles = parameters.Workspace.GetCreateWorkItemLazy(RelatedFilesKey, () => new List<RelatedFileInfo>());

			if (parameters.Workspace.TryGetWorkItem(GraphicalSchemasKey, out Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView> views, out object viewsLock) && views.Count > 0)
			{
				foreach (var viewsPair in views)
				{
					var view = viewsPair.Value;
					foreach (var page in view.Pages)
					{
						// Non-graphic and invisible pages are skipped. The resource, data point
						// and export model tasks all apply this same filter, so they cover the
						// same set of pages.
						if (!(page is IGraphicEditorGraphicPageView graphicPage))
							continue;

						var visible = GraphicEditorPageBaseProperties.VisibleProperty.Get(graphicPage.WrappedItem);
						if (!visible)
							continue;

						foreach (var gadget in graphicPage.AllGadgets)
						{
							if (gadget is IRelatedFiles gadgetview)
							{
								foreach (var file in gadgetview.RelatedFiles)
								{
									if (file != null)
									{
										lock (relatedFiles.Value.Item2)
										{
											relatedFiles.Value.Item1.Add(file);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Second resource phase. It passes the FileInfo of every collected reference to
		/// FindDuplicitFiles and stores the result under DuplicitFilesKey. Phases three and four
		/// treat each key of that result as a duplicate path and its value as the path whose export
		/// it reuses.
		/// </summary>
		[Task(RegisterResourcesPhase2Task, RegisterResourcesTask)]
		private static void RegisterResourcesPhase2Impl(BuildScadaBundleParameters parameters)
		{
			if (parameters.Workspace.TryGetWorkItem(RelatedFilesKey, out List<RelatedFileInfo> relatedResources, out object resourcesLock))
			{
				Dictionary<string, string> resource;
				lock (resourcesLock)
				{
					// OfType<FileInfo> drops references whose File is null. The list is read under
					// its lock because other tasks may still add to it.
					resource = HmiGraphicalTemplateExportTasks.FindDuplicitFiles(relatedResources.Select(r => r.File).OfType<FileInfo>());
				}

				parameters.Workspace.SetWorkItemValue(DuplicitFilesKey, resource);
			}
		}

		/// <summary>
		/// Third resource phase. It walks the visible gadgets again rather than the collected list,
		/// reports referenced files that no longer exist, and sorts each existing reference into
		/// the duplicate or unique set. Nothing is sorted when phase two stored no duplicate map.
		/// </summary>
		[Task(RegisterResourcesPhase3Task, RegisterResourcesPhase2Task)]
		private static void RegisterResourcesPhase3Impl(BuildScadaBundleParameters parameters)
		{
			var uniqueRelatedFiles = parameters.Workspace.GetCreateWorkItemLazy(UniqueRelatedFilesKey, () => new HashSet<RelatedFileInfo>());
			var duplicitRelatedFiles = parameters.Workspace.GetCreateWorkItemLazy(DuplicitRelatedFilesKey, () => new HashSet<RelatedFileInfo>());

			if (parameters.Workspace.TryGetWorkItem(DuplicitFilesKey, out Dictionary<string, string> duplicitFiles, out object duplicitFilesLock))
			{
				if (parameters.Workspace.TryGetWorkItem(GraphicalSchemasKey, out Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView> views, out object viewsLock) && views.Count > 0)
				{
					foreach (var viewsPair in views)
					{
						var view = viewsPair.Value;
						IValidationResultEmitter proxyResultEmitter = new SchemaProxyResultEmitter(parameters, viewsPair.Key.ParentItem);

						foreach (var page in view.Pages)
						{
							if (!(page is IGraphicEditorGraphicPageView graphicPage))
								continue;

							var visible = GraphicEditorPageBaseProperties.VisibleProperty.Get(graphicPage.WrappedItem);
							if (!visible)
								continue;

							foreach (var gadget in graphicPage.AllGadgets)
							{
								if (!(gadget is IRelatedFiles gadgetview))
									continue;

								foreach (var file in gadgetview.RelatedFiles)
								{
									if (file == null)
										continue;

									FileInfo fileInfo = file.File;
									if (fileInfo == null)
										continue;

									// FileInfo caches its state. Refresh makes Exists reflect the
									// disk now, so a file removed after it was first looked at is
									// reported as missing instead of being copied.
									fileInfo.Refresh();
									if (!fileInfo.Exists)
									{
										// The missing-file error is attached to the gadget and the
										// property that referenced the file, through the schema's
										// proxy emitter. The reference is then left out of both
										// sets.
										GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(proxyResultEmitter, gadget.WrappedItem, ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.MissingFile, fileInfo.FullName)), file.Property);
										continue;
									}

									// Any path that appears as a key in the duplicate map goes to
									// the duplicate set; every other path goes to the unique set.
									// Being HashSets, each set holds an equal reference once.
									lock (duplicitFilesLock)
									{
										if (duplicitFiles.ContainsKey(fileInfo.FullName))
										{
											lock (duplicitRelatedFiles.Value.Item2)
											{
												duplicitRelatedFiles.Value.Item1.Add(file);
											}
										}
										else
										{
											lock (uniqueRelatedFiles.Value.Item2)
											{
												uniqueRelatedFiles.Value.Item1.Add(file);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fourth resource phase. It copies unique files into per-type folders under the schemas
		/// directory and records the exported content URI of each source path. Duplicates then
		/// borrow the URI of the file they stand for. The result is merged into the shared
		/// ResourceFilePaths map, and nothing happens if the schemas directory is unknown.
		/// </summary>
		[Task(RegisterResourcesPhase4Task, RegisterResourcesPhase3Task)]
		private static void RegisterResourcesPhase4Impl(BuildScadaBundleParameters parameters)
		{

			if (!parameters.Workspace.TryGetWorkItem(SchemasDirectoryKey, out DirectoryInfo schemasDirectory, out object schemasDirectoryLock))
				return;

			Dictionary<string, Uri> resourceFilePaths = new Dictionary<string, Uri>();
			Dictionary<FileContentType, DirectoryInfo> resourceDirectories = new Dictionary<FileContentType, DirectoryInfo>();
			bool foundUniqueRelatedFiles = parameters.Workspace.TryGetWorkItem(UniqueRelatedFilesKey, out HashSet<RelatedFileInfo> uniqueRelatedFiles, out object uniqueRelatedFilesLock);
			bool foundDuplicitRelatedFiles = parameters.Workspace.TryGetWorkItem(DuplicitRelatedFilesKey, out HashSet<RelatedFileInfo> duplicitRelatedFiles, out object duplicitRelatedFilesLock);
			bool foundDuplicitFiles = parameters.Workspace.TryGetWorkItem(DuplicitFilesKey, out Dictionary<string, string> duplicitFiles, out object duplicitFilesLock);

			// Target names are reserved across every content type. For example, a second file
			// named logo.png from another source folder receives a different name from the first,
			// even if it lands in a different type folder.
			HashSet<string> uniqueResourceFileNames = new HashSet<string>();

			if (foundUniqueRelatedFiles)
			{
				lock (uniqueRelatedFilesLock)
				{
					foreach (var relatedFile in uniqueRelatedFiles)
					{
						FileInfo fileInfo = relatedFile.File;
						if (fileInfo != null)
						{
							// Each source path is handled once. Later references to the same path
							// reuse the URI recorded for the first one.
							if (!resourceFilePaths.ContainsKey(fileInfo.FullName))
							{
								string resourceTargetFileName = HmiGraphicalTemplateExportTasks.GetValidUniqueFileName(uniqueResourceFileNames, fileInfo);
								uniqueResourceFileNames.Add(resourceTargetFileName);

								// A file that does not exist is not copied, but its URI is still
								// recorded below, so pages still point at the expected export
								// location.
								if (fileInfo != null && fileInfo.Exists)
								{
									// One folder per content type is cached for the run and named
									// by GetDirectoryName of that type. CreateDirectory is called
									// for every file, regardless of whether the folder already
									// exists.
									var resourceExportDirectory = resourceDirectories.GetCreate(relatedFile.Type, () => new DirectoryInfo(Path.Combine(schemasDirectory.FullName, relatedFile.Type.GetDirectoryName())));
									FileAccessLock.CreateDirectory(resourceExportDirectory);

									var resoureExportFile = new FileInfo(Path.Combine(resourceExportDirectory.FullName, resourceTargetFileName));
									// SVG images go through CopyAndFixSVGFile. Any other file is
									// copied with overwrite, and a copy failure is reported as a
									// validation error with the target path and message while the
									// loop goes on.
									if (relatedFile.Type == FileContentType.Image && resoureExportFile.Extension == ".svg")
										HmiGraphicalTemplateExportTasks.CopyAndFixSVGFile(parameters, fileInfo, resoureExportFile);
									else
									{
										try
										{
											FileAccessLock.CopyFile(fileInfo, resoureExportFile, true);
										}
										catch (Exception e)
										{
											parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, resoureExportFile.FullName, e.Message)));
										}
									}
								}

								resourceFilePaths.Add(fileInfo.FullName, HmiGraphicalTemplateExportTasks.CreateContentUri(resourceTargetFileName, relatedFile.Type));
							}
						}
					}
				}
			}

			// Duplicates need both the duplicate set and the duplicate map. If duplicitFiles[B] is
			// A and A already has a URI, B gets that same URI. If A has no URI, B gets no entry,
			// and images pointing at B keep their original source.
			if (foundDuplicitRelatedFiles && foundDuplicitFiles)
			{
				lock (duplicitRelatedFilesLock)
				{
					foreach (var relatedFile in duplicitRelatedFiles)
					{
						FileInfo fileInfo = relatedFile.File;
						if (fileInfo != null)
						{
							if (!resourceFilePaths.ContainsKey(fileInfo.FullName))
							{
								lock (duplicitFilesLock)
								{
									if (duplicitFiles.TryGetValue(fileInfo.FullName, out string filePath))
									{
										if (resourceFilePaths.TryGetValue(duplicitFiles[fileInfo.FullName], out Uri relatedFilePath))
											resourceFilePaths.Add(fileInfo.FullName, relatedFilePath);
									}
								}
							}
						}
					}
				}
			}

			// The local map is built without holding the shared lock, then copied into the shared
			// map in one pass under its lock.
			var resourcePaths = parameters.Workspace.GetCreateWorkItem(ResourceFilePathsKey, () => new Dictionary<string, Uri>(), out object resourcePathsLock);
			lock (resourcePathsLock)
			{
				foreach (var uriPair in resourceFilePaths)
				{
					resourcePaths.Add(uriPair.Key, uriPair.Value);
				}
			}
		}

		/// <summary>
		/// Registers a data point for each gadget on visible pages that has usable variable links.
		/// It runs after the start task only, independent of the resource phases.
		/// </summary>
		[Task(RegisterDataPointsTask, ExportScadaSchemasStartTask)]
		private static void RegisterSchemasDataPointsImpl(BuildScadaBundleParameters parameters)
		{
			if (parameters.Workspace.TryGetWorkItem(GraphicalSchemasKey, out Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView> schmemasDictionary, out _) && schmemasDictionary.Count > 0)
			{
				// FillOffsetData and RegisterDpTableGadget read HmiExportOffsetCache.Current. They
				// must therefore run inside this using block, which sets up the cache and ends it
				// on dispose.
				using (new HmiExportOffsetCache())
				{
					foreach (var schemaItem in schmemasDictionary)
					{
						// A proxy emitter is created for each schema, so errors from its gadgets
						// point at that template's parent item.
						IValidationResultEmitter proxyResultEmitter = new SchemaProxyResultEmitter(parameters, schemaItem.Key.ParentItem);
						var schemaTemplate = schemaItem.Value;

						foreach (var page in schemaTemplate.Pages)
						{
							if (!(page is IGraphicEditorGraphicPageView graphicPage))
								continue;

							var visible = GraphicEditorPageBaseProperties.VisibleProperty.Get(graphicPage.WrappedItem);
							if (!visible)
								continue;

							foreach (var gadget in graphicPage.AllGadgets)
							{
								RegisterDataPointsFromGadget(gadget, parameters, proxyResultEmitter);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the serializable export model of each visible graphic page. It waits for data
		/// point registration, which has already set the data point URIs on the linked variables,
		/// and for data model validation.
		/// </summary>
		[Task(CreateExportModelTask, ValidateDataModelTask, RegisterDataPointsTask)]
		private static void CreatePageExportModelsImpl(BuildScadaBundleParameters parameters)
		{
			if (parameters.Workspace.TryGetWorkItem(GraphicalSchemasKey, out Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView> schmemasDictionary, out _) && schmemasDictionary.Count > 0)
			{
				var pageModels = parameters.Workspace.GetCreateWorkItemLazy(PageModelDictionaryKey, () => new Dictionary<IGraphicEditorPageView, IRalrovoSerializable>());
				var pageExportFilenames = parameters.Workspace.GetCreateWorkItemLazy(PageFileNameDictionaryKey, () => new Dictionary<IGraphicEditorPageView, string>());

				foreach (var schemaItem in schmemasDictionary)
				{
					var schemaTemplate = schemaItem.Value;
					foreach (var page in schemaTemplate.Pages)
					{
						if (!(page is IGraphicEditorGraphicPageView graphicPage))
							continue;

						var visible = GraphicEditorPageBaseProperties.VisibleProperty.Get(graphicPage.WrappedItem);
						if (!visible)
							continue;

						// A page whose CreateExportPage returns null gets neither a model nor a
						// file name. It is then neither written to disk nor listed in
						// schemas.config.
						var pageModel = graphicPage.CreateExportPage();
						if (pageModel == null)
							continue;

						lock (pageModels.Value.Item2)
						{
							pageModels.Value.Item1[graphicPage] = pageModel;
						}
						lock (pageExportFilenames.Value.Item2)
						{
							// The file name comes from the page id; for example, id "main" gives
							// "main.sch". The indexer assignment replaces any earlier entry for
							// the same page view.
							pageExportFilenames.Value.Item1[graphicPage] = $"{page.Id}.sch";
						}
					}
				}
			}
		}

		/// <summary>
		/// Points image elements at the exported resource copies. It needs both the resource map
		/// from phase four and the page models. If either is missing it returns early and leaves
		/// the progress at 0.
		/// </summary>
		[Task(UpdateResourcePathsTask, RegisterResourcesPhase4Task, CreateExportModelTask)]
		public static void UpdateResourcePathsImpl(BuildScadaBundleParameters parameters)
		{
			TaskInstance.Current.CompletionStatus = 0;

			if (!parameters.Workspace.TryGetWorkItem(ResourceFilePathsKey, out Dictionary<string, Uri> resourceFilePaths, out object resourceFilePathsLock))
				return;

			if (!parameters.Workspace.TryGetWorkItem(PageModelDictionaryKey, out Dictionary<IGraphicEditorPageView, IRalrovoSerializable> pageModels, out object pageModelsLock))
				return;

			foreach (var pageModelItem in pageModels)
			{
				// Only graphic page views whose model is an HmiData.Page are scanned. Descendants
				// reaches every nested image in the page content.
				if (pageModelItem.Key is IGraphicEditorGraphicPageView && pageModelItem.Value is HmiData.Page)
				{
					var pageModel = (HmiData.Page)pageModelItem.Value;
					lock (pageModelsLock)
					{
						var imageElements = pageModel.Content.Descendants().OfType<HmiData.Image>();
						foreach (var imageElement in imageElements)
						{
							var uri = imageElement.Source;
							if (uri == null)
								continue;

							// The source is unescaped and its slashes are turned into backslashes
							// before lookup. For example, an original string "C:/img/a%20b.png"
							// becomes "C:\img\a b.png" and matches that source path key. Relative
							// sources, or sources whose casing differs from the key, are not
							// rewritten.
							if (resourceFilePaths.TryGetValue(Uri.UnescapeDataString(uri.OriginalString).Replace('/', '\\'), out Uri resourcePath))
								imageElement.Source = resourcePath;
						}
					}
				}
			}

			TaskInstance.Current.CompletionStatus = 100;
		}

		/// <summary>
		/// Runs after the resource paths are updated, so the platform validator sees the final
		/// export models. Each schema is checked with its own proxy emitter.
		/// </summary>
		[Task(ValidateExportModelTask, UpdateResourcePathsTask)]
		public static void ValidateExportModelImpl(BuildScadaBundleParameters parameters)
		{
			var validator = parameters.DeployPlatform.Validator as IScadaValidator;
			if (validator != null)
			{
				if (parameters.Workspace.TryGetWorkItem(GraphicalSchemasKey, out Dictionary<HmiGraphicTemplate, HmiGraphicTemplateEditorView> schmemasDictionary, out _) && schmemasDictionary.Count > 0)
				{
					foreach (var schemaTemplateItem in schmemasDictionary)
					{
						IValidationResultEmitter proxyResultEmitter = new SchemaProxyResultEmitter(parameters, schemaTemplateItem.Key.ParentItem);

						validator.ValidateSchemaExportModel(proxyResultEmitter, parameters, schemaTemplateItem.Key, schemaTemplateItem.Value);
					}
				}
			}
		}

		/// <summary>
		/// Writes each page model to its file in the schemas directory. A page model without a file
		/// name is skipped. A failed write is reported with the full exception text and the loop
		/// goes on to the next page.
		/// </summary>
		[Task(ExportModelsTask, ValidateExportModelTask)]
		public static void ExportModelsImpl(BuildScadaBundleParameters parameters)
		{
			TaskInstance.Current.CompletionStatus = 0;

			if (!parameters.Workspace.TryGetWorkItem(SchemasDirectoryKey, out DirectoryInfo schemasDirectory, out object schemasDirectoryLock))
				return;

			if (!parameters.Workspace.TryGetWorkItem(PageModelDictionaryKey, out Dictionary<IGraphicEditorPageView, IRalrovoSerializable> pageModels, out object pageModelsLock)
			|| !parameters.Workspace.TryGetWorkItem(PageFileNameDictionaryKey, out Dictionary<IGraphicEditorPageView, string> pageFiles, out object pageFilesLock))
				return;

			// Progress is reported before each page. With 4 models the step is 25, giving 0, 25,
			// 50 and 75, then 100 at the end. With no models the double division gives infinity
			// without throwing, and the loop does not run.
			double percentageStep = 100d / pageModels.Count;
			int i = 0;
			foreach (var pageModelItem in pageModels)
			{
				TaskInstance.Current.CompletionStatus = i++ * percentageStep;
				if (!pageFiles.TryGetValue(pageModelItem.Key, out string pageFileName))
					continue;
				var pageModel = pageModelItem.Value;

				var pageFile = schemasDirectory.GetFileInfo(pageFileName);
				try
				{
					// FileMode.Create replaces any existing file, and FileShare.None keeps the
					// file exclusive while it is written. A null stream is turned into
					// FileNotFoundException. The handler rethrows when told to, so the catch below
					// receives the error.
					FileAccessLock.PerformActionSafe(pageFile, fs =>
					{
						if (fs != null)
						{
							var pageSerialiezer = new RalrovoXmlSerializer(fs);
							// The page is the root element, named by the model's DefaultName in
							// the HMI namespace.
							pageSerialiezer.WriteRoot("http://dev.jalmedor.eu/shark-hmi", pageModel.DefaultName, pageModel);
						}
						else
							throw new FileNotFoundException(String.Empty, pageFile.FullName);
					},
					FileMode.Create, FileAccess.ReadWrite, FileShare.None, null, (opt, e) => { if (opt == ExceptionHandlingOption.Throw) e.ThrowPreserved(); });
				}
				catch (Exception ex)
				{
					parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, pageFile.FullName, ex.ToString())));
				}
			}

			TaskInstance.Current.CompletionStatus = 100;
		}

		/// <summary>
		/// Builds the project schema configuration in the shared ProjectSchemas. Each page that has
		/// an export model is added as a schema to the single "schema_group", which is found
		/// case-insensitively or created. The group then receives default rights from the target
		/// device's SCADA project parameters.
		/// </summary>
		[Task(startTaskName: CreateSchemasConfigTask, dependencies: new string[] { CreateExportModelTask, ValidateDataModelTask, RegisterDataPointsTask })]
		private static void CreateSchemasConfigImpl(BuildScadaBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem(PageModelDictionaryKey, out Dictionary<IGraphicEditorPageView, IRalrovoSerializable> pageModels, out object pageModelsLock))
				return;

			var pages = pageModels.Keys;

			var projectSchemas = parameters.Workspace.GetCreateWorkItem(SchemasConfigKey, () => new ProjectSchemas(), out object projectSchemasLock);
			lock (projectSchemasLock)
			{
				var group = projectSchemas.SchemaGroups.FirstOrDefault(grp => String.Equals(grp.Name, "schema_group", StringComparison.InvariantCultureIgnoreCase));
				if (group == null)
				{
					group = new TaggableGroup<TaggableSchemaItem>("schema_group");
					projectSchemas.AddSchemaGroup(group);
				}

				foreach (var page in pages)
				{
					// The schema uses the same page id as the .sch file name, so each configured
					// schema matches a written page file.
					var schema = new Schema(page.Id, page.Title);
					projectSchemas.AddSchema(schema);
					group.Add(new TaggableSchemaItem(schema));
				}

				var targetDeviceParameters = TerminalProperties.TerminalParameters.Get(parameters.TargetDevice);
				var scadaProjectId = SCADATerminalParameters.ScadaProjectId.Get(targetDeviceParameters);
				var scadaProjectDomain = SCADATerminalParameters.ScadaProjectDomain.Get(targetDeviceParameters);
				var scadaProjectDefaultRights = SCADATerminalParameters.ScadaProjectDefaultRights.Get(targetDeviceParameters);

				SetRights(scadaProjectId, group, scadaProjectDomain, scadaProjectDefaultRights);
			}
		}

		/// <summary>
		/// Has no body. ExportSchemasConfigTask depends on it, so it only passes on the order from
		/// CreateSchemasConfigTask.
		/// </summary>
		[Task(ExtendSchemasConfigTask, dependencies: CreateSchemasConfigTask)]
		private static void ExtendSchemasConfigImpl(BuildScadaBundleParameters parameters)
		{

		}

		/// <summary>
		/// Serializes the shared ProjectSchemas to schemas.config in the export directory,
		/// overwriting any existing file. It does nothing when either work item is missing. A write
		/// failure becomes a validation error with the file path and the exception text.
		/// </summary>
		[Task(ExportSchemasConfigTask, dependencies: new string[] { ExtendSchemasConfigTask, InitExportDirectoryTask })]
		private static void ExportSchemasConfigImpl(BuildScadaBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem(SchemasDirectoryKey, out DirectoryInfo schemasDirectory, out object schemasDirectoryLock))
				return;

			if (!parameters.Workspace.TryGetWorkItem(SchemasConfigKey, out ProjectSchemas projectSchemas, out object projectSchemasLock))
				return;

			var schemasFile = schemasDirectory.GetFileInfo("schemas.config");
			try
			{
				FileAccessLock.PerformActionSafe(schemasFile, fs =>
				{
					if (fs != null)
					{
						var xmlSchemasSerializer = new RalrovoXmlSerializer(fs);
						xmlSchemasSerializer.WriteRoot("http://dev.jalmedor.eu/scada/schemas", "schemaConfig", projectSchemas);
					}
					else
						throw new FileNotFoundException(null, schemasFile.FullName);
				},
				FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable, null, (opt, e) => { if (opt == ExceptionHandlingOption.Throw) e.ThrowPreserved(); });
			}
			catch (Exception ex)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, schemasFile.FullName, ex.ToString())));
			}
		}

		/// <summary>
		/// Only two default-rights choices add anything. EveryoneReadWrite gives everyone View on
		/// the group. DefaultReadWriteGroups gives both the read and the write group View. Any
		/// other value leaves the group without default rights.
		/// </summary>
		private static void SetRights(Guid projectId, TaggableGroup<TaggableSchemaItem> group, String domain, DefaultScadaRights defaultRights)
		{
			switch (defaultRights)
			{
				case DefaultScadaRights.EveryoneReadWrite:
					DeployTaskTerminalSCADA.CreateDefaultRightsFor_EveryoneReadWrite(group, p =>
					{
						p.Add(new SchemaPermissionItem(SchemaPermission.View, true));
					});
					break;
				case DefaultScadaRights.DefaultReadWriteGroups:
					DeployTaskTerminalSCADA.CreateDefaultRightsFor_DefaultReadWriteGroups(group, projectId, domain, (read, write) =>
					{
						read.Add(new SchemaPermissionItem(SchemaPermission.View, true));
						write.Add(new SchemaPermissionItem(SchemaPermission.View, true));
					});
					break;
			}
		}

		/// <summary>
		/// Final task: its return value is the bundle result read in RegisterScadaPartsImpl. Each
		/// temporary schema data point becomes a "dpt_data_point" item. The item is named from its
		/// variable link when there is one, and grouped under the PLC device name, or under the
		/// null group when the link has no device name.
		/// </summary>
		[Task(startTaskName: FinalizeDpTableTemplateTask, dependencies: new string[] { RegisterDataPointsTask, ExportModelsTask, ExportSchemasConfigTask })]
		private static DpTableTemplate GenerateSchemaDataPointsTemplate(BuildScadaBundleParameters parameters)
		{
			TaskInstance.Current.CompletionStatus = 0;

			DpTableTemplate dpTableTemplate = new DpTableTemplate();

			var tempDataPoints = parameters.TemporaryDataPoints.SchemaGadgets;

			using (var dpGroupGenerator = DpGroupGenerator.Create(dpTableTemplate))
			{
				foreach (var tempDataPoint in tempDataPoints)
				{
					var item = new DpTableItem("dpt_data_point");

					DpTableItemProperties.GadgetProperty.Set(item, tempDataPoint);

					var variableLink = tempDataPoint.Get(DpTableGadgetProperties.VariableLinkProperty);
					if (variableLink != null)
					{
						var defaultName = DpTableTemplateHelpers.GetDefaultName(variableLink);

						DpTableItemProperties.Name.Set(item, defaultName);
					}

					var deviceName = (variableLink as PlcVariableLink)?.DeviceName;
					if (deviceName != null)
						dpGroupGenerator.AddDataPointItems(deviceName, new[] { item });
					else
						dpGroupGenerator.AddDataPointItems(null, new[] { item });
				}
			}

			// History profiles are assigned only after the group generator scope closes. The
			// assignment walks the finished item tree, descendants included.
			AssignPLCHistoryProfile(parameters.TargetDevice, dpTableTemplate.Items);

			TaskInstance.Current.CompletionStatus = 100;

			return dpTableTemplate;
		}

		/// <summary>
		/// Maps each PLC history profile of this terminal by its PLC. ToDictionary throws if two
		/// such profiles name the same PLC. An item whose gadget links to a mapped PLC gets that
		/// single profile id; every other item is left as it was.
		/// </summary>
		private static void AssignPLCHistoryProfile(Item terminal, ICollection<DpTableItem> dpTableItems)
		{
			var historyPLCProfiles = HistoryProfilesCache.GetHistoryProfiles()
				.Where(historyProfile => historyProfile.IsPlcHistoryProfile)
				.Where(historyProfile => historyProfile.Terminal == terminal.GetRefSafe())
				.ToDictionary(historyProfile => historyProfile.Plc, historyProfile => historyProfile.Id);

			var allDpItems = dpTableItems.WithDescendantsFlat();
			foreach (DpTableItem dpItem in allDpItems)
			{
				var dpGadget = dpItem.Get(DpTableItemProperties.GadgetProperty);
				if (dpGadget == null)
					continue;

				var dpGadgetVariableLink = dpGadget.Get(DpTableGadgetProperties.VariableLinkProperty) as IHmiDeviceVariableLink;
				var deviceReference = dpGadgetVariableLink?.ItemReference;
				if (deviceReference == null)
					continue;

				if (!historyPLCProfiles.TryGetValue(deviceReference, out Guid historyProfileId))
					continue;

				dpGadget.Set(DpTableGadgetProperties.HistoryProfileIds, new[] { historyProfileId });
			}
		}

		/// <summary>
		/// Turns one gadget into a data point. The gadget view must expose linked variables, and
		/// the wrapped gadget's TypeId chooses the data point type and the settings copied. No
		/// statement follows the switch, so break and return both end the method. A case that finds
		/// no suitable link or offset data registers nothing.
		/// </summary>
		private static void RegisterDataPointsFromGadget(IGraphicGadgetView gadgetView, BuildScadaBundleParameters parameters, IValidationResultEmitter emitter)
		{
			if (!(gadgetView is ILinkedVariables linkedVariablesView))
				return;

			var linkedVariables = linkedVariablesView.LinkedVariables;
			var gadget = gadgetView.WrappedItem;

			switch (gadget.TypeId)
			{
				case "alarm":
					LinkedVariable variable = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variable?.HmiLinkBase is IHmiDeviceVariableLink link))
						break;

					// The status, acknowledge and reset links are optional. A link that is not a
					// device variable link becomes null.
					var alarmStatusVariable = linkedVariables.FindVariable(GadgetProperties.AlarmStatusVariableProperty)?.HmiLinkBase as IHmiDeviceVariableLink;
					var ackVariable = linkedVariables.FindVariable(GadgetProperties.AcknowledgeVariableProperty)?.HmiLinkBase as IHmiDeviceVariableLink;
					var resetVariable = linkedVariables.FindVariable(GadgetProperties.ResetVariableProperty)?.HmiLinkBase as IHmiDeviceVariableLink;

					var typeSection = variable.OffsetData?.TypeSection;
					var stateMapping = GadgetProperties.AlarmStatesMappingProperty.Get(gadget);
					// When the gadget has no alarm mapping, the default is taken from the variable
					// type's descriptor; if neither exists, no data point is registered.
					if (stateMapping == null && typeSection.TryFindDescriptor<IStTypeHmiGraphicStateMappingsDescriptor>(out var identifier, out var stTypeHmiGraphicStateMappingsDescriptor))
					{
						stateMapping = stTypeHmiGraphicStateMappingsDescriptor.GetDefaultHmiGraphicStateMappings(identifier, null);
					}
					if (stateMapping == null)
						break;
					var stateMappings = stateMapping.Select(hmiStateMapping => new ScadaStateMapping(hmiStateMapping)).ToArray();
					var scadaStateMappings = new StateMappings<ScadaStateMapping>(stateMapping.MappingType, stateMappings);

					// The alarm status data point carries the main link, the three optional links
					// and the converted state mappings.
					var dpTableGadget = new DpTableGadget("dp_alarmStatus");
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadget, link);

					DpTableGadgetProperties.AlarmStatusVariableLinkProperty.Set(dpTableGadget, alarmStatusVariable);
					DpTableGadgetProperties.AcknowledgeVariableLinkProperty.Set(dpTableGadget, ackVariable);
					DpTableGadgetProperties.ResetVariableLinkProperty.Set(dpTableGadget, resetVariable);
					DpTableGadgetProperties.StateMappings.Set(dpTableGadget, scadaStateMappings);

					RegisterDpTableGadget(gadget, variable, link, parameters, dpTableGadget, emitter);
					break;

				// Same as the alarm case with no status, acknowledge or reset links, and a
				// "dp_alarmPoint" type. The state mapping again falls back to the type
				// descriptor's default and is skipped when neither exists.
				case "alarmpoint":
					LinkedVariable variableAlarmPoint = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableAlarmPoint?.HmiLinkBase is IHmiDeviceVariableLink linkAlarmPoint))
						break;

					var typeSectionAlarmPoint = variableAlarmPoint.OffsetData?.TypeSection;
					var stateMappingAlarmPoint = GadgetProperties.AlarmStatesMappingProperty.Get(gadget);
					if (stateMappingAlarmPoint == null && typeSectionAlarmPoint.TryFindDescriptor<IStTypeHmiGraphicStateMappingsDescriptor>(out var identifierAlarmPoint, out var stTypeHmiGraphicStateMappingsDescriptorAlarmPoint))
					{
						stateMappingAlarmPoint = stTypeHmiGraphicStateMappingsDescriptorAlarmPoint.GetDefaultHmiGraphicStateMappings(identifierAlarmPoint, null);
					}
					if (stateMappingAlarmPoint == null)
						break;
					var stateMappingsAlarmPoint = stateMappingAlarmPoint.Select(hmiStateMapping => new ScadaStateMapping(hmiStateMapping)).ToArray();
					var scadaStateMappingsAlarmPoint = new StateMappings<ScadaStateMapping>(stateMappingAlarmPoint.MappingType, stateMappingsAlarmPoint);

					var dpTableGadgetAlarmPoint = new DpTableGadget("dp_alarmPoint");
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetAlarmPoint, linkAlarmPoint);

					DpTableGadgetProperties.StateMappings.Set(dpTableGadgetAlarmPoint, scadaStateMappingsAlarmPoint);

					RegisterDpTableGadget(gadget, variableAlarmPoint, linkAlarmPoint, parameters, dpTableGadgetAlarmPoint, emitter);
					break;

				// Each series with a device variable link is matched to one linked variable by
				// reference equality. A matched slot is set to null, so two series with the same
				// link each take their own linked variable. For example, [A, B] becomes [null, B]
				// after the first series takes A.
				case "chart":
					var mappings = GadgetProperties.ChartMappingsProperty.Get(gadget);
					if (mappings != null)
					{
						var chartvariables = linkedVariables.FindVariables(GadgetProperties.ChartMappingsProperty).ToArray();

						var series = mappings.SeriesCollection;
						if (series != null)
						{
							foreach (var serie in series)
							{
								var variableItem = serie.Variable as IHmiDeviceVariableLink;
								if (variableItem == null)
									continue;

								LinkedVariable lv = null;
								for (int i = 0; i < chartvariables.Length; i++)
								{
									if (chartvariables[i] != null && chartvariables[i].HmiLinkBase == variableItem)
									{
										lv = chartvariables[i];
										chartvariables[i] = null;
										break;
									}
								}
								if (lv == null)
									continue;

								if (!FillOffsetData(gadget, lv, variableItem, parameters, emitter))
									continue;

								string analogTypeId;
								// The data point type follows the variable type through the read
								// mapping, so boolean, integer, real and enum variables all become
								// "dp_analogInput".
								if (TryGetReadTypeIdForLinkType(lv, out analogTypeId))
								{
									var dpTableGadgetChartSerie = new DpTableGadget(analogTypeId);
									DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetChartSerie, variableItem);

									DpTableGadgetProperties.Unit.Set(dpTableGadgetChartSerie, serie.Unit);

									if (dpTableGadgetChartSerie.TypeId == "dp_analogInput"
										 || dpTableGadgetChartSerie.TypeId == "dp_analogOutput"
									)
									{
										var format = serie.FormatString;
										// Only the number of decimals from the series format is
										// used. It is stored in a ushort.
										Hmi.Base.HmiTemplateExportHelpers.CreateCFormattingString(format, out _, out int numberOfDecimals);
										DpTableGadgetProperties.DecimalPlaces.Set(dpTableGadgetChartSerie, (ushort)numberOfDecimals);

										// Min, max and alarm checks are inherited only when the
										// PLC link resolves to a variable element.
										var vm = (lv.HmiLinkBase as PlcVariableLink)?.InnerLink?.Reference?.Element;
										if (vm != null)
										{
											PropertyHmiInheritanceHelpers.UpdateInheritanceAndValue(dpTableGadgetChartSerie, DpTableGadgetProperties.Min);
											PropertyHmiInheritanceHelpers.UpdateInheritanceAndValue(dpTableGadgetChartSerie, DpTableGadgetProperties.Max);
											PropertyHmiInheritanceHelpers.UpdateInheritanceAndValue(dpTableGadgetChartSerie, DpTableGadgetProperties.CheckAlarmMin);
											PropertyHmiInheritanceHelpers.UpdateInheritanceAndValue(dpTableGadgetChartSerie, DpTableGadgetProperties.CheckAlarmMax);
										}
									}

									RegisterDpTableGadget(gadget, lv, variableItem, parameters, dpTableGadgetChartSerie, emitter);
								}
							}
						}
					}
					break;

				// A device variable link takes its type from the read helper for indicators and
				// from the write helper for setters. A plain device link gets the date-time input
				// or output type directly. When no type id results, nothing is registered.
				case "dateTimeIndicator":
				case "dateTimeSetter":
					var variableDateTime = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (variableDateTime == null)
						break;

					if (!FillOffsetData(gadget, variableDateTime, variableDateTime.HmiLinkBase, parameters, emitter))
						return;

					string dateTimeTypeId = null;
					if (variableDateTime.HmiLinkBase is IHmiDeviceVariableLink)
					{
						if (gadget.TypeId == "dateTimeIndicator")
							TryGetReadTypeIdForLinkType(variableDateTime, out dateTimeTypeId);
						else if (gadget.TypeId == "dateTimeSetter")
							TryGetWriteTypeIdForLinkType(variableDateTime, out dateTimeTypeId);
					}
					else if (variableDateTime.HmiLinkBase is DeviceLink)
					{
						if (gadget.TypeId == "dateTimeIndicator")
							dateTimeTypeId = "dp_dateTimeInput";
						else if (gadget.TypeId == "dateTimeSetter")
							dateTimeTypeId = "dp_dateTimeOutput";
					}

					if (String.IsNullOrWhiteSpace(dateTimeTypeId))
						break;

					var dpTableGadgetDateTime = new DpTableGadget(dateTimeTypeId);
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetDateTime, variableDateTime.HmiLinkBase);

					RegisterDpTableGadget(gadget, variableDateTime, variableDateTime.HmiLinkBase, parameters, dpTableGadgetDateTime, emitter);
					break;

				// Read-only numeric, date, time or string display. Decimal places are set only for
				// analog data points, and the unit comes from the gadget.
				case "valueindicator":
				case "progressBar":
					var variableAnalogIndicator = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableAnalogIndicator?.HmiLinkBase is IHmiDeviceVariableLink linkAnalogIndicator))
						break;

					if (!FillOffsetData(gadget, variableAnalogIndicator, linkAnalogIndicator, parameters, emitter))
						break;

					string analogIndicatorTypeId;
					if (!TryGetReadTypeIdForLinkType(variableAnalogIndicator, out analogIndicatorTypeId))
						break;

					var dpTableGadgetAnalogIndicator = new DpTableGadget(analogIndicatorTypeId);
					if (dpTableGadgetAnalogIndicator.TypeId == "dp_analogInput"
						 || dpTableGadgetAnalogIndicator.TypeId == "dp_analogOutput"
					)
					{
						var format = GadgetProperties.FormatProperty.Get(gadget);
						Hmi.Base.HmiTemplateExportHelpers.CreateCFormattingString(format, out _, out int numberOfDecimals);
						DpTableGadgetProperties.DecimalPlaces.Set(dpTableGadgetAnalogIndicator, (ushort)numberOfDecimals);
					}
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetAnalogIndicator, linkAnalogIndicator);
					DpTableGadgetProperties.Unit.Set(dpTableGadgetAnalogIndicator, GadgetProperties.UnitProperty.Get(gadget));

					RegisterDpTableGadget(gadget, variableAnalogIndicator, linkAnalogIndicator, parameters, dpTableGadgetAnalogIndicator, emitter);
					break;

				// String variables become "dp_stringOutput". Everything else becomes an analog
				// output with the gadget's min and max, both limit checks on, and a step-based
				// increment and decrement. For example, a step of 0.5 gives an increment of 0.5
				// and a decrement of -0.5. A null step leaves both null.
				case "slider":
				case "analogsetter":
				case "textSetter":
					var variableAnalogSetter = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableAnalogSetter?.HmiLinkBase is IHmiDeviceVariableLink linkAnalogSetter))
						break;

					if (!FillOffsetData(gadget, variableAnalogSetter, linkAnalogSetter, parameters, emitter))
						return;

					DpTableGadget dpTableGadgetAnalogSetter = null;

					if (variableAnalogSetter.OffsetData?.TypeSection.IsStringType() == true)
					{
						dpTableGadgetAnalogSetter = new DpTableGadget("dp_stringOutput");
					}
					else
					{
						dpTableGadgetAnalogSetter = new DpTableGadget("dp_analogOutput");
						dpTableGadgetAnalogSetter.Set(DpTableGadgetProperties.AnalogOutputType, AnalogOutputType.PlusMinusInit);

						DpTableGadgetProperties.Min.Set(dpTableGadgetAnalogSetter, GadgetProperties.MinValueProperty.Get(gadget));
						DpTableGadgetProperties.Max.Set(dpTableGadgetAnalogSetter, GadgetProperties.MaxValueProperty.Get(gadget));

						DpTableGadgetProperties.CheckLowLimit.Set(dpTableGadgetAnalogSetter, true);
						DpTableGadgetProperties.CheckHighLimit.Set(dpTableGadgetAnalogSetter, true);


						var stepValue = GadgetProperties.StepValueProperty.Get(gadget);
						DpTableGadgetProperties.Decrement.Set(dpTableGadgetAnalogSetter, (stepValue != null) ? -stepValue : null);
						DpTableGadgetProperties.Increment.Set(dpTableGadgetAnalogSetter, stepValue);

						var format = GadgetProperties.FormatProperty.Get(gadget);
						Hmi.Base.HmiTemplateExportHelpers.CreateCFormattingString(format, out _, out int numberOfDecimals);
						DpTableGadgetProperties.DecimalPlaces.Set(dpTableGadgetAnalogSetter, (ushort)numberOfDecimals);
					}

					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetAnalogSetter, linkAnalogSetter);
					DpTableGadgetProperties.Unit.Set(dpTableGadgetAnalogSetter, GadgetProperties.UnitProperty.Get(gadget));

					RegisterDpTableGadget(gadget, variableAnalogSetter, linkAnalogSetter, parameters, dpTableGadgetAnalogSetter, emitter);
					break;

				case "digitalindicator":
				case "digitalsetter":
				case "digitalsettercombobox":
				case "digitalsetterbuttons":
					LinkedVariable variableDigital = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableDigital?.HmiLinkBase is IHmiDeviceVariableLink linkDigital))
						break;

					if (!FillOffsetData(gadget, variableDigital, linkDigital, parameters, emitter))
						return;

					var typeSectionDigital = variableDigital.OffsetData?.TypeSection;
					// Gadgets without their own state mapping use HmiGraphicStateMappings.Default.
					// Each mapping is converted with the variable type, so boolean types lose the
					// default and unknown flags.
					var stateMappingDigital = GadgetProperties.StatesMappingProperty.Get(gadget) ?? HmiGraphicStateMappings.Default;
					var stateMappingDigitalstateMappings = stateMappingDigital.Select(hmiStateMapping => ConvertToScadaStateMapping(hmiStateMapping, typeSectionDigital)).ToArray();
					var scadaStateMappingsDigital = new StateMappings<ScadaStateMapping>(stateMappingDigital.MappingType, stateMappingDigitalstateMappings);
					// Only the indicator reads; the three setter variants all write.
					DpTableGadget dpTableGadgetDigital = (gadget.TypeId == "digitalindicator") ? new DpTableGadget("dp_digitalInput") : new DpTableGadget("dp_digitalOutput");

					DpTableGadgetProperties.StateMappings.Set(dpTableGadgetDigital, scadaStateMappingsDigital);
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetDigital, linkDigital);

					// The unset-mask flag is true only for the button setter, which always has an
					// output type here, and only when its mappings use the Mask type.
					var generateUnsetMask = gadget.TypeId == "digitalsetterbuttons" && dpTableGadgetDigital.TypeId == "dp_digitalOutput" && scadaStateMappingsDigital.MappingType == StateMappingType.Mask;
					DpTableGadgetProperties.GenerateUnsetMaskActionProperties.Set(dpTableGadgetDigital, generateUnsetMask);

					RegisterDpTableGadget(gadget, variableDigital, linkDigital, parameters, dpTableGadgetDigital, emitter);
					break;

				// The boolean and integer TPG cases both build a "dp_tpg" with converted TPG state
				// mappings from their own gadget property.
				case "tpgbool":
					var variableBoolTpg = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableBoolTpg?.HmiLinkBase is IHmiDeviceVariableLink linkBoolTpg))
						break;

					if (!FillOffsetData(gadget, variableBoolTpg, linkBoolTpg, parameters, emitter))
						return;

					var typeSectionBoolTpg = variableBoolTpg.OffsetData?.TypeSection;
					var stateMappingBoolTpg = GadgetProperties.BoolTpgStatesMappingProperty.Get(gadget) ?? HmiGraphicStateMappings.Default;
					var stateMappingBoolTpgstateMappings = stateMappingBoolTpg.Select(boolTPGStateMapping => ConvertToScadaTpgStateMapping(boolTPGStateMapping, typeSectionBoolTpg)).ToArray();
					var scadaStateMappingsBoolTpg = new StateMappings<ScadaTpgStateMapping>(stateMappingBoolTpg.MappingType, stateMappingBoolTpgstateMappings);

					var dpTableGadgetBoolTpg = new DpTableGadget("dp_tpg");
					DpTableGadgetProperties.TpgStateMappings.Set(dpTableGadgetBoolTpg, scadaStateMappingsBoolTpg);
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetBoolTpg, linkBoolTpg);

					RegisterDpTableGadget(gadget, variableBoolTpg, linkBoolTpg, parameters, dpTableGadgetBoolTpg, emitter);
					break;

				case "tpgint":
					var variableIntTpg = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableIntTpg?.HmiLinkBase is IHmiDeviceVariableLink linkIntTpg))
						break;

					if (!FillOffsetData(gadget, variableIntTpg, linkIntTpg, parameters, emitter))
						return;

					var typeSectionIntTpg = variableIntTpg.OffsetData?.TypeSection;
					var stateMappingIntTpg = GadgetProperties.IntTpgStatesMappingProperty.Get(gadget) ?? HmiGraphicStateMappings.Default;
					var stateMappingIntTpgstateMappings = stateMappingIntTpg.Select(intTPGStateMapping => ConvertToScadaTpgStateMapping(intTPGStateMapping, typeSectionIntTpg)).ToArray();
					var scadaStateMappingsIntTpg = new StateMappings<ScadaTpgStateMapping>(stateMappingIntTpg.MappingType, stateMappingIntTpgstateMappings);

					var dpTableGadgetIntTpg = new DpTableGadget("dp_tpg");
					DpTableGadgetProperties.TpgStateMappings.Set(dpTableGadgetIntTpg, scadaStateMappingsIntTpg);
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetIntTpg, linkIntTpg);

					RegisterDpTableGadget(gadget, variableIntTpg, linkIntTpg, parameters, dpTableGadgetIntTpg, emitter);
					break;

				// The real TPG case carries min, max and step instead of state mappings. Its
				// offset data is resolved only inside RegisterDpTableGadget.
				case "tpgreal":
					var variableRealTpg = linkedVariables.FindVariable(GadgetProperties.VariableProperty);
					if (!(variableRealTpg?.HmiLinkBase is IHmiDeviceVariableLink linkRealTpg))
						break;

					var dpTableGadgetRealTpg = new DpTableGadget("dp_tpg");
					DpTableGadgetProperties.Min.Set(dpTableGadgetRealTpg, GadgetProperties.MinValueProperty.Get(gadget));
					DpTableGadgetProperties.Max.Set(dpTableGadgetRealTpg, GadgetProperties.MaxValueProperty.Get(gadget));
					DpTableGadgetProperties.Step.Set(dpTableGadgetRealTpg, GadgetProperties.StepValueProperty.Get(gadget));
					DpTableGadgetProperties.VariableLinkProperty.Set(dpTableGadgetRealTpg, linkRealTpg);

					RegisterDpTableGadget(gadget, variableRealTpg, linkRealTpg, parameters, dpTableGadgetRealTpg, emitter);
					break;
			}
		}

		/// <summary>
		/// Copies the HMI mapping. For boolean TPG types and elementary boolean kinds it clears the
		/// default-state and unknown-value flags; other types keep the flags as copied.
		/// </summary>
		private static ScadaStateMapping ConvertToScadaStateMapping(HmiGraphicStateMapping stateMapping, DataTypeSection typeSection)
		{
			var converted = new ScadaStateMapping(stateMapping);
			if (TypeExtensionsValueEditorsBase.IsBoolTPG(typeSection) || (typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind()))
			{
				converted.IsDefaultState = false;
				converted.IsUnknownValue = false;
			}
			return converted;
		}

		/// <summary>
		/// Same rule as ConvertToScadaStateMapping, producing TPG mappings.
		/// </summary>
		private static ScadaTpgStateMapping ConvertToScadaTpgStateMapping(HmiGraphicStateMapping stateMapping, DataTypeSection typeSection)
		{
			var converted = new ScadaTpgStateMapping(stateMapping);
			if (TypeExtensionsValueEditorsBase.IsBoolTPG(typeSection) || (typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind()))
			{
				converted.IsDefaultState = false;
				converted.IsUnknownValue = false;
			}
			return converted;
		}

		/// <summary>
		/// Chooses a read data point type from the resolved variable type. The order is enum, then
		/// elementary boolean, integer or real as analog, date or date-time, time or time-of-day,
		/// and finally string. A null variable, missing offset data or an unmatched type returns
		/// false with a null id.
		/// </summary>
		private static bool TryGetReadTypeIdForLinkType(LinkedVariable linkedVariable, out string typeId)
		{
			typeId = null;
			var typeSection = linkedVariable?.OffsetData?.TypeSection;
			if (typeSection != null)
			{
				if (typeSection.IsEnumType())
				{
					typeId = "dp_analogInput";
					return true;
				}
				else if (typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind elementaryTypeKind))
				{
					if (elementaryTypeKind.IsBoolKind() ||
						 elementaryTypeKind.IsIntegerKind() ||
						 elementaryTypeKind.IsRealKind())
					{
						typeId = "dp_analogInput";
						return true;
					}
					else if (elementaryTypeKind.IsDateKind() || elementaryTypeKind.IsDateTimeKind())
					{
						typeId = "dp_dateTimeInput";
						return true;
					}
					else if (elementaryTypeKind.IsTimeKind() || elementaryTypeKind.IsTimeOfDayKind())
					{
						typeId = "dp_timeSpanInput";
						return true;
					}
				}

				if (typeSection.IsStringType())
				{
					typeId = "dp_stringInput";
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Output counterpart of TryGetReadTypeIdForLinkType for enum and elementary types, checked
		/// in the same order. A null variable or missing offset data returns false.
		/// </summary>
		private static bool TryGetWriteTypeIdForLinkType(LinkedVariable linkedVariable, out string typeId)
		{
			typeId = null;
			var typeSection = linkedVariable?.OffsetData?.TypeSection;
			if (typeSection != null)
			{
				if (typeSection.IsEnumType())
				{
					typeId = "dp_analogOutput";
					return true;
				}
				else if (typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind elementaryTypeKind))
				{
					if (elementaryTypeKind.IsBoolKind() ||
						 elementaryTypeKind.IsIntegerKind() ||
						 elementaryTypeKind.IsRealKind())
					{
						typeId = "dp_analogOutput";
						return true;
					}
					else if (elementaryTypeKind.IsDateKind() || elementaryTypeKind.IsDateTimeKind())
					{
						typeId = "dp_dateTimeOutput";
						return true;
					}
					else if (elementaryTypeKind.IsTimeKind() || elementaryTypeKind.IsTimeOfDayKind())
					{
						typeId = "dp_timeSpanOutput";
						return true;
					}
				}

				if (typeSection.IsStringType())
				{
					typeId = "dp_stringInput";
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves the device of a link and stores the link's offset data on the linked variable.
		/// A missing device or connection reports an error on the gadget property and returns
		/// false. A plain device link that is not a chain link has no offsets and succeeds.
		/// Otherwise the inner variable link is resolved against the device image and id map
		/// through the current offset cache, and the method succeeds only if the offsets are
		/// correct.
		/// </summary>
		private static bool FillOffsetData(GadgetBase schemaGadget, LinkedVariable linkedVariable, IHmiLinkBase hmiLink, BuildScadaBundleParameters parameters, IValidationResultEmitter emitter)
		{
			if (hmiLink == null) return false;
			var deviceLink = hmiLink as DeviceLink;
			ItemReference deviceReference = deviceLink?.ItemReference;
			// The reference is cast to a weak deferred reference. Its Element is null when the
			// device cannot be resolved, which takes the error path below.
			Item device = ((DeferredReferenceWeak<Item>)deviceReference)?.Element;

			if (device == null || parameters.TryGetConnection(deviceReference) == null)
			{
				GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(emitter, schemaGadget, ValidationResult.CreateError(HmiTemplateValidationErrors.CreateUnableToWriteConnection(deviceReference)), linkedVariable.Property);
				return false;
			}

			if (hmiLink is DeviceLink && !(hmiLink is IHmiChainLink))
			{
				linkedVariable.OffsetData = (HmiOffsetData)null;
				return true;
			}

			// For device variable links the offsets are computed for the inner chained link, not
			// for the outer link.
			var deviceVariable = (hmiLink is IHmiDeviceVariableLink) ? ((IHmiChainLink)(hmiLink as IHmiDeviceVariableLink)).InnerLink : hmiLink;
			var image = parameters.GetImage(device);
			var idMap = parameters.GetIdMap(device);
			var offsetData = HmiExportOffsetCache.Current.GetCreateHmiOffsetData(deviceVariable, image, idMap as CompilationModel.IdMap, device, idMap as ExecutableImage.CommunicationUidSection);
			linkedVariable.OffsetData = offsetData;

			return offsetData?.IsCorrect == true;
		}

		/// <summary>
		/// Repeats the device and offset resolution of FillOffsetData and stops without registering
		/// when it fails. It then adds the data point to the temporary data points, records it for
		/// its page, and points the linked variable at that data point's "Output" property in the
		/// project.
		/// </summary>
		private static void RegisterDpTableGadget(GadgetBase schemaGadget, LinkedVariable linkedVariable, IHmiLinkBase hmiLink, BuildScadaBundleParameters parameters, DpTableGadget dpTableGadget, IValidationResultEmitter emitter)
		{
			if (hmiLink == null) return;
			var deviceLink = hmiLink as DeviceLink;
			ItemReference deviceReference = deviceLink?.ItemReference;
			Item device = ((DeferredReferenceWeak<Item>)deviceReference)?.Element;

			if (device == null || parameters.TryGetConnection(deviceReference) == null)
			{
				GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(emitter, schemaGadget, ValidationResult.CreateError(HmiTemplateValidationErrors.CreateUnableToWriteConnection(deviceReference)), linkedVariable.Property);
				return;
			}

			if (hmiLink is DeviceLink && !(hmiLink is IHmiChainLink))
			{
				linkedVariable.OffsetData = (HmiOffsetData)null;
			}
			else
			{
				var deviceVariable = (hmiLink is IHmiDeviceVariableLink) ? ((IHmiChainLink)(hmiLink as IHmiDeviceVariableLink)).InnerLink : hmiLink;
				var image = parameters.GetImage(device);
				var idMap = parameters.GetIdMap(device);
				var offsetData = HmiExportOffsetCache.Current.GetCreateHmiOffsetData(deviceVariable, image, idMap as CompilationModel.IdMap, device, idMap as ExecutableImage.CommunicationUidSection);
				linkedVariable.OffsetData = offsetData;

				if (offsetData == null || !offsetData.IsCorrect)
					return;
			}

			// The data point id below comes from the gadget this call returns, not from
			// dpTableGadget. A gadget already registered for the same link therefore decides the
			// id.
			var tempGadget = parameters.TemporaryDataPoints.GetOrAddSchemaGadget(hmiLink, dpTableGadget);

			var page = schemaGadget.ParentPage;

			// Page bookkeeping happens only when a dictionary already exists under
			// PageDataPointsKey; this method does not create one. The dictionary is updated under
			// its lock.
			if (parameters.Workspace.TryGetWorkItem(PageDataPointsKey, out IDictionary<GraphicEditorPageBase, HashSet<DpTableGadget>> pageToGadgetDictionary, out object pageToGadgetLock))
			{
				lock (pageToGadgetLock)
				{
					pageToGadgetDictionary.GetCreate(page, () => new HashSet<DpTableGadget>()).Add(tempGadget);
				}
			}

			var dataPointId = ItemProperties.IdProperty.Get(tempGadget);
			linkedVariable.Uri = LinkedScadaVariable.CreatePropertyUri(parameters.Project.Id, dataPointId, "Output");

			// A SCADA linked variable also receives the data point id and the project id, beside
			// the URI set above.
			if (linkedVariable is LinkedScadaVariable sv)
			{
				sv.DpId = dataPointId;
				sv.ProjectId = parameters.Project.Id;
			}
		}

		/// <summary>
		/// The bundle takes the template array as input and starts at ExportScadaSchemasStartTask.
		/// It ends at FinalizeDpTableTemplateTask, whose returned DpTableTemplate becomes the
		/// bundle result.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildScadaBundleParameters, DpTableTemplate, HmiGraphicTemplate[]> Bundle = new TaskBundleDefinition<BuildScadaBundleParameters, DpTableTemplate, HmiGraphicTemplate[]>(ExportScadaSchemasStartTask, FinalizeDpTableTemplateTask);

		/// <summary>
		/// Forwards validation results to the owner emitter. When a caller names no items, it
		/// attaches the schema's template item so the result points at that schema.
		/// </summary>
		private class SchemaProxyResultEmitter : IValidationResultEmitter
		{
			private Item m_GraphicalTemplate;
			private IValidationResultEmitter m_Owner;

			public SchemaProxyResultEmitter(IValidationResultEmitter owner, Item graphicalTemplate)
			{
				m_GraphicalTemplate = graphicalTemplate;
				m_Owner = owner;
			}

			public void EmitValidationResult(
				ValidationResult validationResult,
				Item[] subItems = null,
				Int32 line = -1,
				Int32 column = -1,
				PropertyDefinitionBase property = null,
				params FactoryPrototypeSetter[] traceProps
			)
			{
				// Only a null item array is replaced. An explicit array, even an empty one, is
				// passed through unchanged.
				m_Owner.EmitValidationResult(
					validationResult,
					subItems ?? GetSubItems(),
					line,
					column,
					property,
					traceProps
				);
			}

			/// <summary>
			/// Returns a new one-element array on each call.
			/// </summary>
			private Item[] GetSubItems()
			{
				return new Item[] { m_GraphicalTemplate };
			}
		}
	}
}
