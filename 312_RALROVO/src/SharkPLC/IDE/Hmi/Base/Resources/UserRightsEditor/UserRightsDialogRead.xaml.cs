/*
 * Code-behind for the read-groups part of the user rights editor, where each handler reaches the
 * control it acts on through the sender's Tag, its parent's Tag or its DataContext. Space toggles
 * Selected on highlighted group rows; buttons clear the search text, replay Enter on it, reset the
 * user's read groups, or select or deselect every listed row; the lock-all checkbox uses the
 * read-group commands.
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
    public partial class UserRightsDialogRead : ResourceDictionary
    {
        /// <summary>
        /// e.Handled is left false, so the space also reaches the TextBox and gets typed;
        /// SearchRead_TextChanged removes it again.
        /// </summary>
        private void SearchRead_PreviewKeyDown(object sender, KeyEventArgs e)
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

        private void SearchRead_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            string text = textBox.Text;
            // Only the first change counts, and an empty change list gives 0. Example: typing a
            // space after "adm" adds length 1 and leaves a trailing space, so the text becomes
            // "adm" and the caret, 4, is clamped to 3. Setting Text raises this event again with
            // AddedLength 0, so it does not loop.
            int? input = e.Changes.Select(a => a.AddedLength).FirstOrDefault();
            if (input == 1 && text.EndsWith(" "))
            {
                int caret = textBox.CaretIndex;
                textBox.Text = text.Remove(text.Length - 1);
                textBox.CaretIndex = Math.Min(caret, textBox.Text.Length);
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            TextBox txtBox = btn.Tag as TextBox;
            txtBox.Text = string.Empty;
        }

        private void Commit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            TextBox txtBox = btn.Tag as TextBox;
            // Only KeyDownEvent is raised, not its preview event, so KeyDown handlers on the
            // TextBox and its ancestors see the Enter while PreviewKeyDown handlers are skipped.
            txtBox.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(txtBox), 0, Key.Enter) { RoutedEvent = Keyboard.KeyDownEvent });
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            UserRightsEditorUserParametersView uREUPView = btn.DataContext as UserRightsEditorUserParametersView;
            uREUPView.Reset("ReadGroups");
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            bool? buttonTag = btn.Tag as bool?;
            Grid grid = btn.Parent as Grid;
            ListView lv = grid.Tag as ListView;

            // A Tag of true deselects; false, null or a non-bool Tag selects. The list is the Tag
            // of the button's direct parent Grid, so the button must sit directly in such a Grid.
            if (buttonTag == true)
            {
                this.DeselectAllItems(lv);
            }
            else
            {
                this.SelectAllItems(lv);
            }
        }

        private void SelectAllItems(ListView lv)
        {
            // Items is the control's current view, so every row passing any filter is set, not
            // only highlighted ones; an item of another type makes the cast null and the
            // assignment throw.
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

        private void LV_MainData_Read_PreviewKeyDown(object sender, KeyEventArgs e)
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

        private void LockAllCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // CanExecute is checked first, so the command runs only when something enables it for
            // e.Source, which is passed as the command target.
            if (UserRightsEditorCommands.SelectAllReadGroups.CanExecute(null, e.Source as IInputElement))
            {
                UserRightsEditorCommands.SelectAllReadGroups.Execute(null, e.Source as IInputElement);
            }
        }

        private void LockAllCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (UserRightsEditorCommands.DeselectAllReadGroups.CanExecute(null, e.Source as IInputElement))
            {
                UserRightsEditorCommands.DeselectAllReadGroups.Execute(null, e.Source as IInputElement);
            }
        }

    }
}
