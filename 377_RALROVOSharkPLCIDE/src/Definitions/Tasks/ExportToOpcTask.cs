using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Text;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.Task;
using RALROVO.SharkPLC.ImageParser;
using System.Xml;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// ExportToOpcTask
	/// </summary>
	public static class ExportToOpcTask
	{
		/// <summary>
		/// Task qualified name.
		/// </summary>
		public const string ExportTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportToOpcTask";

		/// <summary>
		/// This bundle is registered under the same ExportTask name that the [Task] attribute on
		/// Export uses, so the bundle resolves to that method.
		/// </summary>
		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, string> ExportBundle = new TaskBundleDefinition<TaskBundleParameters, string>(ExportTask);

		/// <summary>
		/// Text message category.
		/// </summary>
		private static readonly string MessageCategory = GT._("OPC Export");

		/// <summary>
		/// OpcVariableHolder class holds all informations about one OPC variable
		/// for one PLC.
		/// The Metadata refers to one STVar in a library and contains all properties
		/// set on this STVar, most importatnt is the list of PLCs for OPC export.
		/// The VariableModel refers to already compiled program that is currently
		/// in PLC. Active program in PLC has information about variable type, start
		/// address, data size,..
		/// </summary>
		private struct OpcVariableHolder
		{
			public RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata Metadata;
			public RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel VariableModel;
			public ItemReference[] Controllers;
			public bool IsWriteable;
		}

		/// <summary>
		/// Create file for OPC export based on selected settings
		/// </summary>
		/// <param name="filePath"></param>
		[Task(ExportTask)]
		private static void Export(string filePath)
		{
			try
			{
				ExportToOpcTaskSerializer.SerialRoot opcToExport = new ExportToOpcTaskSerializer.SerialRoot();

				// Collect plc's to export
				Item[] plcs = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().ToArray();

				// This is set only for a PLC whose connection parameters failed validation but
				// which still has at least one OPC variable. It is checked after the loop so that
				// every PLC's errors are reported before the export fails.
				bool abortExport = false;
				if (plcs.Length > 0)
				{
					// Variables are collected once across all PLCs. Each PLC below then keeps only
					// the variables whose Controllers list contains it.
					OpcVariableHolder[] opcVariables = FindOpcVariables(plcs);

					foreach (Item plc in plcs)
					{
						// Get connection parameters
						ConnectionParametersGroup connectionParameters = ControllerProperties.ConnectionParamsGroup.Get(plc);
						bool abortCommParameters = false;
						ExportToOpcTaskSerializer.ExportPlcCommunicationItemAbstract exportPlcCommunicationItem = null;
						ConnectionParameters connParam = ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParameters);
						// Validation reports its own errors and warnings through these callbacks,
						// tagged with the current PLC.
						if (!ConnectionParametersGroup.ValidateConnectionParameters(connectionParameters,
							(string msg) => { CommonTaskHelpers.EmitError(new CommonTraceEntryContent() {
													Category = MessageCategory,
													Item = plc,
													Message = msg
												}, SharkIdeInfTraceTags.RuntimeEngine); },
							(string msg) => { CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent() {
													Category = MessageCategory,
													Item = plc,
													Message = msg
												}, SharkIdeInfTraceTags.RuntimeEngine); }) )
						{
							// If there is some error while verifying the comm parameters, just report a warning.
							// It can hapen that PLC is not used for OPC export at all.
							// Don't proceed further in this PLC, but don't break the export process.
							abortCommParameters = true;
							// Used for signalizing, that there is some error (error output) and export should be experted as unsuccessfull
							// after processing all PLCs.
							switch(connParam.TypeId)
							{
								// Even after failed validation, an item of the matching connection
								// type is created so its variables are still gathered. Its
								// connection-specific fields keep their defaults.
								case "Proxy": exportPlcCommunicationItem = new ExportToOpcTaskSerializer.ExportPlcCommunicationItem_Proxy();
									break;
								case "Tcp": exportPlcCommunicationItem = new ExportToOpcTaskSerializer.ExportPlcCommunicationItem_Tcp();
									break;
								case "Serial": exportPlcCommunicationItem = new ExportToOpcTaskSerializer.ExportPlcCommunicationItem_Serial();
									break;
								default:
									break;
							}
						}
						else
						{
							switch (connParam.TypeId)
							{
								case "Proxy":
									{
										// The Uri constructor throws on a malformed string, and
										// Convert.ToInt32 throws on a non-numeric path. Either
										// exception lands in the outer catch and fails the whole
										// export.
										Uri uri = new Uri(ConnectionProperties.ProxyUri.Get(connParam));
										exportPlcCommunicationItem = new ExportToOpcTaskSerializer.ExportPlcCommunicationItem_Proxy()
										{
											ProxyHost = uri.Scheme,
											ProxyPort = Convert.ToInt32(uri.PathAndQuery),
											ProxyId = connParam.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(connParam) : "",
											ProxyUri = ConnectionProperties.ProxyUri.Get(connParam)
										};
										break;
									}
								case "Tcp":
									{
										exportPlcCommunicationItem = new ExportToOpcTaskSerializer.ExportPlcCommunicationItem_Tcp()
										{
											TcpHost = ConnectionProperties.Host.Get(connParam),
											TcpPort = ConnectionProperties.TcpPort.Get(connParam)
										};
										break;
									}
								case "Serial":
									exportPlcCommunicationItem = new ExportToOpcTaskSerializer.ExportPlcCommunicationItem_Serial();
									break;
								default:
									// Unknown/unsupported connection type
									break;
							}
						}

						if (exportPlcCommunicationItem == null)
						{
							continue;
						}

						// These fields are common to every connection type and are filled whether
						// or not validation passed.
						exportPlcCommunicationItem.ConnType = connParam.TypeId.ToString();
						exportPlcCommunicationItem.PlcKey = plc.GetDisplayName();
						exportPlcCommunicationItem.User = ConnectionParametersGroup.User.Get(connectionParameters);
						exportPlcCommunicationItem.Password = ConnectionParametersGroup.Password.Get(connectionParameters);
						exportPlcCommunicationItem.SscpSlaveAddress = ConnectionParametersGroup.SlaveAddress.Get(connectionParameters);
						exportPlcCommunicationItem.RefreshTimeout = ControllerPropertiesOpc.RefreshTimeout.Get(plc);
						exportPlcCommunicationItem.MaxDataFlow = ControllerPropertiesOpc.MaxDataFlow.Get(plc);

						// Export also variables history id's
						exportPlcCommunicationItem.HistoryId = HistoryLogProperties.RuntimeId.Get(plc);


						// Retrieve active program on given PLC.
						IdMap persistentVariableIdMap;

						IDictionary<SectionMapKey, ProgramPartSection> sectionMap;
						HistoryIdMap persistentHistoryIdMap;


						// These maps come from the last compilation stored on this PLC. Start,
						// size and stride are resolved against them.
						persistentVariableIdMap = CompilationProperties.PersistentVariableIdMapProperty.Get(plc);
						CompilationProperties.ParsedVmImageProperty.Get(plc);
						sectionMap = CompilationProperties.SectionMapProperty.Get(plc);

						persistentHistoryIdMap = HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(plc);

						// Mine the section map and variable definitions to produce comm params
						// for output variables mapped in this program

						for (int opcVarIndex = 0; opcVarIndex < opcVariables.Length; opcVarIndex++)
						{
							OpcVariableHolder opcVariable = opcVariables[opcVarIndex];
							// Is this plc in OPC variable list collected?
							bool plcIsInList = false;
							// A variable belongs to this PLC when one of its links points at the
							// same Element instance.
							for (int controllerIndex = 0; controllerIndex < opcVariable.Controllers.Length; controllerIndex++)
							{
								if (opcVariable.Controllers[controllerIndex].Element == plc)
								{
									plcIsInList = true;
									break;
								}
							}
							if (plcIsInList == true)
							{
								// In all controllers that are "connected" to this variable
								uint start, dataSize, stride;
								// This returns false when the variable is not mapped in this
								// program. That case only produces a warning and does not abort
								// the export.
								if (opcVariable.VariableModel.GetVariableCommParams(sectionMap, persistentVariableIdMap, out start, out dataSize, out stride))
								{
									// Get variable type, but use base type for exporting.
									// Exporting the base type makes it easier to identify
									// how many data bytes to read from PLC with OPC.
									// Note: The type is still exported, just in base type i.e.
									// SINT instead of bool.
									RALROVO.SharkPLC.Compiler.STLib.LibraryElement varType = opcVariable.VariableModel.Type;
									// For a Type, its base type is exported. Any other
									// LibraryElement falls back to itself on the next line.
									RALROVO.SharkPLC.Compiler.STLib.LibraryElement varBaseType = varType is RALROVO.SharkPLC.Compiler.STLib.Type ? (varType as RALROVO.SharkPLC.Compiler.STLib.Type).GetTypeBaseType() : null;
									varBaseType = varBaseType ?? varType; // Variable type is its own base type, eg. int is base of int.
									varType = varBaseType;
									RALROVO.SharkPLC.Compiler.STLib.Variable variable = opcVariable.VariableModel.Variable as RALROVO.SharkPLC.Compiler.STLib.Variable;
									// Gets variable full name. It is stored in escaped form or quoted with quotation mark if required
									// Same function as in STSaver
									RALROVO.SharkPLC.Compiler.Utilities.IIdentifier identifier = opcVariable.VariableModel.GetFullPathIdent();

									ExportToOpcTaskSerializer.ExportPlcVariableItem newVariable = new ExportToOpcTaskSerializer.ExportPlcVariableItem(
										identifier.OptEscapedValue, opcVariable.IsWriteable, varType.FullNameIdentifier.CanonicalForm.OptEscapedValue, start, dataSize, stride, variable != null ? variable.VarKind.ToString() : String.Empty);
									// Initial value
									newVariable.addOtherAttrib(new ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib(ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib.AttribID.InitialValue, variable != null ? variable.InitialValue != null ? (variable.InitialValue).ToString() : String.Empty : String.Empty));
									// Note (Variable comment)
									newVariable.addOtherAttrib(new ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib(ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib.AttribID.Note, RALROVO.ApplicationModel.Definitions.BaseProperties.NoteProperty.Get(opcVariable.VariableModel)));
									// Unit (Variable unit)
									newVariable.addOtherAttrib(new ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib(ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib.AttribID.Unit, RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRulesTemporaryProperties.Unit.Get(opcVariable.VariableModel)));
									// HistoryId (Identificator of history)
									uint historyId = 0;
									// The HistoryId attribute is written only when the map holds
									// an entry. The lookup key is EscapedValue, while the exported
									// name uses OptEscapedValue.
									if (persistentHistoryIdMap.GetHistoryId(identifier.EscapedValue, out historyId) == true)
									{
										newVariable.addOtherAttrib(new ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib(ExportToOpcTaskSerializer.ExportOtherVarialbeAttrib.AttribID.HistoryId, XmlConvert.ToString(historyId)));
									}
									exportPlcCommunicationItem.AddVariable(newVariable);
								} else
								{
									CommonTaskHelpers.EmitWarning(MessageCategory,
										SH.Format(GT._("OPC Export: variable '{0}' is out of scope of export!"), opcVariable.VariableModel.GetFullPathIdent()));
								}
							}
						}
						// A PLC with no matching variables is left out of the file entirely. In
						// that case a failed validation for that PLC does not abort the export.
						if (exportPlcCommunicationItem != null && exportPlcCommunicationItem.GetVariablesCount() > 0)
						{
							if (abortCommParameters == true)
							{
								abortExport = true;
							}
							opcToExport.AddPlc(exportPlcCommunicationItem);
						}
					}
				}

				// The throw is caught below, which sets the result to Failed, so no file is
				// written.
				if (abortExport == true)
				{
					throw new Exception("Previous error");
				}

				// The path is checked only after all PLCs are processed, so validation messages
				// are emitted even when the path is empty.
				if (String.IsNullOrEmpty(filePath))
				{
					throw new Exception("Internal error: task argument is emty.");

				}

				RalrovoXmlSerializer xmlSerializer = new RalrovoXmlSerializer(filePath);
				// The whole collected tree is written in one call under an "opcExport" root.
				xmlSerializer.WriteRoot("opcExport", "root", opcToExport);

				CommonTaskHelpers.EmitInfo(MessageCategory, GT._("OPC Export finished successfully."));
				TaskInstance.Current.OperationResult = TaskOperationResult.Success;
			}
			catch (Exception ex)
			{
				CommonTaskHelpers.EmitError(MessageCategory, GT._("OPC project export failed: {0}"), ex.ToString());
				TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
			}
			// This is reached on both success and failure, so the task always reports completion.
			TaskInstance.Current.CompletionStatus = 100;
			return;
		}

		/// <summary>
		/// Finds all variables that have "IncludeInOpcExport" set
		/// </summary>
		/// <param name="allPlcs">List of all PLCs</param>
		/// <returns>Returns flat array of OPC variables</returns>
		private static OpcVariableHolder[] FindOpcVariables(Item[] allPlcs)
		{
			// Metadata from every "project" item under "codeproj" is flattened into one sequence
			// of key/metadata pairs.
			var allOpcVars = GlobalContext.LookupManager.GlobalLookup["codeproj"]
				.OfType<Item>().WhereIsItem("project")
				.Select(p => p.Get(LibraryModel.MetadataProperties.Metadata))
				.SelectMany(m => m); // Get all metadatas together

			List<OpcVariableHolder> variables = new List<OpcVariableHolder>();
			foreach (KeyValuePair<IModuleScopedReference, Metadata> var in allOpcVars)
			{
				Metadata metadata = var.Value;
				// Double check the metadata is not null
				if (metadata != null)
				{
					VariableModelReference opcVarModel = metadata.Target as VariableModelReference;
					if (opcVarModel != null)
					{
						VariableModel varModel = opcVarModel.Element;
						if (varModel != null)
						{
							// The property defaults to an empty array, so variables that were
							// never flagged are skipped here.
							ItemReference[] plcsForOpcExport = metadata.Get(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport);
							if (plcsForOpcExport != null && plcsForOpcExport.Length > 0)
							{
								bool plcIsInList = false;
								// The search stops at the first link that matches any PLC of the
								// solution, because one match is enough to keep the variable.
								for (int plcLinkIndex = 0; plcLinkIndex < plcsForOpcExport.Length; plcLinkIndex++)
								{
									for (int plcSolutionIndex = 0; plcSolutionIndex < allPlcs.Length; plcSolutionIndex++)
									{
										if (plcsForOpcExport[plcLinkIndex].Element == allPlcs[plcSolutionIndex])
										{
											plcIsInList = true;
											break;
										}
									}
									if (plcIsInList == true)
									{
										break;
									}
								}

								// Add only variables linked to at least one PLC
								// of the solution
								if (plcIsInList == true)
								{
									// Controllers keeps the full link list, including PLCs outside
									// the solution. Those extra links never match in the per-PLC
									// loop.
									variables.Add(new OpcVariableHolder()
									{
										Metadata = metadata,
										VariableModel = varModel,
										Controllers = plcsForOpcExport,
										IsWriteable = metadata.Get(MetadataPropertiesExportImportOpc.IsWritableInOpcExport)
									});
								}
							}
						}
					}
				}
			}

			// Return as an array
			return variables.ToArray();
		}
	}
}
