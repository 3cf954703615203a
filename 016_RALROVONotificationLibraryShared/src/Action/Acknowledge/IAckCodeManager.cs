/*
 * Contract for acknowledgement codes: look one up by its text or by group and data item, remove it
 * either way, find codes mentioned in a string with their context data items, and report the
 * oldest code time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Action.Acknowledge
{
    public interface IAckCodeManager : IDisposable
    {
        Task<AckMessageCode> GetAckMessageCode(string code);
        Task<AckMessageCode> GetAckMessageCode(Guid groupId,string conditionEvalCtxDataItemId, string conditionEvalCtxDataKey_WhenCreateNew);
        Task<IEnumerable<Tuple<AckMessageCode, IEnumerable<Condition.IConditionEvalCtxDataItem>>>> GetAckMessageCodesFoundInString(string inputString);
        Task RemoveAckMessageCode(string code);
        Task RemoveAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId);
        Task<DateTime?> GetOldestMessageCodeTime();
    }
}
