/*
 * Mirrors a region's views into a DockingManager. The behavior binds DocumentsSource to its own
 * Documents collection, then sorts views between the manager's two sources: IToolView items go to
 * anchorables and all others go to documents. The existing views are copied once on attach, and
 * later additions and removals in the region's view list are applied as they arrive. The host
 * control must be a DockingManager, and AnchorablesSource must already hold a list whenever a tool
 * view is routed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using Xceed.Wpf.AvalonDock;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class DockingManagerDocumentsSyncBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public static readonly string Key = "DockingManagerDocumentsSyncBehavior";
        /// <summary>
        /// Set only through HostControl. A host that is not a DockingManager leaves this null, and
        /// OnAttach then fails.
        /// </summary>
        private DockingManager m_DockingManager;

        /// <summary>
        /// Backs the Documents property that the manager's DocumentsSource is bound to, so items
        /// added here appear as document tabs.
        /// </summary>
        internal ObservableCollection<object> m_Documents = new ObservableCollectionImpl<object>();

        public DependencyObject HostControl
        {
            get { return m_DockingManager; }
            set { m_DockingManager = value as DockingManager; }
        }

        public ObservableCollection<object> Documents
        {
            get => m_Documents;
        }

        /// <summary>
        /// When this method get called, the Region is attached to the View.
        /// </summary>
        protected override void OnAttach()
        {
            // An already assigned DocumentsSource is rejected so that it is not silently replaced
            // by this binding.
            if (m_DockingManager.DocumentsSource != null)
                throw new InvalidOperationException("DockingManager has DocumentsSource already assigned.");

            // The initial copy runs before the event subscription, so views already in the region
            // are not added twice.
            this.InitialItemsSynchronization();
            this.Region.Views.CollectionChanged += Views_CollectionChanged;
        }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If AnchorablesSource is null, this cast gives null, and routing an IToolView then
            // throws on Add or Remove.
            IList<object> anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
            IList<object> others = (IList<object>)m_DockingManager.DocumentsSource;

            // Replace, Move and Reset actions fall through both branches, and neither source
            // changes.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is IToolView)
                    {
                        anchorables.Add(item);
                    }
                    else
                    {
                        others.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is IToolView)
                    {
                        anchorables.Remove(item);
                    }
                    else
                    {
                        others.Remove(item);
                    }
                }
            }
        }

        private void InitialItemsSynchronization()
        {
            // Once bound, DocumentsSource returns the Documents collection, which the cast below
            // relies on.
            var anchorablesToAdd = new Binding("Documents") { Source = this };
            BindingOperations.SetBinding(m_DockingManager, DockingManager.DocumentsSourceProperty,
                                         anchorablesToAdd);

            IList<object> anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
            IList<object> others = (IList<object>)m_DockingManager.DocumentsSource;

            // Tool views found here are still routed to the anchorables source, even though this
            // behavior binds only the documents side.
            foreach (var view in this.Region.Views)
            {
                if (view is IToolView)
                {
                    anchorables.Add(view);
                }
                else
                {
                    others.Add(view);
                }
            }
        }
    }
}
