/*
 * Offers static Show overloads that fill in default values and funnel into ShowWithResult. The
 * defaults are a null owner, an empty title, the OK button, and black text on white with a
 * white-smoke bottom bar. ShowWithResult builds a MessageBoxWindow, shows it modally and returns
 * its DialogResultEx, which the bool? overloads fold into true, false or null. Every overload
 * blocks until the dialog closes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf
{
	public static class MessageBox
	{
		public static bool? Show(string message)
		{
			return MessageBox.Show((Window)null, message, string.Empty, MessageBoxButton.OK);
		}

		public static bool? Show(string message, string title)
		{
			return MessageBox.Show((Window)null, message, title, MessageBoxButton.OK);
		}

		public static bool? Show(Window owner, string message)
		{
			return MessageBox.Show(owner, message, string.Empty, MessageBoxButton.OK);
		}

		public static bool? Show(string message, string title, MessageBoxButton button)
		{
			return MessageBox.Show((Window)null, message, title, button);
		}

		public static bool? Show(Window owner, string message, string title)
		{
			return MessageBox.Show(owner, message, title, MessageBoxButton.OK);
		}

		public static bool? Show(Window owner, string message, string title, MessageBoxButton button)
		{
			return MessageBox.Show(owner, message, title, button, Brushes.Black, Brushes.White, Brushes.WhiteSmoke);
		}

		public static bool? Show(string message, string title, MessageBoxButton button, Brush foreground, Brush background, Brush bottomBarBackground)
		{
			return MessageBox.Show((Window)null, message, title, button, foreground, background, bottomBarBackground);
		}

		public static bool? Show(Window owner, string message, string title, MessageBoxButton button, Brush foreground, Brush background, Brush bottomBarBackground)
		{
			// Ok and Yes both give true, No gives false, and Cancel, Undefined or any other value
			// gives null. A caller that must tell Ok from Yes has to use ShowWithResult.
			switch (MessageBox.ShowWithResult(owner, message, title, button, foreground, background, bottomBarBackground))
			{
				case DialogResult.Cancel: return null;
				case DialogResult.No: return false;
				case DialogResult.Ok: return true;
				case DialogResult.Undefined: return null;
				case DialogResult.Yes: return true;
			}
			return null;
		}

		public static DialogResult ShowWithResult(Window owner, string message, string title, MessageBoxButton button, Brush foreground, Brush background, Brush bottomBarBackground)
		{
			// Stays Undefined unless a button handler in the window sets DialogResultEx before it
			// closes.
			DialogResult retValue = DialogResult.Undefined;

			// WPF windows need an STA thread, so a worker thread hands the work to the dispatcher.
			// Invoke blocks until the lambda finishes, which is why retValue is already set on
			// return. Without an Application the dialog is built on the calling thread.
			if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA && Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					MessageBoxWindow window = new MessageBoxWindow();
					window.Message = message;
					window.Title = title;
					window.Owner = owner;
					if (owner == null)
					{
						// With no owner given, the main window is tried; any exception from
						// reading or assigning it is swallowed and the dialog stays ownerless.
						try
						{
							window.Owner = Application.Current.MainWindow;
						}
						catch { }
					}
					window.Button = button;
					window.Foreground = foreground;
					window.Background = background;
					window.BottomBarBackground = bottomBarBackground;
					window.ShowDialog();
					retValue = window.DialogResultEx;
				}));
			}
			else
			{
				MessageBoxWindow window = new MessageBoxWindow();
				window.Message = message;
				window.Title = title;
				window.Owner = owner;
				if (owner == null)
				{
					try
					{
						window.Owner = Application.Current.MainWindow;
					}
					catch { }
				}
				window.Button = button;
				window.Foreground = foreground;
				window.Background = background;
				window.BottomBarBackground = bottomBarBackground;
				window.ShowDialog();
				retValue = window.DialogResultEx;
			}
			return retValue;
		}
	}
}
