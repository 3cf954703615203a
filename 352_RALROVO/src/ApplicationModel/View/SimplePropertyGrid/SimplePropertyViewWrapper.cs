namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides special behaviour to a simple property view without changing
    /// the view's core architecture.
    /// </summary>
    /// <typeparam name="T">
    /// The common type of the wrapped properties.
    /// </typeparam>
    public class SimplePropertyViewWrapper<T> : SimplePropertyView<T>
    {
        /// <summary>
        /// The view property that is being wrapped.
        /// </summary>
        public SimplePropertyView WrappedView
        {
            get;
            private set;
        }

        /// <summary>
        /// Refreshes specifically the rules values.
        /// </summary>
        public override void RefreshValue()
        {
            // The inner view is refreshed first so that this decorator reads state that has
            // already been updated.
            this.WrappedView.RefreshValue();
            base.RefreshValue();
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        protected internal override void Refresh()
        {
            this.WrappedView.Refresh();
            base.Refresh();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SimplePropertyViewWrapper&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">
        /// The view to wrap.
        /// </param>
        protected SimplePropertyViewWrapper(SimplePropertyView<T> view)
            : base(view.WrappedItem, view.Property)
        {
            this.WrappedView = view;
            // The wrapped view records this decorator as its parent, which lets inner views find
            // the outermost view's AllViews.
            view.ParentInfo.ParentSetter = this;
            // Built lazily because the parent chain is only complete after every decorator has
            // been constructed.
            AllViewsLazy = new Lazy<IDictionary<string, SimplePropertyView>>(() =>
            {
                SimplePropertyView topMost = ParentInfo.Parent as SimplePropertyView;
                // Every decorator in a chain returns the outermost view's map, so all of them
                // share one lookup.
                if (topMost != null) return topMost.AllViews;
                SimplePropertyViewWrapper<T> next = this;
                Dictionary<string, SimplePropertyView> all = new Dictionary<string, SimplePropertyView>();
                do
                {
                    SimplePropertyViewWrapper<T> current = next;
                    // The walk goes from outside to inside and the first entry wins, so an outer
                    // decorator takes a name or role before an inner one that uses the same key.
                    if (!all.ContainsKey(current.ViewName))
                    {
                        all[current.ViewName] = current;
                    }
                    foreach (string role in current.ViewRole)
                    {
                        if (!all.ContainsKey(role))
                        {
                            all[role] = current;
                        }
                    }
                    // The walk stops at the first wrapped view that is not a decorator; that
                    // innermost view is not put in the map.
                    next = current.WrappedView as SimplePropertyViewWrapper<T>;
                } while (next != null);
                return new DefaultValueDictionary<string, SimplePropertyView>()
                {
                    Wrapped = all
                };
            });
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
            // The inner view modifies the rules first, and this decorator wraps its result. The
            // outermost decorator's setter therefore runs first and calls inward.
            return base.ModifyRulesInternal(this.WrappedView.ModifyRules(rules));
        }

        /// <summary>
        /// Sets the rules internal.
        /// </summary>
        /// <param name="rules">
        /// The rules to set. The rules parameter is the original set of rules
        /// </param>
        protected internal override void SetRulesInternal(SimplePropertyGridRules<T> rules)
        {
            // The inner view receives the rules before this view stores them.
            this.WrappedView.SetRules(rules);
            base.SetRulesInternal(rules);
        }

        /// <summary>
        /// Sets the target before the data is refreshed.
        /// </summary>
        protected override void AfterTargetSetBeforeRefresh()
        {
            // The base method is not called; this only forwards the target to the inner view, and
            // each override in the chain runs its own work around this call.
            this.WrappedView.SetTarget(this.WrappedItem, this.Property);
        }

        /// <summary>
        /// Resets the rules to no rules or empty values.
        /// </summary>
        public override void ResetRulesAndTarget()
        {
            base.ResetRulesAndTarget();
            // The outer view is reset before the inner one, the reverse of the order used when
            // refreshing.
            this.WrappedView.ResetRulesAndTarget();
        }
    }
}
