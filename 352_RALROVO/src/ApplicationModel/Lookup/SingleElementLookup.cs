/*
 * A flat lookup in which each string key maps to a Grouping whose Sequence holds at most one
 * enumerable, at index 0. SetValue replaces that one slot rather than appending, and change events
 * from the inner dictionary are forwarded per key. Child lookups are not supported.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Lookup
{
    public sealed class SingleElementLookup : LookupBase
    {
        private readonly IObservableDictionary<string, Grouping> m_Values = new ObservableDictionary<string, Grouping>
		{
			Wrapped = new Dictionary<string, Grouping>()
		};
        public override void SetValue(string index, object val)
        {
            // Ensures the key's Grouping exists first, so that even a null value leaves the key
            // present.
            m_Values.GetCreate(index, () => new Grouping(index));
            if (val == null)
            {
                // Example: SetValue("k", null) empties the sequence, but Contains("k") stays true
                // and Count does not drop.
                m_Values[index].Sequence.Clear();
                return;
            }
            IObservableEnumerable<object> observableEnumerable;
            // A string is an IEnumerable of char, not of object, so it takes the else branch and
            // is wrapped as one element.
            if (val is IEnumerable<object>)
            {
                observableEnumerable = ((IEnumerable<object>)val).AsObservable<object>(false);
            }
            else
            {
                observableEnumerable = new ObservableCollectionImpl<object>
				{
					val
				};
            }
            // The first value is added; every later value replaces slot 0, so the sequence never
            // grows past one entry.
            if (m_Values[index].Sequence.Count == 0)
            {
                m_Values[index].Sequence.Add(observableEnumerable);
                return;
            }
            m_Values[index].Sequence[0] = observableEnumerable;
        }
        public override bool Contains(string key)
        {
            return m_Values.ContainsKey(key);
        }
        public override IEnumerator<IGrouping<string, object>> GetEnumerator()
        {
            return m_Values.Select((KeyValuePair<string, Grouping> x) => x.Value).GetEnumerator();
        }
        public override int Count
        {
            get
            {
                return m_Values.Count;
            }
        }
        public SingleElementLookup()
        {
            // Turns each per-key dictionary change into this lookup's own item-changed
            // notification.
            m_Values.ItemChanged += delegate (object sender, NotifyDictionaryChangedEventArgs<string, Grouping> args)
            {
                RaiseItemChanged(args.Key);
            };
        }
        /// <summary>
        /// The lookup is flat, so it rejects composition with other lookups.
        /// </summary>
        public override void AddChild(LookupBase child)
        {
            throw new NotSupportedException();
        }
        public override void RemoveChild(LookupBase child)
        {
            throw new NotSupportedException();
        }
        public override IEnumerable<string> CurrentKeySet
        {
            get
            {
                return m_Values.Keys;
            }
        }
        public override IEnumerable<object> this[string index]
        {
            get
            {
                // Reading a missing key creates an empty Grouping for it, so after a read Contains
                // returns true and Count includes that key.
                return m_Values.GetCreate(index, () => new Grouping(index));
            }
        }
    }
}
