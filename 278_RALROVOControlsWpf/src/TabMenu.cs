/*
 * Holds tab items and tracks which one is selected, exposing that item's content for display. Each
 * instance gets a fresh GUID string as its read-only Id. Assigning SelectedTabMenuItem, which
 * TabMenuItem does when its IsSelected becomes true, copies the item's Content into
 * SelectedContent and raises SelectedTabMenuItemChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {

    public class TabMenu : ItemsControl {

        #region Constructors

        static TabMenu() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabMenu), new FrameworkPropertyMetadata(typeof(TabMenu)));
        }

        public TabMenu() {
            Id = Guid.NewGuid().ToString();
        }

        #endregion

        #region Variables
        /// <summary>
        /// Declared before IdProperty because static initializers run in textual order and
        /// IdProperty reads this key.
        /// </summary>
        private static readonly DependencyPropertyKey IdPropertyKey = DependencyProperty.RegisterReadOnly("Id", typeof(string), typeof(TabMenu), new UIPropertyMetadata(null));

        public event EventHandler<SelectedTabMenuItemChangedEventArgs> SelectedTabMenuItemChanged;

        public static readonly DependencyProperty IdProperty = IdPropertyKey.DependencyProperty;

        public static readonly DependencyProperty SelectedContentProperty = DependencyProperty.Register("SelectedContent", typeof(object), typeof(TabMenu), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedTabMenuItemProperty = DependencyProperty.Register("SelectedTabMenuItem", typeof(TabMenuItem), typeof(TabMenu),
            new UIPropertyMetadata(null, (d, e) => {
                var tabMenu = d as TabMenu;
                var newItem = e.NewValue as TabMenuItem;
                // Content is copied once, not bound, so later changes to the item's Content are
                // not reflected here; clearing the selection sets SelectedContent to null.
                tabMenu.SelectedContent = newItem != null ? newItem.Content : null;
                if (tabMenu.SelectedTabMenuItemChanged != null) { tabMenu.SelectedTabMenuItemChanged(tabMenu, new SelectedTabMenuItemChangedEventArgs(e.NewValue as TabMenuItem)); }
            }));
        #endregion

        #region Properties

        /// <summary>
        /// The private setter writes through the key, so outside code can read Id but not set it.
        /// </summary>
        public string Id { get { return (string) GetValue(IdProperty); } private set { SetValue(IdPropertyKey, value); } }

        public object SelectedContent { get { return GetValue(SelectedContentProperty); } set { SetValue(SelectedContentProperty, value); } }


        public TabMenuItem SelectedTabMenuItem { get { return (TabMenuItem) GetValue(SelectedTabMenuItemProperty); } set { SetValue(SelectedTabMenuItemProperty, value); } }

        #endregion
    }
}
