namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// (written from its callers, the boolean and float TPG descriptors): the editor sets
    /// descriptors share. NewPage is the TPG descriptors' set, the property grid and the dialog (as the
    /// generic TpgTypeDescriptor declares its own).
    /// </summary>
    public static class TargetEditorHelper
    {
        public static TargetEditor NewPage => TargetEditor.PropertyGrid | TargetEditor.Dialog;
    }
}
