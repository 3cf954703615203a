namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// How SCADA variables are imported into a data point table (issue 18: never came; written from its
    /// callers: the import dialog, AddAll by default, and the variables importer). The dialog sets
    /// AddNewOnly where the importer tests AddNew: one choice under two names.
    /// </summary>
    public enum ImportScadaVariablesMethod
    {
        AddAll,
        AddNewOnly,
        UpdateExisting,
        UpdateExistingAndAddNew,
        AddNew = AddNewOnly
    }
}
