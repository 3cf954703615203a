namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Extensions;
    using System;
    using System.Linq;

    /// <summary>
    /// Decorator for a simple property that have an associated list of suggestions.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the property.
    /// </typeparam>
    public class SuggestionsPropertyViewWrapper<T> : SimplePropertyViewWrapper<T>, IActivable
    {
        /// <summary>
        /// The subscription for suggestion change notification. Must be destroyed
        /// when the view is destroyed or the object is likely to get stuck in memory.
        /// </summary>
        private IDisposable m_Subscription;

        /// <summary>
        /// The suggestions view that is attached to this view.
        /// </summary>
        private ISelectorView<T> m_SuggestionsView;

        /// <summary>
        /// The factory method for the suggestions view.
        /// </summary>
        private Func<object, ISelectorView<T>> m_SuggestionsGenerator;

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>
        /// The name of the view.
        /// </value>
        public override string ViewName
        {
            get { return "suggestions"; }
        }

        /// <summary>
        /// Gets the suggestions view.
        /// </summary>
        /// <value>
        /// The suggestions view.
        /// </value>
        public ISelectorView<T> SuggestionsView
        {
            get
            {
                return m_SuggestionsView;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SuggestionsPropertyViewWrapper{T}"/> class that
        /// attaches to the specified wrapped view and utilizes the specified view model
        /// as the suggestion list.
        /// </summary>
        /// <param name="wrapped">
        /// The property view to wrap.
        /// </param>
        /// <param name="suggestionsGenerator">
        /// The generator for a user-editable function that if invoked can provide view that advertises suggestions for
        /// this view.
        /// </param>
        public SuggestionsPropertyViewWrapper(SimplePropertyView<T> wrapped, Func<object, ISelectorView<T>> suggestionsGenerator)
            : base(wrapped)
        {
            this.m_SuggestionsGenerator = suggestionsGenerator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SuggestionsPropertyViewWrapper{T}"/> class that
        /// attaches to the specified wrapped view and utilizes the specified view model
        /// as the suggestion list.
        /// </summary>
        /// <param name="wrapped">
        /// The property view to wrap.
        /// </param>
        /// <param name="suggestions">
        /// The view that advertises suggestions for this view.
        /// </param>
        public SuggestionsPropertyViewWrapper(SimplePropertyView<T> wrapped, ISelectorView<T> suggestions)
            : this(wrapped, wrappedItem => suggestions)
        { }

        /// <summary>
        /// Resets the rules and the target and ends the subscription to the suggestions.
        /// </summary>
        public override void ResetRulesAndTarget()
        {
            base.ResetRulesAndTarget();
            this.OnDeactivated();
        }

        /// <summary>
        /// Responds to the fact that this view is activated.
        /// </summary>
        protected override void OnActivated()
        {
            // Selection is cleared before the subscription below is created, so this clear does
            // not write a default value back through the Value setter.
            this.SuggestionsView.SelectedItemsList.Clear();
            // Preselection runs before subscribing as well, so setting SelectedItem here does not
            // reach the handler and the property is only written once, explicitly, inside
            // HandlePreselection.
            this.HandlePreselection();
            this.m_Subscription = ((System.Collections.Specialized.INotifyCollectionChanged)this.SuggestionsView.SelectedItems).AddCollectionChangedHandler(
                (sender, args) =>
                {
                    // Only the first selected suggestion becomes the value; an empty selection
                    // writes default(T).
                    this.Value = this.SuggestionsView.SelectedItems.FirstOrDefault();
                });
        }

        /// <summary>
        /// Tries to select the suggestion equal to the current value while keeping the user's
        /// filter text. If the match is hidden by the filter, the text is cleared and the search is
        /// retried over the unfiltered list.
        /// </summary>
        private void HandlePreselection()
        {
            string oldFilterText = this.SuggestionsView.FilterText;
            T oldValue = this.Value;
            this.SuggestionsView.SelectedItem = null;
            bool appendTextDirectly = true;
            if (oldValue != null)
            {
                bool found = this.SuggestionsView.FilteredItems.Any(i => object.Equals(oldValue, i));
                T preselected = this.SuggestionsView.FilteredItems
                    .FirstOrDefault(i => object.Equals(oldValue, i));
                if (!found)
                {
                    // Clearing the text widens FilteredItems so the current value can be found;
                    // the old filter is dropped so it is not restored over the match.
                    this.SuggestionsView.Text = null;
                    oldFilterText = null;
                    found = this.SuggestionsView.FilteredItems.Any(i => object.Equals(oldValue, i));
                    preselected = this.SuggestionsView.FilteredItems
                        .FirstOrDefault(i => object.Equals(oldValue, i));
                }
                if (found)
                {
                    appendTextDirectly = false;
                    this.SuggestionsView.SelectedItem = preselected;
                    // Only a non-empty filter is restored, so an empty filter does not overwrite
                    // the text set by selecting the item.
                    if (!string.IsNullOrEmpty(oldFilterText))
                    {
                        this.SuggestionsView.Text = oldFilterText;
                    }
                    this.Value = preselected;
                }
            }
            // Reached when the value is null or no suggestion equals it; the text field keeps the
            // old filter or is cleared.
            if (appendTextDirectly)
            {
                if (!string.IsNullOrEmpty(oldFilterText))
                {
                    this.SuggestionsView.Text = oldFilterText;
                }
                else
                {
                    this.SuggestionsView.Text = null;
                }
            }
        }

        /// <summary>
        /// Responds to the fact that this view is deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            if (m_Subscription != null)
            {
                // The subscription keeps this view reachable from the suggestions collection, so
                // it must be released on deactivation and on reset.
                m_Subscription.Dispose();
            }
            m_Subscription = null;
        }

        /// <summary>
        /// Creates the Suggestions view before the underlying view model is set.
        /// </summary>
        protected override void AfterTargetSetBeforeRefresh()
        {
            // The suggestions view is rebuilt for each new target, before the base class forwards
            // the target to the wrapped view, so that activation always sees the view for the
            // current item.
            this.m_SuggestionsView = this.m_SuggestionsGenerator(this.WrappedItem);
            base.AfterTargetSetBeforeRefresh();
        }
    }
}
