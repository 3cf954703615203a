namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Values shown as choices for how imported variables are merged with those already present.
    /// </summary>
    // Named as its callers (the dialog, the variables importer) name it; AddNew is the importer's
    // name for the dialog's AddNewOnly
    public enum ImportScadaVariablesMethod
    {
        AddAll,
        AddNewOnly,
        UpdateExisting,
        UpdateExistingAndAddNew,
        AddNew = AddNewOnly
    }
}
