/*
 * Serializes a digital indicator gadget into the terminal text template. It writes the
 * digitalIndicator tag, the Link value, its connection and the type id. Then come the escaped
 * display name ending in a %1s placeholder and the value-to-state mapping from StatesMapping.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
   
    public class DigitalIndicatorTerminalTextTemplateExportPart : LinkedGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var retVal = new StringBuilder();

            Write_Text(retVal, "digitalIndicator");
            // value
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.Link, out var dt);
            Write_Connection(retVal, targetGadget, HmiTextGadgetProperties.Link, parent);

            var type = dt.GetVariableTypeId();
            Write_Text(retVal, type);


            // The same escaping sequence as the bool TPG gadget applies: % is doubled, then
            // ApplyFormatStringEscape and NormalizeString run, and the placeholder is appended
            // last so it stays unescaped.
            var display = parent.GetLanguagedText( HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)).Replace("%", "%%");
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
                display += " ";

            //escaping
            display = parent.ApplyFormatStringEscape(display);
            display = parent.NormalizeString(display);
            display += "%1s";

            Write_Text(retVal, display);

            // The state mapping is written after the display text, as the last field of this
            // gadget.
            Write_ValueStatesMapping(retVal, targetGadget, parent, HmiTextGadgetProperties.StatesMapping);

            return retVal;
        }
    }
}
