using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Tasks run as separated instances with distributed <see cref="Workspace"/> even within same task set. <see cref="Workspace"/> can be shared across instances.
    /// </summary>
    public class Workspace
    {
        /// <summary>
        /// Creates get a work item from the workspace. If not found, it gets created by the specified factory.
        /// </summary>
        /// <typeparam name="T">type which is shared as work item</typeparam>
        /// <param name="key">key of the work item</param>
        public T GetCreateWorkItem<T>(string key, Func<T> factory, out object workLocker)
        {
            // The type check only applies to existing entries; a new entry was just created with
            // T.
            bool isNew = false;
            var valueWrapper = GetCreateWorkItemWrapperInternal<T>(key, factory, out isNew);

            // An existing value whose type cannot be assigned to T fails here instead of at the
            // cast below.
            if (!isNew && !typeof(T).IsAssignableFrom(valueWrapper.ValueType))
                throw new InvalidCastException(string.Format("Value under key '{0}' already exists with different type (existing: {1}, new: {2})", key, valueWrapper.ValueType.FullName, typeof(T).FullName));

            // The per-item lock goes back to the caller, who must hold it while using the value;
            // the lock here only covers the read.
            workLocker = valueWrapper.Lock;
            lock (workLocker)
            {
                return (T)valueWrapper.ValueUncasted;
            }
        }

        private WorkItemWrapper GetCreateWorkItemWrapperInternal<T>(string key, Func<T> factory, out bool isNew)
        {
            isNew = false;
            // Lookup and insert happen under one lock, so two callers with the same key get the
            // same wrapper and the factory runs only once.
            lock (m_WorkSpaceLocker)
            {
                WorkItemWrapper valueWrapper;
                if (!TryGetWorkItemInternal(key, out valueWrapper))
                {
                    isNew = true;
                    if (m_WorkSpace == null)
                        m_WorkSpace = new Dictionary<string, WorkItemWrapper>();

                    // The factory runs inside the workspace lock, so it must not call back into
                    // this workspace from another thread.
                    valueWrapper = new WorkItemWrapper<T>(factory());
                    m_WorkSpace.Add(key, valueWrapper);
                }
                return valueWrapper;
            }
        }

        /// <summary>
        /// Assigns <paramref name="newValue"/> under key <paramref name="key"/> and overwrite it eventually.
        /// No lock won't get taken on setting operation, the sharing of WorkItem must be honored instead.
        /// </summary>
        /// <typeparam name="T">type of the new value (must match a eventually already existing value under same location)</typeparam>
        /// <param name="key">key to write the new value</param>
        /// <param name="newValue">new value</param>
        /// <exception cref="System.InvalidCastException">if type does not match a eventually already existing value under same location</exception>
        public void SetWorkItemValue<T>(string key, T newValue)
        {
            Option<T> oldValue;
            SetWorkItemValue<T>(key, newValue, out oldValue);
        }

        /// <summary>
        /// Assigns <paramref name="newValue"/> under key <paramref name="key"/> and overwrite it eventually.
        /// Getting the <paramref name="oldValue"/> will take the lock.
        /// </summary>
        /// <typeparam name="T">type of the new value (must match a eventually already existing value under same location)</typeparam>
        /// <param name="key">key to write the new value</param>
        /// <param name="newValue">new value</param>
        /// <param name="oldValue">old value</param>
        /// <exception cref="System.InvalidCastException">if type does not match a eventually already existing value under same location</exception>
        public void SetWorkItemValue<T>(string key, T newValue, out Option<T> oldValue)
        {
            bool isNew = false;
            // The factory stores newValue directly when the key is new; there is then no previous
            // value to report.
            var valueWrapper = GetCreateWorkItemWrapperInternal<T>(key, () => { return newValue; }, out isNew);

            if (isNew)
            {
                oldValue = default(T);
            }
            else
            {
                // Existing values must be assignable to T, otherwise the overwrite throws and the
                // old value is kept.
                if (!typeof(T).IsAssignableFrom(valueWrapper.ValueType))
                    throw new InvalidCastException(string.Format("Value under key '{0}' already exists with different type (existing: {1}, new: {2})", key, valueWrapper.ValueType.FullName, typeof(T).FullName));

                lock (valueWrapper)
                {
                    oldValue = (T)valueWrapper.ValueUncasted;
                    valueWrapper.ValueUncasted = newValue;
                }
            }
        }

        /// <summary>
        /// Callers must already hold m_WorkSpaceLocker; the dictionary is created lazily and may
        /// still be null.
        /// </summary>
        private bool TryGetWorkItemInternal(string key, out WorkItemWrapper valueWrapper)
        {
            valueWrapper = null;

            if (m_WorkSpace == null)
                return false;

            return m_WorkSpace.TryGetValue(key, out valueWrapper);
        }

        /// <summary>
        /// Getting the WorkItem from the workspace lazily, deferring object instantiation and taking the lock until necessary.
        /// </summary>
        /// <typeparam name="T">expected work item type (ensures correctly typed workspace value)</typeparam>
        /// <param name="key">key to create the value under when called. There is no method getting it by key only (eventually existing item got crated <paramref name="factory"/>)</param>
        /// <returns><see cref="System.Lazy{Tuple{T, object}}"/>, where Argument1 is the work item and Argument2 is the associated workspace lock your need while you are accessing the value</returns>
        public Lazy<Tuple<T,object>> GetCreateWorkItemLazy<T>(string key, Func<T> factory)
        {
            // Creation is deferred until Value is first read; the true flag makes that first
            // evaluation thread-safe, so concurrent readers share one result.
            return new Lazy<Tuple<T, object>>(() =>
                {
                    object lockObj;
                    var result = GetCreateWorkItem<T>(key, factory, out lockObj);
                    return new Tuple<T, object>(result, lockObj);
                },
                true);
        }

        /// <summary>
        /// Standard dictionary style value retrieve
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="key">key to retrieve</param>
        public bool TryGetWorkItem<T>(string key, out T result, out object workLocker)
        {
            result = default(T);
            workLocker = null;

            // A missing key returns false with null lock and default result; a key holding another
            // type throws instead of returning false.
            lock (m_WorkSpaceLocker)
            {
                WorkItemWrapper valueWrapper;
                if (!TryGetWorkItemInternal(key, out valueWrapper))
                {
                    return false;
                }
                else
                {
                    if (typeof(T).IsAssignableFrom(valueWrapper.ValueType))
                    {
                        workLocker = valueWrapper.Lock;
                        result = (T)valueWrapper.ValueUncasted;
                        return true;
                    }
                    else
                        throw new InvalidCastException(string.Format("Value under key '{0}' already exists with different type (existing: {1}, new: {2})", key, valueWrapper.ValueType.FullName, typeof(T).FullName));
                }
            }
        }
        #region backing
        
        // NOTE: The access to WorkSpace must be controlled - while we run within the rendezvous scope
        // there will be no conflict since each instance creates distinct tasks with distinct Workspace
        // share the Workspace by value. However we need to consider the situation when a task sets
        // modifies the Workspace to be manipulated or analyzed by a task.
        private Dictionary<string, WorkItemWrapper> m_WorkSpace;
        /// <summary>
        /// Guards creation of and access to the dictionary only; item values have their own
        /// per-item locks.
        /// </summary>
        private readonly object m_WorkSpaceLocker = new object();
        #endregion
    }
}
