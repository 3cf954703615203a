using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.TerminalEditor
{
    /// <summary>
    /// The terminal editor that shows the imported ITerminalSubEditors (no part declares it).
    /// Shape only, as its callers (ITerminalEditorAttachment, TerminalEditorMenuPredicates, 312's
    /// BaseCommandsImplHmiBase) use it: how it builds its tabs shows in no caller, so AllViews is abstract.
    /// </summary>
    public abstract class TerminalEditor
    {
        public abstract IEnumerable<ITerminalSubEditor> AllViews { get; }
    }
}
