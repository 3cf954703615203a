/*
 * Writes an integer TPG gadget as a terminal template entry: the "intTPG" tag, the linked
 * variable's address, a caption ending in a "%1s" slot, and the value-to-state mapping.
 */
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class IntTPGTerminalTextTemplateExportPart : TpgGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            StringBuilder res = new StringBuilder();

            Write_Text(res, "intTPG");
            DataTypeSection type;
            Write_Link(targetGadget, res, parent, HmiTextGadgetProperties.Link, out type);

            // Percent signs are doubled before any other step so literal percents are not read as
            // placeholders by the later printf-style formatting; the optional trailing space is
            // added before escaping and normalizing.
            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)).Replace("%", "%%");
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
            {
                displayName += " ";
            }
            displayName = parent.ApplyFormatStringEscape(displayName);
            displayName = parent.NormalizeString(displayName);
            displayName += "%1s";
            Write_Text(res, displayName);

            Write_ValueStatesMapping(res, targetGadget, parent, HmiTextGadgetProperties.StatesMapping);

            return res;
        }
    }
}
