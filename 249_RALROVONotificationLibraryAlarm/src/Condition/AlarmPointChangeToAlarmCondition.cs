/*
 * Detects alarm points that newly pass the state-transition filter, compared with a baseline list
 * of point IDs taken when the condition is set up. Initialize fills that baseline from the current
 * "alarmPoints" context data. Alternatively, InitializeFromStore restores it from the JSON string
 * that GetSerializedObjectForStore produces. Each evaluation reports true, and merges into the
 * graph state context, only those passing points whose IDs are absent from the baseline.
 * Evaluation reads the baseline but never changes it, so a point keeps counting as new on every
 * evaluation that runs until the condition is initialized again.
 */
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Persistence;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Alarm.Condition
{
    public class AlarmPointChangeToAlarmCondition : AlarmPointConditionBase
    {
        private ILogger m_Logger;
        private ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// Holds the IDs, taken from GetId, of points that passed the filter at initialization. It
        /// is null until Initialize or InitializeFromStore runs, and evaluation dereferences it, so
        /// one of those must come first.
        /// </summary>
        private List<string> m_ApInAlarm;
        private bool m_SendAllAp;

        public AlarmPointChangeToAlarmCondition() : this(Guid.Empty, false)
        { }

        public AlarmPointChangeToAlarmCondition(Guid id, bool sendAllAp)
            : base(id)
        {
            m_SendAllAp = sendAllAp;
        }

        public AlarmPointChangeToAlarmCondition(Guid id, bool sendAllAp, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            m_SendAllAp = sendAllAp;
        }

        public AlarmPointChangeToAlarmCondition(Guid id, bool sendAllAp, AlarmStateTransitionFilter alarmStateFilter, bool enableChangeGraphCtxData)
            : base(id, alarmStateFilter, enableChangeGraphCtxData)
        {
            m_SendAllAp = sendAllAp;
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory.CreateLogger<AlarmPointChangeToAlarmCondition>();

            // A new list is created on each call, so re-initializing replaces the baseline instead
            // of adding to it.
            m_ApInAlarm = new List<string>();

            Result result = ctxEvalData.EnumerateContextDataInUpgradableLock<AlarmPoints>(
                "alarmPoints",
                (evalCtxDataLock, data) =>
                {
                    IEnumerable<AlarmPoint> dataItems = data?.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock);
                    if (dataItems != null)
                    {
                        foreach (AlarmPoint ap in dataItems)
                        {
                            if (EvaluateAlarmPoint_NeedToLock(ap))
                            {
                                m_ApInAlarm.Add(ap.GetId());
                            }
                        }
                    }
                });

            m_Logger.LogTrace($"AlarmPointChangeToAlarmCondition.Initialize: {m_ApInAlarm.Count}, Guid={Id}, GroupId={ctxEvalData.GroupId}");

        }

        public override ConditionEvalResult EvaluateAlarmPointCondition(ConditionEvalCtx ctxEvalData,
            Action<AlarmPoints, List<AlarmPoint>, GraphStateCtxItemsOperationType> dataToGraphStateCtxInserter)
        {

            bool evalResult = false;


            Result result = ctxEvalData.EnumerateContextDataInUpgradableLock<AlarmPoints>(
                "alarmPoints",
                (evalCtxDataLock, data) =>
                {
                    IEnumerable<AlarmPoint> dataItems = data?.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock);
                    if (dataItems != null)
                    {
                        List<AlarmPoint> insertableData = new List<AlarmPoint>();

                        foreach (AlarmPoint apItem in dataItems)
                        {
                            bool apInAlarm = EvaluateAlarmPoint_NeedToLock(apItem);
                            // List.Contains does a linear scan over the baseline for each point.
                            bool apWasInAlarm = m_ApInAlarm.Contains(apItem.GetId());

                            // Example: the baseline is {A}. If A and B both pass now, only B is
                            // inserted and the result is true; if only A passes, the list stays
                            // empty and the result is false.
                            if (!apWasInAlarm)
                            {
                                if (apInAlarm)
                                {
                                    insertableData.Add(apItem);
                                }
                            }
                        }

                        // The inserter is not called when nothing is new, so the graph state
                        // context is left untouched in that case.
                        if (insertableData.Count > 0)
                        {
                            evalResult = true;
                            dataToGraphStateCtxInserter(data, insertableData, GraphStateCtxItemsOperationType.Merge);
                        }
                    }
                });

            if (result.ResultCodeType == ResultCodeType.Ok)
            {
                m_Logger.LogTrace($"AlarmPointChangeToAlarmCondition.Evaluate: {result}; evalResult={evalResult}, Guid={Id}, GroupId={ctxEvalData.GroupId}");
            }
            else
            {
                m_Logger.LogError("AlarmPointChangeToAlarmCondition.Evaluate: " + result.ToString());
            }

            return new ConditionEvalResult(evalResult);
        }

        public override string GetConditionType()
        {
            return "alarmPointChangeToAlarm";
        }

        #region Persistence

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            // A non-empty stored string restores the saved baseline without reading the current
            // context. An empty one rebuilds the baseline from the context, as on a first start.
            if (!String.IsNullOrEmpty(serializedObjectFromStore))
            {
                // The logger is created here because this branch skips Initialize, and the trace
                // below needs it.
                m_LoggerFactory = loggerFactory;
                m_Logger = loggerFactory.CreateLogger<AlarmPointChangeToAlarmCondition>();

                m_ApInAlarm = new List<string>();
                m_ApInAlarm.AddRange(Json.DeserializeCustomObject<List<string>>(serializedObjectFromStore));
            }
            else
            {
                Initialize(conditionEvalCtx, loggerFactory);
            }

            m_Logger.LogTrace($"AlarmPointChangeToAlarmCondition.InitializeFromStore: {m_ApInAlarm.Count}, Guid={Id}, GroupId={conditionEvalCtx.GroupId}");

        }

        public override string GetSerializedObjectForStore()
        {
            // Serializes the baseline list as JSON, the form InitializeFromStore reads back with
            // DeserializeCustomObject.
            return Json.SerializeCustomObject(m_ApInAlarm);
        }

        #endregion Persistence
    }
}
