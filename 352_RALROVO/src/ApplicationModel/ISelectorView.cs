using RALROVO.Core.Collections;
using System;
using System.ComponentModel;

namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Extends selection with text entry, filtering and suggestions.
    /// </summary>
    public interface ISelectorView<out T> : ISelector<T>, INotifyPropertyChanged
    {
        string Text { get; set; }

        string FilterText { get; set; }

        IObservableEnumerable<T> FilteredItems { get; }

        IObservableEnumerable<T> SuggestedItems { get; }

        event EventHandler Initialized;
    }

    /// <summary>
    /// The selectors that compare an item's name with a text as their filter does (AppCore's
    /// <c>SelectorView</c>s).
    /// </summary>
    public interface ISelectorNameComparer
    {
        bool CompareName(object item, string text, bool exact);
    }

    public static class SelectorViewNameExtensions
    {
        /// <summary>
        /// (written from the dialogs of 424, 312, 315 and 332): whether the item's name matches the text
        /// as the selector's filter matches it (case ignored, the text within the name), or with
        /// <paramref name="exact"/> the whole name; a selector that doesn't compare names compares the item's text.
        /// </summary>
        public static bool CompareName<T>(this ISelectorView<T> selector, T item, string text, bool exact = false)
        {
            if (selector is ISelectorNameComparer comparer)
                return comparer.CompareName(item, text, exact);
            var name = (item?.ToString() ?? string.Empty).ToLowerInvariant();
            var lower = (text ?? string.Empty).ToLowerInvariant();
            return exact ? name == lower : name.Contains(lower);
        }
    }
}
