/*
 * Merges several child lookups into one: for each key it keeps a Grouping whose Sequence holds
 * each child's sequence for that key. Children are watched through their ItemChanged events, so a
 * key that later appears in a child is added to the existing grouping or creates a new one. Any
 * change in the grouping dictionary is raised as this lookup's own ItemChanged. SetValue writes
 * into a private single-element lookup that is registered as the first child, so local values take
 * the same path as the children's.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Lookup
{
    public sealed class CompositeLookup : LookupBase
    {
        IList<LookupBase> m_Children;
        private IObservableDictionary<string, Grouping> m_ChildrenLookupSets = new ObservableDictionary<string, Grouping>() { Wrapped = new Dictionary<string, Grouping>() };
        private LookupBase m_LocalLookups = new SingleElementLookup();
        private readonly object locker = new object();

        public CompositeLookup()
        {
            // The list's add and remove actions attach and detach the ItemChanged handler, so
            // membership and subscription stay in step.
            m_Children = new List<LookupBase>().AddActions(added => added.ItemChanged += added_ItemChanged, removed => removed.ItemChanged -= added_ItemChanged);
            m_ChildrenLookupSets.ItemChanged += (sender, args) => RaiseItemChanged(args.Key);
            AddChild(m_LocalLookups);
        }

        public override bool Contains(string key)
        {
            return m_ChildrenLookupSets.ContainsKey(key);
        }

        public override int Count
        {
            get
            {
                return m_ChildrenLookupSets.Count;
            }
        }

        public override IEnumerable<object> this[string key]
        {
            // Reading a key creates its grouping when it is missing, even when no child has that
            // key, so Contains and Count change after the read.
            get { return GetAddGrouping(key); }
        }

        public override System.Collections.Generic.IEnumerator<IGrouping<string, object>> GetEnumerator()
        {
            return m_ChildrenLookupSets.Values.GetEnumerator();
        }
        
        public override void SetValue(string key, object value)
        {
            m_LocalLookups.SetValue(key, value);
        }

        public override void AddChild(LookupBase child)
        {
            lock (locker)
            {
                // Adding the same child twice is ignored.
                if (!m_Children.Contains(child))
                {
                    m_Children.Add(child);
                    var childKeySet = child.CurrentKeySet;
                    // The keys are copied first. A new key builds its grouping by scanning all
                    // children, this one included, while a known key only gets this child's
                    // sequence added.
                    foreach (var childKey in childKeySet.ToArray())
                    {
                        if (!Contains(childKey)) GetAddGrouping(childKey); else AddCoreItem(m_ChildrenLookupSets[childKey], childKey, child);
                    }
                }
            }
        }

        public override void RemoveChild(LookupBase child)
        {
            lock (locker)
            {
                if (m_Children.Remove(child))
                {
                    var childKeySet = child.CurrentKeySet;
                    foreach (var childKey in childKeySet.ToArray())
                    {
                        // A key with no grouping gets an empty one created here instead of being
                        // skipped.
                        var grp = m_ChildrenLookupSets.GetCreate(childKey, () => new Grouping(childKey));
                        grp.Sequence.Remove((IObservableEnumerable<object>)child[childKey]);
                    }
                }
            }
        }

        public override IEnumerable<string> CurrentKeySet { get { return m_ChildrenLookupSets.Keys; } }

        private void added_ItemChanged(object sender, Core.Collections.NotifyDictionaryChangedEventArgs<string, IEnumerable<object>> e)
        {
            if (Contains(e.Key))
            {
                AddCoreItem(m_ChildrenLookupSets[e.Key], e.Key, (LookupBase)sender);
            }
            else
            {
                GetAddGrouping(e.Key);
            }
        }

        private Grouping GetAddGrouping(string key)
        {
            return m_ChildrenLookupSets.GetCreate(key, () =>
                {
                    var result = new Grouping(key);
                    // Monitor locks are re-entrant, so this does not deadlock when it is reached
                    // from AddChild, which already holds the lock.
                    lock (locker)
                    {
                        foreach (var child in m_Children)
                        {
                            AddCoreItem(result, key, child);
                        }
                    }
                    return result;
                });
        }

        private void AddCoreItem(Grouping result, string key, LookupBase item)
        {
            if (item.Contains(key))
            {
                var pushOnly = (IObservableEnumerable<object>)item[key];
                // The same sequence instance is never added twice to one grouping.
                if (!result.Sequence.Contains(pushOnly))
                {
                    result.Sequence.Add(pushOnly);
                }
            }
        }
    }
}
