using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Exportiert SystemDateTime-Gadgets (in Form von SystemDateGadgets und SystemTimeGadgets) ins LCD-Menu.
	/// </summary>
	public class SystemDateTimeLcdMenuExportPart : LcdMenuExportPartBase
	{
		/// <summary>
		/// Führt den eigentlichen Export des Gadgets in einen XML-Knoten durch.
		/// </summary>
		/// <param name="targetGadget">Das zu exportierende Gadget.</param>
		/// <param name="parent">Der Exporter selbst.</param>
		/// <returns>Der exportierte XML-Knoten.</returns>
		public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
		{
			XElement node = CreateRootNode("dateTime");
			// Only setter gadgets are editable; every other date or time gadget is exported as
			// display-only.
			bool editable = targetGadget is SystemDateTimeSetterGadget;
			Write_Text(node, "editable", null, editable ? "true" : "false", null, false);
			return node;
		}
	}
}
