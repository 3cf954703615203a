/*
 * Implements the dialog that MessageBox shows. Dependency properties hold the message, title,
 * button set and bottom bar brush, and setting Message rebuilds the message text block, turning
 * simple anchor markup into links that open through the shell. Each button handler records a
 * DialogResultEx value, which starts as Undefined and is read back after ShowDialog returns. Once
 * its native handle exists, the window gets the dialog modal frame extended style.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Navigation;
using RALROVO.Core.Extensibility;

namespace RALROVO.Controls.Wpf
{
	public partial class MessageBoxWindow : Window, ICommonDialog
	{
		/// <summary>
		/// The change callback rebuilds the text block each time Message changes; setting it back
		/// to null leaves the block empty.
		/// </summary>
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(MessageBoxWindow),
			new PropertyMetadata(null,
				(d, e) =>
				{
					if (!(d is MessageBoxWindow obj))
					{
						return;
					}
					obj.UpdateMessageTextBlock();
				}));

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MessageBoxWindow),
			new PropertyMetadata() { DefaultValue = string.Empty, });

		public static readonly DependencyProperty ButtonProperty = DependencyProperty.Register("Button", typeof(MessageBoxButton), typeof(MessageBoxWindow),
			new PropertyMetadata() { });

		public static readonly DependencyProperty BottomBarBackgroundProperty = DependencyProperty.Register("BottomBarBackground", typeof(Brush), typeof(MessageBoxWindow),
			new PropertyMetadata() { DefaultValue = Brushes.WhiteSmoke, });

		private DialogResult m_DialogResultEx;

		private const int GWL_EXSTYLE = -20;
		private const int WS_EX_DLGMODALFRAME = 0x0001;
		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;
		private const int SWP_NOZORDER = 0x0004;
		private const int SWP_FRAMECHANGED = 0x0020;
		private const uint WM_SETICON = 0x0080;

		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hwnd, int index);

		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("shell32.dll")]
		public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

		/// <summary>
		/// Runs once the native window exists. It ORs the dialog modal frame into the extended
		/// style, then SetWindowPos with FRAMECHANGED makes Windows recompute the frame, while
		/// NOSIZE, NOMOVE and NOZORDER make it ignore the zero position, size and insert-after
		/// arguments.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			IntPtr hwnd = new WindowInteropHelper(this).Handle;
			int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
			SetWindowLong(hwnd, GWL_EXSTYLE, (extendedStyle | WS_EX_DLGMODALFRAME));
			SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, (SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED));
		}

		/// <summary>
		/// Gets or sets a message shown to the user.
		/// </summary>
		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		/// <summary>
		/// Gets or sets a set of buttons that should be shown to the user.
		/// </summary>
		public MessageBoxButton Button
		{
			get { return (MessageBoxButton)GetValue(ButtonProperty); }
			set { SetValue(ButtonProperty, value); }
		}

		/// <summary>
		/// Gets or sets a title of the dialog window.
		/// </summary>
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public Brush BottomBarBackground
		{
			get { return (Brush)GetValue(BottomBarBackgroundProperty); }
			set { SetValue(BottomBarBackgroundProperty, value); }
		}

		public DialogResult DialogResultEx
		{
			get { return m_DialogResultEx; }
			set { m_DialogResultEx = value; }
		}

		public MessageBoxWindow()
		{
			InitializeComponent();
			InitializeProperties();
		}

		private void InitializeProperties()
		{
			this.DialogResultEx = RALROVO.Controls.Wpf.DialogResult.Undefined;
		}

		private void UpdateMessageTextBlock()
		{
			tbMessage.Inlines.Clear();

			string remainingText = this.Message;
			string startAnchorSymbol = "<a href=\"";
			string middleAnchorSymbol = "\">";
			string endAnchorSymbol = "</a>";

			if (remainingText != null)
			{
				// The Contains checks only show that each marker appears somewhere. The ordered
				// IndexOf searches below decide whether they form an anchor, and the loop breaks
				// when no closing marker follows the middle one.
				while (remainingText.Contains(startAnchorSymbol) && remainingText.Contains(middleAnchorSymbol) && remainingText.Contains(endAnchorSymbol))
				{
					int startAnchorSymbol_BeginIndex = remainingText.IndexOf(startAnchorSymbol);
					// Searches from the end of the anchor found above.
					int middleAnchorSymbol_BeginIndex = remainingText.IndexOf(middleAnchorSymbol, startAnchorSymbol_BeginIndex + startAnchorSymbol.Length);
					int middleAnchorSymbol_EndIndex = (middleAnchorSymbol_BeginIndex + middleAnchorSymbol.Length);
					// A middle marker missing after the start marker also yields -1 here, so both
					// failures reach the same break.
					int endAnchorSymbol_BeginIndex = middleAnchorSymbol_BeginIndex < 0 ? -1 : remainingText.IndexOf(endAnchorSymbol, middleAnchorSymbol_EndIndex);
					if (endAnchorSymbol_BeginIndex < 0)
					{
						break;
					}

					string run1Text = remainingText.Substring(0, startAnchorSymbol_BeginIndex);
					string urlText = remainingText.Substring((startAnchorSymbol_BeginIndex + startAnchorSymbol.Length), (middleAnchorSymbol_BeginIndex - (startAnchorSymbol_BeginIndex + startAnchorSymbol.Length)));
					string linkText = remainingText.Substring(middleAnchorSymbol_EndIndex, (endAnchorSymbol_BeginIndex - middleAnchorSymbol_EndIndex));

					this.tbMessage.Inlines.Add(new Run(run1Text));

					// The Uri constructor needs an absolute URL; text it cannot parse throws out
					// of the Message setter.
					Hyperlink link = new Hyperlink(new Run(linkText)) { NavigateUri = new System.Uri(urlText), };
					link.RequestNavigate += new RequestNavigateEventHandler((s, e) =>
					{
						try
						{
							// Hands the link to the shell to open and swallows any failure.
							// Setting Handled stops WPF from trying to navigate itself.
							ShellExecute(IntPtr.Zero, "open", e.Uri.AbsoluteUri, "", "", 4);
						}
						catch { }
						e.Handled = true;
					});
					tbMessage.Inlines.Add(link);

					// Cuts off the consumed anchor so the next pass searches only the text after
					// it.
					remainingText = remainingText.Substring(endAnchorSymbol_BeginIndex + endAnchorSymbol.Length);
				}

				tbMessage.Inlines.Add(new Run(remainingText));
			}
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window shown with ShowDialog closes it, so OK and Yes need
			// no Close call.
			this.DialogResult = true;
			this.DialogResultEx = RALROVO.Controls.Wpf.DialogResult.Ok;
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.DialogResultEx = RALROVO.Controls.Wpf.DialogResult.Yes;
		}

		private void NoButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.DialogResultEx = RALROVO.Controls.Wpf.DialogResult.No;
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = null;
			// DialogResultEx is where Cancel is recorded; MessageBox.Show maps it back to null.
			DialogResultEx = RALROVO.Controls.Wpf.DialogResult.Cancel;
			this.Close();
		}

		#region ICommonDialog 

		bool? ICommonDialog.ShowDialog()
		{
			return ShowDialog();
		}

		#endregion
	}
}
