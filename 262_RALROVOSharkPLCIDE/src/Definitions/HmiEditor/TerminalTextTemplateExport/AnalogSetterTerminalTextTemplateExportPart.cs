/*
 * Serializes an analog setter gadget into the terminal text template. It writes the analogSetter
 * tag, the Link value, its connection and the type id. Next come the min, max and step values with
 * point decimals. The last field is the combined display-name, format and unit string, built the
 * same way as for the analog indicator.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
   
    public class AnalogSetterTerminalTextTemplateExportPart : LinkedGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var retVal = new StringBuilder();

            Write_Text(retVal, "analogSetter");
            // value
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.Link, out var dt);
            Write_Connection(retVal, targetGadget, HmiTextGadgetProperties.Link, parent);
            var type = dt.GetVariableTypeId();
            Write_Text(retVal, type);

            // Unset limits default to 0.0, 100.0 and 1.0 respectively.
            var min = HmiTextGadgetProperties.Min.Get(targetGadget) ?? 0.0;
            var max = HmiTextGadgetProperties.Max.Get(targetGadget) ?? 100.0;
            var step = HmiTextGadgetProperties.Step.Get(targetGadget) ?? 1.0;

            ElementaryType.Kind kind = default;
            // A linked bool-kind elementary type forces the range to 0..1 with step 1, whatever
            // the gadget stores. An unresolved type keeps the stored or default values.
            if (dt is not null && dt.TryGetElementaryTypeKind(out kind))
            {
                if (kind.IsBoolKind())
                {
                    min = 0.0;
                    max = 1.0;
                    step = 1.0;
                }
            }

            // double.ToString uses the current culture, so on a comma-decimal culture 2.5 would
            // come out as "2,5". The Replace turns it back into "2.5".
            Write_Text(retVal, min.ToString().Replace(',', '.'));
            Write_Text(retVal, max.ToString().Replace(',', '.'));
            Write_Text(retVal, step.ToString().Replace(',', '.'));



            var displayText = parent.GetLanguagedText( HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            // A null format becomes empty and has decimal commas turned into points, as in the
            // indicator.
            var format = HmiTextGadgetProperties.FormattingString.Get(targetGadget) ??string.Empty;
            format = format.Replace(',', '.');

            format = HmiTemplateExportHelpers.CreateCFormattingString(format);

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
