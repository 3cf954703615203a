/*
 * Turns an alarm-point gadget into an "alarmPoint" XML element for the LCD menu export. The
 * gadget's linked variable is registered with the parent exporter first. Then the link, a
 * display-name format string, the value-state mappings, two action strings and a nested
 * alarm-point-state-variable link are added as children in call order. The parent exporter
 * supplies the language lookup, string normalisation and offset data.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class AlarmPointLcdMenuExportPart : LinkedGadgetExporterPartBase
    {


        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {
            var rootNode = CreateRootNode("alarmPoint");
            // Registration uses the offset data that the parent resolves from the gadget's Link
            // value, and it happens before any XML is written.
            parent.RegisterVariable(targetGadget, HmiTextGadgetProperties.Link, parent.GetOffsetData(HmiTextGadgetProperties.Link.Get(targetGadget)));

            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.Link);

            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            // With AutomatedSpaces set, one trailing space is added before normalisation, so the
            // space goes through NormalizeString as well.
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
            {
                displayName = displayName + " ";
            }
            displayName = parent.NormalizeString(displayName);

            //we write a statetext
            Write_Text(rootNode, "formatString", null, displayName, null, false);
            Write_ValueStatesMapping(rootNode, "valueStateMappings", targetGadget, parent, HmiTextGadgetProperties.StatesMapping);

            Write_StringValue(rootNode, "actionAlarmAcknowledge", targetGadget, parent, HmiTextGadgetProperties.ActionAlarmAcknowledge);
            Write_StringValue(rootNode, "actionAlarmMemoryReset", targetGadget, parent, HmiTextGadgetProperties.ActionAlarmMemoryReset);
            
            var asvNode = new XElement(XmlnsSpace + "alarmPointStateVariable");
            Write_Link(targetGadget, asvNode, parent, HmiTextGadgetProperties.AlarmPointStateVariable);
            rootNode.Add(asvNode);

            return rootNode;
        }
    }
}
