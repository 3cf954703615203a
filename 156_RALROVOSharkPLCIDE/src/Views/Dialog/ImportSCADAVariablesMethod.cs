namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Values shown as choices for how imported variables are merged with those already present.
    /// </summary>
    public enum ImportSCADAVariablesMethod
    {
        AddAll,
        AddNewOnly,
        UpdateExisting,
        UpdateExistingAndAddNew
    }
}
