// Stand-in for Bindable.Linq: IBindableCollection<T> queries built with AsBindable/Select/Where/
// OfType/Concat that follow their sources: each change of a source collection (or of a property a
// WithDependency names) makes the query re-read its sources and raise a Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Bindable.Linq.Dependencies;

namespace Bindable.Linq
{
    public interface IBindableCollection : IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        int Count { get; }
    }

    public interface IBindableCollection<TElement> : IBindableCollection, IEnumerable<TElement>
    {
    }

    public interface IBindableQuery : IBindableCollection
    {
        void Refresh();
    }

    public interface IBindableQuery<TElement> : IBindableQuery, IBindableCollection<TElement>
    {
    }

    /// <summary>A live query: its items are what the evaluator gives over the current state of its sources.</summary>
    public class BindableQuery<TElement> : IBindableQuery<TElement>
    {
        private readonly Func<IEnumerable<TElement>> m_Evaluate;
        private readonly List<INotifyCollectionChanged> m_Sources = new List<INotifyCollectionChanged>();
        private readonly List<IDependencyDefinition> m_Dependencies = new List<IDependencyDefinition>();
        private List<TElement> m_Items;

        public BindableQuery(Func<IEnumerable<TElement>> evaluate, params object[] sources)
        {
            m_Evaluate = evaluate;
            foreach (var s in sources.OfType<INotifyCollectionChanged>())
            {
                m_Sources.Add(s);
                s.CollectionChanged += OnSourceChanged;
            }
        }

        internal BindableQuery<TElement> AddDependency(IDependencyDefinition definition)
        {
            m_Dependencies.Add(definition);
            definition.Changed += (s, e) => Refresh();
            return this;
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) { Refresh(); }

        private List<TElement> Items { get { return m_Items ?? (m_Items = m_Evaluate().ToList()); } }

        public int Count { get { return Items.Count; } }

        public void Refresh()
        {
            m_Items = null;
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            var p = PropertyChanged;
            if (p != null) p(this, new PropertyChangedEventArgs("Count"));
        }

        public IEnumerator<TElement> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            foreach (var s in m_Sources) s.CollectionChanged -= OnSourceChanged;
            m_Sources.Clear();
        }
    }

    public static class BindableEnumerable
    {
        public static IBindableCollection<TSource> AsBindable<TSource>(this IEnumerable<TSource> source)
        {
            var already = source as IBindableCollection<TSource>;
            return already ?? new BindableQuery<TSource>(() => source, source);
        }

        public static IBindableCollection<TResult> AsBindable<TSource, TResult>(this IEnumerable<TSource> source) where TResult : TSource
        {
            return new BindableQuery<TResult>(() => source.OfType<TResult>(), source);
        }

        public static IBindableCollection<TSource> AsBindable<TSource>(this IEnumerable source)
        {
            return new BindableQuery<TSource>(() => source.Cast<TSource>(), source);
        }

        /// <summary>
        /// The selector is a plain delegate, so a change to an item's property does not re-project
        /// that item; only source collection changes and WithDependency trigger a re-read. Bindable
        /// LINQ instead takes an expression and follows the item properties the selector reads.
        /// </summary>
        public static IBindableQuery<TResult> Select<TSource, TResult>(this IBindableCollection<TSource> source, Func<TSource, TResult> selector)
        {
            // A source item keeps its projection while it stays in the source (as the library's Select does).
            var cache = new Dictionary<object, TResult>();
            return new BindableQuery<TResult>(() =>
            {
                var items = source.ToList();
                var result = new List<TResult>(items.Count);
                var next = new Dictionary<object, TResult>();
                foreach (var item in items)
                {
                    TResult projected;
                    if (item == null || !cache.TryGetValue(item, out projected)) projected = selector(item);
                    if (item != null) next[item] = projected;
                    result.Add(projected);
                }
                cache.Clear();
                foreach (var pair in next) cache[pair.Key] = pair.Value;
                return result;
            }, source);
        }

        /// <summary>
        /// As with Select, the predicate is a delegate and is not re-run when an item's property
        /// changes, unlike Bindable LINQ, which tracks the properties its predicate expression
        /// reads.
        /// </summary>
        public static IBindableQuery<TSource> Where<TSource>(this IBindableCollection<TSource> source, Func<TSource, bool> predicate)
        {
            return new BindableQuery<TSource>(() => Enumerable.Where(source, predicate), source);
        }

        public static IBindableQuery<TResult> OfType<TResult>(this IBindableCollection source)
        {
            return new BindableQuery<TResult>(() => Enumerable.OfType<TResult>(source), source);
        }

        public static IBindableQuery<TSource> Concat<TSource>(this IBindableCollection<TSource> first, IBindableCollection<TSource> second)
        {
            return new BindableQuery<TSource>(() => Enumerable.Concat(first, second), first, second);
        }

        public static IBindableQuery<TSource> Concat<TSource>(this IBindableCollection<TSource> first, IEnumerable<TSource> second)
        {
            return new BindableQuery<TSource>(() => Enumerable.Concat(first, second), first, second);
        }

        public static IBindableQuery<TResult> WithDependency<TResult>(this IBindableQuery<TResult> query, IDependencyDefinition definition)
        {
            var q = query as BindableQuery<TResult>;
            if (q == null) throw new ArgumentException("Not a bindable query", "query");
            return q.AddDependency(definition);
        }
    }
}

namespace Bindable.Linq.Dependencies
{
    public interface IDependencyDefinition
    {
        event EventHandler Changed;
    }
}

namespace Bindable.Linq.Dependencies.Definitions
{
    /// <summary>A property of an object outside the query: its change makes the query re-read.</summary>
    public class ExternalDependencyDefinition : IDependencyDefinition
    {
        public ExternalDependencyDefinition(string propertyPath, object targetObject)
        {
            PropertyPath = propertyPath;
            TargetObject = targetObject;
            var notifier = targetObject as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyPath)
                    {
                        var h = Changed;
                        if (h != null) h(this, EventArgs.Empty);
                    }
                };
        }

        public string PropertyPath { get; private set; }
        public object TargetObject { get; private set; }
        public event EventHandler Changed;
    }
}
