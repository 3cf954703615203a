/*
 * Serializes an analog indicator gadget into the terminal text template. It writes the
 * analogIndicator tag, the Link value, its connection and the linked type id. The last field is a
 * single string that combines the localized display name, the gadget's numeric format and the
 * unit.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
   
    public class AnalogIndicatorTerminalTextTemplateExportPart : LinkedGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var retVal = new StringBuilder();

            Write_Text(retVal, "analogIndicator");
            // value
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.Link, out var dt);
            Write_Connection(retVal, targetGadget, HmiTextGadgetProperties.Link, parent);

            var type = dt.GetVariableTypeId();
            Write_Text(retVal, type);



            // The order matters here. The display name is %-escaped on its own, so that only the
            // gadget's format contributes directives, and NormalizeString runs on the combined
            // string rather than on its parts.
            var displayText = parent.GetLanguagedText( HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            var format = HmiTextGadgetProperties.FormattingString.Get(targetGadget) ??string.Empty;
            // Decimal commas become points before conversion, e.g. a stored "0,00" is passed on as
            // "0.00".
            format = format.Replace(',', '.');

            format = HmiTemplateExportHelpers.CreateCFormattingString(format);

            // A missing unit becomes an empty string, so CombineFormattingString always receives a
            // non-null unit.
            var unit = HmiTextGadgetProperties.Unit.Get(targetGadget) ?? string.Empty;

            // Always escape % in the Namelcd
            displayText = parent.ApplyFormatStringEscape(displayText);

            //first create format string with content
            format = HmiTemplateExportHelpers.CombineFormattingString(displayText, format, unit, HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget));

            // then escape it
            format = parent.NormalizeString(format);

            // then write it with rest of string
            Write_Text(retVal, format);
            return retVal;
        }
    }
}
