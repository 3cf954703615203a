using System;
using RALROVO.Core.Extensibility;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public static partial class DialogLogicExtension
    {
        /// <summary>
        /// (written from its callers in 255, 258, 312, 377, 419): shows a common dialog (a system
        /// dialog or a window); accepted, it is handed to onResult, else onCancel is called (when given).
        /// </summary>
        public static void ShowCommonDialog<T>(this T dialog, Action<T> onResult, Action onCancel)
            where T : ICommonDialog
        {
            if (dialog.ShowDialog() == true)
            {
                if (onResult != null)
                    onResult(dialog);
            }
            else if (onCancel != null)
            {
                onCancel();
            }
        }

        /// <summary>As above, from a dialog logic (the command that opens it; showing it needs nothing of it).</summary>
        public static void ShowCommonDialog<T>(this IDialogLogic owner, T dialog, Action<T> onResult, Action onCancel = null)
            where T : ICommonDialog
        {
            dialog.ShowCommonDialog(onResult, onCancel);
        }
    }
}
