/*
 * Builds two fixed sets of view-to-view-model adapters for an AvalonDock-based WPF shell. Each
 * adapter is made from a name and a function of (view, model) that returns null when it does not
 * apply, or an Action that removes any handlers it attached. The "install_commands" adapter sends
 * each LayoutContent to InstallBindings. That method keeps layout selection, activation,
 * visibility and keyboard focus in step with the content's IActivable, IHiddeable and IFocusable
 * view model, and it replaces the item's close command. A shared per-content property records
 * which bindings exist, so each is installed once. KeyedSingletonActivityContext guards stop a
 * change pushed one way from echoing back through the opposite handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf.EditorManagement;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using Xceed.Wpf.AvalonDock.Layout;
using AvalonDockControls = Xceed.Wpf.AvalonDock.Controls;
using AvalonDock = Xceed.Wpf.AvalonDock;
using LayoutContent = Xceed.Wpf.AvalonDock.Layout.LayoutContent;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure.Commanding.RoutedCommandModels;
using RALROVO.Core.Utility;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class Adapters
    {

        /// <summary>
        /// Both arrays must be built before the public fields at the end are assigned from them.
        /// </summary>
        static Adapters()
        {
            m_Adapters = new ViewToViewModelAdapter[] {
                new ViewToViewModelAdapter("install_commands",(x, y) => {
                    var control = x as Control;
                    var layoutContent = y as LayoutContent;
                    if(layoutContent != null)
                    {
                        // Returns null when InstallBindings installed nothing new, for example on
                        // a second call for the same content. The empty Action returned otherwise
                        // leaves the installed bindings in place.
                        if(!InstallBindings(layoutContent.Root.Manager,layoutContent)) return null;
                        Action ret = () => {                           
                        };
                        return ret;
                    }
                    return null;
                }),
                new ViewToViewModelAdapter("layout_activable_adapter",(x, y) => {                    
                    var layoutContent = y as LayoutContent;
                    // Applies only to layout content whose Content is IActivable. The returned
                    // Action is empty.
                    var activable = layoutContent != null ? layoutContent.Content as IActivable : null;
                    if(layoutContent != null && activable != null)
                    {
                        Action ret = () =>
                        {

                        };
                        return ret;
                    }
                    return null;
                }),
                new ViewToViewModelAdapter("keyboard_focus_on_mouseclick",(x, y) => {
                    // Applies only to document or anchorable dock controls whose LayoutContent's
                    // Content is IFocusable.
                    var avcontent = x is AvalonDockControls.LayoutDocumentControl || x is AvalonDockControls.LayoutAnchorableControl ? x as Control : null;
                    var focus = y is LayoutContent ? ((LayoutContent)y).Content as IFocusable : null;
                    if (avcontent != null && focus != null)
                    {                        
                        // A string-keyed activity context blocks re-entry: while one invocation
                        // holds the key, a nested mouse-down raised during Focus() returns at
                        // once.
                        var hnd1 = new MouseButtonEventHandler((sender,args) =>{
                            if(!KeyedSingletonActivityContext.CanBeCreated("handled_keyboard_focus_on_mouseclick")) return;
                            using(KeyedSingletonActivityContext.Create("handled_keyboard_focus_on_mouseclick"))
                            {
                                // Focus moves to the dock control only when it is not already
                                // within it, so a click inside a child that took focus does not
                                // pull focus back to the container.
                                if(!avcontent.IsKeyboardFocusWithin)
                                    avcontent.Focus();
                            }
                        });
                        // The last argument (handledEventsToo) makes the handler run even when an
                        // inner control has already marked the mouse-down as handled.
                        avcontent.AddHandler(Mouse.MouseDownEvent, hnd1,true);
                        Action ret = () => {
                            avcontent.RemoveHandler(Mouse.MouseDownEvent, hnd1);
                        };
                        return ret;
                    }
                    return null;
                }),
                new ViewToViewModelAdapter("keyboard_focus_adapter",(x, y) => {
                    var control = x is AvalonDockControls.LayoutDocumentControl || x is AvalonDockControls.LayoutAnchorableControl ? x as Control : null;
                    var focus = y is LayoutContent ? ((LayoutContent)y).Content as IFocusable : null;
                    if(control != null && focus != null)
                    {
                        Action ret = () =>
                        {

                        };
                        return ret;
                     }
                     return null;
                }),
                new ViewToViewModelAdapter("menu_adapter" , (x,y) => {
                    var frameworkElement = x as FrameworkElement;
                    // Only a Window gets the context-menu placement and refresh handlers.
                    if(frameworkElement is Window)
                    {
                        var hnd = new ContextMenuEventHandler((sender, args) => {
                            var win = sender as Window;
                            if(win == null) return;
                            // WPF reports -1 cursor coordinates when the menu is opened from the
                            // keyboard, so the menu is then placed next to the focused element
                            // instead of at the mouse.
                            if(args.CursorLeft < 0 || args.CursorTop < 0)
                            {
                                var element = args.OriginalSource as FrameworkElement;
                                if(element != null)
                                {
                                    if(element.IsVisible)
                                    {
                                        // Anchors the menu a quarter of the way across and halfway
                                        // down the element. For an element at screen (100,200)
                                        // that is 80x20, the menu opens at (120,210).
                                        var p = element.PointToScreen(new Point(0,0));
                                        ContextMenuService.SetHorizontalOffset(win,p.X + element.ActualWidth/4);
                                        ContextMenuService.SetVerticalOffset(win,p.Y + element.ActualHeight/2);
                                        ContextMenuService.SetPlacement(win,System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint);
                                    }
                                }
                            }
                            // Refreshes the window's own MenuManager when its context menu carries
                            // one as DataContext, and the global context menu otherwise.
                            var menuManager = (win.ContextMenu as FrameworkElement)?.DataContext as MenuManager;
                            if(menuManager != null)
                            {
                                menuManager.UpdateAppearance();
                            }
                            else
                            {
                                GlobalContext.ContextMenu.UpdateAppearance();
                                Debug.WriteLine("GlobalContext.ContextMenu.UpdateAppearance()");
                            }
                        });
                        // On closing, offsets and placement are reset to MousePoint, so the next
                        // mouse-opened menu follows the cursor instead of the last keyboard
                        // anchor.
                        var hnd2 = new ContextMenuEventHandler((sender, args) => {
                            var win = sender as Window;
                            if(win == null) return;
                            ContextMenuService.SetHorizontalOffset(win,0);
                            ContextMenuService.SetVerticalOffset(win,0);
                            ContextMenuService.SetPlacement(win,System.Windows.Controls.Primitives.PlacementMode.MousePoint);
                        });
                        frameworkElement.ContextMenuOpening += hnd;
                        frameworkElement.ContextMenuClosing += hnd2;
                        // Detaches both handlers that were added just above.
                        return () =>
                        {
                            frameworkElement.ContextMenuOpening -= hnd;
                            frameworkElement.ContextMenuClosing -= hnd2;
                        };
                    }
                    return null;
                }),
                new ViewToViewModelAdapter("window_adapter", (x,y) => {
                    // Applies only to AvalonDock floating windows. The returned Action is empty.
                    var floatingWindow = x as AvalonDock.Controls.LayoutFloatingWindowControl;
                    if(floatingWindow != null)
                    {
                        return () => {
                        };
                    }
                    return null;
                })
            };

            // These adapters expect a menu control paired with its MenuManager, one for Menu and
            // one for RibbonMenu. Both share the name "menu_adapter".
            m_MenuAdapters = new ViewToViewModelAdapter[]{
                new ViewToViewModelAdapter("menu_adapter",(x,y) => {
                    var menu = x as Menu;
                    var menuManager = y as MenuManager;
                    if(menu != null && menuManager != null)
                    {
                        // SubmenuOpened bubbles from any nested MenuItem. Appearance is refreshed
                        // and CanExecute is re-queried, so newly shown items reflect the current
                        // command state.
                        var hnd = new RoutedEventHandler((sender,args) => {
                            menuManager.UpdateAppearance();
                            CommandManager.InvalidateRequerySuggested();
                        });
                        menu.AddHandler(MenuItem.SubmenuOpenedEvent,hnd);
                        return () => {
                            menu.RemoveHandler(MenuItem.SubmenuOpenedEvent,hnd);
                        };
                    }
                    return null;
                }),
                new ViewToViewModelAdapter("menu_adapter",(x,y) => {
                    var menu = x as RibbonMenu;
                    var menuManager = y as MenuManager;
                    if (menu != null && menuManager != null)
                    {
                        // A RibbonMenu is refreshed whenever the global lookup's "IContext" entry
                        // changes, not when a submenu opens. Disposing the subscription ends this.
                        var subscription = GlobalContext.LookupManager.GlobalLookup.Subscribe("IContext",(xx,args) => {                            
                            menuManager.UpdateAppearance();
                            CommandManager.InvalidateRequerySuggested();
                        });
                        return () => {
                            subscription.Dispose();
                        };
                    }
                    return null;
                }),
            };

            // Concat is deferred, so each enumeration walks these adapters first and then
            // SolutionAdapters.DefaultAdapters.
            DefaultAdapters = m_Adapters.Concat(SolutionAdapters.DefaultAdapters);
            MenuAdapters = m_MenuAdapters;
        }

        #region layout application logic
        /// <summary>
        /// Per-LayoutContent slot. While it still holds its default value, no LayoutBindings has
        /// been stored for that content, which is how InstallLayoutContentBindings detects a first
        /// call.
        /// </summary>
        private static SimplePropertyDefinition<LayoutBindings> m_Layout2ModelBinding = new SimplePropertyDefinition<LayoutBindings>("RALROVO.Controls.Wpf.Adapters.Layout2ModelBinding", null, null, false, false, PropertyFlags.Shared);

        /// <summary>
        /// LayoutContentBinding keeps the weak PropertyChanged binding, or null when the content
        /// does not raise PropertyChanged. LayoutItemBinding becomes true once
        /// InstallLayoutItemBindings has run for the content.
        /// </summary>
        private class LayoutBindings
        {
            public IDisposable LayoutContentBinding;
            public Boolean LayoutItemBinding;
        }

        /// <summary>
        /// Returns false when bindings already exist. Otherwise it links layout selection to the
        /// model, links model IsActive and IsVisible back to the layout, posts an initial
        /// activation sync, and stores the record.
        /// </summary>
        private static Boolean InstallLayoutContentBindings(LayoutContent _layoutContent)
        {
            if (!m_Layout2ModelBinding.HasDefaultValue(_layoutContent)) return false;
            // Handlers capture only this weak key, so they never keep the layout content alive,
            // and each one returns early once Target is null.
            var weakLayoutContent = _layoutContent.AsWeakKey();

            
            if (_layoutContent.Content is IActivable)
            {
                EventHandler hnd1 = (sender, args) =>
                {
                    var _layoutContentTarget = weakLayoutContent.Target;
                    if (_layoutContentTarget == null) return;                    
                    var activable = _layoutContentTarget.Content as IActivable;
                    var hiddeable = _layoutContentTarget.Content as IHiddeable;
                    var viewmodel = _layoutContentTarget.Content as IViewModel;
                    // Each direction opens a context keyed by its own source: layout content here,
                    // the activable in the reverse handler. Each direction also checks both keys.
                    // Setting IsActive below raises PropertyChanged, and the reverse handler then
                    // finds the layout key open and skips, so no loop forms.
                    if (KeyedSingletonActivityContext.CanBeCreated(activable) && KeyedSingletonActivityContext.CanBeCreated(_layoutContentTarget))
                    {
                        KeyedSingletonActivityContext asingle = null;
                        if (KeyedSingletonActivityContext.TryCreate(_layoutContentTarget, out asingle))
                        {
                            using (asingle)
                            {
                                // Selection drives both flags. Selecting the tab makes the model
                                // active and visible; deselecting makes it inactive and hidden.
                                activable.IsActive = _layoutContentTarget.IsSelected;
                                if (hiddeable != null) hiddeable.IsVisible = _layoutContentTarget.IsSelected;
                            }
                        }
                    }
                };
                _layoutContent.IsSelectedChanged += hnd1;
            }
            IDisposable weakbinding = null;
            // Models that do not raise PropertyChanged get no model-to-layout sync, and the stored
            // binding stays null.
            if (_layoutContent.Content is INotifyPropertyChanged)
            {
                weakbinding = EventWeakBinding.Create(
                       (INotifyPropertyChanged)_layoutContent.Content,
                       (xx, args) =>
                       {
                           var _layoutContentTarget = weakLayoutContent.Target;
                           if (_layoutContentTarget == null) return;
                           var activable = _layoutContentTarget.Content as IActivable;
                           var hiddeable = _layoutContentTarget.Content as IHiddeable;
                           var viewmodel = _layoutContentTarget.Content as IViewModel;
                           if(KeyedSingletonActivityContext.CanBeCreated(_layoutContentTarget) && KeyedSingletonActivityContext.CanBeCreated(activable))
                            {
                                KeyedSingletonActivityContext asingle = null;
                                if (KeyedSingletonActivityContext.TryCreate(activable, out asingle))
                                {
                                    using (asingle)
                                    {
                                        // Reacts only when IsActive turns true, or when IsVisible
                                        // turns true on an IHiddeable model. A model that goes
                                        // inactive does not deactivate the layout content.
                                        if ((args.PropertyName == "IsActive" && activable.IsActive) || (args.PropertyName == "IsVisible" && hiddeable != null && hiddeable.IsVisible))
                                        {
                                            if (activable.IsActive)
                                            {
                                                if (!_layoutContentTarget.IsActive)
                                                {
                                                    _layoutContentTarget.IsActive = true;
                                                }
                                                if (hiddeable != null) hiddeable.IsVisible = true;
                                            }
                                            // A hidden anchorable is shown again when its model
                                            // becomes active or visible.
                                            if (_layoutContentTarget is LayoutAnchorable)
                                            {
                                                var anch = _layoutContentTarget as LayoutAnchorable;
                                                if (anch.IsHidden)
                                                {
                                                    anch.IsVisible = true;
                                                }
                                            }
                                        }
                                        else if (args.PropertyName == "IsVisible" && hiddeable != null)
                                        {
                                            // This branch runs only when the content is
                                            // IHiddeable and an "IsVisible" change is raised.
                                            if (_layoutContentTarget is LayoutAnchorable)
                                                ((LayoutAnchorable)_layoutContentTarget).IsVisible = hiddeable.IsVisible;
                                        }
                                    }
                                }
                            }
                        }
                    );
            }


            if (_layoutContent.Content is IActivable)
            {
                // The initial model-to-layout sync is posted through the UI context rather than
                // run here. The weak target is checked again because the content may have been
                // collected before the post runs.
                GlobalContext.UIContext.PostInContext(
                    _ =>
                    {
                        var _layoutContentTarget = weakLayoutContent.Target;
                        if (_layoutContentTarget == null) return;
                        var activable = _layoutContentTarget.Content as IActivable;
                        _layoutContentTarget.IsActive = activable.IsActive;
                    });
            }

            // Storing the record makes later calls for this content return false at the
            // HasDefaultValue check.
            m_Layout2ModelBinding.Set(_layoutContent, new LayoutBindings()
            {
                LayoutContentBinding = weakbinding
            });
            return true;
        }

        /// <summary>
        /// Returns false when there is no layout item or its bindings are already installed. It
        /// reads the record stored by InstallLayoutContentBindings, so that method must run first
        /// for the same content.
        /// </summary>
        private static Boolean InstallLayoutItemBindings(AvalonDockControls.LayoutItem layoutItem, LayoutContent _layoutContent)
        {
            if (layoutItem == null || m_Layout2ModelBinding.Get(_layoutContent).LayoutItemBinding) return false;

            var weakLayoutContent = _layoutContent.AsWeakKey();          
            // Close looks for the registered Editor whose ViewModel is this content's view model.
            // If one is found, the editor is disposed and the view is torn down. Otherwise an
            // anchorable is only hidden. CanExecute is always true.
            layoutItem.CloseCommand = new RoutedCommandModel<Object>(BaseCommands.Close, (param) => {

                var _layoutContentTarget = weakLayoutContent.Target;
                if (_layoutContentTarget == null) return;
                var viewmodel = _layoutContentTarget.Content as IViewModel;
                var editor = GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>().Where(editor => ReferenceEquals(editor.ViewModel, viewmodel)).FirstOrDefault();

                if (editor != null)
                {
                    // The visual tree is copied before Content is cleared, while it still contains
                    // the editor's visuals. After that point those visuals are no longer reachable
                    // for ClearAllBindings.
                    var visuals = layoutItem.View.EnumerateVisualTree<DependencyObject>(obj => true).ToList();
                    editor.Dispose();
                    layoutItem.View.Content = null;
                    layoutItem.View.DataContext = null;

                    foreach (var visual in visuals)
                    {
                        BindingOperations.ClearAllBindings(visual);
                    }
                }
                else if (_layoutContentTarget is LayoutAnchorable)
                {
                    ((LayoutAnchorable)_layoutContentTarget).IsVisible = false;
                }
            },(_) => true);

            

            // Keyboard focus on the item view is mirrored into the IFocusable model's IsFocused.
            // Both handlers are guarded by contexts keyed on the view and on the model, so a focus
            // change caused while setting IsFocused is ignored.
            if (_layoutContent.Content is IFocusable)
            {
                var view = layoutItem.View;
                var hndGet = new KeyboardFocusChangedEventHandler((sender, args) => {

                    var _layoutContentTarget = weakLayoutContent.Target;
                    if (_layoutContentTarget == null) return;
                    var focus = _layoutContentTarget.Content as IFocusable;
                    if (KeyedSingletonActivityContext.CanBeCreated(view) && KeyedSingletonActivityContext.CanBeCreated(focus))
                    {
                        using (KeyedSingletonActivityContext.Create(view))
                        {                            
                            // GotKeyboardFocus also bubbles from child elements, so focus anywhere
                            // inside the view counts as focused.
                            if (view.IsKeyboardFocusWithin)
                            {
                                focus.IsFocused = true;
                            }
                        }
                    }
                });
                var hndLost = new KeyboardFocusChangedEventHandler((sender, args) => {

                    var _layoutContentTarget = weakLayoutContent.Target;
                    if (_layoutContentTarget == null) return;
                    var focus = _layoutContentTarget.Content as IFocusable;
                    if (KeyedSingletonActivityContext.CanBeCreated(view) && KeyedSingletonActivityContext.CanBeCreated(focus))
                    {
                        using (KeyedSingletonActivityContext.Create(view))
                        {                             
                            // The model is unfocused only when focus has left the whole view, not
                            // when it moves between children of the view.
                            if (!view.IsKeyboardFocusWithin) focus.IsFocused = false;
                        }
                    }
                });
                view.GotKeyboardFocus += hndGet;
                view.LostKeyboardFocus += hndLost;
            }

            // Marks item bindings as done, so this method returns false the next time it is called
            // for the same content.
            var bindings = m_Layout2ModelBinding.Get(_layoutContent);
            bindings.LayoutItemBinding = true;
            return true;
        }
        #endregion

        internal static Boolean InstallBindings(AvalonDock.DockingManager manager,LayoutContent layoutcontent)
        {
            // The non-short-circuit | runs both installers every time, left to right. Item
            // bindings can therefore still be added after content bindings exist, and the content
            // record is always stored before InstallLayoutItemBindings reads it. The result is
            // true when either installer did something.
            return InstallLayoutContentBindings(layoutcontent) | InstallLayoutItemBindings(manager.GetLayoutItemFromModel(layoutcontent), layoutcontent);
        }

        /// <summary>
        /// General adapters, exposed through DefaultAdapters together with the solution adapters.
        /// </summary>
        static readonly ViewToViewModelAdapter[] m_Adapters;
        static readonly ViewToViewModelAdapter[] m_MenuAdapters;

        /// <summary>
        /// Default collection of view to view model adapters.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters;

        /// <summary>
        /// The Menu and RibbonMenu adapters, exposed without additions.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> MenuAdapters;


    }
}
