/*
 * Puts an icon in the notification area and shows WPF content for it. A left click toggles a
 * borderless pop-up window hosting Content, centred on the cursor and kept inside the working area
 * of the screen under it; a right click toggles the assigned ContextMenu. Global hooks from
 * HookManager close both on Escape or on a click outside them. Two flags pass state from the hook
 * handler to the icon's MouseDown handler, so a click that has just closed the pop-up or menu does
 * not reopen it at once.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using MSI = System.Windows.Input;
using MSF = System.Windows.Forms;
using MDI = System.Drawing;

namespace RALROVO.Controls.Wpf
{
	public class NotificationIcon
	{
		/// <summary>
		/// Gap, in device pixels, kept between the pop-up and each edge of the screen's working
		/// area.
		/// </summary>
		public const int DISPLAY_AREA_MARGIN = 10;

		private MSF.NotifyIcon m_NotifyIcon;
		private ContextMenu m_ContextMenu;
		private Window m_PopUpWindow;

		/// <summary>
		/// Set by the global mouse hook when a right click outside the menu closed it; read and
		/// cleared by the icon's MouseDown handler.
		/// </summary>
		private bool m_ContextMenuClosedByGlobalMouseHook = false;
		private bool m_PopUpWindowClosedByGlobalMouseHook = false;

		private int m_MouseLeft;
		private int m_MouseTop;

		/// <summary>
		/// Working area of the chosen screen shrunk by the margin, in device pixels. It is computed
		/// in ShowPopUpWindow and reused by the SizeChanged handler.
		/// </summary>
		private int m_DisplayAreaTop;
		private int m_DisplayAreaLeft;
		private int m_DisplayAreaBottom;
		private int m_DisplayAreaRight;

		public MDI.Icon Icon
		{
			get
			{
				if (m_NotifyIcon == null)
				{
					return null;
				}
				return m_NotifyIcon.Icon;
			}
			set
			{
				m_NotifyIcon.Icon = value;
			}
		}

		public bool Visible
		{
			get
			{
				if (m_NotifyIcon == null)
				{
					return false;
				}
				return m_NotifyIcon.Visible;
			}
			set
			{
				m_NotifyIcon.Visible = value;
			}
		}

		public object Content
		{
			get
			{
				return m_PopUpWindow.Content;
			}
			set
			{
				m_PopUpWindow.Content = value;
			}
		}

		public ContextMenu ContextMenu
		{
			get
			{
				return m_ContextMenu;
			}
			set
			{
				m_ContextMenu = value;
			}
		}

		public int DisplayAreaRight
		{
			get
			{
				return m_DisplayAreaRight;
			}
		}

		public int DisplayAreaBottom
		{
			get
			{
				return m_DisplayAreaBottom;
			}
		}

		public int DisplayAreaLeft
		{
			get
			{
				return m_DisplayAreaLeft;
			}
		}

		public int DisplayAreaTop
		{
			get
			{
				return m_DisplayAreaTop;
			}
		}

		public NotificationIcon()
		{
			InitializeNotifyIcon();
		}

		private void InitializeNotifyIcon()
		{
			m_NotifyIcon = new MSF.NotifyIcon();
			m_NotifyIcon.MouseDown += new MSF.MouseEventHandler(m_NotifyIcon_MouseDown);

			m_PopUpWindow = new Window();
			m_PopUpWindow.ShowInTaskbar = false;
			m_PopUpWindow.WindowStyle = WindowStyle.None;
			m_PopUpWindow.ResizeMode = ResizeMode.NoResize;
			m_PopUpWindow.AllowsTransparency = false;
			m_PopUpWindow.Background = Brushes.Transparent;
			// The window sizes itself to Content, and every resulting size change reruns the
			// placement in m_PopUpWindow_SizeChanged.
			m_PopUpWindow.SizeToContent = SizeToContent.WidthAndHeight;
			m_PopUpWindow.SizeChanged += new SizeChangedEventHandler(m_PopUpWindow_SizeChanged);

			HookManager.KeyDown += new MSF.KeyEventHandler(HookManager_KeyDown);
			HookManager.MouseDown += new MSF.MouseEventHandler(HookManager_MouseDown);
		}

		private void HookManager_MouseDown(object sender, MSF.MouseEventArgs e)
		{
			// Both flags are reset on every click, so they only describe the click now being
			// handled.
			m_ContextMenuClosedByGlobalMouseHook = false;

			if (m_ContextMenu != null && m_ContextMenu.IsOpen == true)
			{
				// The position is relative to the menu's top-left corner in DIPs; anything outside
				// 0..ActualWidth by 0..ActualHeight counts as outside.
				Point fromOrigin = MSI.Mouse.GetPosition(m_ContextMenu);
				if (fromOrigin.X < 0 || fromOrigin.X > m_ContextMenu.ActualWidth || fromOrigin.Y < 0 || fromOrigin.Y > m_ContextMenu.ActualHeight)
				{
					m_ContextMenu.IsOpen = false;
					if (e.Button == MSF.MouseButtons.Right)
					{
						m_ContextMenuClosedByGlobalMouseHook = true;
					}
				}
			}

			m_PopUpWindowClosedByGlobalMouseHook = false;

			if (m_PopUpWindow.IsVisible == true)
			{
				Point fromOrigin = MSI.Mouse.GetPosition(m_PopUpWindow);
				if (fromOrigin.X < 0 || fromOrigin.X > m_PopUpWindow.ActualWidth || fromOrigin.Y < 0 || fromOrigin.Y > m_PopUpWindow.ActualHeight)
				{
					m_PopUpWindow.Hide();
					if (e.Button == MSF.MouseButtons.Left)
					{
						m_PopUpWindowClosedByGlobalMouseHook = true;
					}
				}
			}
		}

		private void HookManager_KeyDown(object sender, MSF.KeyEventArgs e)
		{
			if (e.KeyCode == MSF.Keys.Escape)
			{
				if (m_ContextMenu != null)
				{
					m_ContextMenu.IsOpen = false;
				}
				m_PopUpWindow.Hide();
			}
		}

		/// <summary>
		/// On a left click, the handler skips if the hook just hid the pop-up; otherwise it opens a
		/// hidden pop-up, and a left click on an open pop-up falls through and hides it. On every
		/// path past that, the pop-up is hidden. A right click then opens the menu, unless the hook
		/// just closed it, and any other case closes the menu.
		/// </summary>
		private void m_NotifyIcon_MouseDown(object sender, MSF.MouseEventArgs e)
		{
			if (e.Button == MSF.MouseButtons.Left)
			{
				if (m_PopUpWindowClosedByGlobalMouseHook == true)
				{
					m_PopUpWindowClosedByGlobalMouseHook = false;
					return;
				}
				if (m_PopUpWindow.IsVisible == false)
				{
					ShowPopUpWindow();
					return;
				}
			}

			m_PopUpWindow.Hide();

			if (m_ContextMenu != null)
			{
				if (e.Button == MSF.MouseButtons.Right)
				{
					if (m_ContextMenuClosedByGlobalMouseHook == true)
					{
						m_ContextMenuClosedByGlobalMouseHook = false;
						return;
					}
					if (m_ContextMenu.IsOpen == false)
					{
						m_ContextMenu.IsOpen = true;
						return;
					}
				}
				m_ContextMenu.IsOpen = false;
			}
		}

		private void ShowPopUpWindow()
		{
			if (Content == null)
			{
				return;
			}

			m_MouseLeft = System.Windows.Forms.Control.MousePosition.X;
			m_MouseTop = System.Windows.Forms.Control.MousePosition.Y;

			System.Windows.Forms.Screen screen = null;
			// Picks the screen whose bounds strictly contain the cursor, taking the last one if
			// several match. A cursor exactly on a left or top edge matches none, and then the
			// primary screen is used.
			foreach (var candidate in System.Windows.Forms.Screen.AllScreens)
			{
				if (candidate.Bounds.Left < m_MouseLeft)
				{
					if (candidate.Bounds.Right > m_MouseLeft)
					{
						if (candidate.Bounds.Top < m_MouseTop)
						{
							if (candidate.Bounds.Bottom > m_MouseTop)
							{
								screen = candidate;
							}
						}
					}
				}
			}
			if (screen == null)
			{
				screen = System.Windows.Forms.Screen.PrimaryScreen;
			}

			// These are set before Show so that a SizeChanged raised during Show already has an
			// area to clamp to.
			m_DisplayAreaTop = screen.WorkingArea.Top + DISPLAY_AREA_MARGIN;
			m_DisplayAreaLeft = screen.WorkingArea.Left + DISPLAY_AREA_MARGIN;
			m_DisplayAreaRight = screen.WorkingArea.Right - DISPLAY_AREA_MARGIN;
			m_DisplayAreaBottom = screen.WorkingArea.Bottom - DISPLAY_AREA_MARGIN;

			// Shown at the cursor first so the window has a presentation source and a measured
			// ActualWidth and ActualHeight for the steps below.
			m_PopUpWindow.Left = m_MouseLeft;
			m_PopUpWindow.Top = m_MouseTop;
			m_PopUpWindow.Show();

			PresentationSource source = PresentationSource.FromVisual(m_PopUpWindow);

			// Caps the window at the display area, converted from device pixels to DIPs, since
			// MaxWidth and MaxHeight are in DIPs.
			Point size = source.CompositionTarget.TransformFromDevice.Transform(new Point(
				m_DisplayAreaRight - m_DisplayAreaLeft,
				m_DisplayAreaBottom - m_DisplayAreaTop));

			m_PopUpWindow.MaxWidth = size.X;
			m_PopUpWindow.MaxHeight = size.Y;

			Point realSize = source.CompositionTarget.TransformToDevice.Transform(
										new Point(m_PopUpWindow.ActualWidth, m_PopUpWindow.ActualHeight));

			// Centres on the cursor, then clamps to the display area, with the bottom and right
			// checks last. Example: a cursor at (1900, 1060) on a 1920 by 1040 working area gives
			// an area of 10..1910 by 10..1030. A 200 by 100 pop-up starts at top 1010, left 1800,
			// and is pushed to top 930, left 1710.
			int top = m_MouseTop - (int)(realSize.Y / 2);
			int left = m_MouseLeft - (int)(realSize.X / 2);

			if (top < m_DisplayAreaTop)
			{
				top = m_DisplayAreaTop;
			}
			if (top + realSize.Y > m_DisplayAreaBottom)
			{
				top = m_DisplayAreaBottom - (int)realSize.Y;
			}

			if (left < m_DisplayAreaLeft)
			{
				left = m_DisplayAreaLeft;
			}
			if (left + realSize.X > m_DisplayAreaRight)
			{
				left = m_DisplayAreaRight - (int)realSize.X;
			}

			Point position = source.CompositionTarget.TransformFromDevice.Transform(new Point(left, top));

			m_PopUpWindow.Top = position.Y;
			m_PopUpWindow.Left = position.X;

			m_PopUpWindow.Activate();
		}

		/// <summary>
		/// Repeats the placement with the new size from the event, so the pop-up stays centred on
		/// the original click point and inside the display area when its content resizes.
		/// </summary>
		private void m_PopUpWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (Content == null)
			{
				return;
			}

			PresentationSource source = PresentationSource.FromVisual(m_PopUpWindow);

			Point size = source.CompositionTarget.TransformFromDevice.Transform(new Point(
				m_DisplayAreaRight - m_DisplayAreaLeft,
				m_DisplayAreaBottom - m_DisplayAreaTop));
			m_PopUpWindow.MaxWidth = size.X;
			m_PopUpWindow.MaxHeight = size.Y;

			Point realSize = source.CompositionTarget.TransformToDevice.Transform(
										new Point(e.NewSize.Width, e.NewSize.Height));

			int top = m_MouseTop - (int)(realSize.Y / 2);
			int left = m_MouseLeft - (int)(realSize.X / 2);

			if (top < m_DisplayAreaTop)
			{
				top = m_DisplayAreaTop;
			}
			if (top + realSize.Y > m_DisplayAreaBottom)
			{
				top = m_DisplayAreaBottom - (int)realSize.Y;
			}

			if (left < m_DisplayAreaLeft)
			{
				left = m_DisplayAreaLeft;
			}
			if (left + realSize.X > m_DisplayAreaRight)
			{
				left = m_DisplayAreaRight - (int)realSize.X;
			}

			Point position = source.CompositionTarget.TransformFromDevice.Transform(new Point(left, top));

			m_PopUpWindow.Top = position.Y;
			m_PopUpWindow.Left = position.X;
		}
	}
}
