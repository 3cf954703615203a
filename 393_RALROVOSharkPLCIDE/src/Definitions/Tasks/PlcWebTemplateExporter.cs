/*
 * Exports a web panel HMI template for a target device as a chain of tasks that share one
 * workspace. The first tasks register the connection, default user and culture, then fill a clean
 * output folder with the embedded web panel resources. Later tasks collect user features, page
 * variables, alarm points and credentials into a shared web config, and the last ones write the
 * page models, webconfig.json and hmisettings.xml and gzip whatever is left. Each task runs after
 * the tasks named in its attribute, and several are forwarded to TerminalDisplayTemplateExporter.
 * Shared objects live in the workspace under string keys, each with its own lock object, and every
 * read or change of them happens under that lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Primitives;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Text.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Model.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.Model.Definitions.CodeModel.PouImplementation;
using RALROVO.SharkPLC.Compiler.Model.Language.IL.Definition;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Core.Service;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CommonModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel.WebPanel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiTemplateExportTasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;
using Image = RALROVO.SharkPLC.ImageParser.Image;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static partial class PlcWebTemplateExporter
	{
		/// <summary>
		/// One alarm found by the type scan: the top-level variable that holds it, the path from
		/// that variable down to the alarm, and its offset from the start of that variable, in the
		/// units used by the type sizes.
		/// </summary>
		private struct AlarmPointInfo
		{
			/// <summary>
			/// Empty for a variable that is itself of the alarm type; left unset when the scan runs
			/// with writeFieldPath off.
			/// </summary>
			public IIdentifier FieldPath;

			public VariableSection RootVariable;

			public uint Offset;
		}

		/// <summary>
		/// An embedded web panel resource together with the folder it is extracted to.
		/// </summary>
		private struct WebpanelFile
		{
			public string ResourceName;

			public WebpanelDirectory Directory;
		}

		/// <summary>
		/// Maps a manifest resource name prefix to a folder path below the export root; an empty
		/// path means the root itself.
		/// </summary>
		private class WebpanelDirectory
		{
			public string ResourcePrefix;

			public string[] DirectoryPath;
		}

		/// <summary>
		/// Segment placed in a field path when the scan descends into a function block's parent
		/// block.
		/// </summary>
		private static readonly IIdentifier m_BaseIdentifier;

		/// <summary>
		/// Task bundle that starts at CreatePlcWebTemplateStartTask; the rest of the export follows
		/// through the dependencies declared on each task.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> Bundle;

		/// <summary>
		/// Task names; each equals the first argument of the Task attribute on the matching method,
		/// and other tasks use the same strings to declare which tasks they run after.
		/// </summary>
		public const string CreatePlcWebTemplateStartTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePlcWebTemplateStart";

		public const string InitExportDirectoryTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.InitExportDirectory";

		public const string ExportDirectoryCustomizationTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportDirectoryCustomizationTask";

		public const string RegisterPlcWebFeaturesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebFeatures";

		public const string RegisterPlcWebPagesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebPages";

		public const string ValidateDataModelTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateDataModel";

		public const string RegisterPageVariablesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPageVariables";

		public const string RegisterPageResourcesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPageResources";

		public const string ClosePageVariablesStorageTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ClosePageVariablesStorage";

		public const string CreateWebConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateWebConfig";

		public const string WriteVariablesToWebConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteVariablesToWebConfig";

		public const string CreatePageExportModelsTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePageExportModels";

		public const string WriteUsersToWebConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteWebConfigUsers";

		public const string WriteAlarmPointsToWebConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteAlarmPointsToWebConfig";

		public const string ExportWebConfigTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportWebConfig";

		public const string UpdateResourcePathsTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.UpdateResourcePaths";

		public const string ValidateExportModelTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateExportModel";

		public const string ExportHmiSettingsTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportHmiSettings";

		public const string ExportTemplatePagesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportTemplatePages";

		public const string ZipWorkingDirectoryTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateZippedExport";

		public const string ValidateExportFilesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateExportFiles";

		/// <summary>
		/// Each FeatureMapKey pairs a group prototype with a write-only flag and is set in the
		/// static constructor; the Key constants are the names the features get in the feature map
		/// and in the web config.
		/// </summary>
		public static readonly FeatureMapKey SystemLogFeatureKey;

		public const string SystemLogKey = "SystemLog";

		public static readonly FeatureMapKey ReadAlarmsFeatureKey;

		public const string ReadAlarmsKey = "ReadAlarms";

		public static readonly FeatureMapKey AcknowledgeAlarmsFeatureKey;

		public const string AcknowledgeAlarmsKey = "AckAlarms";

		public static readonly FeatureMapKey ReadSystemConfigurationFeatureKey;

		public const string ReadSystemConfigurationKey = "ReadSystemConfiguration";

		public static readonly FeatureMapKey WriteSystemConfigurationFeatureKey;

		public const string WriteSystemConfigurationKey = "WriteSystemConfiguration";

		public static readonly FeatureMapKey WriteRTCFeatureKey;

		public const string WriteRTCKey = "WriteRTC";

		/// <summary>
		/// Token in the index page that ModifyIndexFile replaces with the export time.
		/// </summary>
		private const string WebPanelVersionString = "$webpanelVersion$";

		/// <summary>
		/// Suffix given to compressed output files.
		/// </summary>
		public const string GZIP_EXT = ".gz";

		/// <summary>
		/// Name fragments of files that stay uncompressed; CanBeZipped looks for them anywhere in
		/// the full path.
		/// </summary>
		private static HashSet<string> m_NonGzippableFiles;

		private static Assembly m_LocalAssembly;

		/// <summary>
		/// Built on first use by EnsureWebpanelMeta and null until then.
		/// </summary>
		private static WebpanelFile[] m_WebpanelFiles;

		private static WebpanelDirectory m_WebpanelRoot;

		private static WebpanelDirectory[] m_WebpanelDirectories;

		// An alarm variable's communication uid, as the HMI offsets resolve it (the id map of a
		// controller or the uid section of a data source); 0 when the variable has none.
		private static uint GetCommUid(VariableSection section, object idMap)
		{
			HmiExportOffsetCache.GetUID(section.GetFullNameIdentifier(), idMap as RALROVO.SharkPLC.IDE.Definitions.CompilationModel.IdMap, idMap as CommunicationUidSection, out uint uid);
			return uid;
		}

		/// <summary>
		/// Lists the alarm points of one device image for the web config. When the metadata
		/// document has an alarms node, its entries are the only source and the image is not
		/// scanned; otherwise the image variables are scanned for the alarm type. Comm ids are
		/// cached per variable section, so each one is resolved only once. Length is always the
		/// alarm type size. The result is lazy, so nothing runs until it is enumerated.
		/// </summary>
		private static IEnumerable<AlarmPointVariable> PrepareAlarmPoints(Image image, DataTypeSection alarmType, MetadataDocument metaDocument, object idMap, bool useVmForDescription)
		{
			Dictionary<VariableSection, uint> commIds = new Dictionary<VariableSection, uint>();
			if (metaDocument != null)
			{
				XmlNode alarmPointsNode = (metaDocument as XmlDocument).DocumentElement.SelectSingleNode("alarms");
				if (alarmPointsNode != null)
				{
					XmlNodeList alarmPointElements = alarmPointsNode.SelectNodes("a");
					foreach (XmlElement alarmElement in alarmPointElements)
					{
						string alarmName = alarmElement.GetAttribute("name") ?? string.Empty;
						string alarmIdString = alarmElement.GetAttribute("id");
						string alarmOffsetString = alarmElement.GetAttribute("offset");
						string alarmDescription = alarmElement.GetAttribute("description") ?? string.Empty;
						// Entries without a numeric id and offset are skipped. An id with no
						// matching variable section still yields a point, with CommId 0.
						if (!string.IsNullOrEmpty(alarmIdString) && !string.IsNullOrEmpty(alarmOffsetString) && uint.TryParse(alarmIdString, out var alarmId) && uint.TryParse(alarmOffsetString, out var alarmOffset))
						{
							uint commId = 0u;
							VariableSection section = image.GetSectionForUID(alarmId) as VariableSection;
							if (section != null)
							{
								commId = commIds.GetCreate(section, () => GetCommUid(section, idMap));
							}
							yield return new AlarmPointVariable
							{
								CommId = commId,
								Offset = alarmOffset,
								Name = alarmName,
								Description = alarmDescription,
								Length = (uint)alarmType.Size
							};
						}
					}
					// Ends here even when no entry was usable, so the image scan below runs only
					// for documents without an alarms node.
					yield break;
				}
			}
			IEnumerable<AlarmPointInfo> alarmPoints = FindAlarmPoints(alarmType, image.Variables);
			foreach (AlarmPointInfo alr in alarmPoints)
			{
				AlarmPointVariable ap = new AlarmPointVariable();
				ICompoundIdentifier alarmPointIdent = alr.RootVariable.GetFullNameIdentifier();
				string alarmDescription2 = null;
				// Descriptions come from the variable model only when asked for. The reference is
				// built from the root name, the field path and the enclosing module name, which is
				// empty when there is none.
				if (useVmForDescription)
				{
					VariableModelReference variableModelRef = VariableModelReference.Create(alarmPointIdent, alr.FieldPath.OptEscapedValue, GetModuleName(alr.RootVariable));
					if (variableModelRef != null && variableModelRef.IsResolved)
					{
						alarmDescription2 = CommonMetadataProperties.DescriptionProperty.Get(variableModelRef.Element);
					}
				}
				// A missing description becomes an empty string, so every point carries a string.
				if (string.IsNullOrEmpty(alarmDescription2))
				{
					alarmDescription2 = string.Empty;
				}
				ap.Description = alarmDescription2;
				ap.CommId = commIds.GetCreate(alr.RootVariable, () => GetCommUid(alr.RootVariable, idMap));
				ap.Offset = alr.Offset;
				// The name joins the root's full name and the field path text directly; the path
				// starts with its own operator, a point or an index, so no separator is added
				// here.
				ap.Name = alarmPointIdent.OptEscapedValue + alr.FieldPath.OptEscapedValue;
				ap.Length = (uint)alarmType.Size;
				yield return ap;
			}
		}

		/// <summary>
		/// Climbs the parents of the variable and returns the name of the nearest namespace that is
		/// a module, or an empty string when none is found. The variable itself is never tested.
		/// </summary>
		private static string GetModuleName(VariableSection rootVariable)
		{
			ProgramPartSection parentSection = rootVariable;
			while (parentSection.ParentSection != null)
			{
				parentSection = parentSection.ParentSection;
				if (parentSection is NamespaceSection ns && ns.IsModule())
				{
					return ns.Name;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Scans every variable. A variable of the alarm type is a point at offset 0, and a
		/// variable of a type at least as large is searched inside. A type whose full search yields
		/// nothing goes into deadEnds, so later variables of that type are skipped. The set is
		/// shared with the recursive search, so dead ends found deep inside one variable speed up
		/// all the others.
		/// </summary>
		private static IEnumerable<AlarmPointInfo> FindAlarmPoints(DataTypeSection alarmType, IList<VariableSection> variables)
		{
			HashSet<DataTypeSection> deadEnds = new HashSet<DataTypeSection>();
			foreach (VariableSection variable in variables)
			{
				DataTypeSection variableType = variable.Type;
				if (variableType == alarmType)
				{
					yield return new AlarmPointInfo
					{
						RootVariable = variable,
						FieldPath = CanonicalIdentifier.Empty,
						Offset = 0u
					};
				}
				else if (variableType.Size >= alarmType.Size && !deadEnds.Contains(variableType))
				{
					bool any = false;
					IEnumerable<AlarmPointInfo> alarmPoints = FindAlarmPoints(variableType, variable, 0u, alarmType, new List<object>(), deadEnds);
					foreach (AlarmPointInfo alrPoint in alarmPoints)
					{
						any = true;
						yield return alrPoint;
					}
					// The type is marked only after the nested iterator has run to its end, so it
					// is marked dead only when it really held nothing.
					if (!any)
					{
						deadEnds.Add(variableType);
					}
				}
			}
		}

		/// <summary>
		/// Yields the alarm points inside a value of type that sits at parentOffset within the root
		/// variable. fieldPath is one list shared along the whole recursion: each step appends its
		/// segment, yields, and removes the segment again once the caller resumes, so a point's
		/// path has to be taken at the moment it is yielded. With writeFieldPath off the path is
		/// still kept up to date but no identifier is built; the array case uses this to collect a
		/// path relative to a single element.
		/// </summary>
		private static IEnumerable<AlarmPointInfo> FindAlarmPoints(DataTypeSection type, VariableSection variable, uint parentOffset, DataTypeSection alarmType, List<object> fieldPath, HashSet<DataTypeSection> deadEnds, bool writeFieldPath = true)
		{
			if (type is ArraySection arraySection)
			{
				DataTypeSection elementType = arraySection.Type;
				// Array of alarms gives one point per element. Example: element size 4, LowIndex
				// 1, three elements and parentOffset 8 give offsets 8, 12 and 16 with path indexes
				// 1, 2 and 3.
				if (elementType == alarmType)
				{
					for (int j = 0; j < arraySection.Count; j++)
					{
						AlarmPointInfo alr = new AlarmPointInfo
						{
							RootVariable = variable,
							Offset = (uint)(j * elementType.Size) + parentOffset
						};
						AppendArrayIndexToFieldPath(arraySection.LowIndex + j, fieldPath);
						if (writeFieldPath)
						{
							IIdentifier fpIdent = CasePreservingCompoundIdentifier.Create(fieldPath, false);
							alr.FieldPath = fpIdent;
						}
						yield return alr;
						PopArrayIndexFromFieldPath(arraySection.LowIndex + j, fieldPath);
					}
				}
				else if (elementType.Size >= alarmType.Size && !deadEnds.Contains(elementType))
				{
					bool any = false;
					List<object> subPath = new List<object>();
					IEnumerable<AlarmPointInfo> alarmPoints = FindAlarmPoints(elementType, variable, 0u, alarmType, subPath, deadEnds, writeFieldPath: false);
					// subPath is read while the nested iterator is paused at its yield, so it
					// still holds the path of the point just found inside one element.
					foreach (AlarmPointInfo alrPoint in alarmPoints)
					{
						any = true;
						for (int j = 0; j < arraySection.Count; j++)
						{
							AlarmPointInfo alr2 = new AlarmPointInfo
							{
								RootVariable = variable,
								Offset = alrPoint.Offset + (uint)(j * elementType.Size) + parentOffset
							};
							// The element index and subPath are merged into fieldPath for this
							// point and taken out again after the yield.
							MergeArrayFieldPath(fieldPath, arraySection.LowIndex + j, subPath);
							if (writeFieldPath)
							{
								IIdentifier fpIdent = CasePreservingCompoundIdentifier.Create(fieldPath, false);
								alr2.FieldPath = fpIdent;
							}
							yield return alr2;
							UnmergeArrayFieldPath(fieldPath, arraySection.LowIndex + j, subPath);
						}
					}
					if (!any)
					{
						deadEnds.Add(elementType);
					}
				}
				// Arrays have no fields, so the struct and block handling below never sees them.
				yield break;
			}
			IEnumerable<FieldDescriptor> fields = null;
			if (type is StructSection structType)
			{
				fields = structType.Fields;
			}
			// A function block also searches its parent block first, with the same start offset
			// and a base segment in the path, before its own fields.
			if (type is FBSection fbType)
			{
				fields = fbType.Fields;
				DataTypeSection blockBase = fbType.ParentFB;
				if (blockBase != null && !deadEnds.Contains(blockBase))
				{
					IIdentifier baseIdent = m_BaseIdentifier;
					AppendToFieldPath(baseIdent, fieldPath);
					bool any2 = false;
					IEnumerable<AlarmPointInfo> alarmPoints2 = FindAlarmPoints(blockBase, variable, parentOffset, alarmType, fieldPath, deadEnds, writeFieldPath);
					foreach (AlarmPointInfo alrPoint2 in alarmPoints2)
					{
						any2 = true;
						yield return alrPoint2;
					}
					if (!any2)
					{
						deadEnds.Add(blockBase);
					}
					PopFromFieldPath(baseIdent, fieldPath);
				}
			}
			if (fields == null)
			{
				yield break;
			}
			// Each field is either an alarm point itself or, when it is large enough and not a
			// dead end, searched with its offset added. Example: a field at offset 12 inside a
			// value at parentOffset 40 puts a direct alarm at 52.
			foreach (FieldDescriptor field in fields)
			{
				if (field.Type == alarmType)
				{
					AlarmPointInfo alr3 = new AlarmPointInfo
					{
						RootVariable = variable,
						Offset = parentOffset + (uint)field.Offset
					};
					IIdentifier fieldIdent2 = field.GetNameIdentifier();
					AppendToFieldPath(fieldIdent2, fieldPath);
					if (writeFieldPath)
					{
						IIdentifier fpIdent = CasePreservingCompoundIdentifier.Create(fieldPath, false);
						alr3.FieldPath = fpIdent;
					}
					yield return alr3;
					PopFromFieldPath(fieldIdent2, fieldPath);
				}
				else
				{
					if (field.Type.Size < alarmType.Size || deadEnds.Contains(field.Type))
					{
						continue;
					}
					IIdentifier fieldIdent = field.GetNameIdentifier();
					AppendToFieldPath(fieldIdent, fieldPath);
					bool any = false;
					IEnumerable<AlarmPointInfo> alarmPoints = FindAlarmPoints(field.Type, variable, parentOffset + (uint)field.Offset, alarmType, fieldPath, deadEnds, writeFieldPath);
					foreach (AlarmPointInfo alrPoint in alarmPoints)
					{
						any = true;
						yield return alrPoint;
					}
					if (!any)
					{
						deadEnds.Add(field.Type);
					}
					PopFromFieldPath(fieldIdent, fieldPath);
				}
			}
		}

		/// <summary>
		/// Adds one element index and the path found inside that element to basePath. Consecutive
		/// indexes form one multi-index operator: a trailing array operator on basePath is
		/// extended, and a leading array operator in subPath is folded in as well. Example:
		/// basePath ending in [2], index 5 and subPath [7] .x give [2,5,7] .x; basePath ending in a
		/// field, index 5 and subPath .x give [5] .x. subPath must not be empty.
		/// </summary>
		private static void MergeArrayFieldPath(List<object> basePath, int index, List<object> subPath)
		{
			int i = 0;
			int baseLastIndex = basePath.Count - 1;
			List<int> indexes = new List<int>();
			if (baseLastIndex > -1 && basePath[baseLastIndex] is ArrayOperator ao)
			{
				indexes.AddRange(ao.Indexes);
			}
			indexes.Add(index);
			if (subPath[0] is ArrayOperator ao2)
			{
				indexes.AddRange(ao2.Indexes);
				i = 1;
			}
			if (baseLastIndex > -1 && basePath[baseLastIndex] is ArrayOperator)
			{
				basePath[baseLastIndex] = new ArrayOperator(indexes.ToArray());
			}
			else
			{
				basePath.Add(new ArrayOperator(indexes.ToArray()));
			}
			for (int n = i; n < subPath.Count; n++)
			{
				basePath.Add(subPath[n]);
			}
		}

		/// <summary>
		/// Takes back what MergeArrayFieldPath added, using subPath's length to find where the
		/// array operator sits. Everything after that operator is removed, and the operator itself
		/// is either removed or rebuilt with fewer indexes.
		/// </summary>
		private static void UnmergeArrayFieldPath(List<object> basePath, int index, List<object> subPath)
		{
			// The merged operator sits just before the copied part of subPath; when subPath began
			// with its own operator, that one was folded in rather than copied, so the position
			// moves one place on.
			int prefixLast = basePath.Count - subPath.Count - 1;
			bool deleteArrayOp = false;
			bool merged = false;
			if (subPath[0] is ArrayOperator)
			{
				prefixLast++;
				merged = true;
			}
			ArrayOperator arrayOp = (ArrayOperator)basePath[prefixLast];
			if (merged)
			{
				ArrayOperator subArrayOp = (ArrayOperator)subPath[0];
				if (arrayOp.Indexes.Length == 1 + subArrayOp.Indexes.Length)
				{
					deleteArrayOp = true;
				}
				else
				{
					basePath[prefixLast] = new ArrayOperator(arrayOp.Indexes.Take(arrayOp.Indexes.Length - 1 + subArrayOp.Indexes.Length).ToArray());
				}
			}
			else if (arrayOp.Indexes.Length == 1)
			{
				deleteArrayOp = true;
			}
			else
			{
				basePath[prefixLast] = new ArrayOperator(arrayOp.Indexes.ExceptIndex(arrayOp.Indexes.Length - 1));
			}
			for (int n = basePath.Count - 1; n > prefixLast; n--)
			{
				basePath.RemoveAt(n);
			}
			if (deleteArrayOp)
			{
				basePath.RemoveAt(prefixLast);
			}
		}

		/// <summary>
		/// Removes the last index added by AppendArrayIndexToFieldPath: a multi-index operator
		/// loses its last index and a single-index one is dropped. The index argument is not read.
		/// </summary>
		private static void PopArrayIndexFromFieldPath(int index, List<object> fieldPath)
		{
			int lastIndex = fieldPath.Count;
			ArrayOperator ao = (ArrayOperator)fieldPath[lastIndex - 1];
			if (ao.Indexes.Length > 1)
			{
				fieldPath[lastIndex - 1] = new ArrayOperator(ao.Indexes.ExceptIndex(ao.Indexes.Length - 1));
			}
			else
			{
				fieldPath.RemoveAt(lastIndex - 1);
			}
		}

		/// <summary>
		/// Adds index to a trailing array operator or starts a new one, so an array nested directly
		/// in an array ends up as one operator holding both indexes rather than two.
		/// </summary>
		private static void AppendArrayIndexToFieldPath(int index, List<object> fieldPath)
		{
			int lastIndex = fieldPath.Count;
			if (lastIndex > 0)
			{
				if (fieldPath[lastIndex - 1] is ArrayOperator ao)
				{
					fieldPath[lastIndex - 1] = new ArrayOperator(ao.Indexes.AddToEnd(index));
				}
				else
				{
					fieldPath.Add(new ArrayOperator(new int[] { index }));
				}
			}
			else
			{
				fieldPath.Add(new ArrayOperator(new int[] { index }));
			}
		}

		/// <summary>
		/// Removes the two entries AppendToFieldPath added; the identifier argument is not read.
		/// </summary>
		private static void PopFromFieldPath(IIdentifier fieldIdent, List<object> fieldPath)
		{
			int lastIndex = fieldPath.Count;
			fieldPath.RemoveAt(lastIndex - 1);
			fieldPath.RemoveAt(lastIndex - 2);
		}

		/// <summary>
		/// A field segment is always two entries, a point operator followed by the name, and
		/// PopFromFieldPath relies on this.
		/// </summary>
		private static void AppendToFieldPath(IIdentifier fieldIdent, List<object> fieldPath)
		{
			fieldPath.Add(PointCompoundOperator.GetOrCreate());
			fieldPath.Add(fieldIdent);
		}

		/// <summary>
		/// First task of the bundle. It registers the connection to the target device, finds the
		/// default user and the export culture, and stores the first HMI settings in the workspace.
		/// Problems are reported as validation results, and the task carries on with fallbacks.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePlcWebTemplateStart", 141, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void CreatePlcWebTemplateStartImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			Item targetDevice = parameters.TargetDevice;
			ControllerHwCapabilities targetCaps = TerminalProperties.HwCapabilities.Get(targetDevice);
			string webCapsKey = parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform);
			_ = parameters.DeployPlatform;
			parameters.SetSelfExport();
			HmiConnectionData targetConnection;
			try
			{
				targetConnection = new HmiConnectionData(targetDevice, targetDevice);
			}
			catch (Exception ex)
			{
				// An empty connection is still registered on failure, so later lookups for the
				// device still find an entry.
				targetConnection = HmiConnectionData.Empty;
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(GT._("Cannot create connection parameters for device '{0}': {1}"), targetDevice.GetName(), ex.Message)));
			}
			parameters.RegisterConnection(targetDevice, targetConnection);
			parameters.LogCategory = "HMI Web Template Export";
			List<UserRightsParameters> users = UserRightsExporter.GetUsers(targetDevice);
			string defaultUser = null;
			if (users != null)
			{
				UserRightsParameters defUserParams = users.FirstOrDefault((UserRightsParameters u) => u.IsDefault);
				if (defUserParams != null)
				{
					defaultUser = defUserParams.Name;
				}
			}
			// A missing default user is reported as an error, but the settings are still written,
			// with a null DefaultUser.
			if (defaultUser == null)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(GT._("No default user defined")));
			}
			// The culture falls back to en only when it cannot be determined and no value came
			// back.
			if (!HmiTemplateValidationHelpers.TryGetExportPlatformCulture(targetDevice, targetCaps, webCapsKey, TerminalProperties.SelectedLanguageWeb, out var culture, out var validationResult))
			{
				parameters.EmitValidationResult(validationResult, null, -1, -1, TerminalProperties.SelectedLanguageWeb);
				culture = culture ?? "en";
			}
			parameters.ExportCulture = culture;
			object sync;
			HmiSettings settings = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.HmiSettings", () => new HmiSettings(), out sync);
			lock (sync)
			{
				settings.Culture = culture;
				settings.DefaultUser = defaultUser;
				// Only the chart view is on at this point; CreateWebConfigImpl replaces these
				// capabilities from the features users actually hold, but only when a feature map
				// exists.
				settings.Capabilities = new HmiCapabilities
				{
					LogView = false,
					AlarmView = false,
					SystemConfiguration = false,
					ChartView = true
				};
				settings.Handlers = new HmiHandlers
				{
					Schemas = true,
					Variables = true
				};
			}
		}

		/// <summary>
		/// Fills the working directory with the embedded web panel resources, removes anything left
		/// from earlier exports, writes the credentials file, and then points WorkingDirectory at
		/// an empty webpanel subfolder where all later tasks write. Because of that switch, this
		/// task must run before any task that writes into the working directory.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.InitExportDirectory", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePlcWebTemplateStart", 221, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void InitExportDirectoryImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			_ = parameters.TargetTemplate;
			Item targetDevice = parameters.TargetDevice;
			string capsKey = parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform);
			bool gzip = GetIsUsingGZip(targetDevice, capsKey);
			DirectoryInfo exportRootDirectory = parameters.WorkingDirectory;
			exportRootDirectory.CreateDirectory();

			// The index page is recognised by its path so its version token can be replaced; with
			// gzip on, its name gets the .gz suffix that DetermineFile gives every resource.
			FileInfo indexFile = exportRootDirectory.GetFileInfo("index.html");
			if (gzip && CanBeZipped(indexFile))
			{
				indexFile = new FileInfo(indexFile.FullName + ".gz");
			}
			// Every file and folder written here is collected so that the cleanup below keeps
			// them.
			HashSet<FileSystemInfo> knownInfos = new HashSet<FileSystemInfo>();
			EnsureWebpanelMeta();
			foreach (WebpanelFile file in m_WebpanelFiles)
			{
				using (Stream sourceStream = m_LocalAssembly.GetManifestResourceStream(file.ResourceName))
				{
					FileInfo outputFile = DetermineFile(file, exportRootDirectory, gzip, knownInfos);
					outputFile.PerformActionSafe(delegate (FileStream outputStream)
					{
						if (outputStream == null)
						{
							return;
						}
						// The index page is streamed through ModifyIndexFile, compressed when gzip
						// is on. The returns inside the using blocks dispose the writer, then the
						// gzip stream, then the reader, so the compressed data is complete.
						if (string.Equals(indexFile.FullName, outputFile.FullName, StringComparison.InvariantCultureIgnoreCase))
						{
							if (gzip && CanBeZipped(outputFile))
							{
								using (StreamReader sourceReader = new StreamReader(sourceStream))
								{
									using (GZipStream gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
									{
										using (StreamWriter outputWriter = new StreamWriter(gzipStream))
										{
											ModifyIndexFile(sourceReader, outputWriter);
											return;
										}
									}
								}
							}
							using (StreamReader plainReader = new StreamReader(sourceStream))
							{
								using (StreamWriter plainWriter = new StreamWriter(outputStream))
								{
									ModifyIndexFile(plainReader, plainWriter);
									return;
								}
							}
						}
						// Other resources are copied either as they are or through a gzip stream.
						if (gzip && CanBeZipped(outputFile))
						{
							WriteAsGZip(sourceStream, outputStream);
							return;
						}
						sourceStream.CopyTo(outputStream);
					}, FileMode.Create, FileAccess.Write, FileShare.None, null, null);
				}
			}
			DirectoryInfo wpDirectory = exportRootDirectory.GetDirInfo("webpanel");
			// Everything under the root that was not written above is deleted, apart from the
			// webpanel folder itself. The listing is walked in reverse, so entries listed after
			// their folder are handled before that folder.
			IEnumerable<FileSystemInfo> fileSystemObjs = exportRootDirectory.EnumerateFileSystemInfos("*", SearchOption.AllDirectories);
			HashSet<string> knownInfoPaths = new HashSet<string>(knownInfos.Select((FileSystemInfo fsi) => fsi.FullName));
			knownInfoPaths.Add(wpDirectory.FullName);
			foreach (FileSystemInfo fso in fileSystemObjs.Reverse())
			{
				if (!knownInfoPaths.Contains(fso.FullName))
				{
					if (fso is DirectoryInfo dir)
					{
						dir.DeleteDirectory();
					}
					else if (fso is FileInfo staleFile)
					{
						staleFile.DeleteFile();
					}
				}
			}
			// Written after the cleanup, which would otherwise delete it.
			WriteCredentialsFile(exportRootDirectory.GetFileInfo("credentials.cfg"), targetDevice, parameters);
			// From here on WorkingDirectory is the webpanel folder; it is emptied and created
			// again so that later tasks start from an empty folder.
			parameters.WorkingDirectory = wpDirectory;
			wpDirectory.DeleteDirectory(GT._("Error during cleanup of export directory"));
			wpDirectory.CreateDirectory(GT._("Error during creation of export directory"));
		}

		/// <summary>
		/// Copies source to output, replacing every $webpanelVersion$ token with the current UTC
		/// time in XML date format, while reading only 64 characters at a time. A token split
		/// across two reads is handled by moving the partial match to the start of the buffer and
		/// filling the rest, so the buffer must hold at least the 17 characters of the token.
		/// </summary>
		public static void ModifyIndexFile(StreamReader source, StreamWriter output)
		{
			char[] buffer = new char[64];
			string nowVersion = XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
			if (buffer.Length < "$webpanelVersion$".Length)
			{
				throw new IndexOutOfRangeException();
			}
			int rd = 0;
			do
			{
				rd = source.ReadBlock(buffer, 0, buffer.Length);
				int lastCopied = 0;
				int i = 0;
				do
				{
					// A candidate starts at the token's first character; the inner loop compares
					// until it hits a mismatch, a full token or the end of the data read.
					if (buffer[i] == "$webpanelVersion$"[0])
					{
						int matchLen = 1;
						int j = i + 1;
						while (j < rd)
						{
							if (buffer[j] != "$webpanelVersion$"[matchLen])
							{
								break;
							}
							if (++matchLen == "$webpanelVersion$".Length)
							{
								break;
							}
							j++;
						}
						// Full token: flush the text before it, write the time, and continue after
						// the token.
						if (matchLen == "$webpanelVersion$".Length)
						{
							if (i - lastCopied > 0)
							{
								output.Write(buffer, lastCopied, i - lastCopied);
							}
							output.Write(nowVersion);
							i += matchLen;
							lastCopied = i;
						}
						else if (matchLen == rd - i)
						{
							if (i - lastCopied > 0)
							{
								output.Write(buffer, lastCopied, i - lastCopied);
							}
							for (int k = 0; k < matchLen; k++)
							{
								buffer[k] = "$webpanelVersion$"[k];
							}
							rd = matchLen + source.ReadBlock(buffer, matchLen, buffer.Length - matchLen);
							i = (lastCopied = 0);
						}
						else
						{
							// No match: step past this character only, so an overlapping candidate
							// just after it is still checked.
							i++;
						}
					}
					else
					{
						i++;
					}
				}
				while (i < rd);
				// Text after the last token or flush in this block is written out before the next
				// read.
				if (lastCopied < rd)
				{
					output.Write(buffer, lastCopied, rd - lastCopied);
				}
			}
			while (rd > 0);
		}

		/// <summary>
		/// Empty task that only orders others: it runs after InitExportDirectory, and
		/// RegisterPageResources and WriteAlarmPointsToWebConfig wait for it.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportDirectoryCustomizationTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.InitExportDirectory", 376, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ExportDirectoryCustomizationImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
		}

		/// <summary>
		/// Records in the workspace feature map each web panel feature that at least one user of
		/// the target device is granted, judged by each key's EvaluateOccurrence over the user
		/// rights and the validator's special groups. Nothing happens when the deploy platform's
		/// validator does not check user rights.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebFeatures", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePlcWebTemplateStart", 382, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void RegisterPlcWebFeaturesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			IUserRightsValidator userRightsValidator = parameters.DeployPlatform.Validator as IUserRightsValidator;
			if (userRightsValidator != null)
			{
				IEnumerable<UserRightsParameters> userRights = UserRightsProperties.UserRightProperty.Get(parameters.TargetDevice);
				GroupsParameters[] specialGroups = userRightsValidator.GetSpecialGroups().ToArray();
				bool readSysConfUsers = ReadSystemConfigurationFeatureKey.EvaluateOccurrence(userRights, specialGroups);
				bool writeSysConfUsers = WriteSystemConfigurationFeatureKey.EvaluateOccurrence(userRights, specialGroups);
				bool readAlarmsUsers = ReadAlarmsFeatureKey.EvaluateOccurrence(userRights, specialGroups);
				bool ackAlarmsUsers = AcknowledgeAlarmsFeatureKey.EvaluateOccurrence(userRights, specialGroups);
				bool logViewUsers = SystemLogFeatureKey.EvaluateOccurrence(userRights, specialGroups);
				bool writeRTC = WriteRTCFeatureKey.EvaluateOccurrence(userRights, specialGroups);
				// Write features are only added together with their read feature: acknowledging
				// alarms needs reading alarms, and writing the configuration needs reading it. A
				// user holding only the write right therefore adds nothing.
				if (readAlarmsUsers || logViewUsers || readSysConfUsers || writeRTC)
				{
					object sync;
					Dictionary<FeatureMapKey, string> featureMap = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.FeatureMap", () => new Dictionary<FeatureMapKey, string>(), out sync);
					lock (sync)
					{
						// Existing keys are left as they are, since Dictionary.Add throws on a
						// duplicate key.
						if (readSysConfUsers && !featureMap.ContainsKey(ReadSystemConfigurationFeatureKey))
						{
							featureMap.Add(ReadSystemConfigurationFeatureKey, "ReadSystemConfiguration");
							if (writeSysConfUsers && !featureMap.ContainsKey(WriteSystemConfigurationFeatureKey))
							{
								featureMap.Add(WriteSystemConfigurationFeatureKey, "WriteSystemConfiguration");
							}
						}
						if (readAlarmsUsers && !featureMap.ContainsKey(ReadAlarmsFeatureKey))
						{
							featureMap.Add(ReadAlarmsFeatureKey, "ReadAlarms");
							if (ackAlarmsUsers && !featureMap.ContainsKey(AcknowledgeAlarmsFeatureKey))
							{
								featureMap.Add(AcknowledgeAlarmsFeatureKey, "AckAlarms");
							}
						}
						if (logViewUsers && !featureMap.ContainsKey(SystemLogFeatureKey))
						{
							featureMap.Add(SystemLogFeatureKey, "SystemLog");
						}
						if (writeRTC && !featureMap.ContainsKey(WriteRTCFeatureKey))
						{
							featureMap.Add(WriteRTCFeatureKey, "WriteRTC");
						}
					}
				}
			}
		}

		/// <summary>
		/// The page, data model, variable, resource and export model steps are shared with the
		/// terminal display export and are forwarded unchanged.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebPages", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePlcWebTemplateStart", 431, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void RegisterPlcWebPagesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.RegisterTerminalPagesImpl(parameters);
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateDataModel", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebPages", 437, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ValidateDataModelImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.ValidateDataModelImpl(parameters);
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPageVariables", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebPages", 443, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void RegisterPageVariablesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.RegisterPageVariablesImpl(parameters);
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPageResources", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebPages", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportDirectoryCustomizationTask", 449, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void RegisterPageResourcesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.RegisterPageResourcesImpl(parameters);
		}

		/// <summary>
		/// Closes the page variable storages once variables are registered; the config and export
		/// model tasks that read them run after this one.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ClosePageVariablesStorage", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPageVariables", 455, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ClosePageVariablesStorageImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			parameters.CloseVariableStorages();
		}

		/// <summary>
		/// Creates the workspace web config with a version and a hash type and adds the target
		/// device connection. Then, for each registered feature whose group prototype exists, it
		/// lists the users granted that feature in the feature's Access. Users added this way go
		/// into the UsedUsers set, which WriteUsersToWebConfigImpl later turns into credentials.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateWebConfig", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebPages", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebFeatures", 461, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void CreateWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			Item targetDevice = parameters.TargetDevice;
			HmiWebConfig webConfig = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.WebConfig", () => new HmiWebConfig(), out var webConfigLocker);
			lock (webConfigLocker)
			{
				webConfig.Version = "1.0";
				webConfig.PassHashType = "MD5";
			}
			if (parameters.TryGetConnection(targetDevice.GetRef(), out HmiData.Connection conn))
			{
				EnsureWebConfigConnection(webConfig, webConfigLocker, conn);
			}
			// Each user is paired with its read and read-write groups once, so the feature tests
			// below do not look them up again.
			List<(UserRightsParameters User, List<GroupsParameters> ReadGroups, List<GroupsParameters> ReadWriteGroups)> usedUsers = (from u in UserRightsProperties.UserRightProperty.Get(targetDevice)
				select (User: u, ReadGroups: GroupsEditorHelpers.GetUserGroups(u, write: false).ToList(), ReadWriteGroups: GroupsEditorHelpers.GetUserGroups(u, write: true).ToList())).ToList();
			GroupsParameters[] groups = GroupsEditorHelpers.GetGroups(includeInternal: true).ToArray();
			HashSet<UserRightsParameters> differentUsers = new HashSet<UserRightsParameters>();
			if (parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.FeatureMap", out Dictionary<FeatureMapKey, string> featureMap, out var featureMapSync))
			{
				KeyValuePair<FeatureMapKey, string>[] features;
				lock (featureMapSync)
				{
					// The map is copied under its lock, so the evaluation below runs without
					// holding it.
					features = featureMap.ToArray();
				}
				HashSet<FeatureMapKey> forWebConfig = new HashSet<FeatureMapKey>();
				foreach (KeyValuePair<FeatureMapKey, string> fg in features)
				{
					// A feature whose group prototype matches no group, internal groups included,
					// is left out of the config.
					if (GroupsParametersManager.Current.FindGroupFromPrototype(fg.Key.GroupPrototype, groups) == null)
					{
						continue;
					}
					List<(UserRightsParameters User, List<GroupsParameters> ReadGroups, List<GroupsParameters> ReadWriteGroups)> featureUsers = usedUsers.Where(u => fg.Key.EvaluateUser(u.ReadGroups, u.ReadWriteGroups)).ToList();
					if (featureUsers.Count <= 0)
					{
						continue;
					}
					lock (webConfigLocker)
					{
						Feature feature = webConfig.Features.FirstOrDefault((Feature f) => string.Equals(f.Key, fg.Value));
						if (feature == null)
						{
							feature = new Feature
							{
								Key = fg.Value
							};
							webConfig.Features.Add(feature);
						}
						foreach ((UserRightsParameters User, List<GroupsParameters> ReadGroups, List<GroupsParameters> ReadWriteGroups) item in featureUsers)
						{
							differentUsers.Add(item.User);
							if (!feature.Access.Contains(item.User.Name))
							{
								feature.Access.Add(item.User.Name);
							}
						}
						// Only features that end up with users count toward the capabilities
						// below.
						forWebConfig.Add(fg.Key);
					}
				}

				HmiSettings hmiSettings = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.HmiSettings", () => new HmiSettings(), out var hmiSettingsSync);
				lock (hmiSettingsSync)
				{
					// These capabilities replace the ones set by CreatePlcWebTemplateStartImpl;
					// the chart view stays on regardless.
					hmiSettings.Capabilities = new HmiCapabilities
					{
						LogView = forWebConfig.Contains(SystemLogFeatureKey),
						AlarmView = forWebConfig.Contains(ReadAlarmsFeatureKey),
						SystemConfiguration = forWebConfig.Contains(ReadSystemConfigurationFeatureKey),
						ChartView = true
					};
				}
			}
			if (differentUsers.Count > 0)
			{
				HashSet<UserRightsParameters> exportedUsers = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.UsedUsers", () => new HashSet<UserRightsParameters>(), out var exportedUsersSync);
				lock (exportedUsersSync)
				{
					exportedUsers.AddRange(differentUsers);
				}
			}
		}

		/// <summary>
		/// Adds the alarm points of each registered connection's device to that connection in the
		/// web config. It runs only when the feature map has a key with the alarms view prototype,
		/// and it skips devices without an image, an id map or the alarm point type. Data source
		/// devices take the list from the metadata of their executable image when that loads;
		/// controllers get their descriptions from the variable model.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteAlarmPointsToWebConfig", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateWebConfig", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportDirectoryCustomizationTask", 560, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void WriteAlarmPointsToWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.FeatureMap", out Dictionary<FeatureMapKey, string> featureMap, out var featureMapSync))
			{
				return;
			}
			bool readAlarmsUsers;
			lock (featureMapSync)
			{
				readAlarmsUsers = featureMap.Keys.Any((FeatureMapKey k) => k.GroupPrototype == GroupsParametersPrototypes.AlarmsViewPrototype);
			}
			if (!readAlarmsUsers)
			{
				return;
			}
			ItemReference[] connections = parameters.GetRegisteredConnections();
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.WebConfig", out HmiWebConfig webConfig, out var webConfigSync))
			{
				return;
			}
			foreach (ItemReference conn in connections)
			{
				Item device = conn.Element;
				if (device == null)
				{
					continue;
				}
				parameters.TryGetConnection(conn, out HmiData.Connection webConnection);
				Image im = parameters.GetRetrieveImage(device);
				object idMap = parameters.GetRetrieveIdMap(device);
				if (im != null && idMap != null)
				{
					DataTypeSection alarmType = im.Sections.OfType<DataTypeSection>().FirstOrDefault((DataTypeSection dts) => dts.GetFullNameIdentifier().Equals(AlarmHelpers.AlarmPointIdentifier));
					if (alarmType != null)
					{
						MetadataDocument metaDoc = null;
						if (device.IsItem("dataSource"))
						{
							string execImagePath = DataSourceProperties.ExecutableImagePath.Get(device);
							MetadataSectionV2 meta;
							try
							{
								meta = ExternalImageCache.GetLoadImage(execImagePath, true).Metadata as MetadataSectionV2;
							}
							catch
							{
								// A failure loading the external image is not reported; the device
								// then falls back to scanning its image.
								meta = null;
							}
							if (meta != null)
							{
								metaDoc = new MetadataDocument();
								MetadataSectionV2.InitializeWbXmlParser(ref metaDoc);
								meta.ProcessLoadedRawData(metaDoc);
							}
						}
						// Controllers are the only devices whose descriptions come from the
						// variable model.
						AlarmPointVariable[] alarmPoints = PrepareAlarmPoints(im, alarmType, metaDoc, idMap, device.IsItem("controller")).ToArray();
						if (alarmPoints.Length != 0)
						{
							lock (webConfigSync)
							{
								// The lock is already held here; EnsureWebConfigConnection takes
								// the same lock again, which a C# lock allows on the same thread.
								HmiWebSettingsModel.WebPanel.Connection webC = EnsureWebConfigConnection(webConfig, webConfigSync, webConnection);
								if (webC.AlarmPoints == null)
								{
									webC.AlarmPoints = new List<AlarmPointVariable>();
								}
								webC.AlarmPoints.AddRange(alarmPoints);
							}
						}
					}
				}
			}
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePageExportModels", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateDataModel", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ClosePageVariablesStorage", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPlcWebFeatures", 642, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void CreatePageExportModelsImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.CreatePageExportModelsImpl(parameters);
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.UpdateResourcePaths", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreatePageExportModels", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.RegisterPageResources", 648, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void UpdateResourcePathsImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.UpdateResourcePathsImpl(parameters);
		}

		/// <summary>
		/// For every registered page with a user group, works out which users may see and edit it,
		/// then grants them access to the page's variables and to the page schema in the web
		/// config. A user sees the page through a read or read-write group equal to the page group,
		/// and edits it only through a read-write group. Pages with no group, or with an unknown
		/// group id, are skipped, so their variables and schema are not written.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteVariablesToWebConfig", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ClosePageVariablesStorage", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateWebConfig", 654, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void WriteVariablesToWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			HmiWebConfig webConfig = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.WebConfig", () => new HmiWebConfig(), out var webConfigLocker);
			Item targetDevice = parameters.TargetDevice;
			IGraphicEditorPageView[] visualisationPages = parameters.GetRegisteredPages();
			// Lazy so that the UsedUsers set is only created when some page grants access; every
			// user granted here is added, so credentials get written for them.
			Lazy<Tuple<HashSet<UserRightsParameters>, object>> uniqueUsersLazy = parameters.Workspace.GetCreateWorkItemLazy("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.UsedUsers", () => new HashSet<UserRightsParameters>());
			List<(UserRightsParameters User, List<GroupsParameters> ReadGroups, List<GroupsParameters> ReadWriteGroups)> userRights = (from u in UserRightsProperties.UserRightProperty.Get(targetDevice)
				select (User: u, ReadGroups: GroupsEditorHelpers.GetUserGroups(u, write: false).ToList(), ReadWriteGroups: GroupsEditorHelpers.GetUserGroups(u, write: true).ToList())).ToList();
			// Users holding the write RTC feature; they get write access to the variables listed
			// with systemDateTimeVariables set.
			List<string> rwUsers = (from u in userRights
				where WriteRTCFeatureKey.EvaluateUser(u.ReadGroups, u.ReadWriteGroups)
				select u.User.Name).ToList();
			foreach (IGraphicEditorPageView page in visualisationPages)
			{
				GroupsParameters pageGroup = (page.UserGroup.HasValue ? GroupsEditorHelpers.GetGroupById(page.UserGroup.Value) : null);
				if (pageGroup == null)
				{
					continue;
				}
				HashSet<string> visiblePageSchemaUsers = new HashSet<string>();
				HashSet<string> editablePageSchemaUsers = new HashSet<string>();
				foreach (var userRight in userRights)
				{
					if (userRight.ReadWriteGroups.Contains(pageGroup))
					{
						visiblePageSchemaUsers.Add(userRight.User.Name);
						editablePageSchemaUsers.Add(userRight.User.Name);
						Tuple<HashSet<UserRightsParameters>, object> uniqueUsers = uniqueUsersLazy.Value;
						object sync = uniqueUsers.Item2;
						lock (sync)
						{
							uniqueUsers.Item1.Add(userRight.User);
						}
					}
					else if (userRight.ReadGroups.Contains(pageGroup))
					{
						visiblePageSchemaUsers.Add(userRight.User.Name);
						Tuple<HashSet<UserRightsParameters>, object> uniqueUsers2 = uniqueUsersLazy.Value;
						object sync = uniqueUsers2.Item2;
						lock (sync)
						{
							uniqueUsers2.Item1.Add(userRight.User);
						}
					}
				}
				// Variables are grouped by connection and then by connection variable, so each web
				// variable is updated once per page however many links refer to it.
				IEnumerable<IGrouping<HmiData.Connection, Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection>>> writeVariables = from v in parameters.GetRegisteredPageVariables(page, systemDateTimeVariables: true)
					group v by v.Item3;
				IEnumerable<IGrouping<HmiData.Connection, Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection>>> readVariables = from v in parameters.GetRegisteredPageVariables(page, systemDateTimeVariables: false)
					group v by v.Item3;
				// Variables listed with systemDateTimeVariables set get read access for page
				// viewers and write access for the write RTC users, whatever the page group
				// allows.
				foreach (IGrouping<HmiData.Connection, Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection>> writeGroup in writeVariables)
				{
					HmiData.Connection connData = writeGroup.Key;
					if (connData == null)
					{
						continue;
					}
					HmiWebSettingsModel.WebPanel.Connection webC = EnsureWebConfigConnection(webConfig, webConfigLocker, connData);
					lock (webConfigLocker)
					{
						foreach (var tagGroup in from v in writeGroup
							group v by v.Item2)
						{
							HmiData.Variable connectionVariable = tagGroup.Key;
							if (connectionVariable == null)
							{
								continue;
							}
							// The history id of the first link in the group is used only when the
							// web variable is created; a group that matches an existing variable
							// does not change it.
							HmiWebSettingsModel.WebPanel.Variable webV = EnsureWebVariable(webC, connectionVariable, tagGroup.Select((Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection> t) => t.Item1.HistoryId).FirstOrDefault());
							foreach (string user in visiblePageSchemaUsers)
							{
								if (!webV.ReadAccess.Contains(user))
								{
									webV.ReadAccess.Add(user);
								}
							}
							foreach (string rwUser in rwUsers)
							{
								if (!webV.WriteAccess.Contains(rwUser))
								{
									webV.WriteAccess.Add(rwUser);
								}
							}
						}
					}
				}
				// The other variables get read access for viewers, and write access for editors
				// only when at least one link to the variable writes.
				foreach (IGrouping<HmiData.Connection, Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection>> readGroup in readVariables)
				{
					HmiData.Connection connData = readGroup.Key;
					if (connData == null)
					{
						continue;
					}
					HmiWebSettingsModel.WebPanel.Connection webC = EnsureWebConfigConnection(webConfig, webConfigLocker, connData);
					lock (webConfigLocker)
					{
						foreach (var tagGroup in from v in readGroup
							group v by v.Item2)
						{
							HmiData.Variable connectionVariable = tagGroup.Key;
							if (connectionVariable == null)
							{
								continue;
							}
							HmiWebSettingsModel.WebPanel.Variable webV = EnsureWebVariable(webC, connectionVariable, tagGroup.Select((Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection> t) => t.Item1.HistoryId).FirstOrDefault());
							foreach (string user in visiblePageSchemaUsers)
							{
								if (!webV.ReadAccess.Contains(user))
								{
									webV.ReadAccess.Add(user);
								}
							}
							if (tagGroup.Any((Tuple<LinkedVariable, HmiData.Variable, HmiData.Connection> t) => t.Item1.IsWrite))
							{
								foreach (string editUser in editablePageSchemaUsers)
								{
									if (!webV.WriteAccess.Contains(editUser))
									{
										webV.WriteAccess.Add(editUser);
									}
								}
							}
						}
					}
				}
				// The schema is keyed by page id; its Type is filled in later by
				// ExportWebConfigImpl from the page's result file.
				lock (webConfigLocker)
				{
					Guid pageId = page.Id;
					Schema pageSchemaStruct = webConfig.Schemas.FirstOrDefault((Schema s) => s.Id.Equals(pageId));
					if (pageSchemaStruct == null)
					{
						pageSchemaStruct = new Schema
						{
							Id = pageId,
							Title = page.Title
						};
						webConfig.Schemas.Add(pageSchemaStruct);
					}
					foreach (string user3 in visiblePageSchemaUsers)
					{
						if (!pageSchemaStruct.Access.Contains(user3))
						{
							pageSchemaStruct.Access.Add(user3);
						}
					}
					foreach (string edUser in editablePageSchemaUsers)
					{
						if (!pageSchemaStruct.WriteAccess.Contains(edUser))
						{
							pageSchemaStruct.WriteAccess.Add(edUser);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the connection's variable with the same comm id, offset and length, adding one
		/// built from connectionVariable when none exists. Name and type are not compared, so two
		/// connection variables at the same place share one entry carrying the first one's name.
		/// Callers hold the web config lock.
		/// </summary>
		private static HmiWebSettingsModel.WebPanel.Variable EnsureWebVariable(HmiWebSettingsModel.WebPanel.Connection connection, HmiData.Variable connectionVariable, uint historyId)
		{
			HmiWebSettingsModel.WebPanel.Variable result = connection.Variables.FirstOrDefault((HmiWebSettingsModel.WebPanel.Variable v) => v.CommId == connectionVariable.UId && v.Offset == connectionVariable.Offset && v.Length == connectionVariable.Length);
			if (result == null)
			{
				result = new HmiWebSettingsModel.WebPanel.Variable
				{
					Name = connectionVariable.Name,
					CommId = connectionVariable.UId,
					Offset = (uint)connectionVariable.Offset,
					Length = (uint)connectionVariable.Length,
					Type = connectionVariable.Type,
					HistoryId = historyId,
					TimeZoneSource = connectionVariable.TimeZoneSource
				};
				connection.Variables.Add(result);
			}
			return result;
		}

		/// <summary>
		/// Adds a credentials entry for every user in UsedUsers, with the password hashed together
		/// with the user name. A name that is already present keeps its entry. Nothing is written
		/// when the web config or the set was never created.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteWebConfigUsers", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteVariablesToWebConfig", 839, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void WriteUsersToWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.WebConfig", out HmiWebConfig webConfig, out var webConfigLocker))
			{
				return;
			}
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.UsedUsers", out HashSet<UserRightsParameters> exportedUsers, out var exportedUsersSync))
			{
				return;
			}
			UserRightsParameters[] users;
			lock (exportedUsersSync)
			{
				users = exportedUsers.ToArray();
			}
			foreach (UserRightsParameters user in users)
			{
				lock (webConfigLocker)
				{
					Credentials webUser = webConfig.Credentials.FirstOrDefault((Credentials u) => string.Equals(u.Name, user.Name));
					if (webUser == null)
					{
						webUser = new Credentials();
						webUser.Name = user.Name;
						webUser.Pass = UserRightsExporter.HashPassword(user.Password, user.Name);
						webUser.Admin = user.IsAdmin;
						webConfig.Credentials.Add(webUser);
					}
				}
			}
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateExportModel", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteWebConfigUsers", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.UpdateResourcePaths", 878, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ValidateExportModelImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.ValidateExportModelImpl(parameters);
		}

		/// <summary>
		/// Fills each page schema's Type from the extension of the page result file, then writes
		/// webconfig.json into the working directory, uncompressed, and registers it as an export
		/// file. Example: a result name page1.xml gives Type xml.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportWebConfig", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateExportModel", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.WriteAlarmPointsToWebConfig", 884, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ExportWebConfigImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.WebConfig", out HmiWebConfig webConfig, out var wcSync))
			{
				return;
			}
			IGraphicEditorPageView[] pages = parameters.GetRegisteredPages();
			string resultFile = null;
			object sync = null;
			lock (wcSync)
			{
				foreach (IGraphicEditorPageView page in pages)
				{
					Guid pageId = page.Id;
					Schema pageSchemaStruct = webConfig.Schemas.FirstOrDefault((Schema schema) => schema.Id == pageId);
					if (pageSchemaStruct != null && parameters.TryGetPageWorkItem(page, "RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.PageWorkSpaceKeys.PageResultName", out resultFile, out sync))
					{
						// Path.GetExtension returns the leading dot, which is dropped here; a name
						// without an extension gives an empty Type.
						string ext = Path.GetExtension(resultFile);
						if (ext.Length > 0 && ext[0] == '.')
						{
							ext = ext.Substring(1);
						}
						pageSchemaStruct.Type = ext;
					}
				}
			}
			DirectoryInfo webWorkingDirectory = parameters.WorkingDirectory;
			_ = parameters.TargetDevice;
			FileInfo webConfigFile = webWorkingDirectory.GetFileInfo("webconfig.json");
			RegisterExportFile(webConfigFile, parameters);
			lock (wcSync)
			{
				SaveToJson(webConfig, webConfigFile, parameters, gzip: false);
			}
		}

		/// <summary>
		/// Serializes each page's export model into its result file in the working directory,
		/// gzipped and with a .gz name when gzip is on. Pages missing either work item are skipped.
		/// Write failures, including a null stream, are reported as validation errors for that
		/// page, and the loop goes on.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportTemplatePages", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.UpdateResourcePaths", 926, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ExportTemplatePagesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			IGraphicEditorPageView[] pages = parameters.GetRegisteredPages();
			DirectoryInfo targetDirectory = parameters.WorkingDirectory;
			bool globalGzip = GetIsUsingGZip(parameters.TargetDevice, parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform));
			object sync = null;
			object resultNameSync = null;
			string resultName = null;
			foreach (IGraphicEditorPageView page in pages)
			{
				IRalrovoSerializable pageModel = null;
				if (!parameters.TryGetPageWorkItem(page, "RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.PageWorkSpaceKeys.PageModel", out pageModel, out sync) || !parameters.TryGetPageWorkItem(page, "RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.PageWorkSpaceKeys.PageResultName", out resultName, out resultNameSync))
				{
					continue;
				}
				if (globalGzip)
				{
					// resultName is the workspace value for this page; the suffix only changes the
					// local string.
					resultName += ".gz";
				}
				FileInfo resultFile = targetDirectory.GetFileInfo(resultName);
				RegisterExportFile(resultFile, parameters);
				try
				{
					lock (sync)
					{
						resultFile.PerformActionSafe(delegate (FileStream fs)
						{
							if (fs == null)
							{
								throw new FileNotFoundException(string.Empty, resultFile.FullName);
							}
							Stream stream = fs;
							if (globalGzip)
							{
								stream = new GZipStream(fs, CompressionMode.Compress);
							}
							try
							{
								RalrovoXmlSerializer resultFileSerializer = new RalrovoXmlSerializer(stream);
								resultFileSerializer.WriteRoot("http://schemas.example/shark-hmi", pageModel.DefaultName, pageModel);
							}
							finally
							{
								// Disposing the GZipStream writes the end of the compressed data;
								// the plain file stream is left to PerformActionSafe.
								if (globalGzip)
								{
									stream.Dispose();
								}
							}
						}, FileMode.Create, FileAccess.ReadWrite, FileShare.None, null, delegate (ExceptionHandlingOption op, Exception e)
						{
							// Throw options rethrow the exception with its stack kept, so the
							// catch below reports it.
							if (op == ExceptionHandlingOption.Throw)
							{
								e.ThrowPreserved();
							}
						});
					}
				}
				catch (Exception ex)
				{
					parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, resultFile.FullName, ex.ToString())));
				}
			}
		}

		/// <summary>
		/// Writes hmisettings.xml, gzipped when gzip is on, after appending to its FileNames the
		/// path of every registered export file relative to the working directory. Its own file is
		/// registered first so that it appears in that list too. Files outside the working
		/// directory are left out.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportHmiSettings", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportTemplatePages", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportWebConfig", 1000, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ExportHmiSettingsImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.HmiSettings", out HmiSettings hmiSettings, out var hsSync))
			{
				return;
			}
			DirectoryInfo targetDirectory = parameters.WorkingDirectory;
			bool globalGzip = GetIsUsingGZip(parameters.TargetDevice, parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform));
			string hmiSettingsFileName = "hmisettings.xml";
			if (globalGzip)
			{
				hmiSettingsFileName += ".gz";
			}
			FileInfo hmiSettingsFile = targetDirectory.GetFileInfo(hmiSettingsFileName);
			RegisterExportFile(hmiSettingsFile, parameters);
			FileInfo[] exportFiles = GetExportFiles(parameters);
			List<string> relPaths = new List<string>();
			Regex relDirRegex = CreateRelDirRegex(targetDirectory.FullName);
			foreach (FileInfo f in exportFiles)
			{
				if (TryGetRelPath(f.FullName, relDirRegex, out var relPath))
				{
					relPaths.Add(relPath);
				}
			}
			lock (hsSync)
			{
				if (hmiSettings.FileNames != null)
				{
					// Existing names are kept and the new ones appended after them; duplicates
					// between them are not removed.
					hmiSettings.FileNames = hmiSettings.FileNames.Concat(relPaths).ToArray();
				}
				else
				{
					hmiSettings.FileNames = relPaths;
				}
			}
			try
			{
				lock (hsSync)
				{
					hmiSettingsFile.PerformActionSafe(delegate (FileStream fs)
					{
						if (fs == null)
						{
							throw new FileNotFoundException(string.Empty, hmiSettingsFile.FullName);
						}
						Stream stream = fs;
						if (globalGzip)
						{
							stream = new GZipStream(fs, CompressionMode.Compress);
						}
						try
						{
							hmiSettings.Export(stream);
						}
						finally
						{
							if (globalGzip)
							{
								stream.Dispose();
							}
						}
					}, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable, null, delegate (ExceptionHandlingOption op, Exception e)
					{
						if (op == ExceptionHandlingOption.Throw)
						{
							e.ThrowPreserved();
						}
					});
				}
			}
			catch (Exception ex)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, hmiSettingsFile.FullName, ex.ToString())));
			}
		}

		/// <summary>
		/// Builds a case-insensitive pattern that matches a path under dirName and captures the
		/// part after it, accepting either slash as separator. Example: C:\out\wp becomes
		/// ^C:[\\,/]out[\\,/]wp[\\,/](.+)$, and the path C:\out\wp\html\a.xml captures html\a.xml.
		/// </summary>
		private static Regex CreateRelDirRegex(string dirName)
		{
			// slashPresent is true when dirName does not end with a separator; in that case the
			// pattern requires one after the folder name.
			bool slashPresent = !dirName.EndsWith("\\") && !dirName.EndsWith("/");
			string regexDirName = Regex.Escape(dirName);
			// Regex.Escape turns each backslash into a pair; forward slashes are turned into the
			// same pair, and then each pair becomes one separator class.
			regexDirName = regexDirName.Replace("/", "\\\\");
			regexDirName = regexDirName.Replace("\\\\", "[\\\\,/]");
			return new Regex("^" + regexDirName + (slashPresent ? "[\\\\,/]" : string.Empty) + "(.+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Adds a file to the workspace output list read by GetExportFiles; duplicates are allowed
		/// here and removed when the list is read.
		/// </summary>
		public static void RegisterExportFile(FileInfo file, BuildHmiGraphicTemplateBundleParameters parameters)
		{
			object sync;
			IList<FileInfo> exportFiles = parameters.Workspace.GetCreateWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.OutputFiles", () => new List<FileInfo>(), out sync);
			lock (sync)
			{
				exportFiles.Add(file);
			}
		}

		/// <summary>
		/// Returns the captured remainder with backslashes turned into forward slashes, so
		/// html\a.xml becomes html/a.xml; returns false for empty paths and for paths outside the
		/// folder.
		/// </summary>
		private static bool TryGetRelPath(string fullFilePath, Regex dirRegex, out string relPath)
		{
			if (!string.IsNullOrEmpty(fullFilePath))
			{
				Match pathMatch = dirRegex.Match(fullFilePath);
				if (pathMatch.Success)
				{
					relPath = pathMatch.Groups[1].Value.Replace('\\', '/');
					return true;
				}
			}
			relPath = null;
			return false;
		}

		/// <summary>
		/// Snapshot of the registered files, one per full path, taken under the list's lock; empty
		/// when nothing was registered.
		/// </summary>
		public static FileInfo[] GetExportFiles(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			if (!parameters.Workspace.TryGetWorkItem("RALROVO.SharkPLC.IDE.Definitions.Tasks.HmiGraphicalTemplateExportTasks.WorkSpaceKeys.OutputFiles", out IEnumerable<FileInfo> exportFiles, out var sync))
			{
				return new FileInfo[0];
			}
			FileInfo[] result;
			lock (sync)
			{
				result = exportFiles.DistinctBy((FileInfo f) => f.FullName).ToArray();
			}
			return result;
		}

		/// <summary>
		/// Last writing step: when gzip is on, compresses every remaining file in the working
		/// directory in place.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateZippedExport", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateExportModel", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ExportHmiSettings", 1127, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ZipWorkingDirectoryImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			Item targetDevice = parameters.TargetDevice;
			string capsKey = parameters.GetCapsKey(DeployPlatformsWebEditor.WebPlatform);
			DirectoryInfo targetDirectory = parameters.WorkingDirectory;
			if (GetIsUsingGZip(targetDevice, capsKey))
			{
				CompressFilesInDirectory(targetDirectory, parameters);
			}
		}

		/// <summary>
		/// Compresses each file under workingDirectory into a .gz file beside it and deletes the
		/// original. Files already ending in .gz and the excluded names are left alone, so pages
		/// and settings that were written gzipped earlier are not compressed twice. A failure is
		/// reported for that file and the others go on; the original is only deleted after
		/// compression has returned.
		/// </summary>
		private static void CompressFilesInDirectory(DirectoryInfo workingDirectory, BuildHmiGraphicTemplateBundleParameters parameters)
		{
			foreach (FileInfo originalFile in workingDirectory.EnumerateFiles("*", SearchOption.AllDirectories))
			{
				if (!CanBeZipped(originalFile) || !(originalFile.Extension != ".gz"))
				{
					continue;
				}
				FileInfo zippedFile = new FileInfo(originalFile.FullName + ".gz");
				try
				{
					// Both files are opened together: the source for reading with shared reads,
					// the target created with no sharing.
					FileAccessLock.PerformMultiActionSafe(new FileInfo[2] { originalFile, zippedFile }, new FileMode[2] { FileMode.Open, FileMode.Create }, new FileAccess[2] { FileAccess.Read, FileAccess.ReadWrite }, new FileShare[2] { FileShare.Read, FileShare.None }, delegate (FileStream[] streams)
					{
						FileStream sourceStream = streams[0];
						FileStream targetStream = streams[1];
						if (sourceStream == null || targetStream == null)
						{
							throw new FileNotFoundException();
						}
						using (GZipStream output = new GZipStream(targetStream, CompressionMode.Compress))
						{
							sourceStream.CopyTo(output);
						}
					}, null, delegate (ExceptionHandlingOption op, FileInfo badFile, Exception e)
					{
						if (op == ExceptionHandlingOption.Throw)
						{
							e.ThrowPreserved();
						}
					});
					FileAccessLock.DeleteFile(originalFile);
				}
				catch (Exception ex)
				{
					parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToProcessExportFile, originalFile.FullName, ex.ToString())));
				}
			}
		}

		[Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.ValidateExportFiles", "RALROVO.SharkPLC.IDE.Definitions.Tasks.PlcWebTemplateExporter.CreateZippedExport", 1196, "C:\\Apps\\agent\\_work\\1\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.WebEditor\\Definitions\\Tasks\\PlcWebTemplateExporter.cs")]
		public static void ValidateExportFilesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
		{
			TerminalDisplayTemplateExporter.ValidateExportFilesImpl(parameters);
		}

		/// <summary>
		/// Creates or overwrites the credentials file with a single line holding only a colon;
		/// errors are reported as validation errors instead of being thrown.
		/// </summary>
		public static void WriteCredentialsFile(FileInfo credentialsFile, Item targetDevice, BuildHmiGraphicTemplateBundleParameters parameters)
		{
			try
			{
				credentialsFile.PerformActionSafe(delegate (FileStream fs)
				{
					if (fs == null)
					{
						throw new FileNotFoundException(string.Empty, credentialsFile.FullName);
					}
					using (StreamWriter outputWriter = new StreamWriter(fs))
					{
						outputWriter.WriteLine(":");
					}
				}, FileMode.Create, FileAccess.ReadWrite, FileShare.None, null, delegate (ExceptionHandlingOption op, Exception e)
				{
					if (op == ExceptionHandlingOption.Throw)
					{
						e.ThrowPreserved();
					}
				});
			}
			catch (Exception ex)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, credentialsFile.FullName, ex.ToString())));
			}
		}

		/// <summary>
		/// Disposing the GZipStream finishes the compressed data and also closes outputStream.
		/// </summary>
		public static void WriteAsGZip(Stream sourceStream, Stream outputStream)
		{
			using (GZipStream outputGZip = new GZipStream(outputStream, CompressionMode.Compress))
			{
				sourceStream.CopyTo(outputGZip);
			}
		}

		/// <summary>
		/// Returns false when any excluded fragment occurs anywhere in the full path, so a file
		/// named webconfig.json is never compressed wherever it sits.
		/// </summary>
		public static bool CanBeZipped(FileInfo file)
		{
			string fileName = file.FullName;
			return m_NonGzippableFiles.FirstOrDefault((string i) => fileName.Contains(i)) == null;
		}

		/// <summary>
		/// Returns the web config connection with conn's name, creating it from conn's host, port,
		/// credentials and other settings on first use. Later calls with the same name return the
		/// first entry unchanged, even when the other settings differ.
		/// </summary>
		public static HmiWebSettingsModel.WebPanel.Connection EnsureWebConfigConnection(HmiWebConfig webConfig, object webConfigLocker, HmiData.Connection conn)
		{
			lock (webConfigLocker)
			{
				HmiWebSettingsModel.WebPanel.Connection result = webConfig.Connections.FirstOrDefault((HmiWebSettingsModel.WebPanel.Connection wc) => wc.Name == conn.Name);
				if (result == null)
				{
					result = new HmiWebSettingsModel.WebPanel.Connection
					{
						Host = conn.HostnameOrIp,
						Port = conn.Port,
						Ssl = conn.Ssl,
						Name = conn.Name,
						User = conn.UserName,
						Password = conn.Password,
						ProxyId = conn.ProxyId,
						SscpAddress = conn.SscpAddress,
						TimeZone = conn.TimeZone,
						Variables = new List<HmiWebSettingsModel.WebPanel.Variable>()
					};
					webConfig.Connections.Add(result);
				}
				return result;
			}
		}

		/// <summary>
		/// Writes toSerialize as indented UTF-8 JSON with the data contract serializer, with
		/// dictionaries as plain JSON objects, optionally gzipped. Errors, including a missing
		/// stream, become validation errors rather than exceptions.
		/// </summary>
		public static void SaveToJson<T>(T toSerialize, FileInfo resultFile, BuildHmiGraphicTemplateBundleParameters parameters, bool gzip)
		{
			try
			{
				resultFile.PerformActionSafe(delegate (FileStream fs)
				{
					Stream stream = fs;
					if (stream != null)
					{
						if (gzip)
						{
							stream = new GZipStream(fs, CompressionMode.Compress);
						}
						try
						{
							DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings
							{
								UseSimpleDictionaryFormat = true
							});
							// The writer owns the stream and closes it when disposed.
							using (XmlDictionaryWriter jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, ownsStream: true, indent: true, "  "))
							{
								jsonSerializer.WriteObject(jsonWriter, toSerialize);
								jsonWriter.Flush();
							}
						}
						finally
						{
							if (gzip)
							{
								stream.Dispose();
							}
						}
					}
					else
					{
						throw new FileNotFoundException(string.Empty, resultFile.FullName);
					}
				}, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable, null, delegate (ExceptionHandlingOption op, Exception e)
				{
					if (op == ExceptionHandlingOption.Throw)
					{
						e.ThrowPreserved();
					}
				});
			}
			catch (Exception ex)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, resultFile.FullName, ex.ToString())));
			}
		}

		/// <summary>
		/// Whole-file form of the token replacement: reads the text, replaces every token with the
		/// current UTC time and writes it back, reporting failures as validation errors.
		/// </summary>
		public static void ModifyIndexFile(FileInfo file, BuildHmiGraphicTemplateBundleParameters parameters)
		{
			try
			{
				string fileContent = FileAccessLock.ReadTextSafe(file);
				fileContent = fileContent.Replace("$webpanelVersion$", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
				FileAccessLock.WriteTextSafe(file, fileContent);
			}
			catch (Exception ex)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToProcessExportFile, file.FullName, ex.ToString())));
			}
		}

		/// <summary>
		/// Gzip is on unless the capability named capsKey followed by .disablegzip holds a nonzero
		/// integer; a missing value counts as 0, and a value of 1 turns gzip off. caps is read from
		/// the device when not passed in.
		/// </summary>
		public static bool GetIsUsingGZip(Item targetDevice, string capsKey, ControllerHwCapabilities caps = null)
		{
			caps = caps ?? TerminalProperties.HwCapabilities.Get(targetDevice);
			return caps.TryGetValue<int>(SH.Format("{0}.disablegzip", capsKey), 0) == 0;
		}

		/// <summary>
		/// Lists the assembly's resources below the web panel prefix once and assigns each to the
		/// first directory whose prefix it starts with. The root entry comes last in the array, so
		/// it only takes resources that no subfolder claims. The result is cached for the rest of
		/// the process.
		/// </summary>
		private static void EnsureWebpanelMeta()
		{
			if (m_WebpanelFiles != null)
			{
				return;
			}
			string[] resourceNames = m_LocalAssembly.GetManifestResourceNames();
			List<WebpanelFile> files = new List<WebpanelFile>();
			foreach (string resource in resourceNames)
			{
				if (!resource.StartsWith(m_WebpanelRoot.ResourcePrefix, StringComparison.InvariantCulture))
				{
					continue;
				}
				for (int j = 0; j < m_WebpanelDirectories.Length; j++)
				{
					if (resource.StartsWith(m_WebpanelDirectories[j].ResourcePrefix, StringComparison.InvariantCulture))
					{
						files.Add(new WebpanelFile
						{
							ResourceName = resource,
							Directory = m_WebpanelDirectories[j]
						});
						break;
					}
				}
			}
			m_WebpanelFiles = files.ToArray();
		}

		/// <summary>
		/// Derives the output file: the resource name minus the directory prefix and the following
		/// dot, plus .gz when gzip is on, placed in the directory path created under the root.
		/// Every folder on the way and the file itself go into knownInfos. Example: a resource
		/// named with the js prefix followed by .app.js becomes js/app.js, or js/app.js.gz with
		/// gzip on.
		/// </summary>
		private static FileInfo DetermineFile(WebpanelFile file, DirectoryInfo webpanelDirectory, bool gzip, HashSet<FileSystemInfo> knownInfos)
		{
			string fileName = file.ResourceName.Substring(file.Directory.ResourcePrefix.Length + 1);
			if (gzip)
			{
				fileName += ".gz";
			}
			DirectoryInfo outDi = webpanelDirectory;
			for (int i = 0; i < file.Directory.DirectoryPath.Length; i++)
			{
				outDi = outDi.GetDirInfo(file.Directory.DirectoryPath[i]);
				if (!outDi.Exists)
				{
					outDi.CreateDirectory();
				}
				knownInfos.Add(outDi);
			}
			FileInfo outFi = outDi.GetFileInfo(fileName);
			knownInfos.Add(outFi);
			return outFi;
		}

		/// <summary>
		/// Sets up the feature keys, the excluded file names and the resource layout; the read and
		/// write keys for one prototype differ only in the write-only flag.
		/// </summary>
		static PlcWebTemplateExporter()
		{
			m_BaseIdentifier = CanonicalIdentifier.Create("base");
			Bundle = new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(CreatePlcWebTemplateStartTask);
			SystemLogFeatureKey = new FeatureMapKey(GroupsParametersPrototypes.SystemLogPrototype, false);
			ReadAlarmsFeatureKey = new FeatureMapKey(GroupsParametersPrototypes.AlarmsViewPrototype, false);
			AcknowledgeAlarmsFeatureKey = new FeatureMapKey(GroupsParametersPrototypes.AlarmsViewPrototype, writeOnly: true);
			ReadSystemConfigurationFeatureKey = new FeatureMapKey(GroupsParametersPrototypes.SystemConfigurationPrototype, false);
			WriteSystemConfigurationFeatureKey = new FeatureMapKey(GroupsParametersPrototypes.SystemConfigurationPrototype, writeOnly: true);
			WriteRTCFeatureKey = new FeatureMapKey(GroupsParametersPrototypes.WriteRTC, writeOnly: true);
			m_NonGzippableFiles = new HashSet<string> { "webconfig.json", "credentials.cfg" };
			m_LocalAssembly = typeof(PlcWebTemplateExporter).Assembly;
			m_WebpanelRoot = new WebpanelDirectory
			{
				ResourcePrefix = "RALROVO.SharkPLC.IDE.Resources.Webpanel",
				DirectoryPath = new string[0]
			};
			// Searched in order by EnsureWebpanelMeta; the root entry comes last because its
			// prefix begins every other prefix.
			m_WebpanelDirectories = new WebpanelDirectory[6]
			{
				new WebpanelDirectory
				{
					ResourcePrefix = "RALROVO.SharkPLC.IDE.Resources.Webpanel.css",
					DirectoryPath = new string[1] { "css" }
				},
				new WebpanelDirectory
				{
					ResourcePrefix = "RALROVO.SharkPLC.IDE.Resources.Webpanel.font",
					DirectoryPath = new string[1] { "font" }
				},
				new WebpanelDirectory
				{
					ResourcePrefix = "RALROVO.SharkPLC.IDE.Resources.Webpanel.html",
					DirectoryPath = new string[1] { "html" }
				},
				new WebpanelDirectory
				{
					ResourcePrefix = "RALROVO.SharkPLC.IDE.Resources.Webpanel.img",
					DirectoryPath = new string[1] { "img" }
				},
				new WebpanelDirectory
				{
					ResourcePrefix = "RALROVO.SharkPLC.IDE.Resources.Webpanel.js",
					DirectoryPath = new string[1] { "js" }
				},
				m_WebpanelRoot
			};
		}
	}
}
