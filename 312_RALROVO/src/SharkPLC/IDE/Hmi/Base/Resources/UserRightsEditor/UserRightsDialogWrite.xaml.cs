/*
 * Code-behind for the write-groups part of the user rights editor, with the same handler set as
 * the read-groups dictionary but bound to write counterparts: Reset gets "WriteGroups" and the
 * lock-all checkbox uses SelectAllWriteGroups and DeselectAllWriteGroups. Handlers reach the list,
 * search box or user view through Tag, parent Tag or DataContext, and a Space keypress toggles
 * Selected on the highlighted rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Resources.UserRightsEditor
{
    public partial class UserRightsDialogWrite : ResourceDictionary
    {
        /// <summary>
        /// Space flips Selected on each highlighted row; the event is not marked handled, so the
        /// ListView still gets the key afterwards.
        /// </summary>
        private void LV_MainData_Write_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ListView lv = sender as ListView;
                foreach (UserRightsEditorGroupsParametersView item in lv.SelectedItems)
                {
                    // Toggle the selected field
                    item.Selected = (item.Selected) ? false : true;
                }
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            TextBox txtBox = btn.Tag as TextBox;
            txtBox.Text = string.Empty;
        }

        /// <summary>
        /// The list comes from the TextBox's Tag; the typed space is not suppressed here and is
        /// trimmed by SearchWrite_TextChanged.
        /// </summary>
        private void SearchWrite_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                TextBox txtBox = sender as TextBox;
                ListView lv = txtBox.Tag as ListView;
                foreach (UserRightsEditorGroupsParametersView item in lv.SelectedItems)
                {
                    // Toggle the selected field
                    item.Selected = (item.Selected) ? false : true;
                }
            }
        }

        private void SearchWrite_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            string text = textBox.Text;
            int? input = e.Changes.Select(a => a.AddedLength).FirstOrDefault();
            // Example: "wri" plus a typed space gives AddedLength 1 and a trailing space, so the
            // text returns to "wri" and the caret goes to 3, the end; a space typed inside "write"
            // does not end the text, so it stays. The removal raises this event again with
            // AddedLength 0, which stops here.
            if (input == 1 && text.EndsWith(" "))
            {
                textBox.Text = text.Remove(text.Length - 1);
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        private void SelectAllItems(ListView lv)
        {
            // Loops over Items, every row in the current view rather than only SelectedItems; a
            // row of another type makes the cast null and the assignment throw.
            var items = lv.Items;
            int itemCount = items.Count;
            for (var i = itemCount - 1; i >= 0; i--)
            {
                (items[i] as UserRightsEditorGroupsParametersView).Selected = true;

            }
        }

        private void DeselectAllItems(ListView lv)
        {
            var items = lv.Items;
            int itemCount = items.Count;
            for (var i = itemCount - 1; i >= 0; i--)
            {
                (items[i] as UserRightsEditorGroupsParametersView).Selected = false;

            }
        }
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            bool? buttonTag = btn.Tag as bool?;
            Grid grid = btn.Parent as Grid;
            ListView lv = grid.Tag as ListView;

            // true deselects; false, null or a non-bool Tag selects. The list is the Tag of the
            // button's direct parent Grid.
            if (buttonTag == true)
            {
                this.DeselectAllItems(lv);
            }
            else
            {
                this.SelectAllItems(lv);
            }
        }

        private void Commit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            TextBox txtBox = btn.Tag as TextBox;
            // Raises only KeyDownEvent, so Enter handlers on the TextBox and its ancestors run but
            // PreviewKeyDown handlers do not.
            txtBox.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(txtBox), 0, Key.Enter) { RoutedEvent = Keyboard.KeyDownEvent });
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            UserRightsEditorUserParametersView uREUPView = btn.DataContext as UserRightsEditorUserParametersView;
            uREUPView.Reset("WriteGroups");
        }

        private void LockAllCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Checks CanExecute first, so the command runs only when something enables it for
            // e.Source.
            if (UserRightsEditorCommands.SelectAllWriteGroups.CanExecute(null, e.Source as IInputElement))
            {
                UserRightsEditorCommands.SelectAllWriteGroups.Execute(null, e.Source as IInputElement);
            }
        }

        private void LockAllCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (UserRightsEditorCommands.DeselectAllWriteGroups.CanExecute(null, e.Source as IInputElement))
            {
                UserRightsEditorCommands.DeselectAllWriteGroups.Execute(null, e.Source as IInputElement);
            }
        }
    }
}
