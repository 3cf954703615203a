using System.Xml.Linq;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Exportiert StaticText-Gadgets (FreeGadgets mit einem im LCD-Menu verwendbaren Textfeld - vgl. LcdMenuExportPartBase.Write_Text) ins LCD-Menu.
	/// </summary>
	public class StaticTextLcdMenuExportPart : LcdMenuExportPartBase
	{
		/// <summary>
		/// Führt den eigentlichen Export des Gadgets in einen XML-Knoten durch.
		/// </summary>
		/// <param name="targetGadget">Das zu exportierende Gadget.</param>
		/// <param name="parent">Der Exporter selbst.</param>
		/// <returns>Der exportierte XML-Knoten.</returns>
		public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
		{
			XElement node = CreateRootNode("staticText");

			// A missing translation becomes an empty text element rather than a missing one.
			string dispName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)) ?? string.Empty;
			dispName = parent.NormalizeString(dispName);
			Write_Text(node, "text", null, dispName, null, false);

			return node;
		}
	}
}
