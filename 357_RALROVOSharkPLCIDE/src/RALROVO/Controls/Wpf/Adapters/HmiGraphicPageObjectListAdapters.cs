/*
 * Keeps the selection of a WPF DataGrid that lists page objects in step with the IsSelected flag
 * of their gadget view models. One adapter checks which view and view model pair it receives. A
 * grid paired with a page view gets a DataGridMixedSelectionHelper, which pushes grid selection
 * changes into the gadgets. A row paired with a gadget view gets a
 * DataGridRowMixedSelectionHelper, which pushes the gadget's flag into the row. The adapter
 * returns the helper's Dispose method as the teardown action, or null for any other pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Windows.Controls;
using System.Windows;

namespace RALROVO.Controls.Wpf.Adapters
{
	public static class HmiGraphicPageObjectListAdapters
	{
		private static readonly ViewToViewModelAdapter[] m_Adapters = {
				new ViewToViewModelAdapter( "mixedselection_adapter", (x,y) =>
					{ // DataGrid DependencyObjects instantiate VM ONLY FOR VISIBLE ROWS - more memory efficient than using UserControls in DataGridCells
						var grid = x as DataGrid;
						var r = y as IGraphicEditorGraphicPageView;
						if( grid != null && r != null)
							return new DataGridMixedSelectionHelper( grid, r).Dispose;

						var row = x as DataGridRow;
						var gadgetView = y as IGraphicGadgetView;
						if( row != null && gadgetView != null)
							return new DataGridRowMixedSelectionHelper( row, gadgetView).Dispose;

						return null;
					})
			};

		public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters;
	}

	public class DataGridMixedSelectionHelper : IDisposable
	{
		private DataGrid m_DataGrid;
		private IGraphicEditorGraphicPageView m_Page;

		public DataGridMixedSelectionHelper( DataGrid dataGrid, IGraphicEditorGraphicPageView page)
		{
			m_DataGrid = dataGrid;
			// The handler is added here and removed only in Dispose, so the grid keeps the helper
			// alive until it is disposed.
			m_DataGrid.SelectionChanged += DataGrid_SelectionChanged;
			m_Page = page;
		}

		void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var datagrid = sender as DataGrid;
			if( datagrid == null)
				return;

			//access the grid's model and check for what has been selected/unselected
			foreach (var removedItem in e.RemovedItems.OfType<IGraphicGadgetView>().Where(g=>g.IsSelected))
			{				    
				// Only gadgets whose flag actually differs are written, which avoids redundant
				// change notifications. Items that are not gadget views are skipped by OfType.
				removedItem.IsSelected = false;		    
			}

			foreach (var addedItem in e.AddedItems.OfType<IGraphicGadgetView>().Where(g=>!g.IsSelected))
			{				    
				addedItem.IsSelected = true;		    
			}
		}


		public void Dispose()
		{
			m_DataGrid.SelectionChanged -= DataGrid_SelectionChanged;
		}
	}


	public class DataGridRowMixedSelectionHelper : IDisposable
	{
		private System.Windows.Controls.DataGridRow m_DataGridRow;
		private IGraphicGadgetView m_Gadget;
		private IDisposable m_IsSelectedSubscription;

		public DataGridRowMixedSelectionHelper(System.Windows.Controls.DataGridRow dataGridRow, IGraphicGadgetView gadget)
		{
			m_DataGridRow = dataGridRow;
			m_Gadget = gadget;

			// The row takes the gadget's current state before the subscription, so a newly created
			// row starts out correct.
			m_DataGridRow.IsSelected = m_Gadget.IsSelected;
			m_IsSelectedSubscription = m_Gadget.AddPropertyChangedHandler( UpdateSelection, "IsSelected");
		}

		private void UpdateSelection(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.IGraphicGadgetView gadget)
		{
			// The comparison avoids writing an unchanged value back to the row.
			if( m_DataGridRow.IsSelected != gadget.IsSelected)
				m_DataGridRow.IsSelected = gadget.IsSelected;
		}

		public void Dispose()
		{
			// Clearing the field after disposing makes repeated Dispose calls harmless.
			if( m_IsSelectedSubscription != null)
			{
				m_IsSelectedSubscription.Dispose();
				m_IsSelectedSubscription = null;
			}
		}
	}

}
