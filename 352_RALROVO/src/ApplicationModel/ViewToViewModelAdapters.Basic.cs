/*
 * Defines the default adapter set that views inherit, plus a shared token and an empty set. Each
 * adapter checks the types of the view element and the view model, wires handlers, bindings or
 * weak subscriptions between them, and returns an action that undoes the wiring. Item-level
 * adapters go through DoOnOrIfLoaded, so their work waits for the element's Loaded event, and
 * until then they hold the view model only through a weak reference. Selection, expansion,
 * activity and keyboard focus are mirrored between the element and the view model. Two entries
 * share the name keyboard_focus_adapter and form one group, in which the TabItem variant is tried
 * first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Logging;
using System.Windows.Controls.Primitives;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel
{
    public static partial class ViewToViewModelAdapters
    {
        #region Adapter descriptions

        /// <summary>
        /// Key for a KeyedSingletonActivityContext. While a context under this key cannot be
        /// created, the DataGridRow branch of selectable_adapter leaves the row's IsSelected
        /// unchanged.
        /// </summary>
        public static readonly object SelectableAdapterApplicationToken = new object();

        /// <summary>
        /// Default value of the inherited ViewToViewModelAdapters property; UpdateAdapters attaches
        /// nothing for an empty set.
        /// </summary>
        public static readonly ViewToViewModelAdapter[] EmptyAdapters = new ViewToViewModelAdapter[0];

        /// <summary>
        /// Eight entries but only seven distinct names, so UpdateAdapters forms seven groups.
        /// </summary>
        public static readonly ViewToViewModelAdapter[] DefaultAdapters = new ViewToViewModelAdapter[8]
        {
            new ViewToViewModelAdapter("adapter_binding_aware", (x, y) =>
                {
                    // Only the view model's type matters here. It is told when it is attached and,
                    // through the teardown, when it is detached.
                    IAdapterBindingAware observer = y as IAdapterBindingAware;
                    if (observer != null)
                    {
                        observer.OnAttached();
                        return () =>
                            {
                                observer.OnDetached();
                            };
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("selector_adapter", (x, y) =>
            {
                // Only the view's type decides here and the view model is not consulted; the items
                // entering and leaving the selection are the ones updated.
                Selector sel = x as Selector;
                TreeView tsel = x as TreeView;
                ISelector<object> isel = y as ISelector<object>;

                if (sel != null)
                {
                    SelectionChangedEventHandler hnd = (sender, args) =>
                    {
                        // Items added to the selection are marked before removed items are
                        // cleared, and items that are not ISelectable are ignored.
                        foreach (ISelectable item in args.AddedItems.OfType<ISelectable>())
                        {
                            item.IsSelected = true;
                        }

                        foreach (ISelectable item in args.RemovedItems.OfType<ISelectable>())
                        {
                            item.IsSelected = false;
                        }
                    };

                    sel.SelectionChanged += hnd;

                    return () =>
                    {
                        sel.SelectionChanged -= hnd;
                    };
                }
                else if (tsel != null)
                {
                    // A TreeView has no SelectionChanged event, so its single selected item is
                    // tracked through SelectedItemChanged.
                    RoutedPropertyChangedEventHandler<object> hnd =
                        (sender, args) =>
                        {
                            // The new item is marked before the old one is cleared.
                            if (args.NewValue is ISelectable)
                            {
                                ((ISelectable)args.NewValue).IsSelected = true;
                            }
                            if (args.OldValue is ISelectable)
                            {
                                ((ISelectable)args.OldValue).IsSelected = false;
                            }
                        };
                    tsel.SelectedItemChanged += hnd;

                    return () =>
                    {
                        tsel.SelectedItemChanged -= hnd;
                    };
                }
                return null;
            }),

            new ViewToViewModelAdapter("selectable_adapter", (x, y) =>
                {
                    ListBoxItem lsel = x as ListBoxItem;
                    TreeViewItem tsel = x as TreeViewItem;
                    DataGridRow gsel = x as DataGridRow;
                    ISelectable isel = y as ISelectable;

                    // Needs an ISelectable view model on a ListBoxItem, TreeViewItem or
                    // DataGridRow; anything else opts out with null.
                    if (isel == null || (tsel == null && lsel == null && gsel == null))
                    {
                        return null;
                    }

                    if (lsel != null)
                    {
                        // The deferred work holds the view model only weakly until Loaded and
                        // drops the reference after its first use.
                        WeakReference<ISelectable> weakIsel = new WeakReference<ISelectable>(isel);
                        return ViewToViewModelAdapters.DoOnOrIfLoaded(
                            lsel,
                            (item) =>
                                {
                                    ISelectable isel_;
                                    weakIsel.TryGetTarget(out isel_);
                                    weakIsel = null;

                                    // When the view model was collected before Loaded, nothing is
                                    // bound and an empty teardown is returned.
                                    if (isel_ == null)
                                    {
                                        return () => { };
                                    }

                                    // OneWay, so the view model drives the item's selection and a
                                    // user's selection does not flow back through this binding.
                                    Binding isSelectedBinding = new Binding("IsSelected");
                                    isSelectedBinding.Source = isel_;
                                    isSelectedBinding.Mode = BindingMode.OneWay;

                                    item.SetBinding(ListBoxItem.IsSelectedProperty, isSelectedBinding);

                                    return () =>
                                        {
                                            BindingOperations.ClearBinding(item, ListBoxItem.IsSelectedProperty);
                                        };
                                });
                    }
                    else if (tsel != null)
                    {
                        // Same deferred, weakly held pattern as the ListBoxItem branch, except
                        // that it returns null when the view model is gone.
                        WeakReference<ISelectable> weakIsel = new WeakReference<ISelectable>(isel);
                        return ViewToViewModelAdapters.DoOnOrIfLoaded(
                            tsel,
                            (item) =>
                                {
                                    ISelectable isel_  = null;
                                    if (weakIsel != null)
                                    {
                                        weakIsel.TryGetTarget(out isel_);
                                    }
                                    weakIsel = null;

                                    if (isel_ == null)
                                    {
                                        return null;
                                    }

                                    Binding isSelectedBinding = new Binding("IsSelected");
                                    isSelectedBinding.Source = isel_;
                                    isSelectedBinding.Mode = BindingMode.OneWay;

                                    item.SetBinding(ListBoxItem.IsSelectedProperty, isSelectedBinding);

                                    return () =>
                                    {
                                        BindingOperations.ClearBinding(item, ListBoxItem.IsSelectedProperty);
                                    };
                                });
                    }
                    else if (gsel != null) //!!! cannot use simple binding because DataGridRow.IsSelected does not prevent breaking the binding
                    {
                        // Instead of a binding, view model changes are pushed into the row. The
                        // view model must implement INotifyPropertyChanged for the cast below to
                        // succeed.
                        WeakReference<ISelectable> weakIsel = new WeakReference<ISelectable>(isel);
                        return ViewToViewModelAdapters.DoOnOrIfLoaded(
                            gsel,
                            (item) =>
                            {
                                ISelectable isel_ = null;
                                if (weakIsel != null)
                                {
                                    weakIsel.TryGetTarget(out isel_);
                                }
                                weakIsel = null;

                                if (isel_ == null)
                                {
                                    return null;
                                }

                                // Only IsSelected changes are forwarded. The subscription is kept
                                // by the teardown and disposed there.
                                IDisposable subscription = WeakExtensions.AddPropertyChangedHandler<INotifyPropertyChanged>(
                                    (INotifyPropertyChanged)isel_,
                                    (__isel) =>
                                        {
                                            if (!KeyedSingletonActivityContext.CanBeCreated(SelectableAdapterApplicationToken))
                                            {
                                                return;
                                            }

                                            // The value is copied only on a change, so the row's
                                            // initial IsSelected is not set here.
                                            item.IsSelected = ((ISelectable)__isel).IsSelected;
                                        },
                                    "IsSelected");

                                return () =>
                                    {
                                        subscription.Dispose();
                                    };
                            });
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("expandable_adapter", (x, y) =>
                {
                    TreeViewItem tsel = x as TreeViewItem;
                    IExpandable isel = y as IExpandable;
                    if (isel != null && tsel != null)
                    {
                        WeakReference<IExpandable> weakExpandable = new WeakReference<IExpandable>(isel);

                        return ViewToViewModelAdapters.DoOnOrIfLoaded<TreeViewItem>(tsel, (item) =>
                        {
                            IExpandable isel_ = null;
                            if (weakExpandable != null)
                            {
                                weakExpandable.TryGetTarget(out isel_);
                            }
                            weakExpandable = null;

                            if (isel_ == null)
                            {
                                return null;
                            }

                            // TwoWay, so expanding or collapsing in the view updates the view
                            // model, and the reverse.
                            Binding isExpandedBinding = new Binding("IsExpanded");
                            isExpandedBinding.Source = isel_;
                            isExpandedBinding.Mode = BindingMode.TwoWay;

                            item.SetBinding(TreeViewItem.IsExpandedProperty, isExpandedBinding);

                            return () =>
                                {
                                    BindingOperations.ClearBinding(item, TreeViewItem.IsExpandedProperty);
                                };
                        });
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("activable_adapter", AdapterOptions.JustOncePerViewModel, (x, y) =>
                {
                    // From Loaded until teardown, IsActive follows the element's visibility.
                    FrameworkElement tsel = x as FrameworkElement;
                    IActivable isel = y as IActivable;

                    if (tsel != null && isel != null)
                    {
                        WeakReference<IActivable> weakActivable = new WeakReference<IActivable>(isel);
                        return ViewToViewModelAdapters.DoOnOrIfLoaded(
                            tsel,
                            (item) =>
                                {
                                    IActivable activable = null;
                                    if (weakActivable != null)
                                    {
                                        weakActivable.TryGetTarget(out activable);
                                    }
                                    weakActivable = null;

                                    if (activable == null)
                                    {
                                        return null;
                                    }

                                    var hnd1 = new DependencyPropertyChangedEventHandler((sender, args) =>
                                    {
                                        if ((bool)args.NewValue)
                                        {
                                            activable.IsActive = true;
                                        }
                                        else
                                        {
                                            activable.IsActive = false;
                                        }
                                    });

                                    // Set once from the current visibility, because
                                    // IsVisibleChanged reports only later changes.
                                    activable.IsActive = item.IsVisible;
                                    item.IsVisibleChanged += hnd1;

                                    return () =>
                                        {
                                            item.IsVisibleChanged -= hnd1;
                                            // Teardown leaves the view model inactive whatever the
                                            // visibility is.
                                            activable.IsActive = false;
                                        };
                                });
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("keyboard_focus_on_mouseclick", (x, y) =>
                {
                    // For element types not excluded below, any mouse-down inside the element,
                    // even one already handled, moves keyboard focus into it.
                    FrameworkElement sel = x as FrameworkElement;
                    IFocusable isel = y as IFocusable;
                    if (
                        sel != null &&
                        isel != null &&

                        !(sel is TabItem) && //handled below, as a special case
                        !(sel is TextBox) && //handled below, as a special case
                        !(sel is Button) &&  //handled somewhere as a special case
                        !(sel is TextBoxBase) //handled below, as a special case
                    )
                    {
                        var hnd1 = new MouseButtonEventHandler((sender, args) =>
                        {
                            // The string key is shared by every element using this adapter. A
                            // handler reached while another holds the context, for example
                            // re-entrantly from Focus, returns early.
                            if (!KeyedSingletonActivityContext.CanBeCreated("handled_keyboard_focus_on_mouseclick"))
                            {
                                return;
                            }
                            using (KeyedSingletonActivityContext.Create("handled_keyboard_focus_on_mouseclick"))
                            {
                                // An outer element reached later by the bubbling event already has
                                // focus within and is skipped.
                                if (!sel.IsKeyboardFocusWithin) //save unnecessary calls
                                {
                                    sel.Focus();
                                }
                            }
                        });

                        // handledEventsToo, so clicks already handled by inner controls still move
                        // focus to the element.
                        sel.AddHandler(Mouse.MouseDownEvent, hnd1, /*handledEventsToo=*/true);
                        return () =>
                            {
                                sel.RemoveHandler(Mouse.MouseDownEvent, hnd1);
                            };
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("keyboard_focus_adapter", (x, y) =>
                {
                    // TabItem variant: focus is tracked on the owning TabControl, which is taken
                    // from the item's Tag once it is Loaded.
                    TabItem sel = x as TabItem;
                    IFocusable isel = y as IFocusable;

                    if (sel != null && isel != null)
                    {
                        TabControl tc = null;

                        // Focus entering the TabControl marks the view model focused only while
                        // this tab is selected.
                        KeyboardFocusChangedEventHandler hnd1 = (sender, args) =>
                        {
                            if (sel.IsSelected)
                            {
                                isel.IsFocused = true;
                            }
                        };

                        // Clears IsFocused when focus leaves the TabControl entirely while this
                        // tab is selected, and on every TabControl focus loss while it is not
                        // selected.
                        KeyboardFocusChangedEventHandler hnd2 = (sender, args) =>
                        {
                            if (sel.IsSelected && !tc.IsKeyboardFocusWithin)
                            {
                                isel.IsFocused = false;
                            }
                            else if (!sel.IsSelected)
                            {
                                isel.IsFocused = false;
                            }
                        };

                        RoutedEventHandler onloaded = (sender, args) =>
                        {
                            // Tag must hold the TabControl; otherwise no focus tracking happens.
                            tc = sel.Tag as TabControl;
                            if (tc != null)
                            {
                                tc.GotKeyboardFocus += hnd1;
                                tc.LostKeyboardFocus += hnd2;
                            }
                        };

                        sel.Loaded += onloaded;

                        return () =>
                            {
                                sel.Loaded -= onloaded;
                                // tc is null when Loaded never ran or Tag held no TabControl.
                                if (tc != null)
                                {
                                    tc.GotKeyboardFocus -= hnd1;
                                    tc.LostKeyboardFocus -= hnd2;
                                }
                            };

                    }
                    return null;
                }),

            new ViewToViewModelAdapter("keyboard_focus_adapter", (x, y) =>
                {
                    FrameworkElement sel = x as FrameworkElement;
                    IFocusable isel = y as IFocusable;

                    // Second entry of the keyboard_focus_adapter group. It is reached for
                    // non-TabItem elements because the first entry returns null for them.
                    if (sel != null && isel != null && !(sel is TabItem))
                    {
                        KeyboardFocusChangedEventHandler hnd1 =
                            (sender, args) =>
                            {
                                // Both the element and the view model serve as keys. If either
                                // context cannot be created, for example while IsFocused is
                                // already being set for this pair, the event is ignored.
                                if (!KeyedSingletonActivityContext.CanBeCreated(sel) || !KeyedSingletonActivityContext.CanBeCreated(isel))
                                {
                                    return;
                                }
                                using (KeyedSingletonActivityContext.Create(sel))
                                {
                                    using (KeyedSingletonActivityContext.Create(isel))
                                    {
                                        isel.IsFocused = true;
                                    }
                                }
                            };

                        KeyboardFocusChangedEventHandler hnd2 =
                            (sender, args) =>
                            {
                                // Focus events bubble from children, so focus moving between two
                                // children also runs this handler. IsFocused is cleared only when
                                // focus has left the element's whole subtree.
                                if (!sel.IsKeyboardFocusWithin)
                                {
                                    isel.IsFocused = false;
                                }
                            };

                        sel.GotKeyboardFocus += hnd1;
                        sel.LostKeyboardFocus += hnd2;

                        return () =>
                            {
                                sel.GotKeyboardFocus -= hnd1;
                                sel.LostKeyboardFocus -= hnd2;
                            };

                    }

                    return null;
                })
        };

        #endregion
    }
}
