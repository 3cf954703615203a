/*
 * Serializable context data items, identified by GetId, and serializable item paths; both kinds
 * can copy themselves.
 */
using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    /// <summary>
    /// Tyle of data of condition
    /// </summary>
    public interface IConditionEvalCtxDataItem : IJsonType
    {
        string GetId();    
        IConditionEvalCtxDataItem Copy();
    }
    public interface IConditionEvalCtxDataItemPaths : IJsonType
    {
        IConditionEvalCtxDataItemPaths Copy();
    }
}
