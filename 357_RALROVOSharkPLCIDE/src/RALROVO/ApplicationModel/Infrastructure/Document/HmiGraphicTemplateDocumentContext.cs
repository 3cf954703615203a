/*
 * Extends the solution document context so that adapting an HMI graphic template also adapts its
 * page collection and each page, and adapting a page also adapts its gadget collection and each
 * gadget. Collection-changed handlers are attached so that pages or gadgets added later are
 * adapted too. The handles for these handlers are stored per instance and released in Dispose.
 * Every instance also registers a weak reference in a static list. When the solution closes, each
 * instance that is still alive is disposed on the UI thread and the list is emptied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public class HmiGraphicTemplateDocumentContext : SolutionDocumentContext, IDisposable
    {
        /// <summary>
        /// Static and shared by all instances; the references are weak, so this list alone does not
        /// keep a context alive.
        /// </summary>
        private static List<WeakReference<IDisposable>> m_ToCleanupList = new();
        /// <summary>
        /// Handles returned by AddCollectionChangedHandler; Dispose releases them, last first.
        /// </summary>
        private List<IDisposable> m_Subscriptions;

        public HmiGraphicTemplateDocumentContext()
        {
            m_Subscriptions = new List<IDisposable>();

            m_ToCleanupList.Add(new WeakReference<IDisposable>(this));
        }

        

        /// <summary>
        /// Created once, during static initialisation of the type, and serves every instance.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionClosedSubscription =
            SolutionEvents.SolutionClosedEvent.Subscribe(item =>
                {
                    // The list is snapshotted and then cleared, so the loop runs over the copy,
                    // and contexts created meanwhile go into the fresh list.
                    var toCleanupList = m_ToCleanupList.ToList();
                    m_ToCleanupList.Clear();

                    foreach (var t in
                        toCleanupList)
                    {
                        // Instances that have already been collected are skipped.
                        if (t.TryGetTarget(out var t1) && t1 != null)
                        {
                            t1.Dispose();
                            t1 = null;
                        }
                    }
                }, ThreadOption.UIThread
            );

        /// <summary>
        /// Base hooks run first. A template target then has its pages and page collection adapted,
        /// and a page target has its gadgets and gadget collection adapted. Because adapting a page
        /// re-enters this method, a template ends up adapted down to its gadgets.
        /// </summary>
        protected override void AdaptInstallCustomHooks(object target)
        {
            base.AdaptInstallCustomHooks(target);

            if (target is HmiGraphicTemplate hmiGraphicTemplate)
            {
                AdaptDocumentPart(hmiGraphicTemplate.EditorPages);

                foreach (GraphicEditorPageBase item in hmiGraphicTemplate.EditorPages)
                    AdaptDocumentPart(item);

                bool undoRedo1 = false;

                // New pages are adapted only when IsUndoRedoPossible is true at the time of the
                // change. Removals, replacements and resets are ignored by this handler.
                m_Subscriptions.Add(
                    hmiGraphicTemplate.EditorPages.AddCollectionChangedHandler(
                    (col, args) =>
                    {
                        undoRedo1 = this.IsUndoRedoPossible();

                        if (undoRedo1)
                        {
                            if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                            {
                                // TransactionTreatment runs before the new pages are adapted.
                                base.TransactionTreatment();

                                foreach (GraphicEditorPageBase graphicEditorPage in
                                         args.NewItems.OfType<GraphicEditorPageBase>())
                                    AdaptDocumentPart(graphicEditorPage);
                            }
                        }
                    })
                );
            }

            if (target is GraphicEditorPage page)
            {
                bool undoRedo1 = false;

                // This is the same pattern as for templates, one level down: the gadget collection
                // itself and each gadget already in it.
                AdaptDocumentPart(page.Gadgets);

                foreach (GadgetBase item in page.Gadgets)
                    AdaptDocumentPart(item);

                m_Subscriptions.Add(
                    page.Gadgets.AddCollectionChangedHandler(
                    (col, args) =>
                    {
                        undoRedo1 = this.IsUndoRedoPossible();
                        
                        if (undoRedo1)
                        {
                            if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                            {
                                base.TransactionTreatment();
                                
                                foreach (GadgetBase item in
                                         args.NewItems.OfType<GadgetBase>())
                                    AdaptDocumentPart(item);
                            }
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Disposes from the end and removes each entry, so the list ends empty and a second call
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            while (m_Subscriptions.Count > 0)
            {
                int index = m_Subscriptions.Count - 1;
                m_Subscriptions[index].Dispose();
                m_Subscriptions.RemoveAt(index);
            }
        }
    }
}
