/*
 * Two attached properties that, when set on a DataGrid, bring a given data item into view and then
 * either focus its row or select it. If the row already exists and is loaded, the action happens
 * at once; otherwise the grid's LoadingRow and Unloaded events are subscribed until the matching
 * row loads. The handlers share the closure locals loadingRowHnd, unloadedHnd and rowLoaded, and
 * each handler detaches the others so that whichever finishes first tears the chain down. The item
 * and grid are held through weak references so pending handlers do not hold them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RALROVO.Core.Extensions;

namespace RALROVO.Controls.Wpf
{
	public static class FocusSelectOnLoadExtensions
	{
		public static readonly DependencyProperty FocusItemOnLoadProperty =
				DependencyProperty.RegisterAttached("FocusItemOnLoad",
						typeof(object),
						typeof(FocusSelectOnLoadExtensions),
						new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.None, FocusItemOnLoadChanged));

		public static object GetFocusItemOnLoad(DependencyObject obj)
		{
			return (obj.GetValue(FocusItemOnLoadProperty));
		}

		public static void SetFocusItemOnLoad(DependencyObject obj, object value)
		{
			obj.SetValue(FocusItemOnLoadProperty, value);
		}

		/// <summary>
		/// Only DataGrid targets react; on any other element the value is stored but nothing
		/// happens.
		/// </summary>
		private static void FocusItemOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The comparison is by reference, so setting the same instance again is ignored, while
			// a different instance that is equal still triggers the action.
			if ((e.NewValue == null) || e.NewValue == e.OldValue)
				return; 
			
			object dataItem = e.NewValue;

			var dataGrid = (d as DataGrid);
			if (dataGrid != null) {
				dataGrid.ScrollIntoView(dataItem);

				var dgr = dataGrid.ItemContainerGenerator.ContainerFromItem(dataItem) as DataGridRow;
				// A container that exists but is not yet loaded falls through to the deferred path
				// below.
				if (dgr != null && dgr.IsLoaded) {
					if (dgr.Focusable)
						dgr.Focus();
					else {
						// When the row itself cannot take focus, focus goes to whatever first
						// focusable child the helper returns, or nowhere if it returns null.
						var child = VisualTreeHelpers.GetFirstFocusableChild(dgr);
						if (child != null)
							child.Focus();
					}
					return;
				}

				var weakTarget = new WeakReference<object>(dataItem);

				EventHandler<DataGridRowEventArgs> loadingRowHnd = null;
				RoutedEventHandler unloadedHnd = null;
				IDisposable rowLoaded = null;

				// Handles the grid leaving the tree before the target row ever loads: it removes
				// the LoadingRow handler, disposes any pending row-loaded subscription and then
				// unhooks itself.
				unloadedHnd = (sender, args) => {
					var grid = (sender as DataGrid);
					if (grid == null)
						return;
					
					if (loadingRowHnd != null) {
						grid.LoadingRow -= loadingRowHnd;
						loadingRowHnd = null;
					}

					if (rowLoaded != null) {
						rowLoaded.Dispose();
						rowLoaded = null;
					}

					grid.Unloaded -= unloadedHnd;
					unloadedHnd = null;
				};

				loadingRowHnd = (sender, args) => {
					var grid = sender as DataGrid;
					object target = null;

					if (grid == null)
						return;
					
					// The item has been collected, so there is nothing left to focus and both grid
					// handlers detach.
					if (!weakTarget.TryGetTarget(out target)) {
						grid.LoadingRow -= loadingRowHnd;
						loadingRowHnd = null;

						grid.Unloaded -= unloadedHnd;
						unloadedHnd = null;
						return;
					}

					// Rows for other items are skipped by reference comparison, and the handler
					// stays attached for later rows.
					if (args.Row.DataContext != target) {
						return;
					}

					// The handler is detached after the first matching row, so only one Loaded
					// subscription is ever made per property change.
					if (loadingRowHnd != null) {
						grid.LoadingRow -= loadingRowHnd;
						loadingRowHnd = null;
					}

					grid.ScrollIntoView(target);

					var weakDg = new WeakReference<DataGrid>(grid);
					// Focus waits for the row's Loaded event, because a row raised through
					// LoadingRow is not yet in the visual tree.
					rowLoaded = args.Row.AddOnLoadedSubscription((_sender, _args) => {
						var row = (_sender as DataGridRow);
						if (row != null) {
							if (row.Focusable)
								row.Focus();
							else {
								var child = VisualTreeHelpers.GetFirstFocusableChild(row);
								if (child != null)
									child.Focus();
							}

							// The subscription is disposed after the first Loaded, so later
							// reloads of the same row do not refocus it.
							if (rowLoaded != null) {
								rowLoaded.Dispose();
								rowLoaded = null;
							}

							DataGrid _dg;
							if (unloadedHnd != null && weakDg.TryGetTarget(out _dg)) {
								_dg.Unloaded -= unloadedHnd;
								unloadedHnd = null;
							}

							// Drops the grid reference once the work is done.
							weakDg = null;
						}

					});
				};

				dataGrid.LoadingRow += loadingRowHnd;
				dataGrid.Unloaded += unloadedHnd;
			}
		}

		public static readonly DependencyProperty SelectItemOnLoadProperty =
					DependencyProperty.RegisterAttached("SelectItemOnLoad",
					typeof(object),
					typeof(FocusSelectOnLoadExtensions),
					new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.None, SelectItemOnLoadChanged));

		public static object GetSelectItemOnLoad(DependencyObject obj)
		{
			return (obj.GetValue(SelectItemOnLoadProperty));
		}

		public static void SetSelectItemOnLoad(DependencyObject obj, object value)
		{
			obj.SetValue(SelectItemOnLoadProperty, value);
		}

		/// <summary>
		/// Mirrors FocusItemOnLoadChanged step for step, but selects the item instead of focusing
		/// its row.
		/// </summary>
		private static void SelectItemOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((e.NewValue == null) || e.NewValue == e.OldValue)
				return;

			var dataItem = e.NewValue;

			var dataGrid = (d as DataGrid);
			if (dataGrid != null) {
				dataGrid.ScrollIntoView(dataItem);

				var dgr = dataGrid.ItemContainerGenerator.ContainerFromItem(dataItem) as DataGridRow;
				if (dgr != null && dgr.IsLoaded) {
					// In Extended mode the item is added to the current selection; in any other
					// mode it replaces SelectedItem.
					if (dataGrid.SelectionMode == DataGridSelectionMode.Extended) {
						dataGrid.SelectedItems.Add(dataItem);
					} else {
						dataGrid.SelectedItem = dataItem;
					}
					return;
				}

				var weakTarget = new WeakReference<object>(dataItem);

				EventHandler<DataGridRowEventArgs> loadingRowHnd = null;
				RoutedEventHandler unloadedHnd = null;
				IDisposable rowLoaded = null;

				unloadedHnd = (sender, args) => {
					var grid = (sender as DataGrid);
					if (grid == null)
						return;
					
					if (loadingRowHnd != null) {
						grid.LoadingRow -= loadingRowHnd;
						loadingRowHnd = null;
					}

					if (rowLoaded != null) {
						rowLoaded.Dispose();
						rowLoaded = null;
					}

					grid.Unloaded -= unloadedHnd;
					unloadedHnd = null;
				};

				loadingRowHnd = (sender, args) => {
					var grid = sender as DataGrid;
					if (grid == null)
						return;

					object target = null;
					if (!weakTarget.TryGetTarget(out target)) {
						grid.LoadingRow -= loadingRowHnd;
						loadingRowHnd = null;

						grid.Unloaded -= unloadedHnd;
						unloadedHnd = null;
						return;
					}

					if (args.Row.DataContext != target) {
						return;
					}

					if (loadingRowHnd != null) {
						grid.LoadingRow -= loadingRowHnd;
						loadingRowHnd = null;
					}

					grid.ScrollIntoView(target);

					var weakDg = new WeakReference<DataGrid>(grid);
					rowLoaded = args.Row.AddOnLoadedSubscription((_sender, _args) => {
						if ((_sender as DataGridRow) != null) {

							DataGrid _dg;
							
							// Grid and item are both resolved again at load time; if the item was
							// collected, selection is skipped but the Unloaded cleanup below still
							// runs.
							if (weakDg.TryGetTarget(out _dg)) {
								object _target;
								if (weakTarget.TryGetTarget(out _target)) {
									if (_dg.SelectionMode == DataGridSelectionMode.Extended) {
										_dg.SelectedItems.Add(_target);
									} else {
										_dg.SelectedItem = _target;
									}
								}

								if (unloadedHnd != null) {
									_dg.Unloaded -= unloadedHnd;
									unloadedHnd = null;
								}
							}

							if (rowLoaded != null) {
								rowLoaded.Dispose();
								rowLoaded = null;
							}
							
							weakDg = null;
						}

					});
				};

				dataGrid.LoadingRow += loadingRowHnd;
				dataGrid.Unloaded += unloadedHnd;
			}
		}
	}
}
