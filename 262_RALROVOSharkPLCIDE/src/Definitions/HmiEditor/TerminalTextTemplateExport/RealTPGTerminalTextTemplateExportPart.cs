/*
 * Writes a real-valued TPG gadget under the "doubleTPG" tag: linked variable address, one C-style
 * format string combining caption, number format and unit, then minimum, maximum, the two limit
 * flags and step. Numbers use a dot as decimal separator whatever the current culture.
 */
using System.Text;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class RealTPGTerminalTextTemplateExportPart : TpgGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            StringBuilder res = new StringBuilder();

            Write_Text(res, "doubleTPG");
            DataTypeSection type;
            Write_Link(targetGadget, res, parent, HmiTextGadgetProperties.Link, out type);

            string caption = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            // Commas become dots before the conversion, so a format such as "0,00" is handed over
            // as "0.00".
            string formatString = (HmiTextGadgetProperties.FormattingString.Get(targetGadget) ?? string.Empty).Replace(',', '.');
            formatString = HmiTemplateExportHelpers.CreateCFormattingString(formatString);
            string unit = HmiTextGadgetProperties.Unit.Get(targetGadget) ?? string.Empty;

            caption = parent.ApplyFormatStringEscape(caption);
            formatString = HmiTemplateExportHelpers.CombineFormattingString(caption, formatString, unit, HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget));
            formatString = parent.NormalizeString(formatString);

            Write_Text(res, formatString);

            // Unset limits fall back to 0 and 100 and an unset step to 1; ToString follows the
            // current culture, so a value printed as "2,5" under a comma culture is written as
            // "2.5".
            var min = HmiTextGadgetProperties.Min.Get(targetGadget) ?? 0;
            Write_Text(res, min.ToString().Replace(',', '.'));

            var max = HmiTextGadgetProperties.Max.Get(targetGadget) ?? 100;
            Write_Text(res, max.ToString().Replace(',', '.'));

            // Both limits are always written; these flags are written separately as 1 or 0.
            var applyMin = HmiTextGadgetProperties.ApplyMin.Get(targetGadget)  ?  1 : 0;
            Write_Text(res, applyMin);

            var applyMax = HmiTextGadgetProperties.ApplyMax.Get(targetGadget) ? 1 : 0;
            Write_Text(res, applyMax);

            var step = HmiTextGadgetProperties.Step.Get(targetGadget) ?? 1;
            Write_Text(res, step.ToString().Replace(',', '.'));

            return res;
        }
    }
}
