/*
 * Extension that reads the import-HMI-variables flag from a template info, but only when its
 * display parameters are of the text display type.
 */
using RALROVO.SharkPLC.IDE.Views.Dialog;
using static RALROVO.SharkPLC.IDE.Views.Dialog.NewHmiTemplateDialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class HmiTemplateInfoExtensions
    {
        public static bool GetImportHmiVariables(this NewHmiTemplateDialog.HmiTemplateInfo hmiTemplateInfo)
        {
            // A null template info, or parameters of any other type, gives false.
            var displayTypeParameters = hmiTemplateInfo?.DisplayTypeParameters as HmiTextDisplayTypeParameters;
            if (displayTypeParameters == null)
                return false;
            return displayTypeParameters.ImportHmiVariables;
        }
    }
}
