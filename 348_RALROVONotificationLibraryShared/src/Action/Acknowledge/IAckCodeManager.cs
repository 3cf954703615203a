/*
 * Declares the contract for managing acknowledgement codes: looking one up by its code or by group
 * and context item, finding codes inside text, removing codes, and reporting the oldest code time.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Action.Acknowledge
{
    public interface IAckCodeManager : IDisposable
    {
        Task<AckMessageCode> GetAckMessageCode(string code);
        Task<AckMessageCode> GetAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId, string conditionEvalCtxDataKey_WhenCreateNew, bool isMessagePreview = false);
        Task<IEnumerable<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>> GetAckMessageCodesFoundInString(string inputString);
        Task RemoveAckMessageCode(string code);
        Task RemoveAckMessageCode(Guid groupId, string conditionEvalCtxDataItemId);
        Task<DateTime?> GetOldestMessageCodeTime();
    }
}
