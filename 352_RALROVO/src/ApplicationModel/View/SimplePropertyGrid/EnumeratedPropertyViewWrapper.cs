namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides special behaviour to a simple property view by wrapping it.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the wrapped property.
    /// </typeparam>
    public class EnumeratedPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>
    {
        /// <summary>
        /// The generator for the options. 
        /// </summary>
        private Func<object, IEnumerable<T>> m_OptionGenerator;

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        public override string ViewName
        {
            get { return "enumerated"; }
        }

        /// <summary>
        /// Gets the options for the property view.
        /// </summary>
        public IEnumerable<T> Options
        {
            get
            {
                // The generator is called on every read, so the options always follow the current
                // wrapped item.
                return this.m_OptionGenerator(this.WrappedItem);
            }
        }

        /// <summary>
        /// Updates the options with the specified rules.
        /// </summary>
        protected internal override void Refresh()
        {
            base.Refresh();
            this.RaisePropertyChanged("Options");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumeratedPropertyViewWrapper&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">
        /// The view to wrap.
        /// </param>
        public EnumeratedPropertyViewWrapper(SimplePropertyView<T> view)
            : base(view)
        { }

        /// <summary>
        /// Sets the options generator before the rules are set.
        /// </summary>
        /// <param name="rules">
        /// The rules to set. The rules parameter is the original set of rules
        /// </param>
        protected internal override void SetRulesInternal(SimplePropertyGridRules<T> rules)
        {
            // The generator is captured before the rules are passed down the chain.
            this.m_OptionGenerator = rules.OptionGenerator;
            base.SetRulesInternal(rules);
        }

        /// <summary>
        /// Resets the rules to no rules or empty values.
        /// </summary>
        public override void ResetRulesAndTarget()
        {
            base.ResetRulesAndTarget();
            // After a reset Options yields an empty sequence rather than calling a generator left
            // over from the old rules.
            this.m_OptionGenerator = _ => Enumerable.Empty<T>();
        }
    }
}
