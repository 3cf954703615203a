/*
 * Lists three destinations a retrieve-variables dialog can choose between.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public enum RetrieveVariablesDialogAction
    {
        WriteToInitialValues,
        SaveToVariableCollection,
        WriteToVariableBrowser
    }
}
