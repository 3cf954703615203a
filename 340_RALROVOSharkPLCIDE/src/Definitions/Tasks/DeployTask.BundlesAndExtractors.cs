/*
 * Declares the task bundles that deploy to and upload from controllers, terminals and devices,
 * together with helpers that build variable lists for terminal images. TypeCheckDefinition holds
 * four typed variable slots and picks a source and destination pair for one CheckTypeCompat call,
 * depending on direction and on whether an explicit variable is given. LibraryVariablesExtractor
 * visits variables and records a uid for each id key in a caller-supplied map.
 * LibraryVariablesListExtractor reads such a uid map and a section map and appends VlistItem
 * entries, recursing into function block, structure and array members. Variables whose key has no
 * uid in that map get no entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using RALROVO.AppCore;
using RALROVO.AppCore.Views;
using RALROVO.AppCore.Views.JobServer.Service;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Service;
using RALROVO.Core.DataStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Printing;
using RALROVO.Core.VisitorPattern;
using RALROVO.Drivers.SscpClient;
using RALROVO.Helpers;
using RALROVO.NetCore.JalmeDor.SCADA.Runtime.Drivers.SscpParser;
using RALROVO.SharkPLC.Base_SubSystem;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Backend.MemoryModel;
using RALROVO.SharkPLC.Compiler.Config;
using RALROVO.SharkPLC.Compiler.SourceModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Utilities.DeviceConocentrator;
using RALROVO.SharkPLC.ExecutableImage.Utilities.SSTPCommunication;
using RALROVO.SharkPLC.IDE.Definitions.Builder;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ExtensionDefinitions;
using RALROVO.SharkPLC.IDE.Definitions.PLC.Body.Device;
using RALROVO.SharkPLC.IDE.Definitions.PLC.Body.Terminal;
using RALROVO.ApplicationModel.Infrastructure.ExtensionDefinitions;
using RALROVO.SharkPLC.IDE.Primitives;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.Solution.Common;
using RALROVO.SharkPLC.IDE.Solution.Helpers;
using RALROVO.SharkPLC.IDE.Solution.PLC;
using RALROVO.SharkPLC.IDE.Solution.PLC.Graphical_Programming.FB;
using RALROVO.SharkPLC.IDE.Solution.PLC.Graphical_Programming.FB.FBBlock;
using RALROVO.SharkPLC.IDE.Solution.PLC.Graphical_Programming.FB.FBBlock.FBTable.Controls;
using RALROVO.SharkPLC.IDE.Solution.PLC.Graphical_Programming.FB.FBLine;

using RALROVO.SharkPLC.IDE.Views.Dialog;

using Microsoft.Practices.Composite.Modularity;

using DriverClient = RALROVO.Drivers.SscpClient;
using DriverServer = RALROVO.NetCore.JalmeDor.SCADA.Runtime.Drivers.SscpParser;
using RALROVO.SharkPLC.Simulator.Schedules;
using RALROVO.SharkPLC.Simulator;
using RALROVO.SharkPLC.IDE.Solution.BND;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel.ImageSecurity;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using Variable = RALROVO.SharkPLC.Compiler.STLib.Variable;
using System.Collections;
using System.IO;
using System.IO.Ports;
using Microsoft.Practices.Prism.Mvvm;
using RALROVO.Core;
using RALROVO.SharkPLC.ExecutableImage.Utilities.Diagnostics;



namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static partial class DeployTask {
		/// <summary>
		/// Read once when the class is initialized, so a later change to DefinitionManager.Current
		/// is not seen through this field.
		/// </summary>
		private static DefinitionManager m_DefMan = DefinitionManager.Current;
		/// <summary>
		/// Built from the DeployControllersTask method, while several bundles further down are
		/// built from a name string instead.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<DeployControllersParameters> DeployControllersBundle =
			new TaskBundleDefinition<DeployControllersParameters>(DeployControllersTask);

		/// <summary>
		/// Orders VlistExtension objects by ascending Priority, so lower Priority values sort
		/// first.
		/// </summary>
		private static readonly Comparer<VlistExtension> m_VlistExtensionComparer =
			Comparer<VlistExtension>.Create((x, y) => x.Priority.CompareTo(y.Priority));

		#region Upload Diagnostics, UploadControllerTask, UploadControllerNonImageTask, UploadDeviceTask, UploadTerminalTask
		[TaskBundle]
		private static readonly TaskBundleDefinition<DeployTaskParameters> DeployControllerBundle =
			new TaskBundleDefinition<DeployTaskParameters>(DeployControllerTask);



		/// <summary>
		/// Holds the data point, input, output and call-specific variables as slots, each with a
		/// fixed index into Hints: 0, 1, 2 and 3.
		/// </summary>
		public class TypeCheckDefinition {
			/// <summary>
			/// A mutable struct, so reading a slot into a local copies it, and assigning to that
			/// local leaves the field unchanged.
			/// </summary>
			public struct TypeCheckDefinitionItem {
				public Type Type;
				public string VarName;
				public readonly int HintIndex;
				public TypeCheckDefinitionItem(Type type, string name, int hintIndex) {
					Type = type; VarName = name; HintIndex = hintIndex;
				}
			}
			/// <summary>
			/// Indexed by the chosen source slot's HintIndex, so it needs at least four entries
			/// when the Unspecified slot can be the source.
			/// </summary>
			public string[] Hints;
			public TypeCheckDefinitionItem DataPoint = new TypeCheckDefinitionItem(null, "", 0);
			public TypeCheckDefinitionItem Input = new TypeCheckDefinitionItem(null, "", 1);
			public TypeCheckDefinitionItem Output = new TypeCheckDefinitionItem(null, "", 2);
			public TypeCheckDefinitionItem Unspecified = new TypeCheckDefinitionItem(null, "", 3);

			public bool Check(DeployTaskParameters param, SymbolTable searchTable, Item[] itemArr, bool forward, bool identityTransform,
				Type vtype = null, string vident = null) {

				// Overwritten on every call, so Unspecified always reflects this call's vtype and
				// vident and never an earlier call's.
				Unspecified.Type = vtype; Unspecified.VarName = vident;

				// produce transform function data for definite type

				var srcVar = forward ? (vtype != null) ? Output : DataPoint
					: (vtype != null) ? Unspecified : Input;

				// Four cases: forward with vtype gives Output to Unspecified, forward without
				// gives DataPoint to Input, backward with vtype gives Unspecified to Output,
				// backward without gives Input to DataPoint.
				var dstVar = forward ? (vtype != null) ? Unspecified : Input
					: (vtype != null) ? Output : DataPoint;

				// The hint comes from the source slot, identityTransform is passed negated, and
				// CheckTypeCompat's result is returned unchanged.
				return CheckTypeCompat(param, searchTable, itemArr, !identityTransform, false,
					Hints[srcVar.HintIndex], srcVar.VarName, dstVar.VarName,
					srcVar.Type, dstVar.Type);
			}

			/// <summary>
			/// Fills three slots but not Unspecified, which Check sets itself, so Assign must run
			/// before Check for the fixed slots to hold types.
			/// </summary>
			public void Assign(Type dataPointType, string dataPointName, Type inputType, string inputName, Type outputType, string outputName) {
				DataPoint.Type = dataPointType; DataPoint.VarName = dataPointName;
				Input.Type = inputType; Input.VarName = inputName;
				Output.Type = outputType; Output.VarName = outputName;
			}
		}
		#endregion

	  /// <summary>
	  /// Translated once at class initialization; {0} is a format placeholder filled in later.
	  /// </summary>
	  private static string           EmitPrefixText  = RALROVO.Core.Gettext.GT._("Creating image for {0}");
		/// <summary>
		/// A shared zero-length array that can be handed out instead of allocating a new empty one.
		/// </summary>
		private static readonly Item[] m_Empty = new Item[0];
		#region Terminal Deployment related Task Bundles
		// a proxy used to extract terminal variables that will be associated with guest memory UIDs

		class LibraryVariablesExtractor : VisitorBase {
			/// <summary>
			/// Caller-owned output map; a repeated key overwrites the earlier uid, so the last
			/// visit wins.
			/// </summary>
			private Dictionary<IdMapKey, uint> m_NewMap;
			/// <summary>
			/// Called only when no uid was found in the fixtures for a variable.
			/// </summary>
			private Func<IdMapKey, uint> m_IdFactory;

			// Fixtures need a seperate instance for each extractor -- they're not concurrent-access safe,
			// and they will get stream specific during processing.
			private IdFixture m_Fixtures;

			/// <summary>
			/// A null fixtures argument becomes a DoNotInspect fixture, so OnVisiting never needs a
			/// null check.
			/// </summary>
			public LibraryVariablesExtractor(Func<IdMapKey, uint> newidFactory, Dictionary<IdMapKey, uint> newmap, IdFixture fixtures)
				: base(true) {
				m_NewMap = newmap;
				m_IdFactory = newidFactory;
				m_Fixtures = fixtures;

				if (m_Fixtures == null)
					m_Fixtures = new IdFixture() { Influence = IdFixture.Behavior.DoNotInspect };
			}

			/// <summary>
			/// Returns true for anything that is not a Variable; for variables it returns the typed
			/// overload's result, which is always false.
			/// </summary>
			public override bool OnVisiting(object o) {
				var v = o as Variable;
				return v == null || OnVisiting(v);
			}
			public override void OnVisited(object o) {

			}
			/// <summary>
			/// When fixtures are inspected, the key is taken together with the local name, and a
			/// "CommUid" value stored under that name is used as the uid.
			/// </summary>
			public bool OnVisiting(Variable variable) {
				IdMapKey mapKey; uint? uid = null;
				if (m_Fixtures.Influence != IdFixture.Behavior.DoNotInspect) {
					
					mapKey = variable.GetIdKey(out string localName);
					if (m_Fixtures.ExtractValue<uint>(localName, "CommUid", out var vuid))
						uid = vuid;
				}
				else { mapKey = variable.GetIdKey(); }

				// A uid from the fixtures takes precedence; the factory is called only as the
				// fallback.
				uid = uid ?? m_IdFactory(mapKey);
				// Uses the indexer rather than Add, so a duplicate key replaces the existing value
				// instead of throwing.
				m_NewMap[mapKey] = uid.Value;
				return false;
			}
		}

		class LibraryVariablesListExtractor : VisitorBase {

			

			/// <summary>
			/// Caller-owned list that receives one entry per variable and, when expansion is on,
			/// one per nested member.
			/// </summary>
			private List<VlistItem> m_VariableList;
			private Dictionary<IdMapKey, uint> m_UidMap;
			private Dictionary<SectionMapKey, ProgramPartSection> m_ImgMap;
			/// <summary>
			/// Reuses one identifier per distinct field name and one operator per index instead of
			/// creating them again for every member.
			/// </summary>
			private Dictionary<string, CasePreservingIdentifier> m_FieldNameCache;
			private Dictionary<int, ArrayOperator> m_ArrayItemCache;
			private bool m_ExpandComplexTypes;
			/// <summary>
			/// Both buffers are overwritten on every CreateFieldIdent or CreateArrayItemIdent call.
			/// </summary>
			private IIdentifier[] m_IdentifierExtendBuffer;	// HACK - re-used to avoid GC spikes
			private object[] m_IdentifierExtendBuffer2;

			public LibraryVariablesListExtractor(List<VlistItem> variableList, Dictionary<IdMapKey, uint> uidMap,
				Dictionary<SectionMapKey, ProgramPartSection> imgMap, bool expandComplexTypes)
				: base(true) {
				m_VariableList = variableList;
				m_UidMap = uidMap;
				m_ImgMap = imgMap;
				m_ExpandComplexTypes = expandComplexTypes;
				m_FieldNameCache = new Dictionary<string, CasePreservingIdentifier>();
				m_ArrayItemCache = new Dictionary<int, ArrayOperator>();
				m_IdentifierExtendBuffer = new IIdentifier[2];		// HACK
				m_IdentifierExtendBuffer2 = new object[2];
			}

			/// <summary>
			/// The exact-type test means subclasses of Variable are passed over like other objects,
			/// and only plain Variable instances produce entries.
			/// </summary>
			public override bool OnVisiting(object o) {
				var v = o as Variable;
				return v == null || v.GetType() != typeof(Variable) || OnVisiting(v);
			}
			public override void OnVisited(object o) {	}

			/// <summary>
			/// Recurses through member types, adding each member's Offset to the running offset;
			/// every nested entry keeps the top-level variable's uid. The sections are matched by
			/// exact type, so a subclass of these section types is not expanded.
			/// </summary>
			private void ConstructDataType(IIdentifier prefix, Variable variable, uint uid, uint offset,
					ProgramPartSection varSection) {

				// Exact type is needed because FBSection derives from DataTypeSection, so an
				// is-test would also match other data type sections.
				if (varSection.GetType() == typeof (FBSection)) {
					// Structured as FBSection descends from DataTypeSection
					var fbSection = varSection as FBSection;
					for(int i = 0; i < fbSection.Fields.Count; i++) {
						var fieldName = fbSection.Fields[i].StName();
						var fieldIdent = CreateFieldIdent(prefix, fieldName);

						m_VariableList.Add(new VlistItem(variable.Library.Name, fieldIdent,
							GetTypeCompatibleForVision(fbSection.Fields[i].Type),
							uid, (uint) (offset + fbSection.Fields[i].Offset), (uint) fbSection.Fields[i].Type.Size, GetTypeFamily(fbSection)));
						ConstructDataType(fieldIdent, variable, uid, (uint) (offset + fbSection.Fields[i].Offset), fbSection.Fields[i].Type);
					}

					// see if there is a base
					if (fbSection.ParentFB != null) {
						// The parent function block is expanded under a "base" member at the same
						// offset, giving names such as prefix.base.field.
						var baseIdent = CreateFieldIdent(prefix, "base");
						ConstructDataType(baseIdent, variable, uid, offset, fbSection.ParentFB);
					}
				}

				// structures, arrays, and pointers to such are derived from DataTypeSection
				// other basic types are derived from their respective sections

				if (varSection.GetType() == typeof (StructSection)) {
					// Each field gets an entry, and then its own type is expanded under the
					// field's identifier.
					var structSection = varSection as StructSection;
					for(int i = 0; i < structSection.Fields.Count; i++) {
						var fieldName = structSection.Fields[i].StName();
						var fieldIdent = CreateFieldIdent(prefix, fieldName);

						m_VariableList.Add(new VlistItem(variable.Library.Name, fieldIdent,
							GetTypeCompatibleForVision(structSection.Fields[i].Type),
							uid, (uint) (offset + structSection.Fields[i].Offset),
							(uint) structSection.Fields[i].Type.Size, GetTypeFamily(structSection)));

						ConstructDataType(fieldIdent, variable, uid, (uint) (offset + structSection.Fields[i].Offset),
							structSection.Fields[i].Type);
					}
				}

				// With LowIndex 1, Count 3, element size 4 and offset 8, the entries are [1] at 8,
				// [2] at 12 and [3] at 16, each of size 4.
				if (varSection.GetType() == typeof (ArraySection)) {
					var arraySection = varSection as ArraySection;			
					for (int i = 0; i < arraySection.Count; i++) {
						var indexIdent = CreateArrayItemIdent(prefix, i + arraySection.LowIndex);

						m_VariableList.Add(new VlistItem(variable.Library.Name, indexIdent,
							GetTypeCompatibleForVision(arraySection.Type), uid,
							(uint) (offset + i*arraySection.Type.Size),
							(uint) (arraySection.Type.Size), GetTypeFamily(arraySection)));

						ConstructDataType(indexIdent, variable, uid, (uint) (offset + i*arraySection.Type.Size), arraySection.Type);
					}
				}
			}

			/// <summary>
			/// The cached name part is combined with the current prefix through the shared buffer.
			/// </summary>
			private CasePreservingCompoundIdentifier CreateFieldIdent(IIdentifier prefix, string fieldName) {
				CasePreservingIdentifier field;
				if (!m_FieldNameCache.TryGetValue(fieldName, out field)) {
					m_FieldNameCache[fieldName] = field = CasePreservingIdentifier.Create(fieldName);
				}
				m_IdentifierExtendBuffer[0] = prefix; m_IdentifierExtendBuffer[1] = field;
				return CasePreservingCompoundIdentifier.Create(m_IdentifierExtendBuffer, false);
			}

			/// <summary>
			/// Array items are named by the shifted index, so LowIndex is already added by the
			/// caller.
			/// </summary>
			private CasePreservingCompoundIdentifier CreateArrayItemIdent(IIdentifier prefix, int index) {
				ArrayOperator indexOp;
				if (!m_ArrayItemCache.TryGetValue(index, out indexOp)) {
					m_ArrayItemCache[index] = indexOp = new ArrayOperator(new[] { index });
				}
				m_IdentifierExtendBuffer2[0] = prefix; m_IdentifierExtendBuffer2[1] = indexOp;
				return CasePreservingCompoundIdentifier.Create(m_IdentifierExtendBuffer2, false);
			}

			/// <summary>
			/// An entry is added only when the section map has the variable, its section is a
			/// VariableSection and the uid map has its key; otherwise nothing is recorded.
			/// </summary>
			public bool OnVisiting(Variable variable) {
				var sectionMapKey = variable.GetSectionMapKey();
				uint varUid;
				ProgramPartSection varSection;
				if (m_ImgMap.TryGetValue(sectionMapKey, out varSection)) {
					if (varSection is VariableSection) {
						var mapKey = variable.GetIdKey();
						if (m_UidMap.TryGetValue(mapKey, out varUid)) {
							var vs = (VariableSection) varSection;

							m_VariableList.Add(new VlistItem(variable.Library.Name,
								variable.FullNameIdentifier.CanonicalForm,
								GetTypeCompatibleForVision(variable.Type), varUid, (uint) vs.UidOffset, (uint) vs.Type.Size, "none"));

							if (m_ExpandComplexTypes) {
								ConstructDataType(variable.FullNameIdentifier.CanonicalForm, variable,
									varUid, 0, vs.Type);
							}
						}
					}
				}
				// Always returns false, whether or not an entry was added.
				return false;
			}
		}

		/// <summary>
		/// Built from DeployTerminalInitializeTask and handles one terminal.
		/// </summary>
		[TaskBundle]
		private static readonly TaskBundleDefinition<TerminalDeployAndUploadTaskParameters> DeployTerminalSingleCoreBundle =
			new TaskBundleDefinition<TerminalDeployAndUploadTaskParameters>(DeployTerminalInitializeTask);

		/// <summary>
		/// Covers many terminals and returns its DeployResultItem array wrapped in a Tuple.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<DeployResultItem[]>> DeployTerminalManyBundle =
			new TaskBundleDefinition<TaskBundleParameters, Tuple<DeployResultItem[]>>(DeployTerminalsTask);

		/// <summary>
		/// Built from a name string instead of a task method.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TerminalDeployAndUploadTaskParameters> UploadTerminalSingleBundle =
			new TaskBundleDefinition<TerminalDeployAndUploadTaskParameters>("RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle");

		#endregion

		#region Device Upload and Deployment related Task Bundles
		/// <summary>
		/// Built from UploadAllDevicesTask and returns its UploadTaskParameters array wrapped in a
		/// Tuple.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, Tuple<UploadTaskParameters[]>> UploadAllTaskBundle =
			new TaskBundleDefinition<TaskBundleParameters, Tuple<UploadTaskParameters[]>>(UploadAllDevicesTask);

		/// <summary>
		/// Built from UploadDeviceInitializeTask and handles one device.
		/// </summary>
		[TaskBundle]
		private static readonly TaskBundleDefinition<UploadTaskParameters> UploadDeviceIntializeTaskBundle =
			new TaskBundleDefinition<UploadTaskParameters>(UploadDeviceInitializeTask);

		/// <summary>
		/// The controller upload bundles here are built from name strings instead of task methods.
		/// </summary>
		[TaskBundle]
		private static readonly TaskBundleDefinition<UploadTaskParameters> UploadControllerTaskBundle =
			new TaskBundleDefinition<UploadTaskParameters>("RALROVO.SharkPLC.IDE.Definitions.UploadController");

		/// <summary>
		/// Same parameter type as the controller upload bundle above, but with its own name string.
		/// </summary>
		[TaskBundle]
		private static readonly TaskBundleDefinition<UploadTaskParameters> UploadControllerNonImageTaskBundle =
			new TaskBundleDefinition<UploadTaskParameters>("RALROVO.SharkPLC.IDE.Definitions.UploadControllerNonImage");

		/// <summary>
		/// Result is a bare ControllerUploadTaskParameters array rather than a Tuple.
		/// </summary>
		[TaskBundle]
		private static readonly TaskBundleDefinition<TaskBundleParameters, ControllerUploadTaskParameters[]> UploadImageFinishedForAllControllersTaskBundle =
			new TaskBundleDefinition<TaskBundleParameters, ControllerUploadTaskParameters[]>("RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAllControllers");

		/// <summary>
		/// Result is a bare UploadTaskParameters array rather than a Tuple.
		/// </summary>
		[TaskBundle]
		private static readonly TaskBundleDefinition<TaskBundleParameters, UploadTaskParameters[]> UploadImageFinishedForAllTaskBundle =
			new TaskBundleDefinition<TaskBundleParameters, UploadTaskParameters[]>("RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAll");
		#endregion


	} // end class DeployTask
} // end namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
