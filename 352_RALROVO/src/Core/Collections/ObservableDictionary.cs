/*
 * Wraps a dictionary and raises ItemChanged after each add, set, remove or clear that changes a
 * key's presence or value, reporting both old and new state. The four overrides are sealed, so
 * subclasses react through OnItemChanged rather than by replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace RALROVO.Core.Collections{
	public class ObservableDictionary<Tkey, Tvalue> : DictionaryWrapper<Tkey, Tvalue>, IObservableDictionary<Tkey, Tvalue> {


		protected sealed override object AddItem(Tkey key, Tvalue value) {
			base.AddItem(key, value);
			return RaiseItemChanged(key, false, default(Tvalue), true, value);
		}

		protected sealed override object ClearItems() {
			// Keys are copied first because each RemoveItem changes the dictionary; removing one
			// key at a time raises a separate change for each key.
			foreach(Tkey key in Keys.ToArray()) {
				RemoveItem(key);
			}
			return null;
		}

		protected sealed override object RemoveItem(Tkey key) {
			// The old value is read before removal, since it cannot be fetched afterwards.
			Tvalue oldval = (Tvalue) GetItem(key);

			base.RemoveItem(key);

			return RaiseItemChanged(key, true, oldval, false, default(Tvalue));
		}

		protected sealed override object SetItem(Tkey key, Tvalue value) {
			Tvalue oldval; bool oldpres = TryGetValue(key, out oldval);
			base.SetItem(key, value);
			return RaiseItemChanged(key, oldpres, oldval, true, value);
		}

		private object RaiseItemChanged(Tkey key, bool oldpres, Tvalue oldval, bool newpres, Tvalue newval) {
			// Nothing fires when nothing changed: setting a present key from 5 to 5 has oldpres
			// and newpres both true and equal values, so null is returned; setting it from 5 to 6
			// fires.
			if(oldpres != newpres || !EqualityComparer<Tvalue>.Default.Equals(oldval, newval)) {
				var handler = ItemChanged;
				var args = new NotifyDictionaryChangedEventArgs<Tkey, Tvalue>(key, oldpres, oldval, newpres, newval);

				if(handler != null)
					handler(this, args);

				OnItemChanged(args);

				return args;
			}

			return null;
		}

		protected virtual void OnItemChanged(NotifyDictionaryChangedEventArgs<Tkey, Tvalue> args) { }

		public event EventHandler<NotifyDictionaryChangedEventArgs<Tkey, Tvalue>> ItemChanged;
	}
}
