/*
 * A topmost window that places itself beside a placement target element and keeps following it.
 * Setting PlacementTarget subscribes to the target's layout updates and to the mouse, focus, move
 * and close events of the window hosting the target, which becomes the Owner. Each update runs
 * UpdatePosition, which places the window on the chosen side and flips it when it would leave the
 * screen's working area. It also hides the window while the target is not wholly inside the host's
 * client area. Topmost follows the host's mouse and focus state, and the window closes with its
 * host.
 */
namespace RALROVO.Controls.Wpf
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class WindowTrackingUIElement : Window
    {
        #region Private Fields

        /// <summary>
        /// The window hosting the placement target; its event handlers are attached exactly while
        /// this is non-null.
        /// </summary>
        private Window m_ParentWindow;
        /// <summary>
        /// True only after HideInternally hid the window, so UpdatePosition shows again only a
        /// window it hid itself.
        /// </summary>
        private bool m_InternallyHidden;
        /// <summary>
        /// Becomes true once a modal window has received its first position; such a window is never
        /// moved again.
        /// </summary>
        private bool m_FirstTimeSet;

        /// <summary>
        /// Reads a non-public Window field through reflection on every access. UpdatePosition uses
        /// it to position a dialog only once.
        /// </summary>
        private bool IsModal
        {
            get
            {
                FieldInfo info = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);
                return (bool)info.GetValue(this);
            }
        }

        #endregion

        #region Public Properties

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
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Handlers are attached each time the target changes; those of the previous target and
        /// its window are detached first.
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(WindowTrackingUIElement),
            new UIPropertyMetadata(null, (d, e) =>
            {
                // Also runs from the constructor when a non-null target is passed, before
                // Placement has been assigned.
                var window = d as WindowTrackingUIElement;
                window.UnregisterEvents(e.OldValue as UIElement);
                window.RegisterPlacementTargetEvents();
                window.RegisterParentWindowAndEvents();
            }));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(WindowTrackingUIElement),
            new UIPropertyMetadata(PlacementMode.Bottom, (d, e) =>
            {
                var window = d as WindowTrackingUIElement;
                window.UpdatePosition();
            }));

        public static readonly DependencyProperty FocusFirstFocusableChildOnLoadedProperty =
            DependencyProperty.Register("FocusFirstFocusableChildOnLoaded", typeof(bool), typeof(WindowTrackingUIElement),
            new UIPropertyMetadata(false));

        #endregion

        #region Construction

        public WindowTrackingUIElement() : this(null, PlacementMode.Bottom)
        {
        }

        public WindowTrackingUIElement(UIElement placementTarget, PlacementMode placement)
        {
            this.Topmost = true;
            this.PlacementTarget = placementTarget;
            this.Placement = placement;
            this.Loaded += (s, e) => FocusFirstFocusableChild();
            // Detaches from the target and the parent window once closed, so their events no
            // longer reach this window.
            this.Closed += (s, e) => UnregisterEvents(PlacementTarget);
        }

        #endregion

        #region Private Implementation

        private void FocusFirstFocusableChild()
        {
            // Runs on Loaded, and only when the option is set and Content is an input element. If
            // no focusable child is found, nothing receives focus.
            if (FocusFirstFocusableChildOnLoaded && this.Content is IInputElement)
            {
                var firstFocusableChild = (this.Content as IInputElement).GetFirstFocusableChild();
                if (firstFocusableChild != null)
                {
                    firstFocusableChild.Focus();
                }
            }
        }

        private void RegisterPlacementTargetEvents()
        {
            if (PlacementTarget == null)
            {
                return;
            }

            // LayoutUpdated fires after layout passes, so the position is recomputed often, not
            // only when the target itself moves.
            PlacementTarget.LayoutUpdated += OnTrackedLayoutChanged;
        }

        /// <summary>
        /// Takes the old target as an argument because the property callback runs after
        /// PlacementTarget already holds the new value.
        /// </summary>
        private void UnregisterEvents(UIElement placementTarget)
        {
            if (placementTarget != null)
            {
                placementTarget.LayoutUpdated -= OnTrackedLayoutChanged;
            }

            if (m_ParentWindow != null)
            {
                m_ParentWindow.MouseEnter -= OnParentWindowActivityGained;
                m_ParentWindow.MouseLeave -= OnParentWindowActivityLost;
                m_ParentWindow.GotKeyboardFocus -= OnParentWindowActivityGained;
                m_ParentWindow.LostKeyboardFocus -= OnParentWindowActivityLost;
                m_ParentWindow.LocationChanged -= OnTrackedLayoutChanged;
                m_ParentWindow.Closed -= OnParentWindowClosed;
                m_ParentWindow = null;
            }
        }

        private void OnTrackedLayoutChanged(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void OnParentWindowActivityGained(object sender, RoutedEventArgs e)
        {
            SetTopMost();
        }

        private void OnParentWindowActivityLost(object sender, RoutedEventArgs e)
        {
            // With Topmost off, other windows can cover this one while the parent is not in use.
            this.Topmost = false;
        }

        private void OnParentWindowClosed(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Called only while m_ParentWindow is null: by the PlacementTarget callback after
        /// UnregisterEvents, or lazily from SetTopMost and UpdatePosition. Handlers are therefore
        /// never attached twice.
        /// </summary>
        private void RegisterParentWindowAndEvents()
        {
            if (PlacementTarget == null)
            {
                return;
            }

            m_ParentWindow = PlacementTarget.GetParentWindow();
            if (m_ParentWindow == null)
            {
                return;
            }

            // Setting Owner keeps this window in front of its parent and ties it to the parent's
            // minimizing and closing.
            this.Owner = m_ParentWindow;

            m_ParentWindow.MouseEnter += OnParentWindowActivityGained;
            m_ParentWindow.MouseLeave += OnParentWindowActivityLost;

            m_ParentWindow.GotKeyboardFocus += OnParentWindowActivityGained;
            m_ParentWindow.LostKeyboardFocus += OnParentWindowActivityLost;

            m_ParentWindow.LocationChanged += OnTrackedLayoutChanged;

            m_ParentWindow.Closed += OnParentWindowClosed;
        }

        private void SetTopMost()
        {
            // Retries the lookup in case the target had no parent window when it was assigned.
            if (m_ParentWindow == null)
            {
                RegisterParentWindowAndEvents();
            }

            if (m_ParentWindow == null)
            {
                return;
            }

            if (m_ParentWindow.IsActive)
            {
                this.Topmost = true;
            }
        }

        private void UpdatePosition()
        {
            if (m_ParentWindow == null)
            {
                RegisterParentWindowAndEvents();
            }

            if (m_ParentWindow == null)
            {
                return;
            }

            if (PlacementTarget == null)
            {
                return;
            }

            // A target without a presentation source is not on screen, so the window hides until a
            // later update finds it.
            var presentationSource = PresentationSource.FromVisual(PlacementTarget);
            if (presentationSource == null)
            {
                HideInternally();
                return;
            }

            // PointToScreen returns device pixels; TransformFromDevice turns them into the
            // device-independent units that Left and Top use.
            var transformFromDevice = presentationSource.CompositionTarget.TransformFromDevice;

            var targetTopLeft = transformFromDevice.Transform(
                PlacementTarget.PointToScreen(new Point(0, 0)));

            // Both the top-left and bottom-right corners of the target must lie inside the
            // parent's client area; otherwise the window hides.
            if (!m_ParentWindow.PointInsideClientRectangle(targetTopLeft) ||
                !m_ParentWindow.PointInsideClientRectangle(new Point(
                    targetTopLeft.X + PlacementTarget.RenderSize.Width,
                    targetTopLeft.Y + PlacementTarget.RenderSize.Height)))
            {
                HideInternally();
                return;
            }

            // Working areas are converted into the same units, and the first one containing the
            // target's top-left corner is used. When none contains it, FirstOrDefault yields an
            // all-zero Rect.
            var containingScreenRect = System.Windows.Forms.Screen.AllScreens
                .Select(s => new Rect(
                    transformFromDevice.Transform(new Point(s.WorkingArea.Left, s.WorkingArea.Top)), 
                    transformFromDevice.Transform(new Point(s.WorkingArea.Right, s.WorkingArea.Bottom))))
                .Where(r => r.Contains(targetTopLeft.X, targetTopLeft.Y)).FirstOrDefault();

            double top;
            double left;

            // Bottom example: target at (900, 200) sized 80 by 20, window 150 by 100, working area
            // 1000 wide and 800 high. Top is 220 and left is 900; since 900 + 150 = 1050 exceeds
            // 1000, left becomes 900 - 150 + 80 = 830, aligning the right edges. 220 + 100 = 320
            // fits, so top stays.
            switch (Placement)
            {
                case PlacementMode.Bottom:
                    top = targetTopLeft.Y + PlacementTarget.RenderSize.Height;
                    left = targetTopLeft.X;

                    if (left + this.RenderSize.Width > containingScreenRect.Width + containingScreenRect.Left)
                    {
                        left = targetTopLeft.X - this.RenderSize.Width + PlacementTarget.RenderSize.Width;
                    }
                    if (top + this.RenderSize.Height > containingScreenRect.Height + containingScreenRect.Top)
                    {
                        top = targetTopLeft.Y - this.RenderSize.Height;
                    }
                    break;
                // Right flips to the target's left side on horizontal overflow and aligns bottom
                // edges on vertical overflow.
                case PlacementMode.Right:
                    top = targetTopLeft.Y;
                    left = targetTopLeft.X + PlacementTarget.RenderSize.Width;

                    if (left + this.RenderSize.Width > containingScreenRect.Width + containingScreenRect.Left)
                    {
                        left = targetTopLeft.X - this.RenderSize.Width;
                    }
                    if (top + this.RenderSize.Height > containingScreenRect.Height + containingScreenRect.Top)
                    {
                        top = targetTopLeft.Y + PlacementTarget.RenderSize.Height - this.RenderSize.Height;
                    }
                    break;
                // Left checks only the screen's left edge before flipping to the target's right
                // side.
                case PlacementMode.Left:
                    top = targetTopLeft.Y;
                    left = targetTopLeft.X - this.RenderSize.Width;

                    if (left < containingScreenRect.Left)
                    {
                        left = targetTopLeft.X + PlacementTarget.RenderSize.Width;
                    }
                    if (top + this.RenderSize.Height > containingScreenRect.Height + containingScreenRect.Top)
                    {
                        top = targetTopLeft.Y + PlacementTarget.RenderSize.Height - this.RenderSize.Height;
                    }
                    break;
                // Top falls back to below the target when it would start above the working area.
                case PlacementMode.Top:
                    top = targetTopLeft.Y - this.RenderSize.Height;
                    left = targetTopLeft.X;

                    if (left + this.RenderSize.Width > containingScreenRect.Width + containingScreenRect.Left)
                    {
                        left = targetTopLeft.X - this.RenderSize.Width + PlacementTarget.RenderSize.Width;
                    }
                    if (top < containingScreenRect.Top)
                    {
                        top = targetTopLeft.Y + PlacementTarget.RenderSize.Height;
                    }
                    break;
                default:
                    // Every other PlacementMode, such as Center or Mouse, is rejected.
                    throw new NotSupportedException("Placement value: " + Placement);
            }

            // This final clamp keeps the top-left corner inside the working area. Right and bottom
            // edges are not clamped, so a window larger than the area still overflows.
            if (left < containingScreenRect.Left)
            {
                left = containingScreenRect.Left;
            }
            if (top < containingScreenRect.Top)
            {
                top = containingScreenRect.Top;
            }

            // A modal window gets only its first computed position; later updates return here
            // without moving or reshowing it.
            if (this.IsModal)
            {
                if (m_FirstTimeSet)
                    return;

                m_FirstTimeSet = true;
            }

            this.Left = left;
            this.Top = top;

            // Shown again only when this method hid it, and only after the new position is set.
            if (m_InternallyHidden)
            {
                ShowInternally();
            }
        }

        private void HideInternally()
        {
            m_InternallyHidden = true;
            this.Hide();
        }

        private void ShowInternally()
        {
            m_InternallyHidden = false;
            this.Show();
        }

        #endregion
    }
}
