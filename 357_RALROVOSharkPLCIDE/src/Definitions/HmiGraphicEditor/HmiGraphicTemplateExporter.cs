/*
 * Prepares the data and files for exporting an HMI graphic template. InitConnections rebuilds the
 * shared m_Connections map from the export target, which is a terminal, a controller or a data
 * source, and counts the connections it finds. ExportWebPanelSettings writes hmisettings.xml.
 * ExportUplcWebFiles writes variables.cgi and schemas.cgi as JSON, showing only what the default
 * user may access. GetParsedImage supplies the parsed VM image with its id map and history. Most
 * problems are reported through the editor's or the task system's error channels rather than
 * thrown, so an export can report several problems in one run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Core.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport.UPLC;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Model;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Model.WebExport;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ExecutableImage;
using System.ComponentModel.Composition.Hosting;
using RALROVO.SharkPLC.IDE.HistoryEngine;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Core;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Win32;
using Image = RALROVO.SharkPLC.ImageParser.Image;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public class HmiGraphicTemplateExporter
	{
		#region Members

		/// <summary>
		/// Composite format for a communication UID label, e.g. 42 gives "CommUID:42".
		/// </summary>
		private const string CommUidFormat = @"CommUID:{0}";

		#region _TempFeatures

		/// <summary>
		/// Maps group prototypes to fixed feature names; GetFeatures resolves each key to a
		/// concrete group.
		/// </summary>
		private static readonly Dictionary<GroupsParametersPrototype, string> _TempFeatures =
			new Dictionary<GroupsParametersPrototype, string>
				{
					{GroupsParametersPrototypes.AlarmsViewPrototype, "AlarmLog"},
					{GroupsParametersPrototypes.SystemLogPrototype, "SystemLog"}
				};

		#endregion

		private static readonly object locker = new object();
		/// <summary>
		/// Keyed by device reference and refilled by each InitConnections call, so it only holds
		/// the connections of the last target.
		/// </summary>
		private Dictionary<SolutionModel.ItemReference, HmiConnectionData> m_Connections;
		private Dictionary<string, string> m_PropertyNames;

		#endregion

		#region Constructors

		public HmiGraphicTemplateExporter()
		{
			m_Connections = new Dictionary<SolutionModel.ItemReference, HmiConnectionData>();
			m_PropertyNames = new Dictionary<string, string>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the number of connections counted. For a terminal, only assigned devices whose
		/// reference resolves are counted. A controller or data source adds at most one. Any other
		/// item type leaves the map empty and returns 0.
		/// </summary>
		private int InitConnections(Item templateTarget, HmiGraphicTemplateEditorView editor)
		{
			// Clearing first keeps connections from an earlier target out of this export.
			m_Connections.Clear();
			int i = 0;

			// Tracks connection names already seen, so a repeated name is caught while the loop
			// runs.
			var names = new HashSet<string>();

			#region variable source is assigned to terminal

			if (templateTarget.IsItem("terminal"))
			{
				foreach (var terminalChannel in templateTarget.Children.WhereIsItem<object>("terminalChannel").OfType<Item>())
				{
					foreach (var terminalAssignedDevice in terminalChannel.Children.WhereIsItem<object>("terminalAssignedDevice").OfType<Item>())
					{
						var deviceRef =
							SolutionModel.TerminalAssignedDeviceProperties.DeviceReference.Get(terminalAssignedDevice);

						if (deviceRef != null && deviceRef.IsResolved)
						{
							var connectionName = SolutionModel.TerminalAssignedDeviceProperties.ConnectionNameProperty.Get(terminalAssignedDevice);
							// HashSet.Add returns false for a name already present; the error is
							// reported, but the device is still processed.
							if (!names.Add(connectionName))
							{
								HmiGraphicTemplateEditorView.EmitError(
									SH.Format(GT._("Duplicit {0} ('{1}')"),
										SolutionModel.TerminalAssignedDeviceProperties.ConnectionNameProperty.GetMetadataDisplayName(), connectionName), null);
							}

							// A repeated device is reported, yet the indexer assignment below
							// still replaces its earlier entry, so the map keeps the last
							// assignment.
							if (m_Connections.ContainsKey(deviceRef))
							{
								HmiGraphicTemplateEditorView.EmitError(
									SH.Format(GT._("Can't assign device '{0}' more than once for one Terminal"),
										deviceRef.GetName()), null);
							}

							try
							{
								// Can throw ArgumentException, which the catch below turns into an
								// editor error. i is incremented after the try, so a failed entry
								// still counts.
								HmiConnectionData hmiData = m_Connections[deviceRef] = new HmiConnectionData(templateTarget, terminalAssignedDevice);
								// IpValidity carries an address problem found while the connection
								// data was built. A WarningException is reported as a warning; any
								// other exception is an error that also marks the current task as
								// failed.
								if (hmiData.IpValidity != null)
								{
									CommonTraceEntryContent content = new CommonTraceEntryContent
									{
										Item = templateTarget,
										SubItems = new[] { editor.WrappedItem.ParentItem, deviceRef.Element },
										Line = -1,
										Column = -1,
										Message = hmiData.IpValidity.Message,
										Category = @"HMI Graphic Template Export"
									};
									if (hmiData.IpValidity is WarningException)
									{
										CommonTaskHelpers.EmitWarning(content);
									}
									else
									{
										CommonTaskHelpers.EmitError(content);
										TaskInstance taskInstance = TaskInstance.Current;

										// There may be no running task, for example outside a task
										// context, so the result is only set when one exists.
										if (taskInstance != null)
										{
											taskInstance.OperationResult = TaskOperationResult.Failed;
										}
									}
								}
							}
							catch (ArgumentException ex)
							{
								HmiGraphicTemplateEditorView.EmitError(ex.Message, null);
							}
							i++;
						}
					}
				}
			}

			#endregion

			#region variable source is device

			else if (templateTarget.IsItem("controller"))
			{
				// Here the controller is both the target and the device, so the same item is
				// passed twice.
				var deviceRef = templateTarget.GetRef();
				if (deviceRef.IsResolved)
				{
					m_Connections[deviceRef] = new HmiConnectionData(templateTarget, templateTarget);
					i++;
				}
			}
			#endregion

			#region variable source is data source

			else if (templateTarget.IsItem("dataSource"))
			{
				var deviceRef = templateTarget.GetRef();
				if (deviceRef.IsResolved)
				{
					// i is still 0 on this branch, so the connection gets index 0 and the name
					// "Connection_0".
					m_Connections[deviceRef] = new HmiConnectionData(deviceRef, i, string.Format("Connection_{0}", i));
					i++;
				}
			}
			#endregion

			return i;
		}

		private Dictionary<GroupsParameters, string> GetFeatures(Item device)
		{
			var all = GroupsEditorHelpers.GetGroups(true);
			// Builds a dictionary keyed by each prototype's resolved group. ToDictionary needs
			// these groups to be distinct and non-null.
			return _TempFeatures.ToDictionary(p => GroupsParametersManager.Current.FindGroupFromPrototype(p.Key, all), p => p.Value);
		}

		/// <summary>
		/// Detects the uPLC platform by comparing the platform id capability with "uPLC", ignoring
		/// case.
		/// </summary>
		[Obsolete("musi byyt reseno jinak - pres capabilities platformy nebo ve spolupraci s fastcgi serverem")]
		internal static bool IsUPlcExport(ControllerHwCapabilities capabilities)
		{
			// Null capabilities, or a missing key that falls back to the default, give false.
			return (capabilities != null &&
					String.Equals(
									capabilities.TryGetValue<string>("capabilities.platform.platformid", String.Empty),
									"uPLC", StringComparison.InvariantCultureIgnoreCase)
					);
		}

		private void ExportUplcWebFiles(HmiGraphicTemplateEditorView editor, DirectoryInfo workingDir, Item device, List<IGraphicEditorPageView> pagesForExport, Dictionary<IGraphicEditorPageView, List<LinkedVariable>> pageVariables, ConnectionProfile connectionProfile, HmiWebConfig webConfig)
		{
			//User
			var users = UserRightsExporter.GetUsers(device);
			// The default user is the first user marked IsDefault; it stays null if there are no
			// users or none is marked.
			string defaultUser = null;
			if (users != null)
			{
				var defaultUserParams = users.FirstOrDefault(u => u.IsDefault);
				if (defaultUserParams != null) defaultUser = defaultUserParams.Name;
			}
			// Prefers the credentials whose name matches the default user and falls back to the
			// first credentials. usr is null only when the config has no credentials.
			var usr = webConfig.Credentials.FirstOrDefault(u => string.Equals(u.Name, defaultUser)) ??
			          webConfig.Credentials.FirstOrDefault();
			// Only the first configured connection is exported, under the fixed name
			// "DefaultConnection".
			var conn = webConfig.Connections.FirstOrDefault();
			var variablesResponse = new UPLCVariablesResponse()
			{
				Version = webConfig.Version,
				Code = "ok",
				Connection = new UPLCConnection()
				{
					Name = "DefaultConnection"
				}
			};
			if (conn != null)
			{
				// Access is "rw" if the user is in WriteAccess, otherwise "r" if in ReadAccess,
				// otherwise null. Null entries are filtered out, so with no user the variable list
				// is empty.
				variablesResponse.Connection.Variables =
				conn.Variables.Select(
					v =>
					new UPLCVariable
					{
						Name = v.Name,
						Access = usr == null ? null : (v.WriteAccess.Contains(usr.Name) ? "rw" : (v.ReadAccess.Contains(usr.Name) ? "r" : null)),
						CommId = v.CommId,
						Length = v.Length,
						Offset = v.Offset,
						Type = v.Type
					}).Where(v => v.Access != null).ToList();
			}
			var variablesFile = new FileInfo(Path.Combine(workingDir.FullName, "variables.cgi"));
			SaveToJson(variablesResponse, variablesFile);


			//Schemas
			var schemasResponse = new UPLCSchemasResponse()
			{
				Version = webConfig.Version,
				Code = "ok"
			};
			// A schema is listed only if its Access contains the chosen user's name; with no user,
			// the array is empty.
			schemasResponse.Schemas =
				webConfig.Schemas.Where(s => usr != null && s.Access.Contains(usr.Name)).Select(
					s => new UPLCSchema { Title = s.Title, Id = s.Id }
					).ToArray();
			var schemasFile = new FileInfo(Path.Combine(workingDir.FullName, "schemas.cgi"));
			SaveToJson(schemasResponse, schemasFile);
		}

		private void ExportWebPanelSettings(HmiGraphicTemplateEditorView editor, DirectoryInfo workingDir, Item device)
		{
			//User
			var users = UserRightsExporter.GetUsers(device);
			string defaultUser = null;
			if (users != null)
			{
				var defaultUserParams = users.FirstOrDefault(u => u.IsDefault);
				if (defaultUserParams != null) defaultUser = defaultUserParams.Name;
			}
			// A missing default user is reported but does not stop the export; DefaultUser is then
			// written as null.
			if (defaultUser == null)
			{
				HmiGraphicTemplateEditorView.EmitError(SH.Format(GT._("No default user defined")), null);
			}

			//Language
			string culture;
			var capabilities = TerminalProperties.HwCapabilities.Get(device);
			if (capabilities != null)
			{
				// A nonzero language-support capability means the terminal's selected web language
				// is used. Otherwise the culture falls back to "en".
				if (capabilities.TryGetValue("capabilities.hmi.web.languagesupport", 0) != 0)
				{
					culture = TerminalProperties.SelectedLanguageWeb.Get(device);

					var validCultures = capabilities.TryGetValue("capabilities.hmi.web.languages.l", (IEnumerable<string>)null);
					// An unsupported or unlisted culture is reported as an error, but the selected
					// value is still written.
					if (validCultures == null || !validCultures.Contains(culture))
					{
						HmiGraphicTemplateEditorView.EmitError(
							SH.Format(HmiTemplateValidationErrors.UnsupportedLangugeForExport, culture, GT._("web export")), null);
					}
				}
				else
				{
					culture = "en";
				}
			}
			else
			{
				culture = "en";
			}

			// The uPLC check reads the controller capabilities, whereas the language reads the
			// terminal ones. On uPLC the Schemas and Variables handlers are switched off, since
			// ExportUplcWebFiles writes static .cgi files for them instead.
			var uPLC = IsUPlcExport(ControllerProperties.HwCapabilities.Get(device));
			var settings = new HmiSettings
							   {
								   Culture = culture,
								   DefaultUser = defaultUser,
								   Capabilities = new HmiCapabilities
													  {
														  LogView = true,
														  AlarmView = true,
														  ChartView = true
													  },
								   Handlers = new HmiHandlers
												  {
													  Schemas = !uPLC,
													  Variables = !uPLC
												  }
							   };
			var wpSettingsFile = new FileInfo(Path.Combine(workingDir.FullName, "hmisettings.xml"));
			try
			{
				FileAccessLock.PerformActionSafe(
					wpSettingsFile,
					fs =>
					{
						// A null stream from the lock helper becomes a FileNotFoundException, so
						// the failure reaches the catch below.
						if (fs == null)
						{
							throw new FileNotFoundException(String.Empty, wpSettingsFile.FullName);
						}

						settings.Export(fs);
					},
					FileMode.Create,
					FileAccess.ReadWrite,
					FileShare.Inheritable,
					onFinalFailureAction: (op, e) =>
					{
						// Rethrows only when the helper's final option is Throw; anything that
						// escapes is turned into an editor error below.
						if (op == ExceptionHandlingOption.Throw) e.ThrowPreserved();
					});
			}
			catch (Exception e)
			{
				HmiGraphicTemplateEditorView.EmitError(SH.Format(GT._("Unable to save export file: {0} reason: {1}"), wpSettingsFile.FullName, e.Message), null);
			}
		}

		/// <summary>
		/// Supported sources are a controller, read from its compilation properties, and a data
		/// source, read from its executable image file. Any other TypeId throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static Image GetParsedImage(Item variableSource, out object idMap, out object history)
		{
			if (variableSource == null) throw new ArgumentNullException("variableSource");

			if (variableSource.TypeId == "controller")
			{
				idMap = CompilationProperties.PersistentVariableIdMapProperty.Get(variableSource);
				history = HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(variableSource);
				return CompilationProperties.ParsedVmImageProperty.Get(variableSource);
			}

			if (variableSource.TypeId == "dataSource")
			{
				object _idMap = null;
				Image _img = null;
				object _history = null;
				// Opens the image file read-only with read sharing. Any read or parse error is
				// swallowed and leaves the locals null.
				FileAccessLock.PerformActionSafe(
					new FileInfo(DataSourceProperties.ExecutableImagePath.Get(variableSource)),
					fs =>
					{
						if (fs != null)
						{
							try
							{
								var exeImg = SharkExecutableImage.ReadFromStream(fs, true);
								_idMap = exeImg.CommunicationUidSection;
								_img = exeImg.VmImageSection.ParsedImage;
								_history = exeImg.History;
							}
							catch { }
						}
					},
					FileMode.Open,
					FileAccess.Read,
					FileShare.Read);
				// The image alone decides success; without it, all three outputs are null.
				if (_img != null)
				{
					idMap = _idMap;
					history = _history;
					return _img;
				}

				idMap = null;
				history = null;
				return null;
			}

			throw new ArgumentOutOfRangeException("variableSource");
		}

		/// <summary>
		/// Serializes object to file in Json format.
		/// </summary>
		/// <typeparam name="T">type of serialized object</typeparam>
		/// <param name="toSerialize">object to serialize</param>
		/// <param name="resultFile">result file</param>
		private static void SaveToJson<T>(T toSerialize, FileInfo resultFile)
		{
			try
			{
				// The file is created or truncated with FileMode.Create. Failures are reported
				// through EmitError rather than thrown to the caller.
				FileAccessLock.PerformActionSafe(
					resultFile,
					fs =>
					{
						if (fs != null)
						{
							// The third argument lets the writer own the stream, and the output is
							// indented with two spaces in UTF-8.
							using (XmlDictionaryWriter jsonWriter =
								JsonReaderWriterFactory.CreateJsonWriter(fs, Encoding.UTF8, true, true, @"  "))
							{
								// UseSimpleDictionaryFormat writes dictionaries as plain JSON
								// objects rather than arrays of key/value pairs.
								new DataContractJsonSerializer(typeof(T),
															   new DataContractJsonSerializerSettings
																   {
																	   UseSimpleDictionaryFormat = true
																   }).WriteObject(jsonWriter, toSerialize);
								jsonWriter.Flush();
							}
						}
						else
						{
							throw new FileNotFoundException(String.Empty, resultFile.FullName);
						}
					},
					FileMode.Create,
					FileAccess.ReadWrite,
					FileShare.Inheritable,
					onFinalFailureAction: (op, e) =>
					{
						if (op == ExceptionHandlingOption.Throw) e.ThrowPreserved();
					});
			}
			catch (Exception e)
			{
				HmiGraphicTemplateEditorView.EmitError(SH.Format(GT._("Unable to save export file: {0} reason: {1}"), resultFile.FullName, e.Message), null);
			}
		}

		private static string PropertyNameToMetadataName(string propName)
		{
			// Looks up the first registered property with this exact name and returns its metadata
			// display name. If there is no match, the name itself is returned.
			var prop = DefinitionManager.Current.Properties.FirstOrDefault(property => property.Name == propName);

			return prop != null ? prop.GetMetadataDisplayName() : propName;
		}

		#endregion
	}
}
