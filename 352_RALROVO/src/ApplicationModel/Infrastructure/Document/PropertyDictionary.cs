/*
 * A named property store that raises change notifications through ObservableDictionary. It keeps
 * its data either in a WeakReclaimableDictionary or in the shared KeyManager records through
 * KeyManagerDictionaryAccessor. On the weak-backed form, reads purge collected entries at most
 * once every five seconds. Remove and Set return the change arguments produced by the base class.
 */
using System;
using System.Diagnostics;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	[DebuggerDisplay("pdict, Id = {Id}, Iid = {InternalId}, BBKM = {BackedByKeyManager}")]
	public class PropertyDictionary : ObservableDictionary<PropertyKey, object>
	{
		/// <summary>
		/// Only the internal constructor sets this; the public constructor leaves it false.
		/// </summary>
		public readonly bool BackedByKeyManager;
		public readonly string Id;
		public string InternalId;

		private DateTime m_LastPurge;

		public PropertyDictionary(string id)
		{
			Id = id;
			// A fresh GUID in hyphenated "D" form for each instance, so two dictionaries sharing
			// an Id still differ here.
			InternalId = Guid.NewGuid().ToString("D");
			Wrapped = new WeakReclaimableDictionary<PropertyKey, object>();
		}

		internal PropertyDictionary(string id, bool useKeyManager)
		{
			Id = id;
			InternalId = Guid.NewGuid().ToString("D");
			BackedByKeyManager = useKeyManager;
			if (useKeyManager) Wrapped = new KeyManagerDictionaryAccessor();
			else Wrapped = new WeakReclaimableDictionary<PropertyKey, object>();
		}

		protected override object GetItem(PropertyKey key)
		{
			// there's no point in doing a periodic purge if we're not using WeakReclaimableDictionary
			if (BackedByKeyManager) return base.GetItem(key);

			var now = DateTime.UtcNow;
			// m_LastPurge starts at DateTime's default, so the first read purges. For example,
			// after a purge at 10:00:00, a read at 10:00:04 skips and one at 10:00:06 purges.
			if (now > m_LastPurge + TimeSpan.FromSeconds(5))
			{
				((WeakReclaimableDictionary<PropertyKey, object>)(object)Wrapped).PurgeCollected();
				m_LastPurge = now;
			}

			return base.GetItem(key);
		}

		public NotifyDictionaryChangedEventArgs<PropertyKey, object> Remove(PropertyKey key)
		{
			// Returns null for an absent key instead of calling RemoveItem.
			if (!ContainsKey(key)) return null;
			return (NotifyDictionaryChangedEventArgs<PropertyKey, object>)RemoveItem(key);
		}

		public NotifyDictionaryChangedEventArgs<PropertyKey, object> Set(PropertyKey key, object value)
		{
			return (NotifyDictionaryChangedEventArgs<PropertyKey, object>)SetItem(key, value);
		}
	}
}
