namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Decorator for a simple property that enables pre-commit modifications.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the property.
    /// </typeparam>
    public partial class EditablePropertyViewWrapper<T> : SimplePropertyViewWrapper<T>, IEditable, ILocallyCommandable
    {
        #region Private Properties
        /// <summary>
        /// The subscription for property change notification. Must be destroyed
        /// when the view is destroyed or the object is likely to get stuck in memory.
        /// </summary>
        IDisposable m_Subscription;

        /// <summary>
        /// The original setter.
        /// </summary>
        Action<object, T> m_OriginalSetter;
        /// <summary>
        /// The original getter.
        /// </summary>
        Func<object, T> m_OriginalGetter;

        /// <summary>
        /// Prevents notifications in property change.
        /// </summary>
        volatile bool m_SuppressNotification;

        /// <summary>
        /// Stores modifications to the value.
        /// </summary>
        T[] m_Value;

        /// <summary>
        /// Assigns all modifications from the first view node.
        /// </summary>
        bool m_AssignAllFromFirst;

        /// <summary>
        /// Backup for discarding changes.
        /// </summary>
        private T[] m_OriginalValue;

        /// <summary>
        /// Indicates the target property is empty and must be resuffeld. This
        /// is similar to Value == null but does not trigger a read of every target.
        /// </summary>
        volatile bool m_Empty;

        /// <summary>
        /// Set by direct edits of Value and by change notifications from the cloned working copies;
        /// it gates both commit and discard.
        /// </summary>
        private bool m_HasChange;
        private Func<T, T> m_CloneLogic;
        private Func<T, Action, IDisposable> m_SubscriptionLogic;
        #endregion

        #region Protected Properties
        /// <summary>
        /// Gets or sets the original value.
        /// </summary>
        /// <value>
        /// The original value.
        /// </value>
        protected T[] OriginalValue
        {
            get { return m_OriginalValue; }
            set { m_OriginalValue = value; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>
        /// The name of the view.
        /// </value>
        public override string ViewName
        {
            get { return "editable"; }
        }

        /// <summary>
        /// Gets whether the Validator defines an exception. This causes
        /// the View to auto-rollback.
        /// </summary>
        public bool HasException
        {
            get
            {
                return this.AllViews.Values.OfType<IValidatedPropertyViewWrapper>()
                                           .Select(validated => validated.ThrownException)
                                           .Where(exc => exc != null && !(exc is WarningException))
                                           .Any();
            }
        }


        /// <summary>
        /// Modifies the specified rules.
        /// </summary>
        /// <param name="rules">
        /// The rules to modify. The rules parameter is the original set of rules
        /// </param>
        /// <returns>
        /// The replacement rules.
        /// </returns>
        protected internal override SimplePropertyGridRules<T> ModifyRulesInternal(SimplePropertyGridRules<T> rules)
        {
            rules = base.ModifyRulesInternal(rules);
            // The unmodified getter and setter are kept so that commit and the re-read of
            // originals bypass the buffered rules built below.
            this.m_OriginalSetter = rules.Setter;
            this.m_OriginalGetter = rules.Getter;
            // Forces the next Getter or Setter call to reload the originals from the targets
            // before it touches the buffer.
            this.m_Empty = true;
            return new SimplePropertyGridRules<T>()
            {
                Setter = new Action<object, T>((w, value) =>
                    {
                        if (this.m_Empty)
                        {
                            // The originals are reloaded and fresh working copies are built before
                            // the edit is stored.
                            this.OriginalValue = Array.ConvertAll(SimplePropertyGrid.UnwrapTarget(this.WrappedItem), x => this.m_OriginalGetter(x));
                            this.m_Value = this.PrepareWorkingCopy(this.OriginalValue);
                            this.m_AssignAllFromFirst = false;
                            this.m_Empty = false;
                        }
                        // Writing through the wrapped item stands for the whole selection: every
                        // slot takes the value, and commit will copy the first slot to all
                        // targets.
                        if (object.ReferenceEquals(w, this.WrappedItem))
                        {
                            this.m_AssignAllFromFirst = true;
                            for (int i = 0; i < this.m_Value.Length; ++i)
                            {
                                this.m_Value[i] = value;
                            }
                        }
                        else if (SimplePropertyGrid.UnwrapTarget(this.WrappedItem).Length == this.m_Value.Length)
                        {
                            int i = Array.IndexOf(SimplePropertyGrid.UnwrapTarget(this.WrappedItem), w);
                            if (i >= 0)
                            {
                                this.m_Value[i] = value;
                            }
                        }
                        this.RaisePropertyChanged("Value");
                    }),
                Getter = new Func<object, T>((w) =>
                    {
                        // The originals are copied into fresh working copies, so edits never touch
                        // the objects held in OriginalValue.
                        if (this.m_Empty)
                        {
                            this.OriginalValue = Array.ConvertAll(SimplePropertyGrid.UnwrapTarget(this.WrappedItem), x => this.m_OriginalGetter(x));
                            this.m_Value = this.PrepareWorkingCopy(this.OriginalValue);
                            this.m_AssignAllFromFirst = false;
                        }
                        this.m_Empty = false;
                        if (object.ReferenceEquals(w, this.WrappedItem))
                        {
                            // An empty selection reads as default(T).
                            if (m_Value.Length == 0)
                            {
                                return default(T);
                            }
                            else
                            {
                                // The combined value is the common value if all slots are equal,
                                // otherwise default(T). For example, slots {3,3} read as 3, and
                                // slots {3,4} read as default (0 for int).
                                T candidate = m_Value[0];
                                for (int i = 1; i < m_Value.Length; ++i)
                                {
                                    if (!EqualityComparer<T>.Default.Equals(m_Value[i], candidate))
                                    {
                                        candidate = default(T);
                                        break;
                                    }
                                }
                                return candidate;
                            }
                        }
                        else if (SimplePropertyGrid.UnwrapTarget(WrappedItem).Length == m_Value.Length)
                        {
                            int i = Array.IndexOf(SimplePropertyGrid.UnwrapTarget(this.WrappedItem), w);
                            return i < 0 ? default(T) : m_Value[i];
                        }
                        else
                        {
                            return default(T);
                        }
                    })
            }.Combine(rules);
        }

        /// <summary>
        /// Prepares the single element in the working copy.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The working copy
        /// </returns>
        protected virtual T PrepareWorkingCopy(T value)
        {
            // A supplied clone function takes priority over ICloneable. A value of neither kind is
            // shared by reference, so editing it in place changes the target before commit.
            if (m_CloneLogic != null)
            {
                value = m_CloneLogic(value);
            }
            else if (value is ICloneable)
            {
                value = (T)((ICloneable)value).Clone();
            }
            return value;
        }

        /// <summary>
        /// Subscribes the dirty notifications from a copied value.
        /// </summary>
        /// <param name="value">
        /// The value to subscribe.
        /// </param>
        /// <returns>
        /// The resulting subscription.
        /// </returns>
        protected virtual IDisposable HookupToChange(T value)
        {
            IDisposable subscription = null;
            if (m_SubscriptionLogic != null)
            {
                // A supplied subscription function takes priority over INotifyPropertyChanged;
                // with neither, in-place edits of the copy do not set HasChange.
                subscription = m_SubscriptionLogic(value, () => this.HasChange = true);
            }
            else if (value is INotifyPropertyChanged)
            {
                subscription = ((INotifyPropertyChanged)value).AddPropertyChangedHandler(x => this.HasChange = true, String.Empty);
            }
            return subscription;
        }


        /// <summary>
        /// Prepares the working copy of the values in the current view. Detects the clone capability
        /// and if applicable uses it first, before attempting to see if both objects are the same in terms
        /// of equality.
        /// </summary>
        /// <param name="value">
        /// The value to prepare.
        /// </param>
        /// <returns>
        /// The replaced value.
        /// </returns>
        protected virtual T[] PrepareWorkingCopy(T[] value)
        {
            // The old copies' subscriptions are dropped first, so only the current working copies
            // can mark the view as changed.
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
            }
            m_Subscription = null;
            T[] duplicates = value.Select(PrepareWorkingCopy).ToArray();
            m_Subscription = duplicates.Select(x => HookupToChange(x)).ToDisposable();
            return duplicates;
        }

        /// <summary>
        /// Responds to a change of a property value.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the event.
        /// </param>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "Value")
            {
                // Value notifications raised during refresh are suppressed, so reloading from the
                // target is not counted as a user change.
                if (!this.m_SuppressNotification)
                {
                    HasChange = true;
                }
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Responds to the fact that a property has changed on the wrapped item.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property to update.
        /// </param>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (propertyName == Property.Name)
            {
                // An outside change to this property invalidates the buffer, so the next read
                // reloads from the targets.
                this.m_Empty = true;
            }
            base.OnWrappedItemPropertyChanged(propertyName);
        }

        /// <summary>
        /// Responds to the losing of focus.
        /// </summary>
        protected override void OnUnfocused()
        {
            // Losing focus throws away uncommitted edits; a commit has to happen while the editor
            // still has focus.
            this.DiscardChanges();
        }

        /// <summary>
        /// Updates the value of the view from the wrapped target.
        /// </summary>
        public override void RefreshValue()
        {
            // The previous suppression flag is restored instead of being cleared, so nested calls
            // keep an outer suppression in place.
            bool suppress = this.m_SuppressNotification;
            this.m_SuppressNotification = true;
            this.m_Empty = true;
            base.RefreshValue();
            this.m_SuppressNotification = suppress;
        }

        /// <summary>
        /// Suppress notifications before the target is set to avoid unnecessary
        /// change signals.
        /// </summary>
        protected override void AfterTargetSetBeforeRefresh()
        {
            // Suppression stays on until Refresh(bool) clears it, so the value loaded for a new
            // target does not set HasChange.
            this.m_SuppressNotification = true;
            base.AfterTargetSetBeforeRefresh();
        }

        /// <summary>
        /// Updates the property from the underlying setter.
        /// </summary>
        protected internal override void Refresh()
        {
            this.Refresh(true);
        }

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        /// <param name="resetHasChange">
        /// Whether to reset the has change status to false.
        /// </param>
        internal void Refresh(bool resetHasChange)
        {
            this.m_SuppressNotification = false;
            if (resetHasChange)
            {
                this.HasChange = false;
            }
            base.Refresh();
        }

        /// <summary>
        /// Resets the rules and the target and takes the current getter and setter as the original ones.
        /// </summary>
        public override void ResetRulesAndTarget()
        {
            base.ResetRulesAndTarget();
            this.m_OriginalGetter = this.Rules.Getter;
            this.m_OriginalSetter = this.Rules.Setter;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Commits the changes back to the target property.
        /// </summary>
        public void CommitChanges()
        {
            if (this.HasChange)
            {
                // A failed validation other than a WarningException rolls the edit back instead of
                // writing it.
                if (this.HasException)
                {
                    this.DiscardChanges();
                }
                else
                {
                    T[] values = this.m_Value;
                    var targets = SimplePropertyGrid.UnwrapTarget(this.WrappedItem);
                    // HasChange is cleared before the setters run, so notifications raised while
                    // writing do not leave the view dirty.
                    this.HasChange = false;
                    // Opens a command, change and attach context only when none is already open,
                    // so a commit inside an outer command joins that command.
                    using (CommandContext.Current == null ?
                        new CompoundDisposable<IDisposable>(
                            new CommandContext(BaseCommands.Ok, false),
                            new ChangeContext("changed_property"+this.Name),
                            new AttachContext()
                        ) : new CompoundDisposable<IDisposable>())
                    {
                        if (m_AssignAllFromFirst)
                        {
                            for (int i = 0; i < targets.Length; ++i)
                            {
                                // Each target gets its own copy of the shared value, so the
                                // targets do not share one mutable instance.
                                this.m_OriginalSetter(targets[i], this.PrepareWorkingCopy(values[0]));
                            }
                        }
                        else
                        {
                            for (int i = 0; i < targets.Length; ++i)
                            {
                                this.m_OriginalSetter(targets[i], values[i]);
                            }
                        }
                    }
                    // Reloads from the targets, so the buffer reflects what the setters actually
                    // stored.
                    this.RefreshValue();
                }
            }
        }

        /// <summary>
        /// Discards the changes back to the value.
        /// </summary>
        public void DiscardChanges()
        {
            if (this.HasChange)
            {
                // Fresh copies of the originals replace the buffer, so the backup itself is never
                // handed out for editing.
                this.m_Value = this.PrepareWorkingCopy(this.OriginalValue);
                this.RefreshValue();
                this.HasChange = false;
            }
        }

        /// <summary>
        /// Gets whether a change exists in the current value. The property is fully notifiable.
        /// </summary>
        public bool HasChange
        {
            get
            {
                return this.m_HasChange;
            }
            protected set
            {
                this.DoPropertyChange(ref m_HasChange, "HasChange", value);
            }
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// Executes the commit command.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter.
        /// </param>
        private void ExecuteCommit(object parameter)
        {
            this.CommitChanges();
        }

        /// <summary>
        /// Determines whether the commit command can be executed.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter.
        /// </param>
        /// <returns>
        /// True if there is a valid change on a writable property.
        /// </returns>
        private bool CanExecuteCommit(object parameter)
        {
            return this.HasChange && this.IsWritable && !this.HasException;
        }

        /// <summary>
        /// Executes the discard command.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter.
        /// </param>
        private void ExecuteDiscard(object parameter)
        {
            this.DiscardChanges();
        }
        #endregion
    }
}
