/*
 * Caches objects by requested type and id, building missing ones through a factory supplied by the
 * caller. In thread-safe mode, all access is serialized with a monitor on the outer dictionary.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Caching
{
	public class DbObjectCache<TId>
	{
		private bool m_ThreadSafe;
		private Dictionary<Type, Dictionary<TId, Object>> m_Objects;
		public DbObjectCache(bool threadSafe)
		{
			m_ThreadSafe = threadSafe;
			m_Objects = new Dictionary<Type, Dictionary<TId, Object>>();
		}

		public T GetOrCreate<T>(TId id, Func<TId, T> creator)
		{
			if (m_ThreadSafe) {
				System.Threading.Monitor.Enter(m_Objects);
			}

			try {
				Type objType = typeof(T);
				// Each T gets its own inner dictionary, so the same id under two types yields two
				// separate objects.
				if (!m_Objects.TryGetValue(objType, out var dictOfObjects)) {
					dictOfObjects = new Dictionary<TId, object>();
					m_Objects[objType] = dictOfObjects;
				}

				if (!dictOfObjects.TryGetValue(id, out var dictSubitem)) {
					// In thread-safe mode, creator runs while the monitor is held. If creator
					// throws, nothing is stored and the finally block still releases the monitor.
					dictSubitem = creator(id);
					dictOfObjects[id] = dictSubitem;
				}

				return (T)dictSubitem;
			}
			finally {
				if (m_ThreadSafe) {
					System.Threading.Monitor.Exit(m_Objects);
				}
			}
		}
	}
}
