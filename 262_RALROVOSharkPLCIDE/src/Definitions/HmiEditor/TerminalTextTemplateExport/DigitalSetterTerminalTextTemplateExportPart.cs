/*
 * Writes a digital setter gadget as one terminal template entry: tag, linked variable address and
 * connection, variable type id, three fixed zeros, caption and value-to-state mapping. The type id
 * is read from the type section that Write_Link returns, so the link must be written first.
 */
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class DigitalSetterTerminalTextTemplateExportPart : LinkedGadgetTerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            StringBuilder res = new StringBuilder();

            Write_Text(res, "digitalSetter");
            DataTypeSection type;
            Write_Link(targetGadget, res, parent, HmiTextGadgetProperties.Link, out type);
            Write_Connection(res, targetGadget, HmiTextGadgetProperties.Link, parent);
            int typeId = type.GetVariableTypeId();
            Write_Text(res, typeId);
            Write_Text(res, "0,0,0"); // for Default values this parameters is meaningless.

            string displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)).Replace("%", "%%");
            if (HmiTextGadgetProperties.AutomatedSpaces.Get(targetGadget))
            {
                displayName += " ";
            }
            displayName = parent.ApplyFormatStringEscape(displayName);
            displayName = parent.NormalizeString(displayName);
            // The placeholder is appended after all escaping and normalizing so that neither step
            // can double or alter it; "50% Fan" with automated spaces ends as "50%% Fan %1s".
            displayName += "%1s";
            Write_Text(res, displayName);

            Write_ValueStatesMapping(res, targetGadget, parent, HmiTextGadgetProperties.StatesMapping);

            return res;
        }
    }
}
