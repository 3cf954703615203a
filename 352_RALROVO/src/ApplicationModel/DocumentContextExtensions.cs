using RALROVO.ApplicationModel;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// issue 17, written from its callers (419's solution model rules, 357, 375): whether the
    /// document's undo manager is undoing or redoing now.
    /// </summary>
    public static class DocumentContextExtensions
    {
        public static bool IsPerformingUndoRedo(this IDocumentContext context)
        {
            return context.UndoManager.PerformingUndoRedo;
        }
    }
}
