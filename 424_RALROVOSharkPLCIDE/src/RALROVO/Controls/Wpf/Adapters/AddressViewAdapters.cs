/*
 * Builds the adapter list for address views: a local adapter that gives a DataGrid keyboard focus
 * when it is clicked, followed by the shared default and advanced adapters. The local adapter
 * returns an action that removes its click handler, or null when it does not apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class AddressViewAdapters
    {
        private static readonly ViewToViewModelAdapter[] m_Adapters = new[]
        {
            new ViewToViewModelAdapter("keyboard_focus_on_mouseclick", (x, y) =>
                {
                    FrameworkElement sel = x as FrameworkElement;
                    IFocusable q = y as IFocusable;
                    Action method = null;
                    // The adapter applies only to a DataGrid view whose model implements
                    // IFocusable. The model is type-checked here and not used after that.
                    if (sel != null && q != null && sel is System.Windows.Controls.DataGrid)
                    {
                        MouseButtonEventHandler clickHnd = (sender, args) =>
                        {
                            // The keyed context acts as a re-entry guard, so a mouse-down that
                            // arrives while one is still being handled is ignored.
                            if (!KeyedSingletonActivityContext.CanBeCreated("handled_keyboard_focus_on_mouseclick"))
                            {
                                return;
                            }

                            using (KeyedSingletonActivityContext.Create("handled_keyboard_focus_on_mouseclick"))
                            {
                                // Focus is called only when keyboard focus is not already inside
                                // the grid, so focus already on a cell stays where it is.
                                if (!sel.IsKeyboardFocusWithin)
                                {
                                    sel.Focus();
                                }
                            }
                        };


                        // Passing true makes the handler run even when the grid or its cells have
                        // already marked the mouse-down as handled.
                        sel.AddHandler(Mouse.MouseDownEvent, clickHnd, true);
                        method = () => sel.RemoveHandler(Mouse.MouseDownEvent, clickHnd);
                    }
                    return method;
                }
            )
        };

        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters
            .Concat(ViewToViewModelAdapters.DefaultAdapters)
            .Concat(ViewToViewModelAdapters.AdvancedAdapters);
    }
}
