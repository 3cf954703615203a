/*
 * Exposes one shared instance whose sub-editor and attachment arrays are filled by MEF from the
 * global container, once, when the type is first used.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.TerminalEditor
{
    public sealed class TerminalEditorImports
    {
        public static TerminalEditorImports Current
        {
            get { return m_Current; }
        }

        [ImportMany("TerminalEditor_SubEditorImportKey")]
        public ITerminalSubEditor[] ImportedSubEditors;

        [ImportMany("TerminalEditor_AttachmentImportKey")]
        public ITerminalEditorAttachment[] ImportedEditorAttachments;

        private static readonly TerminalEditorImports m_Current = new TerminalEditorImports();

        private TerminalEditorImports()
        {
            // Composition runs in the constructor, so both arrays are populated before any caller
            // can read them through Current.
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }
    }
}
