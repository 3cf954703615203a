/*
 * Writes a static text gadget as the "staticText" tag followed by its normalized caption; a
 * missing caption is written as empty text. Unlike the setter captions, no percent escaping or
 * placeholder is applied.
 */
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class StaticTextGadgetTerminalTextTemplateExportPart : TerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            StringBuilder res = new StringBuilder();

            Write_Text(res, "staticText");
            
            string text = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)) ?? string.Empty;
            text = parent.NormalizeString(text);
            Write_Text(res, text);


            return res;
        }
    }
}
