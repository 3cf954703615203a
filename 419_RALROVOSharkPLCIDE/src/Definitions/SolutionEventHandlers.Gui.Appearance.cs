/*
 * Shows each DialogRoot as a modal window, one after another. The owner is the active window, or
 * the main window if none is active. Each window takes the dialog as its DataContext and binds its
 * title to the dialog's Title. It focuses its first focusable child on load and cancels any close
 * request unless the DataContext implements ICanClose and reports CanClose. The dialog's activity
 * contexts stay current while the window is open.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;
	using RALROVO.ApplicationModel;
	using RALROVO.ApplicationModel.Data;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.View;
	using RALROVO.ApplicationModel.View.Dialog;
	using RALROVO.Controls.Wpf;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks;
	using RALROVO.SharkPLC.ImageParser;
    using Microsoft.Practices.Composite.Regions;

    internal static partial class SolutionEventHandlers
	{
		private static void ShowDialog(
			IEnumerable<DialogRoot> dlgs
			)
		{
			// Both handlers are created once and shared by every window in the loop.
			RoutedEventHandler onLoaded = ( sender, e ) =>
				{
					var window = sender as Window;
					if ( window != null )
						RALROVO.Controls.Wpf.VisualTreeHelpers.GetFirstFocusableChild( window )?.Focus();
				};

			CancelEventHandler onClosing = ( sender, e ) =>
				{
					var viewmodel = ( sender as Window )?.DataContext as ICanClose;
					// A DataContext that does not implement ICanClose leaves the window unable to
					// close, because Cancel is then always true.
					e.Cancel = viewmodel == null || !viewmodel.CanClose;
				};

			foreach (var dialog in dlgs)
			{
				// The owner is looked up again for each dialog, so a dialog shown after an earlier
				// one closes gets whichever window is active at that moment.
				var window = new IconlessWindow
					{
						WindowStartupLocation = WindowStartupLocation.CenterOwner,
						SizeToContent = SizeToContent.WidthAndHeight,
						ShowInTaskbar = false,
						ResizeMode = ResizeMode.NoResize,
						DataContext = dialog,
						Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault( w => w.IsActive ) ?? Application.Current.MainWindow
					};

				// Only content that implements ICloseDialogLogic decides whether the title icon
				// and buttons are hidden; other content keeps the window's default.
				var iProvideDialogLogic = dialog.Content as ICloseDialogLogic;
				if (iProvideDialogLogic != null)
				{
					window.HideWindowTitleIconAndButtons = iProvideDialogLogic.HideWindowTitleButtons;
				}

				window.Loaded += onLoaded;

				window.Closing += onClosing;

				window.SetBinding( Window.TitleProperty, new Binding( "Title" ) { Source = dialog } );
                
				// The direct cast requires every DialogRoot shown here to implement
				// IActivityContextAware, or the cast throws.
				var contextsToBeCaptured = ActivityContext.Capture(((IActivityContextAware)dialog).Contexts);

				// ShowDialog blocks until the window closes, so the captured contexts stay current
				// and undisposed for the dialog's whole lifetime.
				using (ActivityContext.MakeCurrent( contextsToBeCaptured ) )
					using ( contextsToBeCaptured.ToDisposable() )
						
						window.ShowDialog();

				

				if (window != null)
				{
					// The shared handlers are detached once the window has closed.
					window.Loaded -= onLoaded;

					window.Closing -= onClosing;
                    window = null;
				}
		  }
		}
	}
}
