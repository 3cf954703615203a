/*
 * Writes a login gadget as the "login" tag followed by its PIN, its timeout in whole minutes and
 * its normalized caption.
 */
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    public class LoginGadgetTerminalTextTemplateExportPart : TerminalTextTemplateExportPartBase
    {
        public override StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent)
        {
            StringBuilder res = new StringBuilder();

            Write_Text(res, "login");

            var pin = HmiTextGadgetProperties.Pin.Get(targetGadget);
            Write_Text(res, pin);

            // The cast truncates, so a timeout of 90 seconds is written as 1 and anything under a
            // minute as 0.
            var timeout = (int)HmiTextGadgetProperties.Timeout.Get(targetGadget).TotalMinutes;
            Write_Text(res, timeout);

            // A null caption is written as an empty string.
            var displayName = parent.GetLanguagedText(HmiTextGadgetProperties.DisplayNameLcd.Get(targetGadget)) ?? string.Empty;
            displayName = parent.NormalizeString(displayName);
            Write_Text(res, displayName);

            return res;
        }
    }
}
