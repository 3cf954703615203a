/*
 * Region behavior that feeds a region's views into an AvalonDock DockingManager. On attach it
 * binds the manager's AnchorablesSource to its own Anchorables collection and copies the views
 * already in the region. After that it follows the region's Views collection and applies each Add
 * or Remove. Views implementing IToolView go to the anchorables list and all other views go to the
 * manager's DocumentsSource. Because of this, DocumentsSource must already hold a list before
 * attach and before any view change.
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
	public class DockingManagerAnchorablesSyncBehavior : RegionBehavior, IHostAwareRegionBehavior
	{
		public static readonly string Key = "DockingManagerAnchorablesSyncBehavior";

		/// <summary>
		/// Set through HostControl; stays null when the host is not a DockingManager.
		/// </summary>
		private DockingManager m_DockingManager;


		/// <summary>
		/// Owned by this behavior and exposed through Anchorables, so the binding made on attach
		/// turns it into the manager's AnchorablesSource.
		/// </summary>
		internal ObservableCollection<object> m_Anchorables = new ObservableCollectionImpl<object>();



		public DependencyObject HostControl
		{
			get { return m_DockingManager; }
			// A host of any other type leaves the field null, and OnAttach then fails when it
			// reads the manager.
			set { m_DockingManager = value as DockingManager; }
		}

		public ObservableCollection<object> Anchorables
		{
			get { return m_Anchorables; }
		}

		protected override void OnAttach()
		{
			// Refuses to replace a source set elsewhere, so this behavior is the only one that
			// fills the anchorables.
			if (m_DockingManager.AnchorablesSource != null)
			{
				throw new InvalidOperationException("DockingManager has AnchorablesSource already assigned.");
			}

			// Existing views are copied before the handler is hooked up, so no view is added
			// twice.
			this.InitialItemsSynchronization();

			this.Region.Views.CollectionChanged += Views_CollectionChanged;
		}

		void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Both lists are read on each change, so the handler uses whatever the manager's
			// sources hold at that moment.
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
			// The binding uses this behavior as its source, so AnchorablesSource becomes the
			// collection that Anchorables returns.
			BindingOperations.SetBinding(
				m_DockingManager,
				DockingManager.AnchorablesSourceProperty,
				new Binding("Anchorables") { Source = this });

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
