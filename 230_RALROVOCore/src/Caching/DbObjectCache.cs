/*
 * Caches objects by requested type and id, creating each one with a caller-supplied factory on its
 * first request. Each type T has its own inner dictionary, so the same id asked for under two
 * types gives two separate entries.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Caching
{
    public class DbObjectCache<TId>
    {
        bool m_ThreadSafe;

        private Dictionary<Type, Dictionary<TId, object>> m_Objects;

        public DbObjectCache(bool threadSafe)
        {
            m_ThreadSafe = threadSafe;
            m_Objects = new Dictionary<Type, Dictionary<TId, object>>();
        }

        /// <summary>
        /// Gets or creates the object.
        /// </summary>
        public T GetOrCreate<T>(TId id, Func<TId, T> creator)
        {
            // With threadSafe true, the whole lookup, including the creator call, runs under a
            // monitor on m_Objects, so concurrent callers for one key create it only once, but a
            // slow creator blocks every other lookup.
            if (m_ThreadSafe)
                System.Threading.Monitor.Enter(m_Objects);
            try
            {
                Type typeOfT = typeof(T);

                Dictionary<TId, object> typeDictionary;
                // If the dictionary for specific type does not exist
                if (!m_Objects.TryGetValue(typeOfT, out typeDictionary))
                {
                    // Create the dictionary for specific type
                    typeDictionary = new Dictionary<TId, object>();
                    m_Objects[typeOfT] = typeDictionary;
                }

                object cachedAsObject;
                if (!typeDictionary.TryGetValue(id, out cachedAsObject))
                {
                    // If creator throws, nothing is stored and the exception passes out after
                    // finally releases the monitor; a null result is stored and returned on later
                    // calls without calling creator again.
                    cachedAsObject = creator(id);

                    typeDictionary[id]= cachedAsObject;
                }
                return (T)cachedAsObject;
            }
            finally
            {   
                if (m_ThreadSafe)
                    System.Threading.Monitor.Exit(m_Objects);
            }
        }
    }
}
