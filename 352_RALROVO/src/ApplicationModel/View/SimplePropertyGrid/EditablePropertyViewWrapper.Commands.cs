namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Infrastructure;
    using System;

    public partial class EditablePropertyViewWrapper<T>
    {
        public EditablePropertyViewWrapper(SimplePropertyView<T> view)
            : this(view, null, null)
        {
        }

        /// <summary>The form with a clone logic and no subscription logic (419's callers).</summary>
        public EditablePropertyViewWrapper(SimplePropertyView<T> view, Func<T, T> cloneLogic)
            : this(view, cloneLogic, null)
        {
        }

        /// <summary>
        /// The edits are made on working copies (made by the clone logic, else ICloneable) and
        /// written to the targets on Ok (commit), thrown away on Cancel (discard).
        /// </summary>
        public EditablePropertyViewWrapper(SimplePropertyView<T> view, Func<T, T> cloneLogic, Func<T, Action, IDisposable> subscriptionLogic)
            : base(view)
        {
            this.m_CloneLogic = cloneLogic;
            this.m_SubscriptionLogic = subscriptionLogic;
            this.CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Ok, this.ExecuteCommit, this.CanExecuteCommit));
            this.CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Cancel, this.ExecuteDiscard, x => this.HasChange));
        }
    }
}
