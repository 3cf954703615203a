namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure;
    using System;

    public partial class OpenDialogPropertyViewWrapper<T>
    {
        /// <summary>
        /// The form 419's ST type descriptors call: the dialog's title is made from the
        /// target when the dialog opens; the value is read again when it closes. 375's daylight editor
        /// gives no title factory (the property's display name is the title).
        /// </summary>
        public OpenDialogPropertyViewWrapper(SimplePropertyView<T> view, Func<object, SimplePropertyGridRules<T>, IDialogLogic<T>> dialogFactory, Func<object, string> titleFactory = null)
            : base(view)
        {
            this.OpenDialogCommand = new RoutedCommandModel<object>(
                OpenDialogPropertyViewWrapperCommands.OpenDialog,
                x => DialogLogicExtension.Show<T>(
                    dialogFactory(this.WrappedItem, this.Rules),
                    titleFactory != null ? titleFactory(this.WrappedItem) : this.DisplayName,
                    result => this.RefreshValue(),
                    () => this.RefreshValue()),
                x => this.IsWritable);
            this.OpenCommand = this.OpenDialogCommand;
            this.CommandList.Add(this.OpenDialogCommand);
        }
    }
}
