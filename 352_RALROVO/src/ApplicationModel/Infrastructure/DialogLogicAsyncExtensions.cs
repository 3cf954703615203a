using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Shows a dialog logic (OK/Cancel frame, modal window) as a promise: awaiting it gives the
    /// dialog's result as an Option (none when cancelled); OnResult() resumes only with a result.
    /// </summary>
    public static class DialogLogicAsyncExtensions
    {
        public static PromiseContext<T> ShowAsync<T>(this IDialogLogic<T> dialog, string title = null, string okButtonLabel = null, string cancelButtonLabel = null, bool invokeDirectly = false)
        {
            var completion = new TaskCompletionSource<T>();
            DialogLogicExtension.Show<T>(
                dialog,
                title ?? string.Empty,
                result => completion.TrySetResult(result),
                () => completion.TrySetCanceled(),
                okButtonLabel ?? GT._("OK"),
                cancelButtonLabel ?? GT._("Cancel"),
                invokeDirectly);
            return completion.Task.AsActivity();
        }

        /// <summary>
        /// The same in a frame with one Close button (424's scanner and replicate dialogs,
        /// 273, 283, 375): Close gives the dialog's current result; closing the window, none.
        /// </summary>
        public static PromiseContext<T> ShowCloseAsync<T>(this IDialogLogic<T> dialog, string title = null, string closeButtonLabel = null, bool hideWindowTitleButtons = false, bool invokeDirectly = false)
        {
            var completion = new TaskCompletionSource<T>();
            DialogLogicExtension.ShowClose<T>(
                dialog,
                title ?? string.Empty,
                result => completion.TrySetResult(result),
                () => completion.TrySetCanceled(),
                closeButtonLabel ?? GT._("Close"),
                hideWindowTitleButtons);
            return completion.Task.AsActivity();
        }
    }
}
