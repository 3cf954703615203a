/*
 * Attached properties and mouse handlers that drive click selection of gadgets in the HMI graphic
 * editor and move focus to a chosen item. EnabledForSelection hooks preview mouse down and up on
 * an element. Both handlers resolve the clicked gadget through its SelectRedirect chain and adjust
 * IsSelected and Moving across the gadgets of its page. Mouse down selects or toggles, and mouse
 * up clears the rest of the selection after a plain click that did not move the gadget.
 * ReclaimFocus moves keyboard focus to the element whose DataContext is the value set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class SelectionProperties
    {
        /// <summary>
        /// The callback fires only when the value changes, so setting the same object again does
        /// not move focus. A null value is ignored.
        /// </summary>
        public static readonly DependencyProperty ReclaimFocusProperty =
            DependencyProperty.RegisterAttached("ReclaimFocus", typeof(object), typeof(SelectionProperties), new PropertyMetadata(null,
                delegate(DependencyObject d, DependencyPropertyChangedEventArgs e) {
                    var ie = d as IInputElement;
                    if (ie != null && e.NewValue != null) {
                        ChangeFocus(ie, e.NewValue);
                    }
                }));

        private static void ChangeFocus(IInputElement inputElement, object newValue)
        {
            // For an element that is not a FrameworkElement, its first focusable child is focused,
            // but only if focus is not already inside it.
            if (!(inputElement is FrameworkElement))
            {
                var first = VisualTreeHelpers.GetFirstFocusableChild(inputElement);
                if (first != null
                    && !first.IsKeyboardFocusWithin)
                {
                    first.Focus();
                }
            }

            // The first element in the tree whose DataContext is that very object wins. If none
            // has a focusable child, focus falls back to the first focusable child of the input
            // element.
            foreach(var element in VisualTreeHelpers.EnumerateVisualTree<FrameworkElement>(inputElement as FrameworkElement, x => true).Where(element => element != null && element.DataContext == newValue))
            {
                var first = VisualTreeHelpers.GetFirstFocusableChild(element);
                if (first != null)
                {
                    first.Focus();
                    return;
                }
            }
            var element2 = VisualTreeHelpers.GetFirstFocusableChild(inputElement);
            if (element2 != null
                && !element2.IsKeyboardFocusWithin)
            {
                element2.Focus();
            }
        }

        public static object GetReclaimFocus(DependencyObject d)
        {
            return d.GetValue(ReclaimFocusProperty);
        }

        public static void SetReclaimFocus(DependencyObject d, object value)
        {
            d.SetValue(ReclaimFocusProperty, value);
        }

        public static readonly DependencyProperty EnabledForSelectionProperty =
                        DependencyProperty.RegisterAttached("EnabledForSelection", typeof(bool), typeof(SelectionProperties), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnEnabledForSelectionChanged));

        public static bool GetEnabledForSelection(DependencyObject d)
        {
            return (bool)d.GetValue(EnabledForSelectionProperty);
        }

        public static void SetEnabledForSelection(DependencyObject d, bool value)
        {
            d.SetValue(EnabledForSelectionProperty, value);
        }

        private static void OnEnabledForSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property must be set on a FrameworkElement. Handlers are added when it becomes
            // true and removed when it becomes false. Removal works with a new delegate because
            // delegates to the same static method compare equal.
            var fe = (FrameworkElement)d;
            if (((bool)e.NewValue))
            {
                fe.PreviewMouseUp += new MouseButtonEventHandler(Fe_PreviewMouseUp);
                fe.PreviewMouseDown += new MouseButtonEventHandler(Fe_PreviewMouseDown);
            }
            else
            {
                fe.PreviewMouseUp -= new MouseButtonEventHandler(Fe_PreviewMouseUp);
                fe.PreviewMouseDown -= new MouseButtonEventHandler(Fe_PreviewMouseDown);
            }
        }

        /// <summary>
        /// Follows SelectRedirect until it reaches a gadget without one. If child A redirects to
        /// group G and G has no redirect, A resolves to G. A null input gives null.
        /// </summary>
        public static IGraphicGadgetView GetSelectTarget(IGraphicGadgetView gadget)
        {
            if(gadget == null)
            {
                return null;
            }
            var redirect = gadget.SelectRedirect;
            if(redirect != null)
            {
                return GetSelectTarget(redirect);
            }
            return gadget;
        }

        private static void Fe_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton==MouseButton.Right)
            {
                return;
            }
            var gadget = GetSelectTarget(((FrameworkElement)sender).DataContext as IGraphicGadgetView);
            if (gadget != null)
            {
                var manager = ((IChild<object>)gadget).ParentInfo.Parent as IGraphicEditorGraphicPageView;
                bool shiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
                bool ctrlKey = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
                bool shiftClick = shiftKey || ctrlKey;
                var gadgets = manager.Gadgets.OfType<IGraphicGadgetView>().ToList();

                // Each gadget is mapped to its select target and duplicates are dropped, so a
                // group and its redirecting children appear only once.
                var distinct =
                    gadgets.Select(GetSelectTarget).Distinct().ToList();

                // Gadgets that are not themselves a select target, such as redirecting children,
                // are deselected and stop moving.
                var gadgetsNotInDistinct = gadgets.Except(distinct);
                foreach (var gadg in gadgetsNotInDistinct)
                {
                    if (gadg.IsSelected)
                    {
                        gadg.IsSelected = false;
                    }
                    gadg.Moving = false;
                }

                foreach (var g in distinct)
                {
                    // Other targets lose their selection only when the clicked gadget was not
                    // already selected and neither Shift nor Ctrl is held. Pressing an already
                    // selected gadget keeps the whole selection so it can be dragged.
                    if (g.IsSelected && !gadget.IsSelected && !shiftClick && g != gadget)
                    {
                        g.IsSelected = false;
                    }

                    g.Moving = false;
                }

                if (gadget.CanBeSelected)
                {
                    if (shiftClick)
                    {
                        // Ctrl toggles the gadget and Shift alone adds it. With both held, Ctrl
                        // wins and the gadget toggles.
                        if (ctrlKey)
                        {
                            gadget.IsSelected = !gadget.IsSelected;
                        }
                        else
                        {
                            gadget.IsSelected = true;
                        }
                    }
                    else
                    {
                        gadget.IsSelected = true;
                    }
                }
            }
        }

        private static void Fe_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                return;
            }

            // With Shift or Ctrl held, the mouse down already did the work, so the release changes
            // nothing.
            bool shiftClick = (Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) > 0;
            if (shiftClick)
            {
                return;
            }

            var gadget = GetSelectTarget(((FrameworkElement)sender).DataContext as IGraphicGadgetView);
            if (gadget != null)
            {
                var manager = ((IChild<object>)gadget).ParentInfo.Parent as IGraphicEditorGraphicPageView;
                foreach (var g in 
                    manager.Gadgets.OfType<IGraphicGadgetView>().ToList().Select(GetSelectTarget)
                    .Distinct().ToList().Where(g => !(g.Equals(gadget))))
                {
                    // If the gadget's Moving flag is still false at release, the press counts as a
                    // plain click. For example, with A and B selected, clicking A without moving
                    // it leaves only A selected.
                    if(!gadget.Moving && !shiftClick)
                    {
                        g.IsSelected = false;
                    }
                }
                if(!shiftClick)
                {
                    manager.RemoveExtraGadgetsFromSelection();
                }
            }
        }
    }
}
