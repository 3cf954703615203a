using System;
using System.Windows.Forms;
using RALROVO.Core.Extensibility;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Written from its callers (the IDE's browse-for-location commands in 255, 312, 377, 393,
    /// 419): a folder picker shown as a WPF common dialog (Microsoft.Win32.CommonDialog, as the property
    /// grid's open-dialog wrapper takes it, and ICommonDialog, as ShowCommonDialog shows it), opening at
    /// FolderPath under the caption Title and giving the chosen folder in FolderPath. It shows the
    /// system folder browser (the shell-dialog interop beside it, IShellItem, never came whole).
    /// </summary>
    public class FolderBrowserDialog : Microsoft.Win32.CommonDialog, ICommonDialog
    {
        public string Title { get; set; }

        public string FolderPath { get; set; }

        public override void Reset()
        {
            Title = null;
            FolderPath = null;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title ?? string.Empty, SelectedPath = FolderPath ?? string.Empty })
            {
                if (dialog.ShowDialog(new OwnerWindow(hwndOwner)) != System.Windows.Forms.DialogResult.OK)
                    return false;
                FolderPath = dialog.SelectedPath;
                return true;
            }
        }

        private sealed class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
