/*
 * Wires docking-layout views to their models in both directions, and supplies named view-to-model
 * adapters for docking controls, windows and menus. InstallBindings is the entry point for layout
 * content. It first attaches selection, property-change and activation sync between a
 * LayoutContent and its model, then adds a close command and keyboard-focus sync on the matching
 * LayoutItem. A LayoutBindings record stored as an attached property on each LayoutContent marks
 * what has been installed, so repeated calls do nothing. Each adapter function receives a view and
 * a model and returns an Action (often a no-op, sometimes one that detaches handlers) when it
 * applies, or null when it does not.
 */
using Bindable.Linq.ObjectModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf.Converters;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using System.Collections;

// ReSharper disable once CheckNamespace
namespace RALROVO.Controls.Wpf.Adapters
{
    public static partial class Adapters
    {
        /// <summary>
        /// Per-LayoutContent record of installed bindings, stored through m_Layout2ModelBinding.
        /// Its presence means the content-level bindings exist; LayoutItemBinding becomes true once
        /// the LayoutItem-level bindings are added as well.
        /// </summary>
        private class LayoutBindings
        {
            /// <summary>
            /// Model property-change subscription returned by EventWeakBinding.Create; stays null
            /// when the content does not implement INotifyPropertyChanged.
            /// </summary>
            public IDisposable LayoutContentBinding;
            public bool LayoutItemBinding;
        }

        /// <summary>
        /// Attaches content-level sync once per LayoutContent: selection pushes IsActive and
        /// IsVisible into the model, and model property changes push activation and visibility back
        /// into the layout. Returns false, changing nothing, when a LayoutBindings record is
        /// already stored. Otherwise it stores one and returns true, which also makes the
        /// LayoutItemBindings step able to read the record.
        /// </summary>
        private static bool InstallLayoutContentBindings(LayoutContent _layoutContent)
        {
            // The record is stored at the end of this method, so a non-default value means this
            // content was already handled.
            if (!m_Layout2ModelBinding.HasDefaultValue(_layoutContent)) return false;
            // The handlers below capture only this weak key and re-read Target on each call,
            // returning when the layout content is gone.
            var weakLayoutContent = _layoutContent.AsWeakKey();

            if (_layoutContent.Content is IActivable)
            {
                EventHandler handler = (sender, args) =>
                {
                    var layoutcontent = weakLayoutContent.Target;
                    if (layoutcontent == null) return;

                    var content = layoutcontent.Content;
                    var activable = layoutcontent.Content as IActivable;
                    var hiddable = layoutcontent.Content as IHiddeable;
                    var model = layoutcontent.Content;
                    // Returns unless KeyedSingletonActivityContext allows a context for both the
                    // model and the layout content. The property-change handler checks the same
                    // pair of keys but opens its context on the model, while this one opens it on
                    // the layout content.
                    if (!KeyedSingletonActivityContext.CanBeCreated(activable) || !KeyedSingletonActivityContext.CanBeCreated(layoutcontent))
                        return;

                    KeyedSingletonActivityContext context;
                    if (!KeyedSingletonActivityContext.TryCreate(layoutcontent, out context)) return;
                    using (context)
                    {
                        // Selection drives the model. Selecting a tab sets IsActive (and IsVisible
                        // for IHiddeable models) to true, and deselecting it sets both to false.
                        activable.IsActive = layoutcontent.IsSelected;
                        if (hiddable != null)
                            hiddable.IsVisible = layoutcontent.IsSelected;
                    }
                };

                // Attached directly to the layout content's event, with no subscription kept for
                // removal.
                _layoutContent.IsSelectedChanged += handler;
            }

            IDisposable subscription = null;
            if (_layoutContent.Content is INotifyPropertyChanged)
            {
                // Weak subscription to the model's PropertyChanged. It is kept in
                // LayoutBindings.LayoutContentBinding.
                subscription =
                    EventWeakBinding.Create(
                        (INotifyPropertyChanged)_layoutContent.Content,
                        (xx, args) =>
                        {
                            var layoutcontent = weakLayoutContent.Target;
                            if (layoutcontent == null) return;

                            var content = layoutcontent.Content;
                            var activable = layoutcontent.Content as IActivable;
                            var hiddable = layoutcontent.Content as IHiddeable;
                            var model = layoutcontent.Content;
                            if (!KeyedSingletonActivityContext.CanBeCreated(layoutcontent) || !KeyedSingletonActivityContext.CanBeCreated(activable))
                                return;

                            KeyedSingletonActivityContext context;
                            if (!KeyedSingletonActivityContext.TryCreate(activable, out context)) return;
                            using (context)
                            {
                                // Only positive changes (becoming active or visible) are handled
                                // here. An "IsVisible" notification counts only for content that
                                // is IHiddeable.
                                if ((args.PropertyName == "IsActive" && activable.IsActive) || (args.PropertyName == "IsVisible" && hiddable != null && hiddable.IsVisible))
                                {
                                    // Example: the model raises IsActive with IsActive true. The
                                    // layout content is activated if it is not already, and an
                                    // IHiddeable model is also marked visible.
                                    if (activable.IsActive)
                                    {
                                        if (!layoutcontent.IsActive)
                                            layoutcontent.IsActive = true;

                                        if (hiddable != null)
                                            hiddable.IsVisible = true;
                                    }

                                    // A hidden anchorable is shown again when its model becomes
                                    // active or visible. Documents have no such step.
                                    if (layoutcontent is LayoutAnchorable)
                                    {
                                        var anchorable = layoutcontent as LayoutAnchorable;
                                        if (anchorable.IsHidden == true)
                                        {
                                            anchorable.IsVisible = true;
                                        }
                                    }
                                }
                                else if (args.PropertyName == "IsVisible" && hiddable != null)
                                {
                                    if (layoutcontent is LayoutAnchorable)
                                    {
                                        ((LayoutAnchorable)layoutcontent).IsVisible = hiddable.IsVisible;
                                    }
                                }
                            }
                        });
            }

            if (_layoutContent.Content is IActivable)
            {
                // Posted to the UI context instead of run inline, so the initial copy of the
                // model's IsActive onto the layout content happens after installation has
                // finished. The weak key is checked again in case the content is gone by then.
                GlobalContext.UIContext.PostInContext((_) =>
                {
                    var layoutcontent = weakLayoutContent.Target;
                    if (layoutcontent == null) return;

                    var activable = layoutcontent.Content as IActivable;
                    layoutcontent.IsActive = activable.IsActive;
                });
            }

            // Storing the record marks this content as installed for the check at the top. It
            // starts with LayoutItemBinding false, so InstallLayoutItemBindings can still run
            // once.
            m_Layout2ModelBinding.Set(_layoutContent, new LayoutBindings
            {
                LayoutContentBinding = subscription
            });
            return true;
        }

        /// <summary>
        /// Attached property holding each LayoutContent's LayoutBindings record. Its default is
        /// null, which is what HasDefaultValue tests, and it is flagged not to be serialized.
        /// </summary>
        private static SimplePropertyDefinition<LayoutBindings> m_Layout2ModelBinding = new SimplePropertyDefinition<LayoutBindings>("RALROVO.Controls.Wpf.Adapters.Layout2ModelBinding", null, null, false, false, PropertyFlags.ShouldNotSerialize);

        /// <summary>
        /// Named adapters applied to docking views. In each function, x is the view element and y
        /// is its model or layout object. Where an adapter attaches handlers, its returned action
        /// removes them. The others return a no-op action when the pair fits and null when it does
        /// not.
        /// </summary>
        private static readonly ViewToViewModelAdapter[] m_Adapters = new[]
                                                                      {
                                                                          new ViewToViewModelAdapter("install_commands",
                                                                                                     (x, y) =>
                                                                                                     {
                                                                                                         // Only LayoutContent objects are handled here; any
                                                                                                         // other y gives a null result.
                                                                                                         var layoutcontent
                                                                                                             = y as LayoutContent;

                                                                                                         Action result = null;
                                                                                                         if (layoutcontent != null)
                                                                                                         {
                                                                                                             // Installs both levels of bindings through the
                                                                                                             // content's DockingManager. When nothing new was
                                                                                                             // installed (both levels already present), the
                                                                                                             // adapter reports that it does not apply by
                                                                                                             // returning null.
                                                                                                             if (!InstallBindings(layoutcontent.Root.Manager, layoutcontent))
                                                                                                                 return null;

                                                                                                             result = () =>
                                                                                                                          {
                                                                                                                          };
                                                                                                         }

                                                                                                         return result;
                                                                                                     })
                                                                          ,
                                                                          new ViewToViewModelAdapter("activable_adapter",
                                                                                                     (x, y) =>
                                                                                                     {
                                                                                                         // Applies only to layout content whose model is
                                                                                                         // IActivable. It attaches nothing itself and returns
                                                                                                         // a no-op action.
                                                                                                         var layoutcontent = y as LayoutContent;
                                                                                                         var activable = layoutcontent?.Content as IActivable;

                                                                                                         Action result = null;
                                                                                                         if (layoutcontent != null && activable != null)
                                                                                                         {
                                                                                                             result = () => { };
                                                                                                         }

                                                                                                         return result;
                                                                                                     })
                                                                          ,
                                                                          new ViewToViewModelAdapter("keyboard_focus_on_mouseclick",
                                                                                                     (x, y) =>
                                                                                                     {
                                                                                                         // Only document and anchorable docking controls
                                                                                                         // qualify, and only when the content's model is
                                                                                                         // IFocusable.
                                                                                                         var avcontent = (x is LayoutDocumentControl || x is LayoutAnchorableControl) ? x as Control : null;
                                                                                                         var focusable = y is LayoutContent ? ((LayoutContent)y).Content as IFocusable : null;

                                                                                                         Action result = null;
                                                                                                         if (avcontent != null && focusable != null)
                                                                                                         {
                                                                                                             // When a click lands anywhere inside the docking
                                                                                                             // control, keyboard focus is moved to the control
                                                                                                             // itself, unless focus is already somewhere inside
                                                                                                             // it. This keeps a click on a focused child from
                                                                                                             // pulling focus back to the container.
                                                                                                             var hnd1 = new MouseButtonEventHandler((sender, args) =>
                                                                                                             {
                                                                                                                 // A fixed string key is used, so at most one of
                                                                                                                 // these handlers does its work at a time across all
                                                                                                                 // controls.
                                                                                                                 if (!KeyedSingletonActivityContext.CanBeCreated("handled_keyboard_focus_on_mouseclick"))
                                                                                                                     return;
                                                                                                                 using (KeyedSingletonActivityContext.Create("handled_keyboard_focus_on_mouseclick"))
                                                                                                                 {
                                                                                                                     if (!avcontent.IsKeyboardFocusWithin)
                                                                                                                         avcontent.Focus();
                                                                                                                 }
                                                                                                             });
                                                                                                             // Passing true for handledEventsToo lets the handler
                                                                                                             // run even when a child such as a button or text box
                                                                                                             // has already marked the mouse-down as handled.
                                                                                                             avcontent.AddHandler(Mouse.MouseDownEvent, hnd1, true);
                                                                                                             result = () =>
                                                                                                                          {
                                                                                                                              avcontent.RemoveHandler(Mouse.MouseDownEvent, hnd1);
                                                                                                                          };
                                                                                                         }

                                                                                                         return result;
                                                                                                     })
                                                                          ,
                                                                          new ViewToViewModelAdapter("keyboard_focus_adapter",
                                                                                                     (x, y) =>
                                                                                                     {
                                                                                                         // Same view and model conditions as the click
                                                                                                         // adapter above. Nothing is attached, and a no-op
                                                                                                         // action is returned when they match.
                                                                                                         var uiel = (x is LayoutDocumentControl || x is LayoutAnchorableControl) ? x as Control : null;
                                                                                                         var hiddeable = y is LayoutContent ? ((LayoutContent)y).Content as IFocusable : null;

                                                                                                         Action result = null;
                                                                                                         if (uiel != null && hiddeable != null)
                                                                                                         {
                                                                                                             result = () =>
                                                                                                             {
                                                                                                             };
                                                                                                         }
                                                                                                         return result;
                                                                                                     })

                                                                          ,
                                                                          new ViewToViewModelAdapter("menu_adapter",
                                                                               (x, y) =>
                                                                               {
                                                                                   // Applies only to windows. It adjusts where the
                                                                                   // window's context menu appears and refreshes the
                                                                                   // menu model before the menu shows.
                                                                                   var meno = x as FrameworkElement;

                                                                                   Action result = null;
                                                                                   if (meno is Window)
                                                                                   {                                                                            
                                                                                       ContextMenuEventHandler opening = (sender, args) =>
                                                                                                                         {
                                                                                                                             var fe = (FrameworkElement)sender;
                                                                                                                             // Acts only when the context menu's DataContext is a
                                                                                                                             // MenuManager.
                                                                                                                             var context = fe.ContextMenu?.DataContext as MenuManager;
                                                                                                                             if (context != null)
                                                                                                                             {                                                                                                                                 
                                                                                                                                 // WPF reports negative cursor coordinates when the
                                                                                                                                 // menu is opened from the keyboard rather than with
                                                                                                                                 // the mouse. In that case the menu is anchored to
                                                                                                                                 // the element that raised the event instead of to
                                                                                                                                 // the mouse.
                                                                                                                                 if (args.CursorLeft < 0 || args.CursorTop < 0)
                                                                                                                                 {
                                                                                                                                     var casted = args.OriginalSource as FrameworkElement;
                                                                                                                                     if (casted != null && casted.IsVisible)
                                                                                                                                     {
                                                                                                                                         // Example: an element at screen point (100, 200)
                                                                                                                                         // that is 80 wide and 40 high places the menu at
                                                                                                                                         // (120, 220), a quarter of the way across and
                                                                                                                                         // halfway down.
                                                                                                                                         var point = casted.PointToScreen(new Point(0, 0));

                                                                                                                                         ContextMenuService.SetHorizontalOffset(fe, point.X + casted.ActualWidth /4);
                                                                                                                                         ContextMenuService.SetVerticalOffset(fe, point.Y + casted.ActualHeight /2);
                                                                                                                                         ContextMenuService.SetPlacement(fe, System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint);
                                                                                                                                     }
                                                                                                                                 }

                                                                                                                                 // Refreshes the menu model's appearance before the
                                                                                                                                 // menu is shown, for both mouse and keyboard
                                                                                                                                 // opening.
                                                                                                                                 context.UpdateAppearance();
                                                                                                                             }
                                                                                                                         };
                                                                                       // Restores the default offsets and MousePoint
                                                                                       // placement when the menu closes, so a later
                                                                                       // mouse-opened menu appears at the cursor again and
                                                                                       // does not reuse the keyboard anchor.
                                                                                       ContextMenuEventHandler closing = (sender, args) =>
                                                                                                                         {
                                                                                                                             var fe = (FrameworkElement)sender;

                                                                                                                             ContextMenuService.SetHorizontalOffset(fe, 0);
                                                                                                                             ContextMenuService.SetVerticalOffset(fe, 0);
                                                                                                                             ContextMenuService.SetPlacement(fe, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
                                                                                                                         };

                                                                                       // Both handlers go on the window itself. The
                                                                                       // returned action removes the same delegate
                                                                                       // instances.
                                                                                       meno.ContextMenuOpening += opening;
                                                                                       meno.ContextMenuClosing += closing;
                                                                                       result = () =>
                                                                                                    {
                                                                                                        meno.ContextMenuOpening -= opening;
                                                                                                        meno.ContextMenuClosing -= closing;
                                                                                                    };

                                                                                   }

                                                                                   return result;
                                                                               })
                                                                          ,
                                                                          new ViewToViewModelAdapter("window_adapter",
                                                                                                    (x, y) =>
                                                                                                    {
                                                                                                        // Floating docking windows get a no-op action; every
                                                                                                        // other view gets null.
                                                                                                        var window = x as LayoutFloatingWindowControl;

                                                                                                        if (window != null)
                                                                                                        {
                                                                                                            return () =>
                                                                                                            {
                                                                                                            };
                                                                                                        }

                                                                                                        return null;
                                                                                                    })
                                                                      };

        /// <summary>
        /// Adapters for menu controls whose model is a MenuManager. Both entries share the name
        /// "menu_adapter".
        /// </summary>
        private static readonly ViewToViewModelAdapter[] m_MenuAdapters = new[]
                                                                {
                                                                    new ViewToViewModelAdapter("menu_adapter",
                                                                                               (x, y) =>
                                                                                               {
                                                                                                   var casted = x as MenuBase;
                                                                                                   var menumodel
                                                                                                       = y as MenuManager;
                                                                                                   // Only a Menu gets the handler; other MenuBase
                                                                                                   // controls, such as context menus, are left alone.
                                                                                                   // This adapter always returns null, so no removal
                                                                                                   // action is handed back.
                                                                                                   if (casted != null && menumodel != null)
                                                                                                   {
                                                                                                       if (casted is Menu)
                                                                                                       {
                                                                                                           // Each time a submenu opens, the menu model
                                                                                                           // refreshes its appearance. WPF is then asked to
                                                                                                           // re-query CanExecute, so command-bound items show
                                                                                                           // up-to-date enabled states.
                                                                                                           RoutedEventHandler handler = (sender, args) =>
                                                                                                           {
                                                                                                               menumodel.UpdateAppearance();
                                                                                                               CommandManager.InvalidateRequerySuggested();
                                                                                                           };
                                                                                                           casted.AddHandler(MenuItem.SubmenuOpenedEvent, handler);
                                                                                                       }
                                                                                                   }

                                                                                                   return null;
                                                                                               })
                                                                    ,
                                                                    new ViewToViewModelAdapter("menu_adapter", AdaptMenuCollection)
                                                                };

        /// <summary>
        /// The docking adapters come first, followed by those from SolutionAdapters. Concat is
        /// lazy, so the combined sequence is re-enumerated each time it is read.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters.Concat(SolutionAdapters.DefaultAdapters);
        public static readonly IEnumerable<ViewToViewModelAdapter> MenuAdapters = m_MenuAdapters;

        /// <summary>
        /// The non-short-circuit | makes both steps run even when the first returns false, and the
        /// result is true if either installed anything. Left-to-right evaluation matters: the
        /// content step stores the LayoutBindings record that the item step reads.
        /// </summary>
        internal static bool InstallBindings(DockingManager manager, LayoutContent layoutcontent)
        {
            return
                InstallLayoutContentBindings(layoutcontent) |
                InstallLayoutItemBindings(manager.GetLayoutItemFromModel(layoutcontent), layoutcontent);
        }

        private static bool InstallLayoutItemBindings(LayoutItem layoutItem, LayoutContent _layoutContent)
        {
            // Returns false when the manager has no LayoutItem for this content, or when the
            // item-level bindings are already marked as installed. The record is expected to exist
            // already, created by InstallLayoutContentBindings.
            if (layoutItem == null || m_Layout2ModelBinding.Get(_layoutContent).LayoutItemBinding) return false;
            var weakLayoutContent = _layoutContent.AsWeakKey();

            // Replaces the item's close command, which can always execute. If an "editor" in the
            // global lookup owns this content's view model, that editor is disposed and the view
            // is torn down. Otherwise an anchorable is only hidden and a document is left as it
            // is.
            layoutItem.CloseCommand = new RoutedCommandModel<object>(BaseCommands.Close, (object param) =>
                                         {
                                             var layoutcontent = weakLayoutContent.Target;
                                             if (layoutcontent == null) return;

                                             var viewmodel = layoutcontent.Content as IViewModel;
                                             var editor =
                                                 GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>().Where(
                                                     editor0 => editor0.ViewModel == viewmodel).FirstOrDefault();

                                             if (editor != null)
                                             {
                                                 // The visual tree is captured before the editor is
                                                 // disposed and the view's content is cleared. Once
                                                 // cleared, those descendants can no longer be
                                                 // reached to have their bindings removed.
                                                 var descends = layoutItem.View.EnumerateVisualTree<DependencyObject>(obj => true).ToList();
                                                 editor.Dispose();
                                                 layoutItem.View.Content = null;
                                                 layoutItem.View.DataContext = null;
                                                 
                                                 foreach (var descend in descends)
                                                 {
                                                     // Clearing bindings on every captured element
                                                     // detaches them from the disposed editor's data.
                                                     BindingOperations.ClearAllBindings(descend);
                                                 }
                                             }
                                             else
                                             {
                                                 // Without an owning editor, closing hides an
                                                 // anchorable so that it can be shown again later.
                                                 var avcontent = layoutcontent as LayoutAnchorable;
                                                 if (avcontent != null)
                                                 {
                                                     avcontent.IsVisible = false;
                                                 }
                                             }
                                         }, (object param) => { return true; });
            // For IFocusable models, the model's IsFocused follows whether keyboard focus is
            // inside the item's view.
            if (_layoutContent.Content is IFocusable)
            {
                var content = layoutItem.View;
                // GotKeyboardFocus bubbles, so this runs when any descendant of the view gains
                // focus. The model is then marked focused while focus is within the view.
                KeyboardFocusChangedEventHandler gotkeyboardfocus = (sender, args) =>
                                                                    {
                                                                        var layoutcontent = weakLayoutContent.Target;
                                                                        if (layoutcontent == null) return;

                                                                        var focusable = layoutcontent.Content as IFocusable;
                                                                        if (!KeyedSingletonActivityContext.CanBeCreated(content) || !KeyedSingletonActivityContext.CanBeCreated(focusable))
                                                                            return;

                                                                        // Both the view and the model must allow a context,
                                                                        // and the context is opened on the view while
                                                                        // IsFocused is written.
                                                                        using (KeyedSingletonActivityContext.Create(content))
                                                                        {
                                                                            if (content.IsKeyboardFocusWithin)
                                                                            {
                                                                                focusable.IsFocused = true;
                                                                            }
                                                                        }
                                                                    };
                // Focus moving between two children of the same view also raises
                // LostKeyboardFocus. Checking IsKeyboardFocusWithin keeps IsFocused true unless
                // focus has left the whole view.
                KeyboardFocusChangedEventHandler lostkeyboardfocus = (sender, args) =>
                                                                     {
                                                                         var layoutcontent = weakLayoutContent.Target;
                                                                         if (layoutcontent == null) return;

                                                                         var focusable = layoutcontent.Content as IFocusable;
                                                                         if (!KeyedSingletonActivityContext.CanBeCreated(content) || !KeyedSingletonActivityContext.CanBeCreated(focusable))
                                                                             return;

                                                                         using (KeyedSingletonActivityContext.Create(content))
                                                                         {
                                                                             if (!content.IsKeyboardFocusWithin)
                                                                             {
                                                                                 focusable.IsFocused = false;
                                                                             }
                                                                         }
                                                                     };
                content.GotKeyboardFocus += gotkeyboardfocus;
                content.LostKeyboardFocus += lostkeyboardfocus;
            }
            // Marks the item-level bindings as installed on the shared record, so the check at the
            // top returns false on later calls.
            m_Layout2ModelBinding.Get(_layoutContent).LayoutItemBinding = true;
            return true;
        }
    }
}
