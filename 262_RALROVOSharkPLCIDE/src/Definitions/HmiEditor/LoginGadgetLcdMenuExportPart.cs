using System;
using System.Xml.Linq;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Exportiert Login-Gadgets ins LCD-Menu.
	/// </summary>
	/// <remarks>Ziel ist es, ein anklickbares Gadget auf dem SHC zu erhalten, über welches der User vorübergehend in eine Zugriffsklasse eingeloggt wird.</remarks>
	public class LoginGadgetLcdMenuExportPart : LcdMenuExportPartBase
	{
		/// <summary>
		/// Führt den eigentlichen Export des Gadgets in einen XML-Knoten durch.
		/// </summary>
		/// <param name="targetGadget">Das zu exportierende Gadget.</param>
		/// <param name="parent">Der Exporter selbst.</param>
		/// <returns>Der exportierte XML-Knoten.</returns>
		public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
		{
			XElement node = CreateRootNode("login");

			//displayText
			string displayText = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)) ?? string.Empty;
			// The display text defaults to empty before normalizing, so a missing translation
			// still yields a text element.
			displayText = parent.NormalizeString(displayText);
			Write_Text(node, "text", null, displayText, null, false);

			//Pin
			string pin = HmiTextGadgetProperties.Pin.Get(targetGadget);
			// The pin is written as stored; a null pin is passed through unchanged.
			Write_Text(node, "pin", null, pin, null, false);

			//Timeout
			int timeout = (int)HmiTextGadgetProperties.Timeout.Get(targetGadget).TotalMinutes;
			// An integer string has no decimal separator, so the comma replacement has no effect
			// here.
			Write_Text(node, "timeout", null, timeout.ToString().Replace(',', '.'), null, false);

			return node;
		}
	}
}
