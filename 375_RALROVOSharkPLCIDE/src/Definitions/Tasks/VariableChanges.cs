namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    // issue 31: the rows of VariableChangesDialog (variables an online change reinitialises or removes). Nothing
    // opens the dialog and its view never came, so no caller shows their members; declared without any.
    public sealed class ReinitializedVariable { }

    public sealed class RemovedVariable { }
}
