/*
 * Serializes an alarm status gadget into the terminal text template. It writes the alarmStatus tag
 * and the AlarmStatusVariable value with its connection. Then come the acknowledge and
 * memory-reset action strings, the normalized display name and the status variable's type id.
 * After these it registers the Link variable with the exporter and ends with the acknowledge and
 * reset variable links.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class AlarmStatusGadgetTerminalTextTemplateExportPart : LinkedGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var retVal = new StringBuilder();

            Write_Text(retVal, "alarmStatus");
            // value
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.AlarmStatusVariable, out var dt);
            Write_Connection(retVal, targetGadget, HmiTextGadgetProperties.AlarmStatusVariable, parent);

            Write_StringValue(retVal, targetGadget, parent, HmiTextGadgetProperties.ActionAlarmAcknowledge);
            Write_StringValue(retVal, targetGadget, parent, HmiTextGadgetProperties.ActionAlarmMemoryReset);

            var display = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
                display += " ";

            //escaping
            display = parent.NormalizeString(display);

            Write_Text(retVal, display);
            var type = dt.GetVariableTypeId();
            Write_Text(retVal, type);
            // Link is registered with the exporter together with its offset data but is not
            // written into this gadget's text fields.
            parent.RegisterVariable(targetGadget,HmiTextGadgetProperties.Link,parent.GetOffsetData(HmiTextGadgetProperties.Link.Get(targetGadget)));
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.AcknowledgeVariable);
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.ResetVariable);

            return retVal;
        }
    }
}
