using System;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// One undoable schema editor action; the actions of one user step share its Step.
    /// </summary>
    public interface IEditorAction
    {
        Guid Step { get; }
    }
}
