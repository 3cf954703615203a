/*
 * Holds a snapshot of objects keyed by an id that a supplied function extracts from each object,
 * and lets callers run an action on one object by key. SynchronizeData replaces the whole content,
 * while DoActionWithObject looks an object up and calls the action. With threadSafe true, both go
 * through RunPossiblyThreadSafe, which holds a lock on m_Cache for the entire operation, including
 * the caller's action.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Caching
{
    public class DictionaryCache<TKey, TObj>
    {
        private bool m_ThreadSafe;
        private Dictionary<TKey, TObj> m_Cache;
        Func<TObj, TKey> m_IdRetrieveFunc;

        public DictionaryCache(bool threadSafe, Func<TObj, TKey> idRetrieveFunc)
        {
            if (idRetrieveFunc == null)
                throw new ArgumentNullException("idRetrieveFunc");

            m_ThreadSafe = threadSafe;
            m_IdRetrieveFunc = idRetrieveFunc;
            m_Cache = new Dictionary<TKey, TObj>();
        }

        private void RunPossiblyThreadSafe(Action action)
        {
            if (m_ThreadSafe)
            {
                lock (m_Cache)
                {
                    action();
                }
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Clears before refilling, so objects missing from the new sequence are dropped. When two
        /// objects give the same id, the later one wins. If enumeration or the id function throws
        /// partway, only the objects added so far remain.
        /// </summary>
        private void SynchronizeDataImpl(System.Collections.Generic.IEnumerable<TObj> objects)
        {
            m_Cache.Clear();
            foreach (TObj obj in objects)
            {
                TKey id = m_IdRetrieveFunc(obj);
                m_Cache[id] = obj;
            }
        }

        #region Public methods

        public void SynchronizeData(System.Collections.Generic.IEnumerable<TObj> objects)
        {
            RunPossiblyThreadSafe(() =>
            {
                SynchronizeDataImpl(objects);
            }
            );
        }

        /// <summary>
        /// On a missing key, this either throws ArgumentException or calls the action with
        /// default(TObj), for example null for a reference type, so the action must handle that
        /// value.
        /// </summary>
        private void DoActionWithObjectImpl(TKey key, Action<TObj> action, bool throwIfNotExists)
        {
            TObj obj;
            if (m_Cache.TryGetValue(key, out obj))
            {
                action(obj);
            }
            else
            {
                if (throwIfNotExists)
                    throw (new System.ArgumentException("key does not exist"));
                else
                    action(default(TObj));
            }
        }

        public void DoActionWithObject(TKey key, Action<TObj> action, bool throwIfNotExists)
        {
            RunPossiblyThreadSafe(() =>
            {
                DoActionWithObjectImpl(key, action, throwIfNotExists);
            });
        }

        #endregion
    }
}
