namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines a list of possible options.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the wrapped property.
    /// </typeparam>
    public class EnumeratedPropertyView<T> : SimplePropertyView<T>, ICommandable
    {
        /// <summary>
        /// The generator for the options. 
        /// </summary>
        private Func<object, IEnumerable<T>> m_OptionGenerator;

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
            // Options is raised after the base refresh so that listeners read the options for the
            // refreshed target.
            this.RaisePropertyChanged("Options");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumeratedPropertyView{T}"/> class.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="property">
        /// The property.
        /// </param>
        public EnumeratedPropertyView(object target, PropertyDefinitionBase property)
            : base(target, property)
        { }

        /// <summary>
        /// Sets the options generator before the rules are set.
        /// </summary>
        /// <param name="rules">
        /// The rules to set. The rules parameter is the original set of rules
        /// </param>
        protected internal override void SetRulesInternal(SimplePropertyGridRules<T> rules)
        {
            // The generator is captured before the base class applies the rules, so that anything
            // the base call triggers can already read Options.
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
