/*
 * Wires AvalonDock layout elements to the view models they host and keeps the two in step.
 * InstallBindings, reached through the install_commands adapter, runs two stages for each
 * LayoutContent. The first stage syncs selection, IsActive and IsVisible in both directions. The
 * second stage gives the layout item a close command and tracks keyboard focus on its view. A
 * per-content LayoutBindings record, attached through m_Layout2ModelBinding, records which stages
 * have run, so repeated calls add no second set of handlers. The remaining adapters add
 * focus-on-click and context-menu handling, and the menu adapters refresh a MenuManager's
 * appearance when submenus open or its roots change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Services;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Menu;
using RALROVO.ApplicationModel.Infrastructure.View;
using RALROVO.ApplicationModel.Utility;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Shell.Services;
using JetBrains.Annotations;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using DockingManager = Xceed.Wpf.AvalonDock.DockingManager;
using CommandManager = System.Windows.Input.CommandManager;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class Adapters
    {
        /// <summary>
        /// Per-content record of installed bindings. LayoutContentBinding keeps the weak
        /// property-changed subscription made by the first stage. LayoutItemBinding becomes true
        /// once the second stage has attached the close command and the focus handlers.
        /// </summary>
        private sealed class LayoutBindings
        {
            public IDisposable LayoutContentBinding;

            public bool LayoutItemBinding;
        }

        /// <summary>
        /// Local attached property holding each LayoutContent's LayoutBindings record. It is set
        /// once at the end of InstallLayoutContentBindings and later read and updated by
        /// InstallLayoutItemBindings.
        /// </summary>
        static SimplePropertyDefinition<LayoutBindings> m_Layout2ModelBinding = new SimplePropertyDefinition<LayoutBindings>(
                "RALROVO.Controls.Wpf.Adapters.Layout2ModelBinding",
                null,
                (Func<object, LayoutBindings>) null,
                false,
                false,
                PropertyFlags.Local);

        /// <summary>
        /// Returns false without doing anything when the content already carries a record, so each
        /// LayoutContent gets these handlers once; otherwise it installs them and returns true.
        /// Every handler captures a weak key instead of the content and returns early when its
        /// Target is null, so the subscriptions do not hold the content strongly.
        /// </summary>
        private static bool InstallLayoutContentBindings([NotNull] LayoutContent _layoutContent)
        {
            if (!m_Layout2ModelBinding.HasDefaultValue(_layoutContent))
            {
                return false;
            }

            WeakReferenceKey<LayoutContent> weakLayoutContent = DefferedExtensions.AsWeakKey(_layoutContent);
            if (_layoutContent.Content is IActivable)
            {
                // Selection drives the model: selecting the pane sets IsActive, and IsVisible for
                // IHiddeable content, to true, and deselecting sets them to false. The update is
                // skipped when CanBeCreated fails for either the model or the layout content. The
                // context opened here is keyed on the layout content, which is one of the two keys
                // the property-changed handler below checks.
                _layoutContent.IsSelectedChanged += (sender, args) =>
                                           {
                                               LayoutContent layoutContent = weakLayoutContent.Target;
                                               if (layoutContent == null)
                                               {
                                                   return;
                                               }
                                               IActivable ml = layoutContent.Content as IActivable;
                                               IHiddeable mh = layoutContent.Content as IHiddeable;
                                               if (!KeyedSingletonActivityContext.CanBeCreated(ml) ||
                                                   !KeyedSingletonActivityContext.CanBeCreated(layoutContent))
                                               {
                                                   return;
                                               }
                                               KeyedSingletonActivityContext activityContext;
                                               if (KeyedSingletonActivityContext.TryCreate(layoutContent, out activityContext))
                                               {
                                                   using (activityContext)
                                                   {
                                                       ml.IsActive = layoutContent.IsSelected;
                                                       if (mh != null)
                                                       {
                                                           mh.IsVisible = layoutContent.IsSelected;
                                                       }
                                                   }
                                               }
                                           };
            }

            IDisposable binding1 = null;
            if (_layoutContent.Content is INotifyPropertyChanged)
            {
                // The model drives the layout through a weak subscription to PropertyChanged. If
                // IsActive is raised while true, the pane becomes active, IHiddeable content is
                // made visible and a hidden anchorable is shown. If IsVisible is raised as false
                // for an anchorable, the anchorable is hidden through the else branch. If IsActive
                // turns false, nothing changes here.
                binding1 = EventWeakBinding.Create(
                    (INotifyPropertyChanged) _layoutContent.Content,
                    (xx, args) =>
                        {
                            LayoutContent layoutContent = weakLayoutContent.Target;
                            if (layoutContent == null)
                            {
                                return;
                            }

                            object modelData = layoutContent.Content;
                            IActivable ml = modelData as IActivable;
                            IHiddeable mh = modelData as IHiddeable;
                            if (!KeyedSingletonActivityContext.CanBeCreated(layoutContent) ||
                                !KeyedSingletonActivityContext.CanBeCreated(ml))
                            {
                                return;
                            }
                            // Unlike the selection handler, this context is keyed on the model, so
                            // both handlers check the same two keys but each opens a different
                            // one.
                            KeyedSingletonActivityContext activityContext;
                            if (KeyedSingletonActivityContext.TryCreate(ml, out activityContext))
                            {
                                using (activityContext)
                                {
                                    // Becoming active or visible makes the pane active and shows a
                                    // hidden anchorable; a visibility change counts only for
                                    // content that implements IHiddeable.
                                    if ((args.PropertyName == "IsActive" && ml.IsActive) ||
                                        (args.PropertyName == "IsVisible" && mh != null && mh.IsVisible))
                                    {
                                        if (ml.IsActive)
                                        {
                                            if (!layoutContent.IsActive)
                                            {
                                                layoutContent.IsActive = true;
                                            }

                                            if (mh != null)
                                            {
                                                mh.IsVisible = true;
                                            }
                                        }

                                        if (layoutContent is LayoutAnchorable)
                                        {
                                            LayoutAnchorable layoutAnchorable = (LayoutAnchorable) layoutContent;
                                            if (layoutAnchorable.IsHidden)
                                            {
                                                layoutAnchorable.IsVisible = true;
                                            }
                                        }
                                    }
                                    else if (args.PropertyName == "IsVisible" && mh != null &&
                                             layoutContent is LayoutAnchorable)
                                    {
                                        // Make sure LayoutContent visibility equals ViewModel visibility
                                        ((LayoutAnchorable) layoutContent).IsVisible = mh.IsVisible;
                                    }
                                }
                            }
                        });
            }

            // Initial sync: when the posted callback runs on the UI context, the pane's IsActive
            // takes the model's current value, so a model that is already active activates its
            // pane.
            if (_layoutContent.Content is IActivable)
            {
                GlobalContext.UIContext.PostInContext(
                    _
                    =>
                        {
                            LayoutContent layoutContent = weakLayoutContent.Target;
                            if (layoutContent == null)
                            {
                                return;
                            }
                            IActivable ec = layoutContent.Content as IActivable;
                            layoutContent.IsActive = ec.IsActive;
                        });
            }

            // Storing the record makes later calls stop at the HasDefaultValue check. binding1
            // stays null when the content does not implement INotifyPropertyChanged.
            m_Layout2ModelBinding.Set(
                _layoutContent,
                new LayoutBindings
                    {
                        LayoutContentBinding = binding1
                    });

            return true;
        }

        /// <summary>
        /// Second stage, which needs the layout item the docking manager created for the content.
        /// It reads the record stored by InstallLayoutContentBindings, so it must run after that
        /// method, as InstallBindings does. It returns false when there is no item yet or the flag
        /// is already set, so a later call can still attach the item once it exists.
        /// </summary>
        private static bool InstallLayoutItemBindings([CanBeNull] LayoutItem layoutItem, [NotNull] LayoutContent _layoutContent)
        {
            if (layoutItem == null || m_Layout2ModelBinding.Get(_layoutContent).LayoutItemBinding)
            {
                return false;
            }

            WeakReferenceKey<LayoutContent> weakLayoutContent = DefferedExtensions.AsWeakKey(_layoutContent);

            // Closing a pane whose view model belongs to an editor in the global "editor" lookup
            // disposes that editor and detaches the view. Any other anchorable is only hidden, and
            // other documents are left as they are. CanExecute always returns true.
            layoutItem.CloseCommand = new RoutedCommandModel<object>(
                BaseCommands.Close,
                param =>
                    {
                        LayoutContent layoutContent = weakLayoutContent.Target;
                        if (layoutContent == null)
                        {
                            return;
                        }
                        IViewModel viewmodel = layoutContent.Content as IViewModel;
                        Editor editor = GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>().Where(
                            x =>
                            {
                                return x.ViewModel == viewmodel;
                            }).FirstOrDefault();
                        if (editor != null)
                        {
                            // The visual tree is listed before Content is cleared, because
                            // clearing it detaches the view's children and a later walk would not
                            // reach the elements whose bindings are cleared below.
                            List<DependencyObject> objects = layoutItem.View.EnumerateVisualTree<DependencyObject>(x => true).ToList();
                            editor.Dispose();
                            layoutItem.View.Content = null;
                            layoutItem.View.DataContext = null;
                            foreach (DependencyObject o in objects)
                            {
                                BindingOperations.ClearAllBindings(o);
                            }
                        }
                        else if (layoutContent is LayoutAnchorable)
                        {
                            ((LayoutAnchorable)layoutContent).IsVisible = false;
                        }
                    },
                param =>
                    {
                        return true;
                    });
            // Focus is tracked on the whole view. GotKeyboardFocus and LostKeyboardFocus bubble up
            // from child elements, so each handler re-checks IsKeyboardFocusWithin and changes
            // IsFocused only when focus entered or left the view as a whole. Moving focus between
            // two controls inside the view therefore leaves IsFocused true.
            if (_layoutContent.Content is IFocusable)
            {
                ContentPresenter view = layoutItem.View;
                view.GotKeyboardFocus += (sender, args) =>
                                    {
                                        LayoutContent layoutContent = weakLayoutContent.Target;
                                        if (layoutContent == null)
                                        {
                                            return;
                                        }

                                        IFocusable mf = layoutContent.Content as IFocusable;

                                        if (!KeyedSingletonActivityContext.CanBeCreated(view) ||
                                            !KeyedSingletonActivityContext.CanBeCreated(mf))
                                        {
                                            return;
                                        }

                                        using (KeyedSingletonActivityContext.Create(view))
                                        {
                                            if (view.IsKeyboardFocusWithin)
                                            {
                                                mf.IsFocused = true;
                                            }
                                        }
                                    };
                view.LostKeyboardFocus += (sender, args) =>
                                     {
                                         LayoutContent layoutContent = weakLayoutContent.Target;
                                         if (layoutContent == null)
                                         {
                                             return;
                                         }
                                         IFocusable mf = layoutContent.Content as IFocusable;
                                         if (!KeyedSingletonActivityContext.CanBeCreated(view) ||
                                             !KeyedSingletonActivityContext.CanBeCreated(mf))
                                         {
                                             return;
                                         }

                                         using (KeyedSingletonActivityContext.Create(view))
                                         {
                                             if (!view.IsKeyboardFocusWithin)
                                             {
                                                 mf.IsFocused = false;
                                             }
                                         }
                                     };
            }

            // Marks the second stage as done on the shared record, so later calls return false at
            // the check above.
            m_Layout2ModelBinding.Get(_layoutContent).LayoutItemBinding = true;
            return true;
        }

        /// <summary>
        /// Runs both stages. Using |= instead of || makes the item stage run even when the content
        /// stage returned false. The result is true when either stage installed anything.
        /// </summary>
        internal static bool InstallBindings([NotNull] DockingManager manager, [NotNull] LayoutContent layoutcontent)
        {
            bool result = InstallLayoutContentBindings(layoutcontent);
            result |= InstallLayoutItemBindings(manager.GetLayoutItemFromModel(layoutcontent), layoutcontent);
            return result;
        }

        /// <summary>
        /// Each adapter receives a view element and a model object and returns null when it applies
        /// nothing, otherwise an action. Where handlers are attached, that action detaches them;
        /// elsewhere it is empty.
        /// </summary>
        private static readonly ViewToViewModelAdapter[] m_Adapters =
        {
            new ViewToViewModelAdapter(
                "install_commands",
                (DependencyObject x, object y) =>
                {
                    LayoutContent layoutcontent = y as LayoutContent;
                    if (layoutcontent != null)
                    {
                        // Null is returned when both stages had already run, so only a call that
                        // actually installed something yields the empty action. This relies on
                        // Root.Manager being set when the adapter runs.
                        if (!InstallBindings(layoutcontent.Root.Manager, layoutcontent))
                        {
                            return null;
                        }
                        return () => { };
                    }
                    return null;
                }),
            new ViewToViewModelAdapter(
                "layout_activable_adapter",
                (DependencyObject x, object y) =>
                    {
                        // Installs nothing. It only yields an empty action for a LayoutContent
                        // hosting IActivable content, and null otherwise.
                        LayoutContent layoutcontent = y as LayoutContent;
                        IActivable activable = layoutcontent?.Content as IActivable;
                        return layoutcontent != null && activable != null ? (Action)(() => { }) : null;
                    }),
            new ViewToViewModelAdapter(
                "keyboard_focus_on_mouseclick",
                (DependencyObject x, object y) =>
                {
                    // Applies to document and anchorable controls whose LayoutContent hosts
                    // IFocusable content.
                    Control avcontent = (x as LayoutDocumentControl) ?? x as LayoutAnchorableControl as Control;
                    IFocusable focusable = (y as LayoutContent)?.Content as IFocusable;
                    if (avcontent != null && focusable != null)
                    {
                        MouseButtonEventHandler hnd1 =
                            (sender, args) =>
                            {
                                // Make sure we don't have duplicate focus events which can have indefinite recursion
                                if (!KeyedSingletonActivityContext.CanBeCreated("handled_keyboard_focus_on_mouseclick"))
                                    return;

                                using (KeyedSingletonActivityContext.Create("handled_keyboard_focus_on_mouseclick"))
                                {
                                    // Only force focus if it's not already in content
                                    if (!avcontent.IsKeyboardFocusWithin)
                                    {
                                        avcontent.Focus();
                                    }
                                }
                            };

                        // handledEventsToo lets the handler run even after a child control has
                        // marked the mouse-down as handled. Clicking anywhere in the pane then
                        // still moves focus into it. The check above leaves focus alone when it is
                        // already inside, so a click into a child control keeps focus there.
                        avcontent.AddHandler(Mouse.MouseDownEvent, hnd1, handledEventsToo: true);

                        return () => { avcontent.RemoveHandler(Mouse.MouseDownEvent, hnd1); };
                    }
                    return null;
                }
            ),
            new ViewToViewModelAdapter(
                "keyboard_focus_adapter",
                (DependencyObject x, object y) =>
                    {
                        // Uses the same matching rule as keyboard_focus_on_mouseclick but attaches
                        // nothing, yielding an empty action.
                        Control avcontent = (x as LayoutDocumentControl) ?? x as LayoutAnchorableControl as Control;
                        IFocusable focusable = (y as LayoutContent)?.Content as IFocusable;
                        if (avcontent != null && focusable != null)
                        {
                            return () => { };
                        }
                        return null;
                    }),
            new ViewToViewModelAdapter(
                "menu_adapter",
                (DependencyObject x, object y) =>
                    {
                        // Applies only to a Window. Its handlers set where keyboard-opened context
                        // menus appear and refresh the menu's appearance before it shows.
                        FrameworkElement element = x as FrameworkElement;
                        if (element is Window)
                        {
                            ContextMenuEventHandler opening = (sender, args) =>
                            {
                                Window window = sender as Window;
                                if (window == null)
                                {
                                    return;
                                }

                                // No open due to mouse left click => fix position of context menu
                                if (args.CursorLeft < 0 || args.CursorTop < 0)
                                {
                                    FrameworkElement source = args.OriginalSource as FrameworkElement;
                                    if (source != null && source.IsVisible)
                                    {
                                        Point a = source.PointToScreen(new Point(0, 0));
                                        ContextMenuService.SetHorizontalOffset(
                                            window,
                                            a.X + source.ActualWidth / 4);
                                        ContextMenuService.SetVerticalOffset(
                                            window,
                                            a.Y + source.ActualHeight / 2);
                                        ContextMenuService.SetPlacement(window, PlacementMode.AbsolutePoint);
                                    }
                                }

                                // Refreshes the window's own MenuManager when its context menu is
                                // bound to one; otherwise it refreshes the global context menu.
                                MenuManager menuManager = window.ContextMenu?.DataContext as MenuManager;
                                if (menuManager != null)
                                {
                                    menuManager.UpdateAppearance();
                                }
                                else
                                {
                                    GlobalContext.ContextMenu.UpdateAppearance();
                                }
                            };
                            // Resets the offsets and MousePoint placement after each menu closes,
                            // so the next mouse-opened menu appears at the cursor instead of at
                            // the last keyboard anchor.
                            ContextMenuEventHandler closing = (sender, args) =>
                            {
                                Window window = sender as Window;
                                if (window == null)
                                {
                                    return;
                                }
                                // Restore back default behaviour
                                ContextMenuService.SetHorizontalOffset(window, 0);
                                ContextMenuService.SetVerticalOffset(window, 0);
                                ContextMenuService.SetPlacement(window, PlacementMode.MousePoint);
                            };
                            element.ContextMenuOpening += opening;
                            // Global context menu issue with binding (workaround)
                            element.ContextMenuClosing += closing;

                            return () =>
                                   {
                                       element.ContextMenuOpening -= opening;
                                       element.ContextMenuClosing -= closing;
                                   };
                        }
                        return null;
                    }),
            new ViewToViewModelAdapter(
                "window_adapter",
                (x, y) =>
                    {
                        // Only yields an empty action for AvalonDock floating windows; nothing is
                        // attached.
                        if (x is LayoutFloatingWindowControl)
                        {
                            return () => { };
                        }
                        return null;
                    }),
        };

        /// <summary>
        /// Adapters for menus bound to a MenuManager. The first refreshes a main Menu whenever one
        /// of its submenus opens. The second keeps a ContextMenu refreshed while its manager's
        /// roots change.
        /// </summary>
        private static readonly ViewToViewModelAdapter[] m_MenuAdapters =
        {
            new ViewToViewModelAdapter(
                "menu_adapter",
                (x, y) =>
                    {
                        Menu menu = x as Menu;
                        MenuManager menuManager = y as MenuManager;
                        if (menu != null &&
                            menuManager != null)
                        {
                            RoutedEventHandler opening = (sender, args) =>
                            {
                                menuManager.UpdateAppearance();
                                // InvalidateRequerySuggested makes WPF query CanExecute again, so
                                // the items' enabled states match the appearance just updated.
                                CommandManager.InvalidateRequerySuggested();
                            };
                            // SubmenuOpened is a routed event that bubbles up from nested menu
                            // items, so this one handler on the Menu covers every level.
                            menu.AddHandler(MenuItem.SubmenuOpenedEvent, opening);
                            return () =>
                                   {
                                       menu.RemoveHandler(MenuItem.SubmenuOpenedEvent, opening);
                                   };
                        }
                        return null;
                    }),
            new ViewToViewModelAdapter(
            "menu_adapter",
            (x, y) =>
        {
            ContextMenu menu = x as ContextMenu;
            MenuManager menuManager = y as MenuManager;
            if (menu != null &&
                menuManager != null)
            {
                // Subscribes to Roots through ObservableBindings with the manager's UI context.
                // The returned action disposes the subscription, which ends the refreshes.
                IDisposable subscription = menuManager.Roots.ObservableBindings(menuManager.UIContext, (xx, args) =>
                {
                    menuManager.UpdateAppearance();
                    CommandManager.InvalidateRequerySuggested();
                });
                return () => { subscription.Dispose(); };
            }
            return null;
        })};

        /// <summary>
        /// Concat is deferred: the six adapters above come first, followed by
        /// SolutionAdapters.DefaultAdapters, which is enumerated again each time this sequence is.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters.Concat(SolutionAdapters.DefaultAdapters);

        public static readonly IEnumerable<ViewToViewModelAdapter> MenuAdapters = m_MenuAdapters;
    }
}
