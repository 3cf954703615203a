/*
 * Lets the user reorder the tabs of a TabControl by pressing on one tab and dragging over another,
 * reporting each move through a bound ICommand. Setting EnableItemMoving to true hooks the
 * control's Initialized event, which sets up the rest. On Loaded, class handlers for every TabItem
 * are registered once per application, and a HookManager mouse-up subscription is added until
 * Unloaded. A press on a tab sets the private ItemMovingStarted flag on its TabControl. Entering
 * another tab with the left button held then runs MoveItemCommand, and the mouse-up handler clears
 * the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;

namespace RALROVO.Controls.Wpf {
    public static class TabControlBehaviour {
        /// <summary>
        /// Command run with a Tuple&lt;int, int&gt; holding the ItemsSource index of the selected
        /// item and that of the tab entered.
        /// </summary>
        public static readonly DependencyProperty MoveItemCommandProperty =
            DependencyProperty.RegisterAttached("MoveItemCommand", typeof(ICommand), typeof(TabControlBehaviour),
            new PropertyMetadata(null));

        /// <summary>
        /// Per-control flag for a drag in progress; it is private, so only the handlers here set
        /// it.
        /// </summary>
        private static readonly DependencyProperty ItemMovingStartedProperty =
            DependencyProperty.RegisterAttached("ItemMovingStarted", typeof(bool), typeof(TabControlBehaviour),
            new PropertyMetadata(false));

        public static readonly DependencyProperty EnableItemMovingProperty =
            DependencyProperty.RegisterAttached("EnableItemMoving", typeof(bool), typeof(TabControlBehaviour),
            new PropertyMetadata(false,
                (sender,e) => {
                    var tabControl = sender as TabControl;
                    if (tabControl == null)
                        return;

                    if ((bool)e.NewValue) {
                        // Only true is acted on. Setting the property back to false leaves the
                        // handlers attached, but each of them checks EnableItemMoving and then
                        // does nothing.
                        tabControl.Initialized += tabControl_Initialized;
                    }
                }));

        public static ICommand GetMoveItemCommand(DependencyObject obj) {
            return (ICommand)obj.GetValue(MoveItemCommandProperty);
        }
        public static void SetMoveItemCommand(DependencyObject obj, ICommand value) {
            obj.SetValue(MoveItemCommandProperty, value);
        }
        static bool GetItemMovingStarted(DependencyObject obj) {
            return (bool)obj.GetValue(ItemMovingStartedProperty);
        }
        static void SetItemMovingStarted(DependencyObject obj, bool value) {
            obj.SetValue(ItemMovingStartedProperty, value);
        }
        public static bool GetEnableItemMoving(DependencyObject obj) {
            return (bool)obj.GetValue(EnableItemMovingProperty);
        }
        public static void SetEnableItemMoving(DependencyObject obj, bool value) {
            obj.SetValue(EnableItemMovingProperty, value);
        }

        private static bool classHandlersRegistered;

        static void tabControl_Initialized(object sender, EventArgs e) {
            var tabControl = sender as TabControl;
            if (tabControl == null)
                return;

            // Built once per control, so Loaded and Unloaded add and remove the same delegate
            // instance; its WinForms argument types match what HookManager.MouseUp expects.
            System.Windows.Forms.MouseEventHandler mouseUpEventHandler =
                delegate(object ss, System.Windows.Forms.MouseEventArgs ee) {
                    if (GetEnableItemMoving(tabControl)) {
                        SetItemMovingStarted(tabControl, false);
                    }
                };

            tabControl.Loaded += delegate(object ss, RoutedEventArgs ee) {
                // Class handlers apply to every TabItem in the application and are added only
                // once; each handler checks its own TabControl's
                // flags.
                if (!classHandlersRegistered) {
                    classHandlersRegistered = true;
                    EventManager.RegisterClassHandler(typeof(TabItem),
                        TabItem.PreviewMouseDownEvent, new MouseButtonEventHandler(TabItem_PreviewMouseDown));
                    EventManager.RegisterClassHandler(typeof(TabItem),
                        TabItem.MouseEnterEvent, new MouseEventHandler(TabItem_MouseEnterEvent));
                }
                HookManager.MouseUp += mouseUpEventHandler;
            };
            tabControl.Unloaded += delegate(object ss, RoutedEventArgs ee) {
                HookManager.MouseUp -= mouseUpEventHandler;
            };
        }

        static void TabItem_PreviewMouseDown(object sender, MouseEventArgs e) {
            var tabItem = sender as TabItem;
            if (tabItem == null)
                return;

            // Each tab is tied back to its TabControl through the visual tree, since the class
            // handler fires for TabItems in any control.
            var tabControl = VisualTreeHelpers.FindVisualParent<TabControl>(tabItem);
            if (tabControl != null && GetEnableItemMoving(tabControl)) {
                SetItemMovingStarted(tabControl, true);
            }
        }

        static void TabItem_MouseEnterEvent(object sender, MouseEventArgs e) {
            var tabItem = sender as TabItem;
            if (tabItem == null)
                return;

            // Entering a tab counts only while the left button is still down from the press that
            // set the flag.
            if (e.MouseDevice.LeftButton == System.Windows.Input.MouseButtonState.Pressed) {
                var tabControl = VisualTreeHelpers.FindVisualParent<TabControl>(tabItem);
                if (tabControl == null || !GetEnableItemMoving(tabControl) || !GetItemMovingStarted(tabControl))
                    return;

                var mvCommand = GetMoveItemCommand(tabControl);
                if (mvCommand == null)
                    return;

                var itSource = tabControl.ItemsSource as IList;
                if (itSource == null)
                    return;

                // Both the selected content and the entered tab's content are looked up in
                // ItemsSource, so reordering works only when tab content is the bound item itself;
                // otherwise IndexOf returns -1 and nothing moves. For items A, B, C with A
                // selected, entering C gives Tuple(0, 2) and then selects index 2.
                object sc = tabControl.SelectedContent;
                object ti = tabItem.Content;

                // 防止无聊点自身而出现交换
                if (sc == ti) return;

                var currInd = itSource.IndexOf(sc);
                var againInd = itSource.IndexOf(ti);
                // 防止1对null值
                if (currInd != -1 && againInd != -1 && againInd != currInd) {
                    //执行移动
                    if (mvCommand.CanExecute(new Tuple<int/*初始位置*/, int/*目标位置*/>(currInd, againInd))) {
                        // Whether or not CanExecute allowed the move, the target index is selected
                        // next, so the dragged tab stays selected after the view model reorders.
                        mvCommand.Execute(new Tuple<int/*初始位置*/, int/*目标位置*/>(currInd, againInd));
                    }
                    // 防止viewModel中不指定选中项
                    if (againInd > -1 && againInd < tabControl.Items.Count)
                        tabControl.SelectedIndex = againInd;
                }
            }
        }
    }
}
