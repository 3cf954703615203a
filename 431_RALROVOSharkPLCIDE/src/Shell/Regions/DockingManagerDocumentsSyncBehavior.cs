/*
 * Region behavior that binds the host DockingManager's DocumentsSource to its own observable
 * collection and routes the region's views into the manager's sources. On attach it takes over
 * DocumentsSource and copies the views already in the region. It then follows later additions to
 * and removals from the region's Views. Views implementing IToolView go to AnchorablesSource and
 * all others go to the bound documents list, so AnchorablesSource must already be an IList<object>
 * whenever a tool view arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using RALROVO.ApplicationModel.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class DockingManagerDocumentsSyncBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        /// <summary>
        /// Key under which this behavior is registered in a region's behavior collection.
        /// </summary>
        public static readonly string Key = "DockingManagerDocumentsSyncBehavior";

        /// <summary>
        /// Only a DockingManager host is kept; any other value assigned to HostControl leaves this
        /// null, and OnAttach needs it set.
        /// </summary>
        private DockingManager m_DockingManager;

        public DependencyObject HostControl
        {
            get
            {
                return m_DockingManager;
            }
            set
            {
                m_DockingManager = value as DockingManager;
            }
        }

        /// <summary>
        /// Bound to DocumentsSource, so a view added here shows up as a document.
        /// </summary>
        internal ObservableCollection<object> m_Documents = new ObservableCollection<object>();
        public ObservableCollection<object> Documents
        {
            get
            {
                return m_Documents;
            }
        }

        protected override void OnAttach()
        {
            // Attaching twice, or to a manager whose documents come from elsewhere, is refused
            // instead of overwriting that source.
            if (m_DockingManager.DocumentsSource != null)
                throw new InvalidOperationException("DockingManager has DocumentsSource already assigned.");

            // Existing views are copied here; the subscription that follows delivers only changes
            // made after attach.
            InitialItemsSynchronization();

            ((INotifyCollectionChanged)Region.Views).CollectionChanged += Views_CollectionChanged;
        }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both sources are read from the manager on every change rather than cached.
            IList<object> Anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
            IList<object> Documents = (IList<object>)m_DockingManager.DocumentsSource;

            // Replace, Move and Reset actions fall through and change neither source.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if(item is IToolView)
                        Anchorables.Add(item);
                    else
                        Documents.Add(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    if(item is IToolView)
                        Anchorables.Remove(item);
                    else
                        Documents.Remove(item);
                }
            }
        }

        private void InitialItemsSynchronization()
        {
            // After this binding, DocumentsSource is this instance's Documents collection, so the
            // cast below returns m_Documents.
            BindingOperations.SetBinding(m_DockingManager, DockingManager.DocumentsSourceProperty, new Binding("Documents") { Source = this });
            // AnchorablesSource is whatever the anchorables behavior or another owner set; a tool
            // view present at attach needs it to be non-null.
            IList<object> Anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
            IList<object> Documents = (IList<object>)m_DockingManager.DocumentsSource;
            foreach (var view in Region.Views)
            {
                if (view is IToolView)
                    Anchorables.Add(view);
                else
                    Documents.Add(view);
            }
        }
    }
}
