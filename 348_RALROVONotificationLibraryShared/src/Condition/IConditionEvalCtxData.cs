using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    /// <summary>
    /// The suffixes InReadLock, InUpgradableLock and InLock name the lock the caller must already
    /// hold; calling without it races with context changes.
    /// </summary>
    public interface IConditionEvalCtxData : IJsonType
    {
        IEnumerable<IConditionEvalCtxDataItemPaths> GetDataItemPathsInReadLock();
        /// <summary>
        /// The caller passes the upgradable lock it holds, so the implementation can upgrade to
        /// write.
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItem> GetDataItemsAllInUpgradableLock(ReaderWriterLockSlim upgradableLock);

        /// <summary>
        /// Возвращает данные из Custom-ных пополнений контекста
        /// </summary>
        /// <returns></returns>
        IEnumerable<IConditionEvalCtxDataItem> GetDataItemsCustomInReadLock();
        IEnumerable<IConditionEvalCtxDataItem> GetDataItemsFromPathInReadLock();

        string GetKey();
        bool Validate(out string errorMessage);

        /// <summary>
        /// обработка в аквайре. На выходе различные данные.
        /// В случае ошибки - выбросить исключение
        /// </summary>
        /// <returns></returns>
        Result ChangeContextDataCustomInLock(IEnumerable<IConditionEvalCtxDataItem> data, ChangeContextDataType changeType);

        /// <summary>
        /// обработка в аквайре, но с вызовом callback'а.
        /// </summary>
        /// <returns></returns>
        Result RefreshContextDataFromPathsInLock(IEnumerable<IConditionEvalCtxDataItem> data);

        IConditionEvalCtxData Copy();

        /// <summary>
        /// Returns copies, so an acknowledge step can read them after the read lock is released.
        /// </summary>
        IEnumerable<IConditionEvalCtxDataItem> GetItemsCopyToAcknowledgeInReadLock(System.Predicate<IConditionEvalCtxDataItem> predicate);


        /// <summary>
        /// Проверяется изменения контекста, необходимые
        /// для не повтора уведомлений
        /// </summary>
        /// <returns></returns>
        string GetContextDataHash();
    }
}
