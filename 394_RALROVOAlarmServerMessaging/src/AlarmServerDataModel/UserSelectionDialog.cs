/*
 * Lists the given users followed by the given groups in one multi-select list. Whatever the caller
 * puts into SelectedAuthenticationEntities before showing the window starts out selected. OK
 * replaces that collection with the current selection and closes the window with a true result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.AlarmServer.DataModel.Data;

namespace RALROVO.AlarmServer.DataModel
{
    /// <summary>
    /// Picks users and groups of the domain: the entities in <see cref="SelectedAuthenticationEntities"/>
    /// are checked when it opens and hold the checked ones after OK.
    /// </summary>
    public class UserSelectionDialog : Window
    {
        /// <summary>
        /// Multiple mode makes a plain click toggle an item without Ctrl, so each entity behaves
        /// like a checkbox.
        /// </summary>
        private readonly ListBox m_List = new ListBox { SelectionMode = SelectionMode.Multiple };

        public UserSelectionDialog(IEnumerable<AuthenticationEntity> users, IEnumerable<AuthenticationEntity> groups)
        {
            SelectedAuthenticationEntities = new ObservableCollection<AuthenticationEntity>();
            Width = 300;
            Height = 400;
            // ToList takes one snapshot of both sequences, so users and groups are enumerated only
            // once.
            m_List.ItemsSource = users.Concat(groups).ToList();
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (s, e) =>
            {
                // Clearing first keeps entities the user unselected out of the result.
                SelectedAuthenticationEntities.Clear();
                foreach (AuthenticationEntity ae in m_List.SelectedItems)
                    SelectedAuthenticationEntities.Add(ae);
                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                // Closing it any other way leaves the collection as the caller filled it.
                DialogResult = true;
            };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(m_List);
            Content = panel;
            // This waits for Loaded because the caller can only fill the collection between
            // construction and ShowDialog.
            Loaded += (s, e) =>
            {
                foreach (var ae in SelectedAuthenticationEntities)
                    m_List.SelectedItems.Add(ae);
            };
        }

        public ICollection<AuthenticationEntity> SelectedAuthenticationEntities { get; private set; }
    }
}
