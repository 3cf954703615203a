using System;
using Microsoft.Win32;
using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// (written from its caller, the EDE import dialog's Browse command): a system file dialog shown
    /// from a dialog logic; the action takes the dialog when a file was chosen, nothing runs when cancelled.
    /// </summary>
    internal static class CommonDialogExtensions
    {
        public static void ShowDialog<TResult, T>(this DialogLogicBase<TResult> owner, T dialog, Action<T> onChosen) where T : CommonDialog
        {
            if (dialog.ShowDialog() == true)
                onChosen(dialog);
        }
    }
}
