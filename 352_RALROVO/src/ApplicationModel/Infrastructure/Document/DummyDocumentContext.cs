/*
 * A minimal IDocumentContext: adapting a part does nothing, Changelog throws
 * NotSupportedException, and every caller gets the one UndoManager created with this instance.
 */
using RALROVO.Core.UndoRedo;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public class DummyDocumentContext : IDocumentContext
    {
        private UndoManager m_UndoManager = new UndoManager();

        public void AdaptDocumentPart(object part)
        {
        }

        public IChangelog Changelog
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        public UndoManager UndoManager
        {
            get
            {
                return m_UndoManager;
            }
        }
    }
}
