/*
 * Exports the pages of an HMI graphical template through a chain of build tasks. Visible pages are
 * registered first. The variables bound to their gadgets are then resolved into offset data and
 * connection variables, and each page gets an export model and a result name. The files that
 * gadgets reference are collected, grouped by identical content and copied into per-type folders
 * of the working directory. The tasks share state through the parameters object and its workspace
 * under the string keys below, each work item paired with a sync object that is locked around
 * access. Each file stage reads the work item the previous one writes, and its Task attribute
 * names that previous task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System.Xml;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.HmiData;
using IdMap = RALROVO.SharkPLC.IDE.Definitions.CompilationModel.IdMap;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{

	/// <summary>
	/// Export tasks related to export of HMI graphical templates.
	/// </summary>
	public static class HmiGraphicalTemplateExportTasks {

		#region Task Results

		public const string OutputFilesKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.OutputFiles";

		/// <summary>
		/// Holds the List&lt;RelatedFileInfo&gt; filled by RegisterRelatedFilesImpl; the same file
		/// can appear many times when several gadgets reference it.
		/// </summary>
		public const string RelatedFilesKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.RelatedFiles";

		/// <summary>
		/// Holds the map built by FindDuplicitFiles from each duplicate file's full path to the
		/// full path of the earlier file with identical bytes.
		/// </summary>
		public const string DuplicitFilesKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.DuplicitFiles";

		/// <summary>
		/// HashSet of related files that exist and are not duplicates of another file, filled by
		/// RegisterRelatedFilesPhase2Impl.
		/// </summary>
		public const string UniqueRelatedFilesKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.UniqueRelatedFiles";

		/// <summary>
		/// HashSet of related files whose path is a key of the duplicate map; they reuse the
		/// content uri of their original instead of being copied.
		/// </summary>
		public const string DuplicitRelatedFilesKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.DuplicitRelatedFiles";

		/// <summary>
		/// Dictionary from a source file's full path to its relative content Uri, filled at the end
		/// of RegisterRelatedFilesPhase3Impl.
		/// </summary>
		public const string ResourceFilePathsKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.ResourceFilePaths";

		/// <summary>
		/// Per-page work items: the export page model, and the "{page Id}.page" result name stored
		/// with it.
		/// </summary>
		public const string PageModelKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.PageWorkSpaceKeys.PageModel";
		public const string PageResultNameKey =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.PageWorkSpaceKeys.PageResultName";

		#endregion

		#region Task naming definitions

		public const string RegisterPagesTask =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.RegisterPages";

		public const string RegisterPageVariablesTask =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.RegisterPageVariables";

		public const string RegisterRelatedFilesTask =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.RegisterRelatedFiles";

		public const string FindDuplicitFilesTask = 
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.FindDuplicitFiles";

		public const string PrepareRelatedFilesTask =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.PrepareRelatedFiles";

		public const string ProcessRelatedFilesTask =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.ProcessRelatedFiles";

		public const string CreatePageModelsTask =
			"RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.CreatePageModels";

		#endregion

		#region Register pages task

		/// <summary>
		/// Main Register Pages bundle definition
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> RegisterPagesBundle =
			new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(RegisterPagesTask);

		/// <summary>
		/// Registers target graphical pages
		/// </summary>
		/// <param name="parameters"></param>
		[Task(RegisterPagesTask)]
		// ReSharper disable once UnusedMember.Local
		private static void RegisterPagesImpl(BuildHmiGraphicTemplateBundleParameters parameters) {
			// Only graphic page views whose visible property is set are exported, and
			// ExportStarted is called on each one before it is registered.
			var ct = parameters.TemplateEditor;
			int idx = 0;
			foreach (var pageView in ct.Pages) {
				if (pageView is IGraphicEditorGraphicPageView gpv) {
					if (GraphicEditorPageBaseProperties.VisibleProperty.Get(gpv.WrappedItem)) {
						gpv.ExportStarted();
						parameters.RegisterPage(gpv, idx);
					}
				}
				// The index counts every page in the editor, including hidden and non-graphic
				// ones. For pages [visible, hidden, visible], the registered indices are 0 and 2.
				++idx;
			}
		}

		#endregion

		#region Register page variables task

		public static void WriteVariable(
			BuildHmiGraphicTemplateBundleParameters parameters,
			RALROVO.ApplicationModel.Infrastructure.Document.Item variableSource,
			ItemReference variableSourceRef,
			RALROVO.SharkPLC.IDE.HmiData.Connection connection, 
			LinkedVariable linkedVariable, 
			IGraphicEditorPageView page,
			HmiLinkBase link,
			HmiExportOffsetCache offsetCache) {

			// The image and id map belong to the variable source device and are passed to the
			// offset cache; the id map is offered both as IdMap and as CommunicationUidSection,
			// and whichever cast fails arrives as null.
			var img = parameters.GetRetrieveImage(variableSource);
			var idMap = parameters.GetRetrieveIdMap(variableSource);

			HmiOffsetData offsetData = null;

			// Device-variable links wrap an inner link. Offset, history and time zone lookups use
			// the inner link, while the RTC/device test below uses the outer link.
			var link2 = link is IHmiDeviceVariableLink link1 ? link1.InnerLink : link;

			// RTC links, and links whose exact type is DeviceLink (not a subclass, since GetType
			// is compared), read no PLC offset; they map to a system date-time variable for a time
			// zone source.
			if (link is DeviceRTCLink || link.GetType().Equals(typeof(DeviceLink))) {
				// Only an RTC link whose target is an Item supplies its own time zone source; a
				// plain DeviceLink always gets the default.
				string timeZoneSource =
						(link as DeviceRTCLink)?.TargetObject is Item t ? CommonMetadataProperties.TimeZoneSource.Get(t)
							: CommonMetadataProperties.TimeZoneSource.DefaultValue;
				var sv = parameters.GetCreateSystemDateTimeVariable(variableSourceRef, timeZoneSource);
				linkedVariable.Uri = new System.Uri($"varRef://{connection.Name}/{sv.Name}");
				parameters.RegisterPageVariable(page, linkedVariable, sv, connection, true);
			} else {
				// Try to retrieve offset data
				offsetData =
					offsetCache.GetCreateHmiOffsetData(
						link2,
						img,
						idMap as IdMap,
						variableSource,
						idMap as CommunicationUidSection);
				// Offset data is stored on the linked variable even when it is null or incorrect.
				// In that case the method returns without registering anything, so Uri and
				// HistoryId are left as they were.
				linkedVariable.OffsetData = offsetData;
				if (offsetData == null || !offsetData.IsCorrect) {
					return;
				}

				//Retrieve History ID
				var historyId = parameters.GetRetrieveHistoryId(
					variableSource,
					link2 as IHmiExportableVariableLink,
					offsetData
				);
				linkedVariable.HistoryId = historyId;

				// As with the RTC case, the time zone comes from the inner link's target item when
				// it is an Item, otherwise the default is used.
				string timeZone = (link2 as IHmiExportableVariableLink)?.TargetObject is Item t ?
					CommonMetadataProperties.TimeZoneSource.Get(t) : CommonMetadataProperties.TimeZoneSource.DefaultValue;

				var v = parameters.GetCreateVariable(variableSourceRef, offsetData, timeZone);
				linkedVariable.Uri = new System.Uri($"varRef://{connection.Name}/{v.Name}");
				parameters.RegisterPageVariable(page, linkedVariable, v, connection, false);
			}

		}

		/// <summary>
		/// Main Register Page Variables bundle definition
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> RegisterPageVariablesBundle =
			new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(RegisterPageVariablesTask);

		/// <summary>
		/// Registers page variables
		/// </summary>
		/// <param name="parameters"></param>
		[Task(RegisterPageVariablesTask)]
		// ReSharper disable once UnusedMember.Local
		private static void RegisterPageVariablesImpl(BuildHmiGraphicTemplateBundleParameters parameters) {
			var pages = parameters.GetRegisteredPages();
			// On self export every link uses the target device as its source. Otherwise only
			// DeviceLink links name a source, and any other link type ends in the connection error
			// below.
			bool selfExport = parameters.IsSelfExport();
			var refTargetDevice = parameters.TargetDevice.GetRef();

			// One offset cache serves all pages and gadgets of this run and is disposed when the
			// method ends.
			using var masterCache = new HmiExportOffsetCache();

			// Add variables 
			foreach (var pageView in pages) {
				if (pageView is IGraphicEditorGraphicPageView gpv) {
					// Register all gadget variables
					foreach (var gadgetView in gpv.AllGadgets) {

						if (gadgetView is ILinkedVariables il) {
							// Iterate via all linked variables
							foreach (LinkedVariable linkedVariable in il.LinkedVariables) {
								var link = linkedVariable.HmiLinkBase;
								// Linked variables without a link are skipped without any
								// validation message.
								if (link != null) {
									// On self export the target device is the variable source
									ItemReference variableSourceRef = null;

									if (selfExport) {
										variableSourceRef = refTargetDevice;
									} else if(link is DeviceLink dvl) {
										variableSourceRef = dvl.ItemReference;
									}

									Connection connection;
									var variableSource = variableSourceRef?.Element;

									// Try to retrieve
									if (variableSourceRef == null ||
										variableSource == null ||
										!parameters.TryGetConnection(variableSourceRef, out connection)) {
										GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(
											parameters,
											gadgetView.WrappedItem,
											ValidationResult.CreateError(HmiTemplateValidationErrors.CreateUnableToWriteConnection(variableSourceRef)),
											linkedVariable.Property
										);
									} else {
										WriteVariable(parameters, variableSource, variableSourceRef, connection, linkedVariable, pageView, link, masterCache);
									}
								}
							}
						}
					}
				}
			}
			
		}

		#endregion

		#region Create page models

		/// <summary>
		/// Builds the name from the file name alone, ignoring its directory, so same-named files
		/// from different folders collide and receive a suffix. The HashSet's own comparer decides
		/// collisions; the set created in phase 3 uses the default, case-sensitive one.
		/// </summary>
		public static string GetValidUniqueFileName(HashSet<string> usedNames, FileInfo file) {
			// Remove all non-english characters
			string name = new string(file.Name.Where(ch => ch <= 128 && !char.IsControl(ch) && !char.IsWhiteSpace(ch)).ToArray());
			// Find unique name
			if (usedNames.Contains(name)) {
				// find new name
				int suffix = 1;
				// The suffix goes before the extension. For example, "a.png"
				// collides and becomes "a_1.png", then "a_2.png". The caller must add the returned
				// name to usedNames, or the next call can return the same name.
				string baseName = Path.GetFileNameWithoutExtension(name);
				// The extension keeps its dot; for a name without one it is empty, so "readme"
				// becomes "readme_1".
				string extension = Path.GetExtension(name);
				string newName = $"{baseName}_{suffix}{extension}";
				// The suffix grows until a free name is found, e.g. with "a.png" and "a_1.png"
				// taken the result is "a_2.png".
				while (usedNames.Contains(newName)) {
					++suffix;
					newName = $"{baseName}_{suffix}{extension}";
				}
				name = newName;
			}
			return name;
		}

		/// <summary>
		/// Main Create Page Models bundle definition
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> CreatePageModelsBundle =
			new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(CreatePageModelsTask);

		/// <summary>
		/// Creates export page models of the registered pages.
		/// </summary>
		/// <param name="parameters"></param>
		[Task(CreatePageModelsTask)]
		// ReSharper disable once UnusedMember.Local
		private static void CreatePageModelsImpl(BuildHmiGraphicTemplateBundleParameters parameters) {
			foreach (var p in parameters.GetRegisteredPages()) {
				if (p is IGraphicEditorGraphicPageView v) {
					// A page whose CreateExportPage returns null gets no model or result name work
					// items.
					var pageModel = v.CreateExportPage();
					if (pageModel != null) {
						parameters.GetCreatePageWorkItem(p, PageModelKey, () => pageModel, out _);
						var ResultName = $"{p.Id}.page";
						parameters.GetCreatePageWorkItem(p, PageResultNameKey, () => ResultName, out _);
					}
				}
			}
		}

		#endregion

		#region Register related files

		/// <summary>
		/// Main Register Page Resources bundle definition
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> RegisterPageResourcesBundle =
			new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(RegisterRelatedFilesTask);

		/// <summary>
		/// Register related files phase
		/// </summary>
		/// <param name="parameters"></param>
		[Task(RegisterRelatedFilesTask)]
		// ReSharper disable once UnusedMember.Local
		private static void RegisterRelatedFilesImpl(BuildHmiGraphicTemplateBundleParameters parameters) {
			var registeredPages = parameters.GetRegisteredPages();
			// The lazy work item holds a tuple of the list and its sync object; every add locks
			// Item2 because other tasks may touch the same item.
			var relatedFiles = parameters.Workspace.GetCreateWorkItemLazy(RelatedFilesKey,() => new List<RelatedFileInfo>());
			foreach (var page in registeredPages) {
				if (page is IGraphicEditorGraphicPageView gpv) {

					foreach (var gadget in gpv.AllGadgets) {
						if (gadget is IRelatedFiles rf) {
							// Add all gadget related files...
							foreach (var relatedFile in rf.RelatedFiles) {
								if (relatedFile != null) {
									// Null entries are skipped, and no de-duplication happens
									// here; that is left to the later stages.
									lock (relatedFiles.Value.Item2) {
										relatedFiles.Value.Item1.Add(relatedFile);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Find duplicit files
		/// </summary>
		/// <param name="parameters"></param>
		[Task(FindDuplicitFilesTask, RegisterRelatedFilesTask)]
		// ReSharper disable once UnusedMember.Local
		private static void FindDuplicitFilesImpl(BuildHmiGraphicTemplateBundleParameters parameters) {
			// If no related-files item exists, DuplicitFilesKey is never set, and the preparation
			// stage then sorts nothing into either set.
			if (parameters.Workspace.TryGetWorkItem(RelatedFilesKey, out List<RelatedFileInfo> files, out var fSync)) {
				Dictionary<string, string> duplicitFiles;
				lock (fSync) {
					// OfType drops entries whose File is null. The list lock stays held while
					// FindDuplicitFiles reads and compares file contents.
					duplicitFiles = FindDuplicitFiles(files.Select(r => r.File).OfType<FileInfo>());
				}
				parameters.Workspace.SetWorkItemValue(DuplicitFilesKey, duplicitFiles);
			}
		}

		/// <summary>
		/// Splits the related files into unique and duplicit ones
		/// </summary>
		/// <param name="parameters"></param>
		[Task(PrepareRelatedFilesTask, FindDuplicitFilesTask)]
		// ReSharper disable once UnusedMember.Local
		private static void RegisterRelatedFilesPhase2Impl(BuildHmiGraphicTemplateBundleParameters parameters) {
			// Both sets are created even when no duplicate map exists, so the copy stage always
			// finds them, possibly empty.
			var uniqueFiles = parameters.Workspace.GetCreateWorkItemLazy(UniqueRelatedFilesKey, () => new HashSet<RelatedFileInfo>());
			var duplicitFiles = parameters.Workspace.GetCreateWorkItemLazy(DuplicitRelatedFilesKey, () => new HashSet<RelatedFileInfo>());

			var registeredPages = parameters.GetRegisteredPages();
			if (parameters.Workspace.TryGetWorkItem(DuplicitFilesKey, out Dictionary<string, string> duplicitDistinctFilesTmp, out var duplicitDistinctSync)) {
				foreach (var page in registeredPages) {
					if (page is IGraphicEditorGraphicPageView gpv) {

						foreach (var gadget in gpv.AllGadgets) {
							if (gadget is IRelatedFiles rf) {
								// Add all gadget related files...
								foreach (var relatedFile in rf.RelatedFiles) {
									if (relatedFile != null) {
										var file = relatedFile.File;
										if (file != null) {
											// Existence is checked again here. A missing file
											// produces a gadget error naming its path and is added
											// to neither set, so it never gets a content uri.
											file.Refresh();
											if (!file.Exists) {
												GraphicalTemplateValidationHelpers.EmitGadgetValidationResult(
													parameters,
													gadget.WrappedItem,
													ValidationResult.CreateError(
														SH.Format(
															HmiTemplateValidationErrors.MissingFile,
															file.FullName)),
													relatedFile.Property);
											} else {
												lock (duplicitDistinctSync) {
													// Only files whose path is a key of the duplicate
													// map (copies of an earlier file) go to the
													// duplicate set; originals and unmatched files go to
													// the unique set.
													if (duplicitDistinctFilesTmp.ContainsKey(file.FullName)) {
														// Duplicit file
														lock (duplicitFiles.Value.Item2) {
															duplicitFiles.Value.Item1.Add(relatedFile);
														}
													} else {
														lock (uniqueFiles.Value.Item2) {
															uniqueFiles.Value.Item1.Add(relatedFile);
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
				}
			}
		}

		/// <summary>
		/// Copies the related files and stores their content uris.
		/// </summary>
		/// <param name="parameters"></param>
		[Task(ProcessRelatedFilesTask, PrepareRelatedFilesTask)]
		// ReSharper disable once UnusedMember.Local
		private static void RegisterRelatedFilesPhase3Impl(BuildHmiGraphicTemplateBundleParameters parameters) {
			// Result of copy action
			var resourceFiles = new Dictionary<string, Uri>();
			// Caches one target directory per content type, so each type's folder path is built
			// once.
			var pathCache = new Dictionary<FileContentType, DirectoryInfo>();

			// Working directory
			var workingDir = parameters.WorkingDirectory;

			// Sets of files to copy and used names

			bool uniqueStatus = parameters.Workspace.TryGetWorkItem(
				UniqueRelatedFilesKey,
				out HashSet<RelatedFileInfo> uniqueFiles,
				out var uniqueSync);

			bool duplicitStatus = parameters.Workspace.TryGetWorkItem(
				DuplicitRelatedFilesKey,
				out HashSet<RelatedFileInfo> duplicitFiles,
				out var duplicitSync);

			bool duplicitDistinctStatus = parameters.Workspace.TryGetWorkItem(
				DuplicitFilesKey,
				out Dictionary<string, string> duplicitDistinctFiles,
				out var duplicitDistinctSync);

			// Names are reserved across all content types, so two files of different types also
			// cannot receive the same target name.
			HashSet<string> usedNames = new HashSet<string>();

			// Unique files
			if (uniqueStatus) {
				lock (uniqueSync) {
					foreach (var relatedFile in uniqueFiles) {
						var file = relatedFile.File;
						// Skipping paths that already have a uri means a file referenced by
						// several gadgets is named and copied once.
						if (file != null && !resourceFiles.ContainsKey(file.FullName)) {
							string targetName = GetValidUniqueFileName(usedNames, file);
							// The name is reserved before copying, so it stays taken even if the
							// copy below fails.
							usedNames.Add(targetName);
							// A file that no longer exists is not copied, but it still receives a
							// content uri below.
							if (file?.Exists ?? false) {
								var dir = pathCache.GetCreate(relatedFile.Type, () => new DirectoryInfo(Path.Combine(workingDir.FullName, relatedFile.Type.GetDirectoryName())));
								FileAccessLock.CreateDirectory(dir);
								FileInfo saveTo = new FileInfo(Path.Combine(dir.FullName, targetName));
								// SVG images go through CopyAndFixSVGFile, which reports its own
								// errors. Other files are copied with overwrite; a failed copy is
								// reported with the target path and message, and the uri is still
								// recorded.
								if((relatedFile.Type == FileContentType.Image) && (saveTo.Extension == ".svg")) {
									CopyAndFixSVGFile(parameters, file, saveTo);
								} else {
									try {
										FileAccessLock.CopyFile(file, saveTo, true);
									} catch (Exception e) {
										parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, saveTo.FullName, e.Message)));
									}
								}
							}
							// Example: an image "C:\img\logo.png" named "logo.png" maps to a
							// relative uri made of the image type's directory name and "logo.png".
							resourceFiles.Add(file.FullName, CreateContentUri(targetName, relatedFile.Type));
						}
					}
				}
			}

			// Duplicit resources - ensure files already added
			if (duplicitStatus && duplicitDistinctStatus) {
				// Duplicates are handled after unique files so their originals already have uris;
				// a duplicate gets the same uri as its original and is never copied.
				lock (duplicitSync) {
					foreach (var relatedFile in duplicitFiles) {
						var file = relatedFile.File;
						if (file != null && !resourceFiles.ContainsKey(file.FullName)) {
							// Try to find orig file
							lock (duplicitDistinctSync) {
								// If the original has no uri, for example because it was missing
								// during preparation, the duplicate gets no entry.
								if (duplicitDistinctFiles.TryGetValue(file.FullName, out var origFile) &&
									resourceFiles.TryGetValue(duplicitDistinctFiles[file.FullName], out var value)) {
									resourceFiles.Add(file.FullName, value);
								}
							}
						}
					}
				}
			}

			// Write resource file paths
			var relativeFilePaths = parameters.Workspace.GetCreateWorkItem(
				ResourceFilePathsKey,
				() => new Dictionary<string, Uri>(),
				out var syncResourceFiles);
			
			// Results are merged into the shared resource-paths item under its own lock, so other
			// readers of that item see the whole set of entries.
			lock (syncResourceFiles) {
				foreach (KeyValuePair<string, Uri> resourceFile in resourceFiles) {
					relativeFilePaths.Add(resourceFile.Key, resourceFile.Value);
				}
			}

		}

		public static void CopyAndFixSVGFile(IValidationResultEmitter emitter, FileInfo file, FileInfo saveFile) {
			try {
				// Opens the source for reading and the target for creation with no sharing, then
				// passes both streams to the action in that order.
				FileAccessLock.PerformMultiActionSafe(
					new[] { file, saveFile },
					new[] { FileMode.Open, FileMode.Create },
					new[] { FileAccess.Read, FileAccess.ReadWrite },
					new[] { FileShare.Read, FileShare.None },
					streams =>{
						var source = streams[0];
						var target = streams[1];

						if(source == null || target == null) {
							// A missing stream becomes a FileNotFoundException naming the affected
							// file, which the outer catch turns into a validation error.
							throw new FileNotFoundException(source == null ? file.FullName : saveFile.FullName);
						}

						bool copyBytes = true;
						if (SvgCache.TryLoadDocument(source, out var document)) {
							// The document is rewritten only when it parses and FixSvgDimensions
							// reports a change. Unparsable SVGs and SVGs that need no change are
							// copied byte for byte.
							if (SvgCache.FixSvgDimensions(document)) {
								// Fix document properties to solve 
								//   https://stackoverflow.com/questions/77750139/net8-0-windows-svg-image-cannot-be-loaded-unless-image-width-height-attribut
								// ReSharper disable once CanSimplifyTypeofCheckToNotNull
								if(document is XmlDocument xmlDocument) {
									// The writer is disposed at the end of this block, which
									// flushes the rewritten document into the target stream.
									using var xml = XmlWriter.Create(target);
									xmlDocument.WriteTo(xml);
									copyBytes = false;
								} else {
									// A document type other than XmlDocument ends in an error
									// report rather than a silent copy.
									throw new NotImplementedException(document.GetType().FullName);
								}
							}
						}

						if(copyBytes) {
							// Loading the document may have consumed the source stream, so it is
							// rewound before the raw copy.
							source.Seek(0, SeekOrigin.Begin);
							source.CopyTo(target);
						}
					},
					null,
					(opt, f, e) => { 
						// Only the Throw option rethrows, which then reaches the catch below;
						// failures under other options are dropped here.
						if(opt == ExceptionHandlingOption.Throw) {
							e.ThrowPreserved();
						}
					});
			} catch (Exception e) {
				// Every failure is reported as a validation error with the source path and the
				// exception, instead of propagating to the caller.
				emitter.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiGraphicTemplateExportErrors.UnableToProcessSVGImage, file?.FullName, e)));
			}
		}

		#endregion

		#region Duplicit files

		public static Uri CreateContentUri(string filename, FileContentType contentType) {
			// Joins the type's directory name and the file name, then converts backslashes to
			// forward slashes so the relative uri is the same on any path separator.
			return new Uri(Path.Combine(contentType.GetDirectoryName(), filename).Replace("\\", "/"), UriKind.Relative);
		}

		public static Dictionary<string, string> FindDuplicitFiles(IEnumerable<FileInfo> files) {

			Dictionary<string, string> result = new Dictionary<string, string>();


			// Duplicates of the same full path are removed first. Sorting by length, with missing
			// files counted as 0, puts equal-size files next to each other, and OrderBy keeps the
			// input order among equal lengths.
			var orderedFiles = files.DistinctBy(fileInfo => fileInfo.FullName).OrderBy(file => file.Exists ? file.Length : 0);

			var orderedList = orderedFiles.ToList();
			foreach (FileInfo fileInfo in orderedList) {
				// Refresh makes the Exists and Length checks in CompareFiles reflect the current
				// disk state.
				fileInfo.Refresh();
			}

			for (int i = 0; i < orderedList.Count - 1; ++i) {
				for (int j = i + 1; j < orderedList.Count; ++j) {
					// Each file maps to the first earlier file that matches, e.g. identical
					// 100-byte a.png and b.png plus a 200-byte c.png give {b.png → a.png}. A null
					// result (missing or unreadable) counts as no match.
					if (CompareFiles(orderedList[i], orderedList[j]).GetValueOrDefault() && !result.ContainsKey(orderedList[j].FullName)) {
						result.Add(orderedList[j].FullName, orderedList[i].FullName);
					}
				}
			}

			return result;
		}

		internal static bool? CompareFiles(FileInfo file1, FileInfo file2) {
			// Null means "cannot tell", so FindDuplicitFiles treats such pairs as different.
			if (!file1.Exists || !file2.Exists) {
				return null;
			}

			if (file1.Length != file2.Length) {
				return false;
			}

			// Read failures are silenced by the empty handler and show up only as null data; both
			// files are read fully into memory.
			var bytes1 = file1.ReadDataSafe(onFinalFailureAction: (option, e) => { });
			var bytes2 = file2.ReadDataSafe(onFinalFailureAction: (option, e) => { });
			if (bytes1 == null || bytes2 == null) {
				return null;
			}

			return CompareBytes(bytes1, bytes2);
		}

		public static bool CompareBytes(byte[] bytes1, byte[] bytes2) {
			if (bytes1 == null || bytes2 == null) {
				// Two null arrays count as equal, one null array as different.
				return bytes1 == bytes2;
			}

			if (bytes1.Length != bytes2.Length) {
				return false;
			}

			for (int i = 0; i < bytes1.Length; ++i) {
				if (bytes1[i] != bytes2[i]) {
					return false;
				}
			}

			return true;
		}

		#endregion

	}


}
