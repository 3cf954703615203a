/*
 * Holds the undo context for a variable tree view, creates it on first use, and replaces it when
 * the solution closes, so undo history does not carry over to the next solution. The subscription
 * to the solution-closed event lives until Dispose.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using System;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class VariableTreeViewUndoDocument : IDocumentContextAware, IDisposable
    {
        private IDisposable m_SolutionClosedSubscription;

        private Lazy<VariableTreeViewUndoContext> m_DocumentContext;
        public IDocumentContext Context
        {
            get { return m_DocumentContext.Value; }
        }

        public VariableTreeViewUndoDocument()
        {
            // The handler runs on the UI thread and stays subscribed until Dispose.
            this.m_SolutionClosedSubscription = SolutionEvents.SolutionClosedEvent.Subscribe(OnSolutionClosed, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);

            m_DocumentContext = new Lazy<VariableTreeViewUndoContext>(() => new VariableTreeViewUndoContext());
        }

        private void OnSolutionClosed(SolutionDocument obj)
        {
            // If no context was ever created, there is no history to discard.
            if (m_DocumentContext.IsValueCreated == false)
                return;

            if (this.m_DocumentContext.Value is IDisposable disp)
                disp.Dispose();

            // Undo is turned off on the old context before it is dropped.
            this.m_DocumentContext.Value.AllowUndo = false;

            // A fresh Lazy makes the next read of Context create a new, empty context.
            this.m_DocumentContext = new Lazy<VariableTreeViewUndoContext>(() => new VariableTreeViewUndoContext());
        }

        public void TransactionTreatment()
        {
            // Calling this creates the context if it does not exist yet.
            this.m_DocumentContext.Value.TransactionTreatment();
        }

        public void Dispose()
        {
            // Only the event subscription is released here; the current context is not disposed.
            if (m_SolutionClosedSubscription != null)
            {
                m_SolutionClosedSubscription.Dispose();
                m_SolutionClosedSubscription = null;
            }
        }
    }
}
