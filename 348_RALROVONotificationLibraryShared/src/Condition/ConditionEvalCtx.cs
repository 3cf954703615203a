/*
 * Keeps a group's context data in a dictionary keyed by each item's GetKey value and guards every
 * read and change with one ReaderWriterLockSlim. Changes go through MakeChangeToContextsInLock,
 * which checks the key under an upgradeable read lock and then runs the change under the write
 * lock. Enumeration runs a callback for each stored item under the upgradeable read lock and hands
 * the lock to the callback. Because only one thread at a time can hold the upgradeable lock,
 * enumerations and changes never overlap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.NotificationLibrary.Shared.Data;

namespace RALROVO.NotificationLibrary.Shared.Condition {
    /// <summary>
    /// Group runtime context
    /// </summary>
    public sealed class ConditionEvalCtx {

        #region public properties

        public Guid GroupId { get; private set; }
        public String GroupVersion { get; private set; }

        #endregion

        #region private properties

        /// <summary>
        /// Keys are unique; RegisterNewContextData refuses a second item with a key already
        /// present.
        /// </summary>
        private Dictionary<String, IConditionEvalCtxData> m_EvalCtxData;
        /// <summary>
        /// Created with the default constructor, so recursion is not allowed: a callback that calls
        /// this instance's public methods on the same thread re-enters the upgradeable lock and
        /// gets a LockRecursionException.
        /// </summary>
        private ReaderWriterLockSlim m_EvalCtxDataLock;

        #endregion

        #region --- construnctors ---

        /// <summary>
        /// Init runtime group object
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="groupVersion"></param>
        public ConditionEvalCtx(Guid groupId, String groupVersion) {
            m_EvalCtxData = new Dictionary<string, IConditionEvalCtxData>();
            m_EvalCtxDataLock = new ReaderWriterLockSlim();

            GroupId = groupId;
            GroupVersion = groupVersion;
        }
        #endregion

        #region --- public methods ---

        #region --- getters ---

        /// <summary>
        /// The callback returns true to continue and false to stop; only items whose runtime type
        /// is T are passed to it.
        /// </summary>
        public Result EnumerateAllContextDataInUpgradableLock<T>(Func<ReaderWriterLockSlim, T, bool> action) where T : IConditionEvalCtxData {
            return EnumerateContextDataInUpgradableLock_Internal(null, action);
        }

        /// <summary>
        /// The wrapper returns false after its first call, so the callback sees at most the one
        /// item stored under key.
        /// </summary>
        public Result EnumerateContextDataInUpgradableLock<T>(String key, Action<ReaderWriterLockSlim, T> action) where T : IConditionEvalCtxData {
            return EnumerateContextDataInUpgradableLock_Internal<T>(key, (evalCtxDataLock, data) => {
                action(evalCtxDataLock, data);
                return false;
            });
        }

        /// <summary>
        /// Non-generic form: every stored item is passed, until the callback returns false.
        /// </summary>
        public Result EnumerateAllContextDataInUpgradableLock(Func<ReaderWriterLockSlim, IConditionEvalCtxData, bool> action) {
            return EnumerateContextDataInUpgradableLock_Internal(null, action);
        }


        public Result EnumerateContextDataInUpgradableLock(String key, Action<ReaderWriterLockSlim, IConditionEvalCtxData> action) {
            return EnumerateContextDataInUpgradableLock_Internal<IConditionEvalCtxData>(key, (evalCtxDataLock, data) => {
                action(evalCtxDataLock, data);
                return false;
            });
        }

        /// <summary>
        /// With a key, first confirms it exists by running a no-op change through
        /// MakeChangeToContextsInLock; if it is missing, the NotExists result is returned and no
        /// callback runs. With a null key every item is visited and the result is Ok.
        /// </summary>
        private Result EnumerateContextDataInUpgradableLock_Internal<T>(String key, Func<ReaderWriterLockSlim, T, bool> action) where T : IConditionEvalCtxData {

            //preinitialize result
            var result = new Result(ResultCodeType.Ok);

            if (key != null) {
                result = MakeChangeToContextsInLock(key, true, (ctxData) => {
                    return new Result(ResultCodeType.Ok);
                });
            }

            // The lock is held in upgradeable mode, so the callback that receives it may enter the
            // write lock to modify an item; adding or removing dictionary entries while the
            // foreach runs would invalidate the enumerator.
            m_EvalCtxDataLock.EnterUpgradeableReadLock();

            try {

                if (result.ResultCodeType == ResultCodeType.Ok) {
                    foreach (var pair in m_EvalCtxData) {
                        if ((key == null || key == pair.Key)) {
                            //these next two conditions are just some sorf of XOR. Either all items in m_EvalCtxData
                            //should be processed, or only those of T type.
                            if (typeof(T) is IConditionEvalCtxData || pair.Value is T) {
                                //if action returns false, end enumeration
                                if (!action(m_EvalCtxDataLock, (T)pair.Value)) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            finally {
                m_EvalCtxDataLock.ExitUpgradeableReadLock();
            }

            return result;
        }

        #endregion

        #region --- change ---

        /// <summary>
        /// Needs the key to be absent; a duplicate returns AlreadyExists and leaves the stored item
        /// unchanged. The change function gets null because no entry exists yet.
        /// </summary>
        public Result RegisterNewContextData(IConditionEvalCtxData data) {
            return MakeChangeToContextsInLock(data.GetKey(), false, (ctxData) => {
                m_EvalCtxData.Add(data.GetKey(), data);
                return new Result(ResultCodeType.Ok);
            });
        }

        /// <summary>
        /// Needs the key to be present; the stored item under that key receives the incoming item's
        /// data items with the change type, and its Result is returned. A missing key gives
        /// NotExists.
        /// </summary>
        public Result ChangeContextDataCustom(IConditionEvalCtxData data, ChangeContextDataType changeType) {
            return MakeChangeToContextsInLock(data.GetKey(), true, (ctxData) => {
                return ctxData.ChangeContextDataCustomInLock(data.GetDataItemsCustomInReadLock(), changeType);
            });
        }

        /// <summary>
        /// Needs the key to exist; the stored item refreshes itself from the given items while the
        /// write lock is held.
        /// </summary>
        public Result RefreshContextDataFromPaths(String key, IEnumerable<IConditionEvalCtxDataItem> data) {
            return MakeChangeToContextsInLock(key, true, ctxData => ctxData.RefreshContextDataFromPathsInLock(data));
        }

        /// <summary>
        /// needToExists selects the check: true requires the key and passes the stored item to
        /// lockFun, false forbids it and passes null. The check runs under the upgradeable read
        /// lock and lockFun under the write lock entered from it, so no other writer can add or
        /// remove the key in between. The finally blocks release the write lock first, then the
        /// upgradeable one. A null key makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private Result MakeChangeToContextsInLock(String key, bool needToExists, Func<IConditionEvalCtxData, Result> lockFun) {
            m_EvalCtxDataLock.EnterUpgradeableReadLock();

            try {
                //validate input data
                if (needToExists) {
                    if (!m_EvalCtxData.ContainsKey(key))
                        return new Result(ResultCodeType.NotExists, "Key does not exist: " + key);
                }
                else if (m_EvalCtxData.ContainsKey(key))
                    return new Result(ResultCodeType.AlreadyExists, "Key already exists: " + key);

                m_EvalCtxDataLock.EnterWriteLock();
                try {
                    return lockFun(needToExists ? m_EvalCtxData[key] : null);
                }
                finally {
                    m_EvalCtxDataLock.ExitWriteLock();
                }
            }
            finally {
                m_EvalCtxDataLock.ExitUpgradeableReadLock();
            }
        }
        #endregion

        #endregion
    }
}
