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
}
