using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    /// <summary>
    /// Stateful object representing state of condition content.
    /// 
    /// ConditionEvalCtxData can change its state when IsValidate is called.
    /// Contiens one or more items of type IConditionEvalCtxDataItem
    /// </summary>
    public interface IConditionEvalCtxData : IJsonType
    {
        /// <summary>
        /// The caller must hold at least the read lock.
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItemPaths> GetDataItemPathsInReadLock();
        /// <summary>
        /// The lock passed in must already be held in upgradeable mode.
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItem> GetDataItemsAllInUpgradableLock(ReaderWriterLockSlim upgradableLock);
        /// <summary>
        /// Used when calling ChangeContextDataCustomInReadLock by method ChangeContextDataCustom of controller.
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItem> GetDataItemsCustomInReadLock();
        /// <summary>
        /// Used when calling RefreshContextDataFromPathsInLock by parent method
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItem> GetDataItemsFromPathInReadLock();
        /// <summary>
        /// Must stay constant, because it is the dictionary key in ConditionEvalCtx.
        /// </summary>
        string GetKey();
        /// <summary>
        /// Error text is returned in errorMessage.
        /// </summary>
        bool Validate(out string errorMessage);
        /// <summary>
        /// Runs under the write lock of ConditionEvalCtx.
        /// </summary>
        Result ChangeContextDataCustomInLock(IEnumerable<IConditionEvalCtxDataItem> data, ChangeContextDataType changeType);
        /// <summary>
        /// Runs under the write lock of ConditionEvalCtx.
        /// </summary>
        Result RefreshContextDataFromPathsInLock(IEnumerable<IConditionEvalCtxDataItem> data);
        /// <summary>
        /// The copy must be independent of this instance.
        /// </summary>
        IConditionEvalCtxData Copy();

        /// <summary>
        /// Returns copies, so callers can use them after the lock is released.
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItem> GetItemsCopyToAcknowledgeInReadLock(Predicate<IConditionEvalCtxDataItem> predicate);
    }
}
