/*
 * Keeps a keyed snapshot of objects, deriving each key from its object with the supplied function.
 * Callers can replace the whole snapshot or act on a single entry. When built thread-safe, every
 * public member locks the inner dictionary, so an action passed to DoActionWithObject runs inside
 * that lock.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Caching
{
	public class DictionaryCache<TKey,TObj>
	{
		private readonly bool m_ThreadSafe;
		private readonly Dictionary<TKey, TObj> m_Cache;
		private readonly Func<TObj, TKey> m_IdRetrieveFunc;

		public DictionaryCache(bool threadSafe, Func<TObj, TKey> idRetrieveFunc)
		{
			m_ThreadSafe = threadSafe;
			this.m_IdRetrieveFunc = idRetrieveFunc ?? throw new ArgumentNullException(nameof(idRetrieveFunc));
			m_Cache = new Dictionary<TKey, TObj>();
		}

		private void RunPossiblyThreadSafe(Action action)
		{
			if (m_ThreadSafe) {
				lock(m_Cache) {
					action();
				}
			}
			else {
				action();
			}
		}

		private void SynchronizeDataImpl(IEnumerable<TObj> objects)
		{
			// Clearing first makes SynchronizeData a replacement rather than a merge. If two
			// objects yield the same key, the later one wins.
			m_Cache.Clear();
			foreach (var obj in objects) {
				var key = m_IdRetrieveFunc(obj);
				m_Cache[key] = obj;
			}
		}

		private void DoActionWithObjectImpl(TKey key, Action<TObj> action, bool throwIfNotExists)
		{
			if(m_Cache.TryGetValue(key, out TObj obj)) {
				action(obj);
			}
			else {
				if (throwIfNotExists) {
					throw new ArgumentException("key does not exist");
				}
				// When throwIfNotExists is false, a missing key still invokes the action, passing
				// default(TObj), which is null for reference types.
				action(default);
			}
		}

		public void SynchronizeData(IEnumerable<TObj> objects)
		{
			RunPossiblyThreadSafe(() => SynchronizeDataImpl(objects));
		}

		public void DoActionWithObject(TKey key, Action<TObj> action, bool throwIfNotExists)
		{
			RunPossiblyThreadSafe(() => DoActionWithObjectImpl(key, action, throwIfNotExists));
		}

		public bool ContainsKey(TKey key)
		{
			if (m_ThreadSafe) {
				lock(m_Cache) {
					return m_Cache.ContainsKey(key);
				}
			}

			return m_Cache.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out TObj obj)
		{
			if (m_ThreadSafe) {
				lock (m_Cache) {
					return m_Cache.TryGetValue(key, out obj);
				}
			}

			return m_Cache.TryGetValue(key, out obj);
		}
	}
}
