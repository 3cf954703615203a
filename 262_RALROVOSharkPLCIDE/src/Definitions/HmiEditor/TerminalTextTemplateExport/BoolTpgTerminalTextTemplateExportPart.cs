/*
 * Serializes a bool TPG gadget into the terminal text template. It writes the boolTPG tag and the
 * Link value, then the escaped display name ending in a %1s placeholder. The true and false texts
 * follow as separate string fields.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class BoolTPGTerminalTextTemplateExportPart : TpgGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var retVal = new StringBuilder();

            Write_Text(retVal, "boolTPG");
            // value
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.Link);



            // Each % in the localized name is doubled here. The name then also passes through
            // ApplyFormatStringEscape and NormalizeString below.
            var display = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)).Replace("%", "%%");

            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
                display += " ";

            //escaping
            display = parent.ApplyFormatStringEscape(display);
            display = parent.NormalizeString(display);
            // %1s is appended after normalization, so the placeholder itself is left unescaped.
            display += "%1s";

            Write_Text(retVal, display);
            Write_StringValue(retVal, targetGadget, parent, HmiTextGadgetProperties.TrueText);
            Write_StringValue(retVal, targetGadget, parent, HmiTextGadgetProperties.FalseText);


            return retVal;
        }
    }
}
