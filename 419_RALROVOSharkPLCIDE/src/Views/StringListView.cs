using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// An editable list of names (a task's programs, an event task's variables, a mapping), written
    /// from its callers and <see cref="StringListViewFactory"/>: each row is a <see cref="StringView{T}"/>
    /// over an item; rows are added from the suggestions selector (a picked suggestion, or typed text)
    /// and deleted through <see cref="StringListViewCommands"/>. Edits mark the list changed;
    /// <see cref="CommitChanges"/> hands them to the owner's callback, <see cref="DiscardChanges"/>
    /// reloads the rows from the owner's values.
    /// </summary>
    public class StringListView<T, TSuggestion> : ViewModelBase, IChild<object>, IEditable
        where T : class
    {
        private readonly Func<TSuggestion, T> m_FromSuggestion;
        private readonly Func<T, TSuggestion> m_ToSuggestion;
        private readonly Func<T, string> m_NameConverter;
        private readonly Func<string, T> m_ModelConverter;
        private readonly Action m_CommitChange;
        private readonly Func<T[]> m_OriginalValues;
        private bool m_HasChange;
        private bool m_Loading;

        public StringListView(ISelectorView<TSuggestion> suggestions,
                              Func<TSuggestion, T> fromSuggestion,
                              Func<T, TSuggestion> toSuggestion,
                              Func<T, string> nameConverter,
                              Func<string, T> modelConverter,
                              Action commitChange,
                              Func<T[]> originalValues)
        {
            Suggestions = suggestions;
            m_FromSuggestion = fromSuggestion;
            m_ToSuggestion = toSuggestion;
            m_NameConverter = nameConverter;
            m_ModelConverter = modelConverter;
            m_CommitChange = commitChange ?? (() => { });
            m_OriginalValues = originalValues ?? (() => new T[0]);

            ParentInfo = new ParentInfo();
            Children = new ObservableCollectionEx<StringView<T>>();
            Children.CollectionChanged += OnChildrenChanged;
            ContextsList.Add(this);
            Load();

            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(StringListViewCommands.AddItem, AddItem, x => x != null),
                new RoutedCommandModel<object>(StringListViewCommands.Delete, Delete, x => x != null),
            });
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        /// <summary>What can be added: the selector the add row offers.</summary>
        public ISelectorView<TSuggestion> Suggestions { get; private set; }

        public ObservableCollectionEx<StringView<T>> Children { get; private set; }

        /// <summary>The rows' items as suggestions (the selector's current values).</summary>
        public IEnumerable<TSuggestion> Values => Children.Select(x => m_ToSuggestion(x.WrappedItem));

        public bool HasChange
        {
            get { return m_HasChange; }
            private set { DoPropertyChange(ref m_HasChange, nameof(HasChange), value); }
        }

        /// <summary>Adds a picked suggestion, or the item the typed text names.</summary>
        private void AddItem(object parameter)
        {
            T item = parameter is TSuggestion suggestion ? m_FromSuggestion(suggestion)
                   : parameter is string text ? (string.IsNullOrWhiteSpace(text) ? null : m_ModelConverter(text))
                   : null;
            if (item != null)
                Children.Add(CreateRow(item));
        }

        /// <summary>Deletes the row, or each row of a selection.</summary>
        private void Delete(object parameter)
        {
            var rows = parameter is IEnumerable many && !(parameter is string)
                ? many.OfType<StringView<T>>().ToArray()
                : new[] { parameter as StringView<T> };
            foreach (var row in rows.Where(x => x != null))
                Children.Remove(row);
        }

        private StringView<T> CreateRow(T item)
        {
            var row = StringView.Create(item, m_NameConverter, m_ModelConverter, () => HasChange = true);
            ((ParentInfo)row.ParentInfo).Parent = this;
            return row;
        }

        private void Load()
        {
            m_Loading = true;
            try
            {
                Children.Clear();
                foreach (var item in m_OriginalValues() ?? new T[0])
                    Children.Add(CreateRow(item));
            }
            finally
            {
                m_Loading = false;
            }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!m_Loading)
                HasChange = true;
        }

        public void CommitChanges()
        {
            m_CommitChange();
            HasChange = false;
        }

        public void DiscardChanges()
        {
            Load();
            HasChange = false;
        }
    }
}
