namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure;
    using System;
    using System.Windows.Input;

    public partial class OpenDialogPropertyViewWrapper<T>
    {
        /// <summary>
        /// Offers OpenDialog (while the property is writable): it shows the dialog the factory
        /// makes for the target in an OK/Cancel frame; the result or the cancel is handed to the
        /// callbacks, then the value is read again (public, its button labels optional, as 424's generic
        /// parser rules call it).
        /// </summary>
        public OpenDialogPropertyViewWrapper(SimplePropertyView<T> view, Func<object, SimplePropertyGridRules<T>, IDialogLogic<T>> dialogFactory, Action<object, SimplePropertyGridRules<T>, T> onResult, Action<object, SimplePropertyGridRules<T>> onCancel, string title, string okButtonLabel = null, string cancelButtonLabel = null, bool invokeDirectly = false)
            : base(view)
        {
            this.DisplayName = title;
            this.OpenDialogCommand = new RoutedCommandModel<object>(
                OpenDialogPropertyViewWrapperCommands.OpenDialog,
                x => DialogLogicExtension.Show<T>(
                    dialogFactory(this.WrappedItem, this.Rules),
                    title,
                    result =>
                    {
                        if (onResult != null)
                            onResult(this.WrappedItem, this.Rules, result);
                        this.RefreshValue();
                    },
                    () =>
                    {
                        if (onCancel != null)
                            onCancel(this.WrappedItem, this.Rules);
                        this.RefreshValue();
                    },
                    okButtonLabel, cancelButtonLabel, invokeDirectly),
                x => this.IsWritable);
            this.OpenCommand = this.OpenDialogCommand;
            this.CommandList.Add(this.OpenDialogCommand);
        }

        /// <summary>
        /// A view of the target's property under the rules given; the derived views set
        /// OpenCommand.
        /// </summary>
        protected OpenDialogPropertyViewWrapper(object target, SimplePropertyGridRules<T> rules, string invokeLabel, string displayName)
            : base(new SimplePropertyView<T>(target, rules == null ? null : rules.Property))
        {
            this.InvokeLabel = invokeLabel;
            this.DisplayName = displayName;
            if (rules != null)
                rules.ApplyToView(this);
        }

        /// <summary>The command that opens the dialog.</summary>
        public ICommand OpenCommand { get; protected set; }

        /// <summary>The label of the button that opens the dialog.</summary>
        public string InvokeLabel { get; protected set; }

        /// <summary>The property's name as the dialog's title shows it.</summary>
        public string DisplayName { get; protected set; }
    }
}
