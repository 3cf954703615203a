/*
 * Keeps one group's condition context data, keyed by each entry's own key, behind a single
 * ReaderWriterLockSlim. Every change goes through MakeChangeToContextsInLock. It checks under an
 * upgradeable read lock whether the key is present or absent as required, and only then takes the
 * write lock to run the change. Enumeration holds the upgradeable read lock for the whole walk and
 * hands the lock to the callback so the callback can upgrade it. Failures come back as Result
 * codes rather than exceptions.
 */
using RALROVO.NotificationLibrary.Shared.Data;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    public sealed class ConditionEvalCtx
    {
        /// <summary>
        /// Keys are unique; RegisterNewContextData refuses a key that is already present.
        /// </summary>
        private Dictionary<string, IConditionEvalCtxData> m_EvalCtxData = new Dictionary<string, IConditionEvalCtxData>();
        /// <summary>
        /// Guards m_EvalCtxData with the default no-recursion policy. A callback that calls another
        /// public method of this instance would re-enter the lock and get LockRecursionException.
        /// </summary>
        private ReaderWriterLockSlim m_EvalCtxDataLock = new ReaderWriterLockSlim();
        public Guid GroupId { get; private set; }
        public string GroupVersion { get; private set; }

        public ConditionEvalCtx(Guid groupId, string groupVersion)
        {
            GroupId = groupId;
            GroupVersion = groupVersion;
        }


        /// <param name="action">true: continue, false: break iteration.</param>
        public Result EnumerateAllContextDataInUpgradableLock<T>(Func<ReaderWriterLockSlim, T, bool> action) where T:IConditionEvalCtxData
        {
            return EnumerateContextDataInUpgradableLock_Internal(null, action);
        }
        public Result EnumerateContextDataInUpgradableLock<T>(string key, Action<ReaderWriterLockSlim, T> action) where T:IConditionEvalCtxData
        {
            // The wrapper returns false after the first call, ending the walk once the single
            // matching key has been handled.
            return EnumerateContextDataInUpgradableLock_Internal(key, (evalCtxDataLock, data) => {
                action(evalCtxDataLock, data);
                return false;
            });
        }
        public Result EnumerateAllContextDataInUpgradableLock(Func<ReaderWriterLockSlim, IConditionEvalCtxData, bool> action)
        {
            return EnumerateContextDataInUpgradableLock_Internal(null, action);
        }
        public Result EnumerateContextDataInUpgradableLock(string key, Action<ReaderWriterLockSlim, IConditionEvalCtxData> action)
        {
            return EnumerateContextDataInUpgradableLock_Internal(key, (evalCtxDataLock, data) => {
                action(evalCtxDataLock, data);
                return false;
            });
        }
        /// <summary>
        /// When key is null, action is invoked for all contexts.
        /// </summary>
        /// <param name="action">true: continue, false: break iteration.</param>
        private Result EnumerateContextDataInUpgradableLock_Internal<T>(string key, Func<ReaderWriterLockSlim, T, bool> action) where T:IConditionEvalCtxData
        {
            Result result = new Result(ResultCodeType.Ok); ;
            // With a key, its existence is checked first by running a no-op change; a missing key
            // yields NotExists and nothing is enumerated.
            if (key != null)
            {
                result = MakeChangeToContextsInLock(key, true, (ctxData) => new Result(ResultCodeType.Ok));
            }
            m_EvalCtxDataLock.EnterUpgradeableReadLock();
            try
            {
                if (result.ResultCodeType == ResultCodeType.Ok)
                {
                    foreach (var item in m_EvalCtxData)
                    {
                        // A null key selects every entry; otherwise only the entry with exactly
                        // that key is selected.
                        if (key == null || key == item.Key)
                        {
                            // Entries whose value is not a T are skipped, so a typed overload sees
                            // only data of its own type.
                            if (typeof(T) is IConditionEvalCtxData || item.Value is T) // Is type to enumerate 
                            {
                                // A false return from the callback stops the walk early.
                                if (!action(m_EvalCtxDataLock, (T)item.Value))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // The result is Ok unless the key check failed.
                return result;
            }
            finally
            {
                m_EvalCtxDataLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Adds data under its own GetKey(). A duplicate key returns AlreadyExists and leaves the
        /// existing entry untouched.
        /// </summary>
        public Result RegisterNewContextData(IConditionEvalCtxData data)
        {
            return MakeChangeToContextsInLock(data.GetKey(), false, (ctxData) => {
                m_EvalCtxData.Add(data.GetKey(), data);
                return new Result(ResultCodeType.Ok);
            });
        }

        /// <summary>
        /// Finds the stored entry with the same key as data and lets it apply data's custom items
        /// according to changeType; the passed object itself is not stored.
        /// </summary>
        public Result ChangeContextDataCustom(IConditionEvalCtxData data, ChangeContextDataType changeType)
        {
            return MakeChangeToContextsInLock(data.GetKey(), true, (ctxData) => {
                return ctxData.ChangeContextDataCustomInLock(data.GetDataItemsCustomInReadLock(),changeType);
            });
        }
        /// <summary>
        /// Lets the stored entry for key refresh itself from the given items; an unknown key
        /// returns NotExists.
        /// </summary>
        public Result RefreshContextDataFromPaths(string key, IEnumerable<IConditionEvalCtxDataItem> data)
        {
            return MakeChangeToContextsInLock(key, true, (ctxData) => {
                return ctxData.RefreshContextDataFromPathsInLock(data);
            });
        }

        /// <summary>
        /// When needToExists is true, the stored entry is passed to lockFun. When it is false, the
        /// key must be absent and null is passed. Only one thread can hold the upgradeable lock at
        /// a time, so no other change made through this class can slip in between the check and the
        /// write.
        /// </summary>
        private Result MakeChangeToContextsInLock(string key, bool needToExists, Func<IConditionEvalCtxData, Result> lockFun)
        {
            m_EvalCtxDataLock.EnterUpgradeableReadLock();
            try
            {
                if(needToExists)
                {
                    if(!m_EvalCtxData.ContainsKey(key))
                    {
                        return new Result(ResultCodeType.NotExists,"Key does not exist: "+ key);
                    }
                }
                else
                {
                    if(m_EvalCtxData.ContainsKey(key))
                    {
                        return new Result(ResultCodeType.AlreadyExists, "Key already exists: " + key);
                    }

                }
                m_EvalCtxDataLock.EnterWriteLock();
                try
                {
                    // The result of lockFun is returned as is.
                    return lockFun(needToExists?m_EvalCtxData[key] : null);
                }
                finally
                {
                    m_EvalCtxDataLock.ExitWriteLock();
                }
            }
            finally
            {
                m_EvalCtxDataLock.ExitUpgradeableReadLock();
            }
        }
    }
}
