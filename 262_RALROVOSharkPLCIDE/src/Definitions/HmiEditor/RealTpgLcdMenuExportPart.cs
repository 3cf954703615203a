/*
 * Builds the "tpgReal" node for a real-valued TPG gadget. The inherited TPG link export first adds
 * the type, size, offset and inner-offset data of the linked variable. The display name, C-style
 * format string and unit are then combined into one "text" entry. The numeric limits, limit
 * switches and step follow as child text entries.
 */
using System;
using System.Xml.Linq;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Exportiert Real-Setter- und Real-Anzeige-TPG's aus der T18-Lib.
    /// </summary>
    public class RealTpgLcdMenuExportPart : TpgLcdMenuExportPartBase
    {
        /// <summary>
        /// Führt den eigentlichen Export des Gadgets in einen XML-Knoten durch.
        /// </summary>
        /// <param name="targetGadget">Das zu exportierende Gadget.</param>
        /// <param name="parent">Der Exporter selbst.</param>
        /// <returns>Der exportierte XML-Knoten.</returns>
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {
            XElement node = CreateRootNode("tpgReal");

            // This overload calls the virtual five-argument Write_Link, so the
            // TpgLcdMenuExportPartBase override runs. If the link cannot be resolved, the node
            // gets no link data, but the remaining entries are still written.
            Write_Link(targetGadget, node, parent, HmiTextGadgetProperties.Link);

            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            // Commas are turned into dots before the C format string is derived, so "0,00" is
            // handled as "0.00".
            string formattingString = (HmiTextGadgetProperties.FormattingString.Get(targetGadget) ?? string.Empty).Replace(',', '.');
            string cFormattingString = HmiTemplateExportHelpers.CreateCFormattingString(formattingString);
            string unit = HmiTextGadgetProperties.Unit.Get(targetGadget) ?? string.Empty;
            bool automatedSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget);
            formattingString = HmiTemplateExportHelpers.CombineFormattingString(displayName, formattingString, unit, automatedSpaces);
            cFormattingString = HmiTemplateExportHelpers.CombineFormattingString(displayName, cFormattingString, unit, automatedSpaces);

            formattingString = parent.NormalizeString(formattingString);
            cFormattingString = parent.NormalizeString(cFormattingString);

            Write_Text(node, "text", null, cFormattingString, null, false);

            // A missing Min defaults to 0.0, a missing Max to 100.0 and a missing Step to 1.
            // ToString uses the current culture, so Replace turns, for example, "12,5" on a German
            // system into "12.5".
            double min = HmiTextGadgetProperties.Min.Get(targetGadget) ?? 0.0;
            Write_Text(node, "min", null, min.ToString().Replace(',', '.'), null, false);

            double max = HmiTextGadgetProperties.Max.Get(targetGadget) ?? 100.0;
            Write_Text(node, "max", null, max.ToString().Replace(',', '.'), null, false);

            bool applyMin = HmiTextGadgetProperties.ApplyMin.Get(targetGadget);
            // Booleans are written as the lowercase literals "true" and "false", not through
            // bool.ToString, which would give "True" and "False".
            Write_Text(node, "applyMin", null, applyMin ? "true" : "false", null, false);

            bool applyMax = HmiTextGadgetProperties.ApplyMax.Get(targetGadget);
            Write_Text(node, "applyMax", null, applyMax ? "true" : "false", null, false);

            double step = HmiTextGadgetProperties.Step.Get(targetGadget) ?? 1;
            Write_Text(node, "step", null, step.ToString().Replace(',', '.'), null, false);

            return node;
        }
    }
}
