/*
 * Per-document services: an UndoManager, an IChangelog, and AdaptDocumentPart for parts.
 */
using RALROVO.Core.UndoRedo;

namespace RALROVO.ApplicationModel
{
    public interface IDocumentContext
    {
        UndoManager UndoManager { get; }

        IChangelog Changelog { get; }

        void AdaptDocumentPart(object part);
    }
}
