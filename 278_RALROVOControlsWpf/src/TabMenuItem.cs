/*
 * Tab entry with an Id, a header and content, whose IsSelected flag drives its parent TabMenu's
 * selection. When IsSelected becomes true, the callback records the menu's current item, makes
 * this item the SelectedTabMenuItem and then clears IsSelected on the previous item, which keeps a
 * single selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {

    public class TabMenuItem : HeaderedContentControl {

        #region Constructors

        static TabMenuItem() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabMenuItem), new FrameworkPropertyMetadata(typeof(TabMenuItem)));
        }

        public TabMenuItem(string id, object header, object content) {
            Id = id;
            Header = header;
            Content = content;
        }

        #endregion

        #region Variables

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(TabMenuItem), new UIPropertyMetadata(null));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabMenuItem), new UIPropertyMetadata(false,
            (d, e) => {
                var tabMenuItem = d as TabMenuItem;

                // Setting IsSelected to false never clears the menu's SelectedTabMenuItem.
                if ((bool) e.NewValue) {
                    // Only a logical parent that is a TabMenu is updated; under any other parent
                    // the flag changes without affecting a menu.
                    var tabMenu = tabMenuItem.Parent as TabMenu;

                    if (tabMenu != null) {
                        // Captured before the overwrite so the old item can be deselected
                        // afterward; that nested change to false does nothing in this callback.
                        var previous = tabMenu.SelectedTabMenuItem as TabMenuItem;
                        tabMenu.SelectedTabMenuItem = tabMenuItem;
                        if (previous != null && previous != tabMenuItem) { previous.IsSelected = false; }
                    }
                }
            }));
        #endregion

        #region Properties

        public string Id { get { return (string) GetValue(IdProperty); } set { SetValue(IdProperty, value); } }

        public bool IsSelected { get { return (bool) GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        #endregion
    }
}
