/*
 * Shows Content in a separate top-level window that follows a placement target. The window is open
 * while IsOpen is true and the element is loaded, and it closes when either stops holding. Each
 * opening builds a new WindowTrackingUIElement and gives it a name scope for the content. It also
 * binds placement, target, DataContext and focus settings from this element onto the window and
 * routes the window's command events back through this element. A global mouse hook and the
 * window's Closing event can both run CancelCommand. Content must be set before initialization
 * because it is handed from window to window.
 */
#pragma warning disable 0168, 0219

namespace RALROVO.Controls.Wpf
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Markup;

    /// <summary>
    /// XAML child content of this element is assigned to the Content property.
    /// </summary>
    [ContentProperty("Content")]
    public class Popup : FrameworkElement
    {
        #region Public Properties

        /// <summary>
        /// Read when the window is created and when a mouse press arrives. Modal popups use
        /// ShowDialog and ignore presses outside the window.
        /// </summary>
        public bool IsModal
        {
            get { return (bool)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set
            {
                // Content is this element's logical child only until initialization completes.
                // OnInitialized removes it so each popup window can take it as its own content,
                // and later assignments are refused.
                if (IsInitialized)
                {
                    throw new NotSupportedException("Popup Content has to be assigned before Popup is initialized.");
                }

                SetValue(ContentProperty, value);

                if (Content != null)
                {
                    AddLogicalChild(Content);
                }
            }
        }

        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        public bool FocusFirstFocusableChildOnLoaded
        {
            get { return (bool)GetValue(FocusFirstFocusableChildOnLoadedProperty); }
            set { SetValue(FocusFirstFocusableChildOnLoadedProperty, value); }
        }

        public RoutedCommand CancelCommand
        {
            get { return (RoutedCommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register("IsModal", typeof(bool), typeof(Popup),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup),
            new UIPropertyMetadata(false, (s, e) =>
            {
                Popup popup = s as Popup;
                if (popup == null)
                {
                    return;
                }

                // Opening still waits for IsLoaded, so setting IsOpen before load shows the window
                // from the Loaded handler instead.
                if ((bool)e.NewValue)
                {
                    popup.ShowPopupWindow();
                }
                else
                {
                    popup.ClosePopupWindow();
                }
            }));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(Popup),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(Popup),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(Popup),
            new UIPropertyMetadata(PlacementMode.Bottom));

        public static readonly DependencyProperty FocusFirstFocusableChildOnLoadedProperty =
            DependencyProperty.Register("FocusFirstFocusableChildOnLoaded", typeof(bool), typeof(Popup),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(RoutedCommand), typeof(Popup),
            new UIPropertyMetadata(null));

        #endregion

        #region Construction

        public Popup()
        {
            // Loaded reopens the window for a popup whose IsOpen is true, and Unloaded closes it,
            // so removing the element from the tree hides the popup without changing IsOpen.
            this.Loaded += (s, e) => ShowPopupWindow();
            this.Unloaded += (s, e) => ClosePopupWindow();
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Non-null only while a window is open; DeinitializePopupWindow resets it.
        /// </summary>
        private WindowTrackingUIElement m_PopupWindow;
        /// <summary>
        /// Kept so the same delegate instance can be removed from the hook again.
        /// </summary>
        private System.Windows.Forms.MouseEventHandler m_MouseDownHandler;

        #endregion

        #region Private Implementation

        private void ShowPopupWindow()
        {
            if (IsOpen && IsLoaded)
            {
                InitializePopupWindow();

                if (IsModal)
                {
                    // ShowDialog blocks here until the window closes.
                    m_PopupWindow.ShowDialog();
                }
                else
                {
                    // A non-modal window appears without taking activation from the window the
                    // user is working in.
                    m_PopupWindow.ShowActivated = false;
                    m_PopupWindow.Show();
                }
            }
        }

        private void ClosePopupWindow()
        {
            if (m_PopupWindow == null)
            {
                return;
            }

            // The field is cleared before Close. The Closing handler then sees a window other than
            // m_PopupWindow and skips a second deinitialization, but still runs CancelCommand.
            var popupWindow = m_PopupWindow;

            DeinitializePopupWindow();

            popupWindow.Close();
        }

        private void InitializePopupWindow()
        {
            // A fresh window is built for every opening; only Content carries over from a previous
            // one.
            m_PopupWindow = new WindowTrackingUIElement();

            m_PopupWindow.ShowInTaskbar = false;
            m_PopupWindow.SizeToContent = SizeToContent.WidthAndHeight;
            m_PopupWindow.ResizeMode = ResizeMode.NoResize;
            if (IsModal)
            {
                m_PopupWindow.WindowStyle = WindowStyle.ToolWindow;
            }
            else
            {
                m_PopupWindow.WindowStyle = WindowStyle.None;
                m_PopupWindow.ResizeMode = ResizeMode.NoResize;
                m_PopupWindow.AllowsTransparency = false;
                m_PopupWindow.Background = Brushes.Transparent;
            }

            // The window gets its own name scope holding every named element in Content, so names
            // inside the content resolve from the window once it hosts them.
            INameScope namescope = new NameScope();
            NameScope.SetNameScope(m_PopupWindow, namescope);

            if (Content is DependencyObject)
            {
                RegisterNames(namescope, Content as DependencyObject);
            }

            m_PopupWindow.Content = Content;

            // Bindings from this element, so later changes to Placement, PlacementTarget,
            // DataContext or the focus option reach the open window.
            BindToPopupWindowProperty(PlacementProperty, WindowTrackingUIElement.PlacementProperty);
            BindToPopupWindowProperty(PlacementTargetProperty, WindowTrackingUIElement.PlacementTargetProperty);
            BindToPopupWindowProperty(FrameworkElement.DataContextProperty, FrameworkElement.DataContextProperty);
            BindToPopupWindowProperty(FocusFirstFocusableChildOnLoadedProperty,
                WindowTrackingUIElement.FocusFirstFocusableChildOnLoadedProperty);

            // The window is a separate element tree, so command queries and executions from its
            // content are raised again on this element. This lets command bindings on this element
            // or its ancestors handle them.
            m_PopupWindow.AddHandler(CommandManager.CanExecuteEvent,
                new CanExecuteRoutedEventHandler((s, e) => this.RaiseEvent(e)));

            m_PopupWindow.AddHandler(CommandManager.ExecutedEvent,
                new ExecutedRoutedEventHandler((s, e) => this.RaiseEvent(e)));

            // Runs on any close, including the user closing the tool window. It deinitializes only
            // when this window is still the current one, then runs CancelCommand with the closing
            // window as the target.
            m_PopupWindow.Closing += new CancelEventHandler((s, e) =>
            {
                if (m_PopupWindow == s)
                {
                    DeinitializePopupWindow();
                }

                if (CancelCommand != null && CancelCommand.CanExecute(null, s as IInputElement))
                {
                    CancelCommand.Execute(null, s as IInputElement);
                }
            });

            // Subscribed while the window exists and removed in DeinitializePopupWindow.
            m_MouseDownHandler = new System.Windows.Forms.MouseEventHandler(HookManager_MouseDown);
            HookManager.MouseDown += m_MouseDownHandler;
        }

        /// <summary>
        /// The event's X and Y are converted through the popup window's composition target into
        /// device-independent units. CancelCommand runs only for a press inside the main window's
        /// client area that misses both the popup window and the placement target.
        /// </summary>
        private void HookManager_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (IsModal)
                return;

            var popupWindow = m_PopupWindow;
            var placementTarget = PlacementTarget;

            if (popupWindow != null)
            {
                var presentationSource = PresentationSource.FromVisual(popupWindow);
                
                if (presentationSource != null)
                {
                    var compositionTarget = presentationSource.CompositionTarget;
                    
                    if (compositionTarget != null)
                    {
                        var mousePosition = compositionTarget.TransformFromDevice.Transform(
                            new Point(e.X, e.Y));
                        
                        // A press outside the main window's client area never cancels the popup.
                        if (Application.Current.MainWindow.PointInsideClientRectangle(mousePosition) &&
                            !popupWindow.PointInside(mousePosition))
                        {
                            if ((placementTarget == null || !placementTarget.PointInside(mousePosition)) &&
                                CancelCommand != null && CancelCommand.CanExecute(null, popupWindow))
                            {
                                CancelCommand.Execute(null, popupWindow);
                            }
                        }
                    }
                }
            }
        }

        private void DeinitializePopupWindow()
        {
            HookManager.MouseDown -= m_MouseDownHandler;

            // Bindings are cleared so the closed window stops following this element's properties.
            BindingOperations.ClearAllBindings(m_PopupWindow);

            // Releases the content so the next window can adopt it as its logical child.
            m_PopupWindow.Content = null;

            m_PopupWindow = null;
        }

        /// <summary>
        /// Binds targetProperty on the current window to sourceProperty on this element; does
        /// nothing when no window is open.
        /// </summary>
        private void BindToPopupWindowProperty(DependencyProperty sourceProperty, DependencyProperty targetProperty)
        {
            if (m_PopupWindow == null)
            {
                return;
            }

            var binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath(sourceProperty);

            BindingOperations.SetBinding(m_PopupWindow, targetProperty, binding);
        }

        /// <summary>
        /// Runs after XAML has set Content. From here on, the content is no longer this element's
        /// logical child, and the Content setter throws.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (Content != null)
            {
                RemoveLogicalChild(Content);
            }
        }

        /// <summary>
        /// Walks the logical tree depth first from element and registers each non-empty Name.
        /// NameScope.RegisterName throws if two elements share a name.
        /// </summary>
        private void RegisterNames(System.Windows.Markup.INameScope namescope, DependencyObject element)
        {
            string name = element.GetValue(FrameworkElement.NameProperty) as string;
            if (!String.IsNullOrEmpty(name))
            {
                namescope.RegisterName(name, element);
            }

            foreach (object logChild in LogicalTreeHelper.GetChildren(element))
            {
                if (logChild is DependencyObject)
                {
                    RegisterNames(namescope, logChild as DependencyObject);
                }
            }
        }

        #endregion
    }
}
