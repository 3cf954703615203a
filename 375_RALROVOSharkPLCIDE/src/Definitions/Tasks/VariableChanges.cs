namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    // The rows of VariableChangesDialog (variables an online change reinitialises or removes). Nothing
    // opens the dialog and its view never came, so no caller shows their members; declared without any.
    public sealed class ReinitializedVariable { }

    public sealed class RemovedVariable { }
}
