/*
 * Provides the shared base for alarm-point conditions: derived classes supply
 * EvaluateAlarmPointCondition, which tests points with EvaluateAlarmPoint_NeedToLock and passes
 * the matches to an inserter callback. Both public evaluation entry points wrap a graph state
 * context in that callback. Both route through EvaluateInternal, which caches results keyed on the
 * hash of the "alarmPoints" data. While the hash stays the same and two consecutive derived
 * evaluations have agreed, the cached result is returned without calling the derived class. In
 * that case the inserter is not invoked and the graph context stays as it is.
 */
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Base.Condition;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Alarm.Condition
{
    public abstract class AlarmPointConditionBase : ConditionWithoutInnerConditions
    {
        /// <summary>
        /// Receives the previous and current state of each point. The constructors that take no
        /// filter leave it null, so it must be set before evaluation reaches
        /// EvaluateAlarmPoint_NeedToLock.
        /// </summary>
        public AlarmStateTransitionFilter AlarmStateFilter { get; set; }

        public AlarmPointConditionBase() : this(Guid.Empty)
        {
        }

        public AlarmPointConditionBase(Guid id) : this(id, null, true)
        {
        }

        public AlarmPointConditionBase(Guid id, bool enableChangeGraphCtxData) : this(id, null, enableChangeGraphCtxData)
        {
        }

        public AlarmPointConditionBase(Guid id, AlarmStateTransitionFilter alarmStateFilter, bool enableChangeGraphCtxData) : base(id, enableChangeGraphCtxData)
        {
            AlarmStateFilter = alarmStateFilter;
            // Seeds the hash with a fixed literal. The first evaluation still always runs the
            // derived condition, because both cached results start null.
            m_LastAlarmPointsHash = new string(new char[] { '{','6','6','3','9','1','A','F','A','-','9','8','B','8','-','4','3','B','D','-','A','B','6','D','-','5','B','B','3','4','6','A','2','7','0','D','1','}' });
        }

        public abstract override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory);

        public abstract override string GetConditionType();

        /// <summary>
        /// Evalute
        /// </summary>
        /// <param name="ctxEvalData">Eval context</param>
        /// <param name="graphStateCtx">Graph state context - child condition results evaluation context</param>
        /// <returns></returns>
        public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData,
            GraphStateCtx graphStateCtx)
        {
            return EvaluateInternal(ctxEvalData,
                (ctxData, dataToInsert, operationType) =>
                {
                    // Erasing takes precedence over merging: with EraseGraphCtxData set, the
                    // context is cleared and the matched points are discarded.
                    if (EraseGraphCtxData)
                    {
                        graphStateCtx.EraseContext();
                    }
                    else if (EnableChangeGraphCtxData)
                    {
                        // Builds a one-entry map from the alarm-points data to its matched items.
                        // It is handed over with this condition as owner and with the operation
                        // type the derived class chose.
                        Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> data = new Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>>();
                        data.Add(ctxData, dataToInsert.ToList<IConditionEvalCtxDataItem>());
                        graphStateCtx.AddOrReplaceContextFromCondition(this, data, operationType);
                    }
                });
        }

        public override ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData,
            GraphStateCtx ownGraphStateCtx)
        {
            ConditionWithOwnGraphCtxEvalResult returnResult = new ConditionWithOwnGraphCtxEvalResult();

            ConditionEvalResult result = EvaluateInternal(ctxEvalData,
                (ctxData, dataToInsert, operationType) =>
                {
                    if (EraseGraphCtxData)
                    {
                        ownGraphStateCtx.EraseContext();
                    }
                    else if (EnableChangeGraphCtxData)
                    {
                        Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>> data = new Dictionary<IConditionEvalCtxData, List<IConditionEvalCtxDataItem>>();
                        data.Add(ctxData, dataToInsert.ToList<IConditionEvalCtxDataItem>());
                        ownGraphStateCtx.AddOrReplaceContextFromCondition(this, data, operationType);
                    }

                    // OperationType is set only when the inserter runs. On a cached result, or a
                    // derived evaluation that inserts nothing, it keeps the value the new result
                    // object started with.
                    returnResult.OperationType = operationType;
                });

            returnResult.Result = result.Result;
            return returnResult;
        }


        /// <summary>
        /// Abstract Evaluation
        /// </summary>
        /// <param name="ctxEvalData">Eval context</param>
        /// <param name="dataToGraphStateCtxInserter">Inserter of matching alarm points into the graph state context</param>
        /// <returns>Condition Evaluation Result</returns>
        public abstract ConditionEvalResult EvaluateAlarmPointCondition(ConditionEvalCtx ctxEvalData,
            Action<AlarmPoints, List<AlarmPoint>, GraphStateCtxItemsOperationType> dataToGraphStateCtxInserter);

        private ConditionEvalResult EvaluateInternal(ConditionEvalCtx ctxEvalData,
            Action<AlarmPoints, List<AlarmPoint>, GraphStateCtxItemsOperationType> dataToGraphStateCtxInserter)
        {

            ConditionEvalResult evalResult = null;
            string currentHash = String.Empty;

            Result result = ctxEvalData.EnumerateContextDataInUpgradableLock<AlarmPoints>(
                "alarmPoints",
                (evalCtxDataLock, data) =>
                {
                    currentHash = data?.GetAlarmPointsHash();
                });

            // Example with an unchanged hash H: the first call evaluates to true and stores it in
            // result1. The second call evaluates again, gets true, finds it equal to result1, and
            // stores it in result2. The third call returns result2 without evaluating. Had the
            // second call given false, result1 would become false and result2 would stay null, so
            // evaluation would continue.
            if (m_LastAlarmPointsHash != currentHash || 
                m_LastConditionEvalResult1 == null || 
                m_LastConditionEvalResult2 == null)
            {
                // A new hash drops both cached results, so the next two calls run the derived
                // condition again.
                if (m_LastAlarmPointsHash != currentHash)
                {
                    m_LastConditionEvalResult1 = null;
                    m_LastConditionEvalResult2 = null;
                    m_LastAlarmPointsHash = currentHash;
                }

                evalResult = EvaluateAlarmPointCondition(ctxEvalData, dataToGraphStateCtxInserter);
                if (m_LastConditionEvalResult1 == null || !m_LastConditionEvalResult1.Equals(evalResult))
                {
                    m_LastConditionEvalResult1 = evalResult;
                    m_LastConditionEvalResult2 = null;
                }
                else
                {
                    m_LastConditionEvalResult2 = evalResult;
                }
            }
            else
            {
                // same hash equals evalResult
                evalResult = m_LastConditionEvalResult2;
            }

            // Hands back Copy() of the chosen result rather than the cached instance itself.
            return evalResult.Copy();
        }


        private ConditionEvalResult m_LastConditionEvalResult1;
        private ConditionEvalResult m_LastConditionEvalResult2;
        private string m_LastAlarmPointsHash;

        /// <summary>
        /// Derived classes call this only from inside the EnumerateContextDataInUpgradableLock
        /// callback, where each point's states are read.
        /// </summary>
        protected bool EvaluateAlarmPoint_NeedToLock(AlarmPoint ap)
        {
            return AlarmStateFilter.Evaluate(ap.PreviousState, ap.State);
        }
    }
}
