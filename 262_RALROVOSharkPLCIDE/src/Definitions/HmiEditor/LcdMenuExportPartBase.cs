using System.Linq;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Base of the parts that write one text gadget as a node of the LCD menu
	/// (<see cref="HmiTextTemplateLcdMenuExporter"/>), in the element layout of 399's menu model.
	/// </summary>
	public abstract class LcdMenuExportPartBase : IHmiTemplateExportPart
	{
		protected static readonly XNamespace XmlnsSpace = HmiTextTemplateLcdMenuExporter.XmlnsSpace;

		protected static readonly XNamespace RalrovoHmiSpace = HmiTextTemplateLcdMenuExporter.RalrovoHmiSpace;

		public abstract XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent);

		/// <summary>
		/// Null for any other gadget or exporter: the exporter then reports the gadget as not exported.
		/// </summary>
		object IHmiTemplateExportPart.ProcessGadget(IHmiGadget targetGadget, IHmiTemplateExporter parent)
		{
			if (targetGadget is IHmiTextGadget && parent is HmiTextTemplateLcdMenuExporter)
				return ProcessGadget((IHmiTextGadget)targetGadget, (HmiTextTemplateLcdMenuExporter)parent);
			return null;
		}

		protected XElement CreateRootNode(string name)
		{
			return new XElement(XmlnsSpace + name);
		}

		/// <summary>
		/// Writes the text as an element (or an attribute) in the given namespace, the menu's when null; a null text
		/// takes the default text, and with neither nothing is written.
		/// </summary>
		protected void Write_Text(XElement node, string name, XNamespace ns, string text, string defaultText = null, bool asAttribute = false)
		{
			text = text ?? defaultText;
			if (text == null)
				return;
			var xname = (ns ?? XmlnsSpace) + name;
			node.Add(asAttribute ? (object)new XAttribute(xname, text) : new XElement(xname, text));
		}

		protected void Write_StringValue(XElement node, string name, IHmiTextGadget gadget, HmiTextTemplateLcdMenuExporter parent, PropertyDefinitionBase<string> sourceProperty)
		{
			Write_Text(node, name, null, parent.NormalizeString(sourceProperty.Get(gadget)), string.Empty);
		}

		protected void Write_ValueStatesMapping(XElement node, string name, IHmiTextGadget gadget, HmiTextTemplateLcdMenuExporter parent, PropertyDefinitionBase<StateMappings> sourceProperty)
		{
			Write_ValueStatesMapping(node, name, parent, sourceProperty.Get(gadget));
		}

		/// <summary>
		/// One mapping element a state, its value and (normalized) text as attributes, as 399's ValueStateMappings
		/// writes them; an empty mapping writes nothing.
		/// </summary>
		protected void Write_ValueStatesMapping(XElement node, string name, HmiTextTemplateLcdMenuExporter parent, StateMappings mappings)
		{
			if (mappings == null || mappings.Count == 0)
				return;
			node.Add(new XElement(XmlnsSpace + name, mappings.Select(m => new XElement(XmlnsSpace + "mapping",
				new XAttribute("value", m.Value), new XAttribute("text", parent.NormalizeString(parent.GetLanguagedText(m.Text)) ?? string.Empty)))));
		}
	}
}
