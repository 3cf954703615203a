/*
 * Builds the adapter list for dataset editors. Each adapter pairs a key with a factory that takes
 * a view element and its view model, wires behaviour when both fit, and returns a detach action,
 * or null when it doesn't apply. The one local adapter, "activate_on_mouseclick", handles
 * mouse-down on a DataGrid whose view model is IFocusable. DefaultAdapters then appends the shared
 * default and advanced adapters after it.
 */
using RALROVO.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class DatasetEditorAdapters
    {
                private static readonly ViewToViewModelAdapter[] m_Adapters = new ViewToViewModelAdapter[]
                {
                    new ViewToViewModelAdapter(
                        "activate_on_mouseclick", 
                        (DependencyObject x, object y) =>
                        {
                            var fe = x as FrameworkElement;
                            var isel = y as IFocusable;
                            Action detachAction = null;
                            if (fe != null && isel != null)
                            {
                                if (fe is DataGrid)
                                {
                                    MouseButtonEventHandler clickHnd =
                                        (sender, args) =>
                                        {
                                            // Returns early when CanBeCreated refuses this key.
                                            // The using block below holds the keyed context only
                                            // while focus and activation run.
                                            if (!KeyedSingletonActivityContext.CanBeCreated("handled_keyboard_focus_on_mouseclick"))
                                            {
                                                return;
                                            }
                                            using (KeyedSingletonActivityContext.Create("handled_keyboard_focus_on_mouseclick"))
                                            {

                                                // Focus is taken only when it isn't already inside
                                                // the grid, so a click into an open cell editor
                                                // keeps its focus.
                                                if (!fe.IsKeyboardFocusWithin)
                                                {
                                                    fe.Focus();
                                                }

                                                // IActivable is optional: a model that is only
                                                // IFocusable gets focus but no activation.
                                                var ia = isel as IActivable;
                                                if (ia != null)
                                                {
                                                    ia.IsActive = true;
                                                }
                                            }
                                        };

                                    // Passing true runs the handler even after the grid's own cell
                                    // handling has marked MouseDown as handled.
                                    fe.AddHandler(Mouse.MouseDownEvent, clickHnd, true);
                                    // Removing needs the same delegate instance, so the lambda
                                    // captures clickHnd.
                                    detachAction = () => fe.RemoveHandler(Mouse.MouseDownEvent, clickHnd);
                                }
                            }

                            // Stays null for any element other than a DataGrid, or for a model
                            // that isn't IFocusable.
                            return detachAction;
                        })
                };

        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters.Concat(ViewToViewModelAdapters.DefaultAdapters).Concat(ViewToViewModelAdapters.AdvancedAdapters);
    }
}
