using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Exports a text template as the LCD menu the device reads (key
	/// <see cref="HmiTextTemplateExportKeys.HmiText_LcdMenuExportKey"/>): the layout of 399's <see cref="LcdMenu"/>
	/// writer, an lcdMenu root with the backlight delay, the scroll speed and the menu, each entry's node made by
	/// the export part of its gadget type and its child entries in the node's subItems.
	/// </summary>
	public class HmiTextTemplateLcdMenuExporter : IHmiTemplateExporter
	{
		public static readonly XNamespace XmlnsSpace = "http://dev.vendor.example/xml/lcd";
		public static readonly XNamespace RalrovoHmiSpace = "http://dev.vendor.example/xml/hmi";
		public static readonly XNamespace RalrovoIdSpace = "http://dev.vendor.example/xml/id";

		private readonly object m_Locker = new object();
		private readonly Dictionary<Type, IHmiTemplateExportPart> m_Parts = new Dictionary<Type, IHmiTemplateExportPart>();
		private BuildHmiTextTemplateBundleParameters m_CurrentExportParameters;

		public Dictionary<Type, IHmiTemplateExportPart> Parts
		{
			get { return m_Parts; }
		}

		void IHmiTemplateExporter.AddPart(IHmiTemplateExportPart part, object partKey)
		{
			if (!(partKey is Type))
				throw new ArgumentException("Unsupported partKey for ExportPart, only Types are allowed.");
			m_Parts[(Type)partKey] = part;
		}

		public bool SaveTemplate(IHmiTemplate targetTemplate, Item device, string savePath, DeployPlatformRegistration platform, TaskBundleParameters parentParameters)
		{
			var parameters = new BuildHmiTextTemplateBundleParameters(device, targetTemplate as HmiTextTemplate, platform, parentParameters);
			parameters.ResultFile = new FileInfo(savePath);
			try
			{
				var validator = parameters.DeployPlatform?.Validator as ITextTemplateValidator;
				validator?.ValidateDataModel(parameters);
				var document = new XDocument(CreateLcdMenu(parameters));
				validator?.ValidateExportModel(parameters);
				document.Save(savePath);
				validator?.ValidateExportFiles(parameters);
			}
			catch (Exception e)
			{
				parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.UnableToExportHmiTemplate, e.ToString())));
			}
			finally
			{
				(parameters as IDisposable)?.Dispose();
			}
			return !parameters.ContainsError;
		}

		/// <summary>
		/// The export culture and the text normalizer come from the device's capabilities, as the terminal export
		/// takes them.
		/// </summary>
		private XElement CreateLcdMenu(BuildHmiTextTemplateBundleParameters parameters)
		{
			var device = parameters.TargetDevice;
			var capKey = parameters.GetCapsKey(DeployPlatformsHmiEditor.LCDPlatform);
			var hwCapabilities = parameters.Workspace.GetCreateWorkItem<ControllerHwCapabilities>("ControllerHwCapabilities",
				() => TerminalProperties.HwCapabilities.Get(device), out object _);
			parameters.Workspace.SetWorkItemValue("HmiTextNormalizer", new HmiTextNormalizer(hwCapabilities, capKey));
			if (!HmiTemplateValidationHelpers.TryGetExportPlatformCulture(device, hwCapabilities, capKey, TerminalProperties.SelectedLanguageCharDisplay, out string language, out ValidationResult langvalidation))
			{
				parameters.EmitValidationResult(langvalidation, null, -1, -1, TerminalProperties.SelectedLanguageCharDisplay);
				language = language ?? "en";
			}
			parameters.ExportCulture = language;

			var menu = new XElement(XmlnsSpace + LcdMenu.XML_ELEMENT_menu);
			lock (m_Locker)
			{
				m_CurrentExportParameters = parameters;
				try
				{
					menu.Add(WriteChildren(parameters.TargetTemplate.RootMenuEntry.ChildrenEx));
				}
				finally
				{
					m_CurrentExportParameters = null;
				}
			}
			return new XElement(XmlnsSpace + LcdMenu.XML_ELEMENT_lcdMenu,
				new XElement(XmlnsSpace + LcdMenu.XML_ELEMENT_backlightDelay, LcdMenu.DEFAULT_BacklightDelay),
				new XElement(XmlnsSpace + LcdMenu.XML_ELEMENT_scrollSpeed, LcdMenu.DEFAULT_ScrollSpeed),
				menu);
		}

		/// <summary>
		/// An entry without a gadget, or whose gadget type no part exports, is reported on the entry and left out
		/// together with its children.
		/// </summary>
		private IEnumerable<XElement> WriteChildren(IEnumerable<HmiTextMenuEntry> entries)
		{
			var nodes = new List<XElement>();
			foreach (var entry in entries)
			{
				var gadget = entry.Gadget;
				IHmiTemplateExportPart part;
				var node = gadget != null && m_Parts.TryGetValue(gadget.GetType(), out part) && part != null
					? part.ProcessGadget(gadget, this) as XElement
					: null;
				if (node == null)
				{
					TextTemplateValidationHelpers.EmitEntryValidationResult(m_CurrentExportParameters,
						ValidationResult.CreateError(gadget == null ? HmiTextTemplateExportErrors.MissingGadget : HmiTextTemplateExportErrors.CantExportGadget),
						entry, HmiTextProperties.TextGadget);
					continue;
				}
				var children = WriteChildren(entry.ChildrenEx).ToList();
				if (children.Count > 0)
					node.Add(new XElement(XmlnsSpace + LcdMenuGadget.XML_ELEMENT_subItems, children));
				nodes.Add(node);
			}
			return nodes;
		}

		internal void RegisterVariable(IHmiTextGadget target, PropertyDefinitionBase<HmiLinkBase> linkProp, HmiOffsetData data)
		{
			m_CurrentExportParameters.RegisterGadgetVariable(target, linkProp, data);
		}

		public void EmitError(string message)
		{
			m_CurrentExportParameters.EmitValidationResult(ValidationResult.CreateError(message));
		}

		public string NormalizeString(string input)
		{
			m_CurrentExportParameters.Workspace.TryGetWorkItem("HmiTextNormalizer", out HmiTextNormalizer normalizer, out object _);
			return normalizer != null ? normalizer.Normalize(input, out bool _) : input;
		}

		public string GetLanguagedText(string possiblyLanguagedString)
		{
			return HmiTemplateExportHelpers.GetLanguagedText(possiblyLanguagedString, m_CurrentExportParameters.ExportCulture);
		}

		/// <summary>
		/// Null unless the link is a device link with a resolved device and an exportable inner link; the image and
		/// the id map are the linked device's.
		/// </summary>
		public HmiOffsetData GetOffsetData(HmiLinkBase link)
		{
			var deviceLink = link as IHmiDeviceVariableLink;
			var exportableLink = deviceLink?.InnerLink as IHmiExportableVariableLink;
			if (deviceLink?.ItemReference == null || !deviceLink.ItemReference.IsResolved || exportableLink == null)
				return null;

			var item = deviceLink.ItemReference.Element;
			var idMap = m_CurrentExportParameters.GetRetrieveIdMap(item);
			return HmiExportOffsetCache.Current.GetCreateHmiOffsetData(exportableLink, m_CurrentExportParameters.GetRetrieveImage(item),
				idMap as IdMap, item, idMap as CommunicationUidSection);
		}
	}
}
