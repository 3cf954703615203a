/*
 * Declares the contract for a condition. A condition is initialized either from a condition
 * context or from a serialized store string. It is evaluated against a shared graph state context
 * or its own, and it lists its inner conditions together with itself. Two flags govern changing or
 * erasing graph context data.
 */
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Shared.Condition
{
    public interface ICondition : IJsonType, IDataWithId
    {
        Guid GetId();
        string GetConditionType();
        void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory);
        ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx);
        ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx ownGraphStateCtx);
        IEnumerable<ICondition> GetInnerConditionsAndSelf();

        bool EnableChangeGraphCtxData { get; set; }
        bool EraseGraphCtxData { get; set; }

        void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore);
        string GetSerializedObjectForStore();
    }
}
