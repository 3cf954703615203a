namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure;
    using System;
    using Microsoft.Win32;

    public partial class OpenDialogPropertyViewWrapper<T>
    {
        /// <summary>
        /// Offers OpenDialog (while the property is writable) through a system file dialog: when
        /// the dialog is accepted, onAccepted gets the dialog and the wrapped item, then the value
        /// is read again.
        /// </summary>
        public OpenDialogPropertyViewWrapper(SimplePropertyView<T> view, CommonDialog dialog, Action<CommonDialog, object> onAccepted)
            : base(view)
        {
            this.OpenDialogCommand = new RoutedCommandModel<object>(
                OpenDialogPropertyViewWrapperCommands.OpenDialog,
                x =>
                {
                    if (dialog.ShowDialog() == true)
                    {
                        onAccepted(dialog, this.WrappedItem);
                        this.RefreshValue();
                    }
                },
                x => this.IsWritable);
            this.OpenCommand = this.OpenDialogCommand;
            this.CommandList.Add(this.OpenDialogCommand);
        }
    }
}
