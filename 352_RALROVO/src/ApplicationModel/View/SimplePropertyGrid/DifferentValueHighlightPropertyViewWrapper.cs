namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Determines whether the selected multiple property values are the same.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the wrapped property.
    /// </typeparam>
    public class DifferentValueHighlightPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>
    {
        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>
        /// The name of the view.
        /// </value>
        public override string ViewName
        {
            get { return "diff"; }
        }

        /// <summary>
        /// Determines whether the selected values are the same.
        /// </summary>
        public bool ValuesDiffer
        {
            get
            {
                // With no targets the values are reported as equal. With one target the loop
                // compares it only against itself, which also gives false.
                var targets = SimplePropertyGrid.UnwrapTarget(this.WrappedItem);
                if (targets.Length != 0)
                {
                    // The first target is compared with itself as well; this is harmless because
                    // the loop only stops at a mismatch.
                    T first = Rules.Getter(targets[0]);
                    EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;
                    foreach (object target in targets)
                    {
                        if (!equalityComparer.Equals(Rules.Getter(target),first))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DifferentValueHighlightPropertyViewWrapper{T}"/> class.
        /// </summary>
        /// <param name="view">
        /// The view to wrap.
        /// </param>
        public DifferentValueHighlightPropertyViewWrapper(SimplePropertyView<T> view)
            : base(view)
        { }

        /// <summary>
        /// Refreshes the value of multiple selected properties.
        /// </summary>
        public override void RefreshValue()
        {
            base.RefreshValue();
            this.RaisePropertyChanged("ValuesDiffer");
        }

        /// <summary>
        /// Notifies that the underlying value has changed.
        /// </summary>
        protected override void AfterTargetSetBeforeRefresh()
        {
            base.AfterTargetSetBeforeRefresh();
            this.RaisePropertyChanged("ValuesDiffer");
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
            return new SimplePropertyGridRules<T>()
            {
                Setter = new Action<object, T>((w, oldValue) =>
                    {
                        // ValuesDiffer is raised after each write, because writing to one of
                        // several targets can change whether the values differ.
                        rules.Setter(w, oldValue);
                        this.RaisePropertyChanged("ValuesDiffer");
                    })
            }.Combine(rules);
        }
    }
}
