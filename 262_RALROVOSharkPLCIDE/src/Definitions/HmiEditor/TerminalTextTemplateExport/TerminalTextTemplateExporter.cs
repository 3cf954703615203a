/*
 * Turns an HMI text template for a character-display terminal into a text file made of
 * "::Marker::" lines. SaveTemplate builds the bundle parameters and runs the optional validators.
 * It then calls CreateTextExport and writes the result as UTF-8 through FileAccessLock.
 * CreateTextExport stores hardware capabilities as workspace items and sets
 * m_CurrentExportParameters under a lock. While that field is set, export parts called from
 * WriteChildren receive this exporter and read state through the Current* properties,
 * GetOffsetData, GetConnection and the emit and register helpers. Connections are registered first
 * so gadgets can resolve them, and the field is cleared before the lock is released.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
	public class TerminalTextTemplateExporter : IHmiTemplateExporter, IHmiTemplateExporter_OffsetDataProvider
	{
		public static readonly XNamespace XmlnsSpace = "http://dev.vendor.example/xml/lcd";
		public static readonly XNamespace RalrovoHmiSpace = "http://dev.vendor.example/xml/hmi";
		public static readonly XNamespace RalrovoIdSpace = "http://dev.vendor.example/xml/id";

		/// <summary>
		/// Serializes exports through one instance, because m_CurrentExportParameters and
		/// m_CurrentEntry are per-export state kept in instance fields.
		/// </summary>
		private readonly object m_Locker = new object();

		/// <summary>
		/// Non-null only inside the lock in CreateTextExport; every member that dereferences it
		/// throws a NullReferenceException when called outside an export.
		/// </summary>
		private BuildHmiTextTemplateBundleParameters m_CurrentExportParameters = null;

		/// <summary>
		/// Keyed by the exact runtime type of a gadget, so a derived gadget type needs its own
		/// registration through AddPart to be exported.
		/// </summary>
		private Dictionary<Type, IHmiTemplateExportPart> m_Parts = new Dictionary<Type, IHmiTemplateExportPart>();

		protected HmiTextTemplate CurrentTemplate
		{
			get { return m_CurrentExportParameters.TargetTemplate; }
		}

		protected Int32 MaxLcdLength
		{
			get
			{
				// The TryGetWorkItem result is ignored; CreateTextExport always stores this item
				// from the "<capKey>.maxchars" capability with a default of 0.
				m_CurrentExportParameters.Workspace.TryGetWorkItem("MaxLcdLength", out int maxLcdLength, out object _);
				return maxLcdLength;
			}
		}

		protected Int32 LcdLength
		{
			get
			{
				// CreateTextExport stores this item from the "<capKey>.chars" capability, falling
				// back to 0 when the capability is absent.
				m_CurrentExportParameters.Workspace.TryGetWorkItem("LcdLength", out int lcdLength, out object _);
				return lcdLength;
			}
		}

		protected Item CurrentController
		{
			get { return m_CurrentExportParameters.TargetDevice; }
		}

		protected SharkPLC.ImageParser.Image CurrentImage
		{
			get
			{
				return m_CurrentExportParameters.GetRetrieveImage(CurrentController);
			}
		}

		protected IdMap CurrentIdMap
		{
			get
			{
				return m_CurrentExportParameters.GetRetrieveIdMap(CurrentController) as IdMap;
			}
		}

		protected String CurrentLanguage
		{
			get { return m_CurrentExportParameters.ExportCulture; }
		}

		public ControllerHwCapabilities CurrentCapabilities
		{
			get
			{
				// Created lazily by GetCreateWorkItem in CreateTextExport from the target device's
				// terminal properties, so it is shared by every part within one export.
				m_CurrentExportParameters.Workspace.TryGetWorkItem("ControllerHwCapabilities", out ControllerHwCapabilities hwCapabilities, out object _);
				return hwCapabilities;
			}
		}

		public HmiTextNormalizer CurrentNormalizer
		{
			get
			{
				m_CurrentExportParameters.Workspace.TryGetWorkItem("HmiTextNormalizer", out HmiTextNormalizer normalizer, out object _);
				return normalizer;
			}
		}

		public Int32 FormatEndChar
		{ get
			{
				// -1 means the platform defines no separator character; CreateTextExport also
				// stores -1 when the ".formatstringseparatorchar.stop" capability is missing.
				if (!m_CurrentExportParameters.Workspace.TryGetWorkItem("FormatEndChar", out int formatEndChar, out object _))
					formatEndChar = -1;
				return formatEndChar;
			}
		}

		public Int32 FormatStartChar
		{ get
			{
				if (!m_CurrentExportParameters.Workspace.TryGetWorkItem("FormatStartChar", out int formatStartChar, out object _))
					formatStartChar = -1;
				return formatStartChar;
			}
		}
		
		/// <summary>
		/// Wraps a format string in the platform's separator characters; for example, with start 91
		/// and end 93, "%d" becomes "[%d]". A null input is treated as empty. Nothing is added when
		/// capabilities are missing or a separator is -1.
		/// </summary>
		public String ApplyFormatStringEscape(String formatString)
		{
			formatString = formatString ?? String.Empty;
			if (CurrentCapabilities != null)
			{
				var startChar = FormatStartChar;
				var endChar = FormatEndChar;
				if (startChar != -1)
					formatString = formatString.Insert(0, ((char)startChar).ToString());
				if (endChar != -1)
					formatString += (((char)endChar).ToString());
			}
			return formatString;
		}

		internal void RegisterVariable(IHmiTextGadget target, PropertyDefinitionBase<HmiLinkBase> linkProp, HmiOffsetData data)
		{
			m_CurrentExportParameters.RegisterGadgetVariable(target, linkProp, data);
		}

		public String NormalizeString(String input)
		{
			// When no normalizer was stored, the input is returned as is; the "changed" flag from
			// Normalize is discarded.
			var normalizer = CurrentNormalizer;

			if (normalizer != null)
				return normalizer.Normalize(input, out bool changed);

			return input;
		}

		/// <summary>
		/// Returns null unless the link is a device variable link whose item reference is resolved
		/// and whose inner link is exportable. The image and id map are fetched for the referenced
		/// item, not for the current controller. The id map is passed once as IdMap and once as
		/// CommunicationUidSection, so only the matching cast is non-null. The result comes from
		/// the shared HmiExportOffsetCache.
		/// </summary>
		public HmiOffsetData GetOffsetData(HmiLinkBase link)
		{
			var deviceLink = link as IHmiDeviceVariableLink;
			if (deviceLink == null)
				return null;

			var itemReference = deviceLink.ItemReference;
			var exportableLink = deviceLink.InnerLink as IHmiExportableVariableLink;

			if (itemReference == null || !itemReference.IsResolved || exportableLink == null)
				return null;

			var item = itemReference.Element;
			var image = m_CurrentExportParameters.GetRetrieveImage(item);
			var idMap = m_CurrentExportParameters.GetRetrieveIdMap(item);

			return HmiExportOffsetCache.Current.GetCreateHmiOffsetData(exportableLink, image, idMap as IdMap, item, idMap as RALROVO.SharkPLC.ExecutableImage.CommunicationUidSection);
		}

		/// <summary>
		/// Same resolution as the overload above, but it passes linkOffsetPath to the cache so the
		/// offset of a nested element inside the linked variable can be looked up.
		/// </summary>
		public HmiOffsetData GetOffsetData(HmiLinkBase link, SharkPLC.Compiler.Utilities.IIdentifier linkOffsetPath)
		{
			var deviceLink = link as IHmiDeviceVariableLink;
			if (deviceLink == null)
				return null;

			var itemReference = deviceLink.ItemReference;
			var exportableLink = deviceLink.InnerLink as IHmiExportableVariableLink;

			if (itemReference == null || !itemReference.IsResolved || exportableLink == null)
				return null;

			var item = itemReference.Element;
			var image = m_CurrentExportParameters.GetRetrieveImage(item);
			var idMap = m_CurrentExportParameters.GetRetrieveIdMap(item);

			return HmiExportOffsetCache.Current.GetCreateHmiOffsetData(exportableLink, linkOffsetPath, image, idMap as IdMap, item, idMap as SharkPLC.ExecutableImage.CommunicationUidSection);
		}

		/// <summary>
		/// Output layout in order: ::Start::, ::SSCP::, the network block, ::LCD=0::, then the menu
		/// lines between ::Param_begin:: and ::Param_end::, and finally ::End::. Menu lines are
		/// built into mainParam before the network block is written, but they are appended after
		/// it.
		/// </summary>
		private StringBuilder CreateTextExport(BuildHmiTextTemplateBundleParameters parameters)
		{
			var builder = new StringBuilder();
			builder
				.Append("::Start::")
				.AppendLine()
				.Append("::SSCP::")
				.AppendLine();

			var device = parameters.TargetDevice;
			// Capability names are built from this key, so a key "k" reads "k.chars", "k.maxchars"
			// and the separator entries.
			var capKey = parameters.GetCapsKey(DeployPlatformsHmiEditor.LCDPlatform);

			var hwCapabilities = parameters.Workspace.GetCreateWorkItem<ControllerHwCapabilities>("ControllerHwCapabilities",
				() => TerminalProperties.HwCapabilities.Get(device), out object _);

			parameters.Workspace.SetWorkItemValue("LcdLength", hwCapabilities.TryGetValue<Int32>(SH.Format("{0}.chars", capKey), 0));
			parameters.Workspace.SetWorkItemValue("MaxLcdLength", hwCapabilities.TryGetValue<Int32>(SH.Format("{0}.maxchars", capKey), 0));
			parameters.Workspace.SetWorkItemValue("FormatStartChar", hwCapabilities.TryGetValue<Int32>(SH.Format("{0}.formatstringseparatorchar.start", capKey), -1));
			parameters.Workspace.SetWorkItemValue("FormatEndChar",   hwCapabilities.TryGetValue<Int32>(SH.Format("{0}.formatstringseparatorchar.stop", capKey), -1));

			parameters.Workspace.SetWorkItemValue("HmiTextNormalizer", new HmiTextNormalizer(hwCapabilities, capKey));

			//export template language
			if (!HmiTemplateValidationHelpers.TryGetExportPlatformCulture(device, hwCapabilities, capKey, TerminalProperties.SelectedLanguageCharDisplay, out string language, out ValidationResult langvalidation))
			{
				parameters.EmitValidationResult(langvalidation, null, -1, -1, TerminalProperties.SelectedLanguageCharDisplay);
				language = language ?? "en";
			}
			parameters.ExportCulture = language;

			var mainParam = new StringBuilder();
			lock (m_Locker)
			{
				m_CurrentExportParameters = parameters;

				// Order matters: connections must be registered before the gadgets are written, so
				// that GetConnection can return ids during part processing. Write_Network then
				// reads the registrations.
				this.InitConnections(parameters);
				this.WriteChildren(mainParam, parameters.TargetTemplate.RootMenuEntry.ChildrenEx, parameters);
				this.Write_Network(builder);

				// Clearing both fields inside the lock keeps per-export state from leaking into
				// the next export or into calls made outside an export.
				m_CurrentExportParameters = null;
				m_CurrentEntry = null;
			}

			// The LCD index written here is always 0.
			var lcd = 0;
			builder
				.AppendFormat("::LCD={0}::", lcd)
				.AppendLine();

			builder
				.Append("::Param_begin::")
				.AppendLine()
				.Append(mainParam)
				.Append("::Param_end::")
				.AppendLine();

			builder.Append("::End::");

			return builder;
		}

		/// <summary>
		/// Walks the terminalChannel children of the target device, then each channel's
		/// terminalAssignedDevice children, and skips assignments whose device reference is
		/// unresolved. A duplicate connection name or device only emits an error; the assignment is
		/// still registered.
		/// </summary>
		private void InitConnections(BuildHmiTextTemplateBundleParameters parameters)
		{
			var serverDevice = parameters.TargetDevice;
			var conNames = new HashSet<String>();
			var connRefs = new HashSet<ItemReference>();
			foreach (var channels in serverDevice.Children.WhereIsItem("terminalChannel").OfType<Item>())
			{
				foreach (var devices in channels.Children.WhereIsItem("terminalAssignedDevice").OfType<Item>())
				{
					var deviceRef = TerminalAssignedDeviceProperties.DeviceReference.Get(devices);
					
					if(deviceRef == null || !deviceRef.IsResolved)
						continue;

					var conName = TerminalAssignedDeviceProperties.ConnectionNameProperty.Get(devices);
					// HashSet.Add returns false when the name was already seen, which flags the
					// second and any later assignment that uses it.
					if (!conNames.Add(conName))
					{
						parameters.EmitValidationResult(
							ValidationResult.CreateError(SH.Format(GT._("Duplicit {0} ('{1}')"),
								TerminalAssignedDeviceProperties.ConnectionNameProperty.GetMetadataDisplayName(), conName)));
					}
					if (!connRefs.Add(deviceRef))
					{
						parameters.EmitValidationResult(ValidationResult.CreateError(
							SH.Format(HmiTemplateValidationErrors.DuplicitTerminalConnection, deviceRef.GetName())));
					}

					HmiConnectionData connectionData;
					// If HmiConnectionData cannot be built, HmiConnectionData.Empty is registered
					// instead, so the device still takes a slot in the network block.
					try
					{ connectionData = new HmiConnectionData(serverDevice, devices); }
					catch (Exception Ex)
					{
						connectionData = HmiConnectionData.Empty;
						parameters.EmitValidationResult(ValidationResult.CreateError(
							SH.Format(GT._("Cannot create connection parameters for device '{0}': {1}"), deviceRef.GetName(), Ex.Message)));
					}
					parameters.RegisterConnection(deviceRef.Element, connectionData);

					if (connectionData.IpValidity != null)
						parameters.EmitValidationResult(connectionData.IpValidity.ToValidationResult());
				}
			}
		}

		/// <summary>
		/// Only DeviceLink links yield a target. In every other case, or when the target has no
		/// registered connection, the method returns null with id -1.
		/// </summary>
		public HmiConnectionData GetConnection(HmiLinkBase link, out int id, out ItemReference connecitonTarget)
		{
			id = -1;
			connecitonTarget = null;
			if (link == null)
				return null;

			if (link is DeviceLink)
				connecitonTarget = (link as DeviceLink).ItemReference;

			if (connecitonTarget != null && m_CurrentExportParameters.TryGetConnection(connecitonTarget, out id, out HmiConnectionData connData))
				return connData;

			return null;
		}

		public void EmitError(String message)
		{
			m_CurrentExportParameters.EmitValidationResult(ValidationResult.CreateError(message));
		}

		public void RegisterUnknownConnection(IHmiTextGadget gadget, PropertyDefinitionBase property, ItemReference connectionRef)
		{
			m_CurrentExportParameters.RegisterUnknownConnection(gadget, property, connectionRef);
		}

		private void Write_Network(StringBuilder builder)
		{
			builder
				.Append("::Network_begin::")
				.AppendLine();

			var connections = m_CurrentExportParameters.GetRegisteredConnections();
			// Each connection is stored at the index TryGetConnection reports, so the blocks come
			// out in id order. The ids must cover 0..n-1 exactly, or indexing fails or leaves null
			// slots.
			var output = new HmiConnectionData[connections.Length];

			for (int i = 0; i < connections.Length; i++)
			{
				m_CurrentExportParameters.TryGetConnection(connections[i], out int index, out HmiConnectionData data);
				output[index] = data;
			}

			for (int i = 0; i < output.Length; i++)
			{
				var connection = output[i];
				builder.AppendFormat("::IPaddr={0}::", connection.HostnameOrIp).AppendLine();

				// The char-display key is checked first; when it is absent, the terminal-platform
				// key is used with a default of 1. The ::ID:: line is written only when the value
				// is 1.
				int exportType = CurrentCapabilities.TryGetValue("capabilities.hmi.chardisplay.exportparameters.writeconnectionid", -1);
				if (exportType == -1)
					exportType = CurrentCapabilities.TryGetValue("capabilities.terminalplatform.exportparameters.writeconnectionid", 1);

				if(exportType == 1)
					builder.AppendFormat("::ID={0}::", connection.ConnectionName).AppendLine();
				builder.AppendFormat("::Port={0}::", connection.Port).AppendLine();
				builder.AppendFormat("::Name={0}::", connection.UserName).AppendLine();
				builder.AppendFormat("::Password={0}::", connection.Password).AppendLine();
				builder.AppendFormat("::SSCPAddr={0}::", connection.SSCPAddress).AppendLine();
				builder.AppendFormat("::ProxyID={0}::", connection.ProxyID).AppendLine();
			}
			builder
				.Append("::Network_end::")
				.AppendLine();
		}

		public Boolean SaveTemplate(IHmiTemplate targetTemplate, Item device, String savePath, DeployPlatformRegistration platform, TaskBundleParameters parentParameters)
		{
			// The parameters own per-save state and are disposed in the finally block whether the
			// save succeeds or fails.
			var currentExportParameters = new BuildHmiTextTemplateBundleParameters(device, targetTemplate as HmiTextTemplate, platform, parentParameters);
			var resultFile = currentExportParameters.ResultFile = new FileInfo(savePath);
			StringBuilder export;
			// Distinguishes failures: before it is set, errors are reported as export failures;
			// afterwards, including failures in ValidateExportFiles, they are reported as
			// file-save failures naming savePath.
			bool validated = false;

			try
			{
				var validator = currentExportParameters.DeployPlatform.Validator as ITextTemplateValidator;
				if (validator != null)
					validator.ValidateDataModel(currentExportParameters);

				var usersValidator = currentExportParameters.DeployPlatform.Validator as IUserRightsValidator;
				if (usersValidator != null)
				{
					var users = (UserRightsProperties.UserRightProperty.Get(currentExportParameters.TargetDevice) ?? Enumerable.Empty<UserRightsParameters>()).ToArray();
					foreach (var result in usersValidator.ValidateUsers(currentExportParameters.TargetDevice, users))
						currentExportParameters.EmitValidationResult(result, null, -1, -1, null, TextTemplateValidationHelpers.UserRightsValidatorTags);

					var selectedGroups = (GroupsEditorHelpers.GetGroups(true) ?? Enumerable.Empty<GroupsParameters>()).ToArray();
					foreach (var result in usersValidator.ValidateGroups(currentExportParameters.TargetDevice, selectedGroups))
						currentExportParameters.EmitValidationResult(result, null, -1, -1, null, TextTemplateValidationHelpers.GroupsEditorValidatorTags);
				}

				export = CreateTextExport(currentExportParameters);

				if (validator != null)
					validator.ValidateExportModel(currentExportParameters);

				validated = true;
				FileAccessLock.PerformActionSafe(resultFile, fs =>
				{
					// A null stream from FileAccessLock is turned into a FileNotFoundException so
					// the catch block reports a save failure.
					if (fs == null)
						throw new FileNotFoundException(String.Empty, resultFile.FullName);

					using (var streamWriter = new StreamWriter(fs, Encoding.UTF8))
						streamWriter.Write(export.ToString());
				}, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable, null,
				(op, e) =>
				{
					// Only the Throw option rethrows, which keeps the original stack trace; other
					// options let the error pass silently.
					if (op == ExceptionHandlingOption.Throw)
						e.ThrowPreserved();
				});

				if (validator != null)
					validator.ValidateExportFiles(currentExportParameters);
			}
			catch (Exception e)
			{
				if (!validated)
					currentExportParameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToExportHmiTemplate, e.ToString())));
				else
					currentExportParameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToSaveExportFile, savePath, e.ToString())));
			}
			finally
			{
				(currentExportParameters as IDisposable)?.Dispose();
			}

			// Success means no error was emitted at any stage, including validation errors raised
			// before or during the export.
			return !currentExportParameters.ContainsError;
		}

		public Dictionary<Type, IHmiTemplateExportPart> Parts
		{
			get { return m_Parts; }
		}

		/// <summary>
		/// Holds the entry being processed while export parts run; it is reset after each export.
		/// </summary>
		private HmiTextMenuEntry m_CurrentEntry = null;

		/// <summary>
		/// Each exported entry writes a line "depth,childCount" followed by its part output, then
		/// its children's lines. For example, A with children B and C produces "0,2A", "1,0B",
		/// "1,0C". The method returns how many entries were written successfully; an entry whose
		/// gadget fails is skipped together with its subtree and is not counted.
		/// </summary>
		private Int32 WriteChildren(StringBuilder builder, IEnumerable<HmiTextMenuEntry> children, BuildHmiTextTemplateBundleParameters parameters, Int32 depth = 0)
		{
			int count = 0;

			foreach (var childEntry in children)
			{
				m_CurrentEntry = childEntry;

				var gadget = childEntry.Gadget;
				if (gadget == null)
				{
					TextTemplateValidationHelpers.EmitEntryValidationResult(parameters, ValidationResult.CreateError(HmiTextTemplateExportErrors.MissingGadget),
						childEntry, HmiTextProperties.TextGadget);
				}
				else
				{
					bool successfulGadgetWrite = false;

					IHmiTemplateExportPart exportPart;
					if (Parts.TryGetValue(gadget.GetType(), out exportPart) && exportPart != null)
					{
						var gadgetSB = exportPart.ProcessGadget(gadget, this) as StringBuilder;
						if (gadgetSB != null)
						{
							var sb = new StringBuilder();
							Int32 addEnd = 0;

							// Children are rendered into a separate builder first, so the parent's
							// line can state their count before the children's lines follow it.
							if (childEntry.ChildrenEx.Any())
								addEnd = this.WriteChildren(sb, childEntry.ChildrenEx, parameters, depth + 1);

							builder.Append(String.Format("{0},{1}", depth, addEnd));
							builder.Append(gadgetSB);
							builder.AppendLine();
							builder.Append(sb);

							count++;

							successfulGadgetWrite = true;
						}
					}

					if (!successfulGadgetWrite)
					{
						TextTemplateValidationHelpers.EmitEntryValidationResult(parameters, ValidationResult.CreateError(HmiTextTemplateExportErrors.CantExportGadget),
							childEntry, HmiTextProperties.TextGadget);
					}
				}
			}

			return count;
		}
		
		void IHmiTemplateExporter.AddPart(IHmiTemplateExportPart part, Object partKey)
		{
			// Registering a second part for the same type replaces the first one.
			if (partKey is Type)
				this.m_Parts[partKey as Type] = part;
			else
				throw new ArgumentException("Unsupported partKey for ExportPart, only Types are allowed.");
		}

		public String GetLanguagedText(String possiblyLanguagedString)
		{
			// The text is resolved against ExportCulture, which is set before the lock, so this
			// call is only meaningful during an export.
			return HmiTemplateExportHelpers.GetLanguagedText(possiblyLanguagedString, CurrentLanguage);
		}
	}
}
