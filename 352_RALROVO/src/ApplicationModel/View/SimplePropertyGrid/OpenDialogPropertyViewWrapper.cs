namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Extensions;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Input;
    using RALROVO.Core.Extensibility;

    /// <summary>
    /// Command implementations of the command wrapper.
    /// </summary>
    public static class OpenDialogPropertyViewWrapperCommands
    {
        /// <summary>
        /// Defines the routed command for the dialog bringer.
        /// </summary>
        [Export]
        public readonly static RoutedCommand OpenDialog = new RoutedCommand("OpenDialog", typeof(OpenDialogPropertyViewWrapperCommands));
    }

    /// <summary>
    /// Decorator for a simple property that allows the property to be
    /// edited by opening a dialog.
    /// </summary>
    public partial class OpenDialogPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>, ILocallyCommandable
    {
        /// <summary>
        /// Gets the custom-defined view name.
        /// </summary>
        public override string ViewName
        {
            get { return "opendialog"; }
        }

        /// <summary>
        /// Gets or sets the dialog bringer.
        /// </summary>
        /// <value>
        /// The dialog bringer.
        /// </value>
        public RoutedCommandModel<object> OpenDialogCommand
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets whether the currently wrapped view is editable.
        /// </summary>
        public bool IsWrappedViewEditable
        {
            get;
            protected set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenDialogPropertyViewWrapper{T}"/> class.
        /// </summary>
        /// <param name="view">
        /// The view to wrap.
        /// </param>
        /// <param name="isWrappedItemEditable">
        /// Whether the wrapped view item is editable.
        /// </param>
        /// <param name="dialogFactory">
        /// The dialog factory takes an instance of the wrapped view to base the dialog off of but can also return
        /// a new instance.
        /// </param>
        /// <param name="onResult">
        /// The action to perform once the dialog has been accepted.
        /// </param>
        /// <param name="onCancel">
        /// The action to perform once the dialog has been cancelled.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="okButtonLabel">
        /// The custom label of the okay button if not OK.
        /// </param>
        /// <param name="cancelButtonLabel">
        /// The custom label of the cancel button if not Cancel.
        /// </param>
        /// <param name="invokeDirectly">
        /// If this parameter is set to true, the dialog will be closed right after entering it
        /// </param>
        public OpenDialogPropertyViewWrapper(SimplePropertyView<T> view, bool isWrappedItemEditable, Func<object, SimplePropertyGridRules<T>, IDialogLogic<T>> dialogFactory, Action<object, SimplePropertyGridRules<T>, T> onResult, Action<object, SimplePropertyGridRules<T>> onCancel, string title, string okButtonLabel, string cancelButtonLabel, bool invokeDirectly = false)
            : this(view, dialogFactory, onResult, onCancel, title, okButtonLabel, cancelButtonLabel, invokeDirectly)
        {
            this.IsWrappedViewEditable = isWrappedItemEditable;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenDialogPropertyViewWrapper&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">
        /// The view to wrap.
        /// </param>
        protected OpenDialogPropertyViewWrapper(SimplePropertyView<T> view)
            : base(view)
        { }

        /// <summary>
        /// Updates the view.
        /// </summary>
        protected internal override void Refresh()
        {
            base.Refresh();
        }
    }
}
