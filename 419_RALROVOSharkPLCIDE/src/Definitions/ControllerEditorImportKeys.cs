/*
 * Holds the import-key string shared by the controller editor's sub-editors.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class ControllerEditorImportKeys
    {
        public const string SubEditorImportKey = "ControllerEditor_SubEditorImportKey";
    }
}
