/*
 * Writes a system date and time gadget as the "dateTime" tag, its connection and a setter flag, so
 * one part serves both display and setter gadgets.
 */
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class SystemDateTimeGadgetTerminalTextTemplateExportPart : TerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            StringBuilder res = new StringBuilder();

            // The tag has no trailing comma, since the connection field adds its own separator.
            Write_Text(res, "dateTime");
            Write_Connection(res, targetGadget, HmiTextGadgetProperties.SystemDateTimeConnection, parent);
            // The flag is 1 only when the gadget is a SystemDateTimeSetterGadget, otherwise 0.
            var setter = targetGadget is SystemDateTimeSetterGadget;
            Write_Text(res, setter ? 1 : 0);

            return res;
        }
    }
}
