using System;
using System.Windows;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Shows a dialog logic in a modal window, framed with OK and Cancel.
    /// </summary>
    public static partial class DialogLogicExtension
    {
        /// <summary>
        /// Shows the dialog (its view comes from the window's data templates); OK hands its
        /// result to onResult, Cancel or closing the window calls onCancel. invokeDirectly is
        /// taken as the callers pass it (the window is shown either way). An extension (312's
        /// property-grid wrappers call it on the dialog).
        /// </summary>
        public static void Show<Td>(this IDialogLogic<Td> dialog, string title, Action<Td> onResult, Action onCancel, string okButtonLabel = null, string cancelButtonLabel = null, bool invokeDirectly = false)
        {
            var frame = new CancelOkDialogLogic<Td>(dialog, okButtonLabel ?? GT._("OK"), cancelButtonLabel ?? GT._("Cancel"));
            ShowInWindow(frame, end => frame.Ended += end, title, onResult, onCancel);
        }

        /// <summary>
        /// Shows the dialog in a modal window framed with a Close button (for ShowCloseAsync):
        /// Close hands the dialog's current result to onResult, closing the window calls onCancel.
        /// </summary>
        public static void ShowClose<Td>(IDialogLogic<Td> dialog, string title, Action<Td> onResult, Action onCancel, string closeButtonLabel = null, bool hideWindowTitleButtons = false)
        {
            var frame = new CloseDialogLogic<Td>(dialog, closeButtonLabel ?? GT._("Close"), hideWindowTitleButtons);
            ShowInWindow(frame, end => frame.Ended += end, title, onResult, onCancel);
        }

        /// <summary>The framed dialog in a modal window (ended by the frame); then its result or the cancel.</summary>
        private static void ShowInWindow<Td>(DialogLogicWrapperBase<Td> frame, Action<Action> onEnded, string title, Action<Td> onResult, Action onCancel)
        {
            var window = new Window
            {
                Title = title,
                Content = frame,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            };
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != window)
                window.Owner = Application.Current.MainWindow;

            onEnded(() => window.Close());
            window.ShowDialog();

            if (!frame.IsDisposed)
                ((IDisposable)frame).Dispose();

            if (frame.HasResult)
            {
                if (onResult != null)
                    onResult(frame.Result);
            }
            else if (onCancel != null)
            {
                onCancel();
            }
        }
    }
}
