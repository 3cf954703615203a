using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    /// <summary>
    /// Single context value; GetId must be unique within its context data, because ack codes and
    /// changes match items by it.
    /// </summary>
    public interface IConditionEvalCtxDataItem : IJsonType
    {
        /// <summary>
        /// Строка, уникально характеризующая значение контекстных данных.
        /// Например, cardid, IP-address, hostname
        /// </summary>
        string GetId();
        IConditionEvalCtxDataItem Copy();
    }

    public interface IConditionEvalCtxDataItemPaths : IJsonType
    {
        IConditionEvalCtxDataItemPaths Copy();
    }
}
