/*
 * Turns an alarm-status gadget into an "alarmStatus" XML element for the LCD menu export. A
 * variable is registered with the parent exporter, and a link is written on the root. Then the
 * root gets a normalised display-name format string, three fixed status labels, two action
 * strings, and two wrapper elements that each hold a linked variable. Children appear in the order
 * of the calls below.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class AlarmStatusLcdMenuExportPart : LinkedGadgetExporterPartBase
    {
        public override XElement ProcessGadget(IHmiTextGadget targetGadget, HmiTextTemplateLcdMenuExporter parent)
        {           
            var rootNode = CreateRootNode("alarmStatus");

            // The variable registered here comes from the Link property, while the root element's
            // link is written from AlarmStatusVariable.
            parent.RegisterVariable(targetGadget, HmiTextGadgetProperties.Link, parent.GetOffsetData(HmiTextGadgetProperties.Link.Get(targetGadget)));

            Write_Link(targetGadget, rootNode, parent, HmiTextGadgetProperties.AlarmStatusVariable);

            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            if(HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
            {
                displayName = displayName + " ";
            }
            displayName = parent.NormalizeString(displayName);

            //we write a statetext
            Write_Text(rootNode, "formatString", null, displayName, null, false);
            // The three status labels are fixed literals and, unlike the display name, skip both
            // language lookup and normalisation.
            Write_Text(rootNode, "activeAlarmText", null, "ACK", null, false);
            Write_Text(rootNode, "alarmAcknowledgedText", null, "QUIT", null, false);
            Write_Text(rootNode, "alarmMemoryText", null, "MEM", null, false);          

            Write_StringValue(rootNode, "actionAlarmAcknowledge", targetGadget, parent, HmiTextGadgetProperties.ActionAlarmAcknowledge);
            Write_StringValue(rootNode, "actionAlarmMemoryReset", targetGadget, parent, HmiTextGadgetProperties.ActionAlarmMemoryReset);

            // The acknowledge and reset variables each get their own element in the XmlnsSpace
            // namespace, filled by Write_Link and then appended to the root.
            var acknowledgeVarNode = new XElement(XmlnsSpace + "acknowledgeVariable");
            Write_Link(targetGadget, acknowledgeVarNode, parent, HmiTextGadgetProperties.AcknowledgeVariable);
            rootNode.Add(acknowledgeVarNode);

            var resetVarNode = new XElement(XmlnsSpace + "resetVariable");
            Write_Link(targetGadget, resetVarNode, parent, HmiTextGadgetProperties.ResetVariable);
            rootNode.Add(resetVarNode);

            return rootNode;
        }
    }
}
