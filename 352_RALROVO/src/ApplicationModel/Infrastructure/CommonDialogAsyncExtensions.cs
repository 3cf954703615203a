using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Shows a system file dialog (open, save) as a promise of itself, as dialog logics are shown
    /// (DialogLogicAsyncExtensions): awaiting it gives the dialog as an Option (none when the user
    /// cancelled); OnResult() resumes only when a file was chosen. Written from its callers
    /// (419's open commands, 369, 375).
    /// </summary>
    public static class CommonDialogAsyncExtensions
    {
        public static PromiseContext<T> ShowAsync<T>(this T dialog) where T : Microsoft.Win32.CommonDialog
        {
            var completion = new TaskCompletionSource<T>();
            if (dialog.ShowDialog() == true)
                completion.SetResult(dialog);
            else
                completion.SetCanceled();
            return completion.Task.AsActivity();
        }

        /// <summary>The same for a Windows Forms file dialog (424's value-list download).</summary>
        public static PromiseContext<T> ShowFormsAsync<T>(this T dialog) where T : System.Windows.Forms.CommonDialog
        {
            var completion = new TaskCompletionSource<T>();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                completion.SetResult(dialog);
            else
                completion.SetCanceled();
            return completion.Task.AsActivity();
        }
    }
}
