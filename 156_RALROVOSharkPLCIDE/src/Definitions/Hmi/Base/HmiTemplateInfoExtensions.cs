/*
 * Reads the SCADA-variable import flag from an HMI template's display parameters, yielding false
 * when the template is null or holds non-table parameters.
 */
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using static RALROVO.SharkPLC.IDE.Views.Dialog.NewHmiTemplateDialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class HmiTemplateInfoExtensions
    {
        #region NoInitDisplayTypeParameters

        public static bool GetImportScadaVariables(this NewHmiTemplateDialog.HmiTemplateInfo hmiTemplateInfo)
        {
            // The `as` cast returns null for other parameter types, so the null-conditionals fall
            // through to false instead of throwing.
            return (hmiTemplateInfo?.DisplayTypeParameters as DpTableDisplayTypeParameters)?.ImportScadaVariables ?? false;
        }

        #endregion
    }
}
