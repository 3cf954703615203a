/*
 * Mirrors a region's views into a DockingManager. Views that implement IToolView go to the
 * manager's anchorables source, and every other view goes to its documents source. On attach, the
 * behavior binds AnchorablesSource to its own Anchorables collection, copies the views the region
 * already holds, and then follows additions and removals in the region's view list. The host
 * control must be a DockingManager, and DocumentsSource must already hold a list before attach and
 * for every later change.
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
    public class DockingManagerAnchorablesSyncBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public static readonly string Key = "DockingManagerAnchorablesSyncBehavior";
        /// <summary>
        /// Set only through HostControl. A host that is not a DockingManager leaves this null, and
        /// OnAttach then throws.
        /// </summary>
        private DockingManager m_DockingManager;

        /// <summary>
        /// Backs the Anchorables property that the manager's AnchorablesSource gets bound to, so
        /// items added here appear as anchorable panes.
        /// </summary>
        internal ObservableCollection<object> m_Anchorables = new ObservableCollectionImpl<object>();

        public DependencyObject HostControl
        {
            get { return m_DockingManager; }
            set { m_DockingManager = value as DockingManager; }
        }

        public ObservableCollection<object> Anchorables 
        { 
            get => m_Anchorables; 
        }

        /// <summary>
        /// When this method get called, the Region is attached to the View.
        /// </summary>
        protected override void OnAttach()
        {
            // Refusing a source that is already set keeps the manager from losing a collection
            // that was bound elsewhere.
            if (m_DockingManager.AnchorablesSource != null)
                throw new InvalidOperationException("DockingManager has AnchorablesSource already assigned.");

            // The current views are copied before the subscription below is made, so each existing
            // view is added once. Later changes then arrive through the event.
            this.InitialItemsSynchronization();
            this.Region.Views.CollectionChanged += Views_CollectionChanged;
          }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both casts need list-valued sources. If DocumentsSource is null, the cast gives null
            // and the first non-tool view throws on Add.
            IList<object> anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
            IList<object> others = (IList<object>)m_DockingManager.DocumentsSource;

            // Only Add and Remove are handled. Replace, Move and Reset changes in the region's
            // views leave both sources as they are.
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
            // The binding's source is this behavior, so reading AnchorablesSource back below gives
            // the Anchorables collection.
            var anchorablesToAdd = new Binding("Anchorables") { Source = this };
            BindingOperations.SetBinding(m_DockingManager, DockingManager.AnchorablesSourceProperty,
                                         anchorablesToAdd);

            IList<object> anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
            IList<object> others = (IList<object>)m_DockingManager.DocumentsSource;

            // For example, a region holding one IToolView and two other views leaves one item in
            // the anchorables source and adds two to the documents source.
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
