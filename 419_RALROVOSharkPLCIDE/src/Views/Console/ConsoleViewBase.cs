namespace RALROVO.SharkPLC.IDE.Views.Console {
    #region using

    using System.Collections.Specialized;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Events;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Logging;
    using Microsoft.Practices.Composite.Presentation.Events;

    #endregion

    /// <summary>
    /// A console pane over trace entries of one type (the class never came; written from its
    /// subclass ResultsView and its string sibling TextConsoleViewBase2). As the sibling does, every
    /// ApplicationEvents.TraceEvent of type T goes to OnEntry on the UI thread, and the subclass adds it to
    /// Entries; Children holds each entry's "console" view (ResultsView registers ResultsEntryView as
    /// that view of its entries), in the order of Entries.
    /// </summary>
    public abstract class ConsoleViewBase<T> : ListViewModelBase<IViewModel> where T : TraceEntry {
        private readonly ObservableCollectionImpl<T> m_Entries = new ObservableCollectionImpl<T>();

        public IObservableList<T> Entries {
            get { return m_Entries; }
        }

        protected ConsoleViewBase() {
            var children = new ObservableCollectionImpl<IViewModel>();
            Children = children;
            m_Entries.CollectionChanged += (s, e) => {
                if (e.Action == NotifyCollectionChangedAction.Reset) {
                    children.Clear();
                    foreach (var entry in m_Entries)
                        children.Add(ViewsManager.GetView("console", entry));
                    return;
                }
                if (e.OldItems != null)
                    for (var i = 0; i < e.OldItems.Count; i++)
                        children.RemoveAt(e.OldStartingIndex);
                if (e.NewItems != null)
                    for (var i = 0; i < e.NewItems.Count; i++)
                        children.Insert(e.NewStartingIndex + i, ViewsManager.GetView("console", e.NewItems[i]));
            };
            ApplicationEvents.TraceEvent.Subscribe(x => OnEntry((T)x), ThreadOption.UIThread, x => x is T);
        }

        protected abstract void OnEntry(T entry);
    }
}
