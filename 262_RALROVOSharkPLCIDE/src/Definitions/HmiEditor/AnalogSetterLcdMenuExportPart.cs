/*
 * Turns an analog-setter gadget into an "analogSetter" XML element. It holds the link, a format
 * string built like the analog indicator's, and min, max and step values. The data type section
 * that Write_Link returns for the linked variable decides whether the numeric limits are kept or
 * replaced by a boolean range.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class AnalogSetterLcdMenuExportPart : LinkedGadgetExporterPartBase
    {
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {          
            var rootNode = CreateRootNode("analogSetter");
            DataTypeSection type;
            // The out parameter gives the data type section of the linked variable. It can be
            // null, which the boolean check below allows for.
            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.Link, out type);

            string text = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            string formattingString = (HmiTextGadgetProperties.FormattingString.Get(targetGadget) ?? string.Empty).Replace(',', '.');
            string formattingStringC = HmiTemplateExportHelpers.CreateCFormattingString(formattingString);
            string measureUnit = HmiTextGadgetProperties.Unit.Get(targetGadget) ?? string.Empty;
            bool automatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget);
            formattingString = HmiTemplateExportHelpers.CombineFormattingString(text, formattingString, measureUnit, automatedSpaces);
            formattingStringC = HmiTemplateExportHelpers.CombineFormattingString(text, formattingStringC, measureUnit, automatedSpaces);
            formattingString = parent.NormalizeString(formattingString);
            formattingStringC = parent.NormalizeString(formattingStringC);
            
            Write_Text(rootNode, "formatString", null, formattingStringC, null, false);

            // Unset limits fall back to min 0, max 100 and step 1.
            double min = HmiTextGadgetProperties.Min.Get(targetGadget).GetValueOrDefault();
            double max = HmiTextGadgetProperties.Max.Get(targetGadget).GetValueOrDefault(100);
            double step = HmiTextGadgetProperties.Step.Get(targetGadget).GetValueOrDefault(1);

            RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Kind dataTypeKind;
            // For a boolean-kind variable the configured limits are ignored. For example, min -5,
            // max 50 and step 2 are exported as 0, 1 and 1. A null type or a non-elementary type
            // keeps the configured values.
            if (type != null && type.TryGetElementaryTypeKind(out dataTypeKind) && dataTypeKind.IsBoolKind())
            {
                min = 0;
                max = 1;
                step = 1;
            }

            // ToString follows the current culture. Under a decimal-comma culture 2.5 prints as
            // "2,5" and is written as "2.5", while 100 stays "100".
            Write_Text(rootNode, "min", null, min.ToString().Replace(',', '.'), null, false);
            Write_Text(rootNode, "max", null, max.ToString().Replace(',', '.'), null, false);
            Write_Text(rootNode, "step", null, step.ToString().Replace(',', '.'), null, false);
          
            return rootNode;
        }
    }
}
