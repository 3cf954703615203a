/*
 * Implements a minimal condition that reports true when the "alarmPoints" context data is present
 * and its enumeration succeeds. It neither touches the graph state context nor keeps or persists
 * any state.
 */
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Base.Condition;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;

namespace RALROVO.NotificationLibrary.Alarm.Condition
{
    public class AlarmTestCondition : ConditionWithoutInnerConditions
    {
        public override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData,
            GraphStateCtx graphStateCtx)
        {
            // Starts true, so if the callback never runs but the enumeration returns Ok, the
            // result stays true.
            bool evalResult = true;

            Result result = ctxEvalData.EnumerateContextDataInUpgradableLock<AlarmPoints>(
                "alarmPoints",
                (evalCtxDataLock, data) =>
                {
                    // Any callback invocation with null data forces false, and &= keeps it false
                    // for later invocations.
                    evalResult &= data != null && data != null;
                });

            // A failed enumeration overrides whatever the callback produced.
            if (result.ResultCodeType != ResultCodeType.Ok)
            {
                evalResult = false;
            }

            return new ConditionEvalResult(evalResult);
        }

        public override ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData,
            GraphStateCtx ownGraphStateCtx)
        {
            // Reuses Evaluate with the supplied own context and always reports Merge as the
            // operation type.
            return new ConditionWithOwnGraphCtxEvalResult(Evaluate(ctxEvalData, ownGraphStateCtx).Result)
            {
                OperationType = GraphStateCtxItemsOperationType.Merge
            };            
        }


        public override string GetConditionType()
        {
            return "alarmTest";
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            Initialize(conditionEvalCtx, loggerFactory);
        }

        /// <summary>
        /// There is nothing to store, so InitializeFromStore just calls the empty Initialize.
        /// </summary>
        public override string GetSerializedObjectForStore()
        {
            return String.Empty;
        }
    }
}
