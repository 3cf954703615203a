/*
 * Turns an analog-indicator gadget into an "analogIndicator" XML element that holds the link and a
 * single format string. The format string is assembled from the localised display name, the
 * gadget's number format and its unit. Only the variant converted by CreateCFormattingString is
 * written.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class AnalogIndicatorLcdMenuExportPart : LinkedGadgetExporterPartBase
    {
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {
          
            var rootNode = CreateRootNode("analogIndicator");

            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.Link);
            string text = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            // Decimal commas become points, so a stored "0,00" turns into "0.00". A missing format
            // becomes an empty string rather than null.
            string formattingString = (HmiTextGadgetProperties.FormattingString.Get(targetGadget) ?? string.Empty).Replace(',', '.');
            string formattingStringC = HmiTemplateExportHelpers.CreateCFormattingString(formattingString);
            string measureUnit = HmiTextGadgetProperties.Unit.Get(targetGadget) ?? string.Empty;
            // Both variants are combined with the same name, unit and AutomatedSpaces flag and are
            // then normalised. Only formattingStringC reaches the XML below.
            formattingString = HmiTemplateExportHelpers.CombineFormattingString(text, formattingString, measureUnit, HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget));
            formattingStringC = HmiTemplateExportHelpers.CombineFormattingString(text, formattingStringC, measureUnit, HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget));
            formattingString = parent.NormalizeString(formattingString);
            formattingStringC = parent.NormalizeString(formattingStringC);

            Write_Text(rootNode, "formatString", null, formattingStringC, null, false);
            return rootNode;
        }
    }
}
