/*
 * Region behavior that binds an AvalonDock DockingManager's DocumentsSource to its own Documents
 * collection. It then sorts the region's views between the two sources, first the views already
 * present and later each Add or Remove. IToolView views go to AnchorablesSource and all others go
 * to the documents. It cannot assign AnchorablesSource itself, so that source must already hold a
 * list when views are copied or changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
	public class DockingManagerDocumentsSyncBehavior : RegionBehavior, IHostAwareRegionBehavior
	{
		public static readonly string Key = "DockingManagerDocumentsSyncBehavior";


		private DockingManager m_DockingManager;


		/// <summary>
		/// Owned by this behavior and exposed through Documents, so the binding set on attach makes
		/// it the manager's DocumentsSource.
		/// </summary>
		internal ObservableCollection<object> m_Documents = new ObservableCollectionImpl<object>();


		public DependencyObject HostControl
		{
			get { return m_DockingManager; }
			// Any host that is not a DockingManager leaves this null, and OnAttach then fails on
			// its first access.
			set { m_DockingManager = value as DockingManager; }
		}

		public ObservableCollection<object> Documents
		{
			get { return m_Documents; }
		}


		protected override void OnAttach()
		{
			// Attaching throws when DocumentsSource already has an owner, so no other list is
			// replaced without notice.
			if (m_DockingManager.DocumentsSource != null)
			{
				throw new InvalidOperationException("DockingManager has DocumentsSource already assigned.");
			}

			// The initial copy runs before the change handler is attached, so views present at
			// attach are added once.
			this.InitialItemsSynchronization();

			this.Region.Views.CollectionChanged += Views_CollectionChanged;
		}

		void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Casting the sources to IList<object> requires both to be list collections; a source
			// that is not a list throws here.
			var anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
			var documents = (IList<object>)m_DockingManager.DocumentsSource;

			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (var newItem in e.NewItems)
				{
					if (newItem is IToolView)
					{
						anchorables.Add(newItem);
					}
					else
					{
						documents.Add(newItem);
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (var oldItem in e.OldItems)
				{
					if (oldItem is IToolView)
					{
						anchorables.Remove(oldItem);
					}
					else
					{
						documents.Remove(oldItem);
					}
				}
			}
		}

		private void InitialItemsSynchronization()
		{
			// After this binding, reading DocumentsSource gives back this behavior's Documents
			// collection.
			BindingOperations.SetBinding(
				m_DockingManager,
				DockingManager.DocumentsSourceProperty,
				new Binding("Documents") { Source = this });

			var anchorables = (IList<object>)m_DockingManager.AnchorablesSource;
			var documents = (IList<object>)m_DockingManager.DocumentsSource;

			foreach (var view in this.Region.Views)
			{
				if (view is IToolView)
				{
					anchorables.Add(view);
				}
				else
				{
					documents.Add(view);
				}
			}
		}
	}
}
