/*
 * Event data carrying the newly selected TabMenuItem, which is null when the selection is cleared
 * or the new value is not a TabMenuItem.
 */
using System;

namespace RALROVO.Controls.Wpf {

    public class SelectedTabMenuItemChangedEventArgs : EventArgs {

        #region Constructors

        public SelectedTabMenuItemChangedEventArgs(TabMenuItem tabMenuItem) { TabMenuItem = tabMenuItem; }

        #endregion

        #region Variables
        private TabMenuItem m_TabMenuItem;

        public TabMenuItem TabMenuItem { get { return m_TabMenuItem; } set { m_TabMenuItem = value; } }
        #endregion
    }
}
