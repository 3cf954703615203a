/*
 * Provides undo-capable document adaptation for a data point table template. Adapting a template
 * adapts its items collection, each current item, and each item added later through a
 * collection-changed handler. Adapting an item does the same for its Children. Each handler token
 * is kept for Dispose, and every instance registers itself in a static weak list that is disposed
 * when the solution closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Utility;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public class DpTableTemplateDocumentContext : SolutionDocumentContext, IDisposable
    {
        /// <summary>
        /// Tokens for handlers added while adapting; Dispose empties this list. It is created in
        /// the constructor, so hooks can be installed only on a constructed instance.
        /// </summary>
        private List<IDisposable> m_Subscriptions;

        protected override void AdaptInstallCustomHooks(object target)
        {
            base.AdaptInstallCustomHooks(target);

            DpTableTemplate templates = target as DpTableTemplate;
            if (templates != null)
            {
                this.AdaptDocumentPart(templates.Items);
                foreach (var item in templates.Items)
                {
                    this.AdaptDocumentPart(item);
                }

                this.m_Subscriptions.Add(templates.Items
                    .AddCollectionChangedHandler((collection, args) =>
                       {
                           // Only additions are handled, and only while undo or redo is possible.
                           // TransactionTreatment runs before the new items are adapted; removals
                           // and other actions are ignored.
                           if (this.IsUndoRedoPossible() && args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && args.NewItems != null)
                           {
                               this.TransactionTreatment();
                               foreach (Item item in args.NewItems.OfType<Item>())
                               {
                                   this.AdaptDocumentPart(item);
                               }
                           }
                       }
                    ));
            }

            Item item2 = target as Item;
            if (item2 != null)
            {
                // The children collection goes through the base overload, then each child is
                // adapted individually.
                base.AdaptDocumentPart(item2.Children);
                foreach (object child in item2.Children)
                {
                    this.AdaptDocumentPart(child);
                }

                this.m_Subscriptions.Add(item2.Children.AddCollectionChangedHandler(delegate(INotifyCollectionChanged collection, NotifyCollectionChangedEventArgs args)
                {
                    if (this.IsUndoRedoPossible() && (args.Action == NotifyCollectionChangedAction.Add) && (args.NewItems != null))
                    {
                        this.TransactionTreatment();
                        foreach (Item item in args.NewItems.OfType<Item>())
                        {
                            this.AdaptDocumentPart(item);
                        }
                    }
                }));
            }
        }

        public DpTableTemplateDocumentContext()
        {
            m_Subscriptions = new List<IDisposable>();
            // Held weakly, so this list alone does not keep the context alive.
            m_ToCleanupList.Add(new WeakReference<IDisposable>(this));
        }

        private static List<WeakReference<IDisposable>> m_ToCleanupList = new List<WeakReference<IDisposable>>();
        /// <summary>
        /// Runs on the UI thread when a solution closes. The shared list is emptied before any
        /// disposal, so a context constructed during the loop stays registered for the next close;
        /// only targets still alive are disposed.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_SolutionClosedSubscription = RALROVO.SharkPLC.IDE.Definitions.Events.SolutionEvents.SolutionClosedEvent.Subscribe<SolutionDocument>(
        (item) =>
        {
            //can't remove from the list - inside foreach cycle 
            List<WeakReference<IDisposable>> copyList = m_ToCleanupList.ToList();
            m_ToCleanupList.Clear();
            //cleanup
            foreach (var i in copyList)
            {
                IDisposable val;
                if (i.TryGetTarget(out val))
                {
                    val.Dispose();
                    val = null;
                }
            }
        }, ThreadOption.UIThread);

        /// <summary>
        /// Disposes and removes tokens from the front until none remain, so a second call releases
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            while (this.m_Subscriptions.Count > 0)
            {
                this.m_Subscriptions[0].Dispose();
                this.m_Subscriptions.RemoveAt(0);
            }
        }
    }
}
