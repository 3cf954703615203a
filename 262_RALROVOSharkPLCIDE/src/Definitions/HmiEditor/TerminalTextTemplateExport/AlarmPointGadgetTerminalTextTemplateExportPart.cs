/*
 * Serializes an alarm point gadget into the terminal text template, one field after another. The
 * fields are the alarmPoint tag, the Link value and its connection, the acknowledge and
 * memory-reset action strings, the localized and normalized display name, the linked variable's
 * type id, the AlarmPointStateVariable link, and a fixed "1.1" field.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
   
    public class AlarmPointGadgetTerminalTextTemplateExportPart : LinkedGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            var retVal = new StringBuilder();

            Write_Text(retVal, "alarmPoint");
            // value
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.Link, out var dt);
            Write_Connection(retVal, targetGadget, HmiTextGadgetProperties.Link, parent);

            Write_StringValue(retVal, targetGadget, parent, HmiTextGadgetProperties.ActionAlarmAcknowledge);
            Write_StringValue(retVal, targetGadget, parent, HmiTextGadgetProperties.ActionAlarmMemoryReset);

            var display = parent.GetLanguagedText( HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget));
            // The optional trailing space is added before NormalizeString runs, so it goes through
            // the same normalization as the name.
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
                display += " ";

            //escaping
            display = parent.NormalizeString(display);

            Write_Text(retVal, display);
            var type = dt.GetVariableTypeId();
            Write_Text(retVal, type);
            Write_Link(targetGadget, retVal, parent, HmiTextGadgetProperties.AlarmPointStateVariable);
            Write_Text(retVal, "1.1");
            
            return retVal;
        }
    }
}
