/*
 * When a TweakedDataGrid becomes visible, rebuilds its selection from the items whose IsSelected
 * is true. In Extended mode it edits SelectedItems in place; in other modes it sets SelectedItem.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;


namespace RALROVO.SharkPLC.IDE.Solution.Resources {
  public partial class ObjectList {
    private void dg_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs args) {
      TweakedDataGrid grid = sender as TweakedDataGrid;
      if ((null == grid) || (args.NewValue == args.OldValue) || ! (args.NewValue is bool) || ! (bool) args.NewValue) {
        return;
      }

      IEnumerable<ISelectable> selectables =

        grid.Items.OfType<ISelectable> ().Where (sel => sel.IsSelected);

        if (grid.SelectionMode == DataGridSelectionMode.Extended) {
          var items = selectables.ToList ();
          if (items.Count > 0) {
            int i = 0;
            // Walks a copy of SelectedItems, keeping matches and removing the rest at index i,
            // which counts the items kept so far. For example, with grid [A,B] and flagged items
            // [B,C], A is removed at 0, B is kept, and then C is added.
            foreach (var item in grid.SelectedItems.OfType<ISelectable> ().ToList ()) {
              int index = items.IndexOf (item);
              if (index != -1) {
                items.RemoveAt (index);
                i++;
              } else {
                grid.SelectedItems.RemoveAt (i);
              }
            }

            foreach (var item in items) {
              grid.SelectedItems.Add (item);
            }
          }
          else {
            grid.SelectedItems.Clear ();
          }
        } else {
          // When no item is flagged, FirstOrDefault gives null, which clears the selection.
          grid.SelectedItem = selectables.FirstOrDefault ();
        }
    }
  }
}
