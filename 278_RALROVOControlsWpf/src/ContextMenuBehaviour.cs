/*
 * Provides two attached bool properties that block context menus by handling the element's
 * ContextMenuOpening event. SuppressMenu blocks every opening routed through the element,
 * including ones raised by its children. SuppressMenuOnSelf blocks only openings that start on the
 * element itself or on a disabled element. Each property's change callback adds its handler on
 * true and removes it on false. Because WPF runs that callback only when the value actually
 * changes, repeated true assignments do not stack handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {
    public static class ContextMenuBehaviour {
        public static readonly DependencyProperty SuppressMenuProperty =
            DependencyProperty.RegisterAttached("SuppressMenu", typeof(bool), typeof(ContextMenuBehaviour),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                       (d, e) => {
                                           var ctrl = d as FrameworkElement;
                                           // Targets that are not FrameworkElements are ignored,
                                           // so setting the property on them has no effect.
                                           if (ctrl == null)
                                               return;

                                           if ((bool)e.NewValue) {
                                               ctrl.ContextMenuOpening += ControlMenu_SuppressOpenning;
                                           } else {
                                               ctrl.ContextMenuOpening -= ControlMenu_SuppressOpenning;
                                           }
                                       }));

        public static readonly DependencyProperty SuppressMenuOnSelfProperty =
            DependencyProperty.RegisterAttached("SuppressMenuOnSelf", typeof(bool), typeof(ContextMenuBehaviour),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                       (d, e) => {
                                           var ctrl = d as FrameworkElement;
                                           if (ctrl == null)
                                               return;

                                           if ((bool)e.NewValue) {
                                               ctrl.ContextMenuOpening += ControlMenu_SuppressOpenningSelf;
                                           } else {
                                               ctrl.ContextMenuOpening -= ControlMenu_SuppressOpenningSelf;
                                           }
                                       }));

        public static bool GetSuppressMenu(DependencyObject obj) {
            return (bool)obj.GetValue(SuppressMenuProperty);
        }
        public static void SetSuppressMenu(DependencyObject obj, bool value) {
            obj.SetValue(SuppressMenuProperty, value);
        }

        public static bool GetSuppressMenuOnSelf(DependencyObject obj) {
            return (bool)obj.GetValue(SuppressMenuOnSelfProperty);
        }
        public static void SetSuppressMenuOnSelf(DependencyObject obj, bool value) {
            obj.SetValue(SuppressMenuOnSelfProperty, value);
        }

        private static void ControlMenu_SuppressOpenning(object sender, ContextMenuEventArgs e) {
            // Marking the event handled stops the menu from opening for this element and for
            // anything beneath it that routes the event through here.
            e.Handled = true;
        }
        private static void ControlMenu_SuppressOpenningSelf(object sender, ContextMenuEventArgs e) {
            var esource = e.OriginalSource as FrameworkElement;
            // Comparing with OriginalSource lets a child's own menu still open, while a disabled
            // child's menu is blocked because of the IsEnabled check.
            if (sender == e.OriginalSource || (esource != null && !esource.IsEnabled)) {
                e.Handled = true;
            }
        }
    }
}
