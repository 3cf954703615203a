/*
 * Hooks into a TerminalEditor, returning a disposable attachment and deciding which sub-editors
 * are hidden.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Views.TerminalEditor
{
    public interface ITerminalEditorAttachment
    {
        IDisposable AttachToEditor(TerminalEditor editor, Action<ITerminalSubEditor> invalidateCallback);

        bool IsHiddenPredicate(TerminalEditor editor, ITerminalSubEditor subEditor);
    }
}
