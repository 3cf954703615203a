/*
 * Holds the import-key strings for the terminal editor's sub-editors and attachments.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class TerminalEditorImportKeys
    {
        public const string TerminalSubEditorImportKey = "TerminalEditor_SubEditorImportKey";
        public const string TerminalEditorAttachmentImportKey = "TerminalEditor_AttachmentImportKey";
    }
}
