/*
 * Reports true when at least ActiveCount alarm points in the "alarmPoints" context data pass the
 * inherited state-transition filter. It hands those matching points to the inserter, so the base
 * class can merge them into the graph state context. The base class decides when
 * EvaluateAlarmPointCondition actually runs. Initialize must be called first, because it creates
 * the logger that evaluation writes to. Nothing is kept between evaluations and nothing is
 * persisted.
 */
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Alarm.Condition
{
    public class AlarmPointActiveCountCondition : AlarmPointConditionBase
    {
        private ILogger m_Logger;
        private ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// The threshold is compared with &gt;=. At 0, the default constructor's value, any
        /// non-null data set yields true even with no matching points, and an empty list is still
        /// passed to the inserter.
        /// </summary>
        public int ActiveCount { get; set; }

        public AlarmPointActiveCountCondition() : this(Guid.Empty, 0)
        { }

        public AlarmPointActiveCountCondition(Guid id, int activeCount) : base(id)
        {
            ActiveCount = activeCount;
        }

        public AlarmPointActiveCountCondition(Guid id, int activeCount, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            ActiveCount = activeCount;
        }

        public AlarmPointActiveCountCondition(Guid id, int activeCount, AlarmStateTransitionFilter alarmStateFilter, bool enableChangeGraphCtxData)
            : base(id, alarmStateFilter, enableChangeGraphCtxData)
        {
            ActiveCount = activeCount;
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory.CreateLogger<AlarmPointActiveCountCondition>();

            m_Logger.LogTrace($"AlarmPointActiveCountCondition.Initialize: Guid={Id}, GroupId={ctxEvalData.GroupId}");
        }

        public override ConditionEvalResult EvaluateAlarmPointCondition(ConditionEvalCtx ctxEvalData,
            Action<AlarmPoints, List<AlarmPoint>, GraphStateCtxItemsOperationType> dataToGraphStateCtxInserter)
        {
            bool evalResult = false;

            // The count is declared outside the callback. If the enumeration invokes the callback
            // more than once, the count carries over between invocations, while insertableData
            // starts empty each time.
            int activeFound = 0;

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
                            if (EvaluateAlarmPoint_NeedToLock(apItem))
                            {
                                ++activeFound;
                                insertableData.Add(apItem);
                            }
                        }

                        // Example: with ActiveCount 3, two matching points give false and nothing
                        // is inserted; three matching points give true and all three are merged.
                        if (activeFound >= ActiveCount)
                        {
                            evalResult = true;
                            dataToGraphStateCtxInserter(data, insertableData, GraphStateCtxItemsOperationType.Merge);
                        }
                    }
                });

            // A failed enumeration is only logged. evalResult keeps whatever the callback set,
            // which is false unless the threshold was reached.
            if (result.ResultCodeType == ResultCodeType.Ok)
            {
                m_Logger.LogTrace($"AlarmPointActiveCountCondition.Evaluate: {result}; evalResult={evalResult}, Guid={Id}, GroupId={ctxEvalData.GroupId}");
            }
            else
            {
                m_Logger.LogError("AlarmPointActiveCountCondition.Evaluate: " + result.ToString());
            }

            return new ConditionEvalResult(evalResult);
        }

        public override string GetConditionType()
        {
            return "alarmPointActiveCount";
        }

        #region Persistence

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            Initialize(conditionEvalCtx, loggerFactory);

            m_Logger.LogTrace($"AlarmPointActiveCountCondition.InitializeFromStore: Guid={Id}, GroupId={conditionEvalCtx.GroupId}");
        }

        /// <summary>
        /// Returns an empty string, so ActiveCount is not written by this method.
        /// InitializeFromStore ignores the stored string and just reruns Initialize.
        /// </summary>
        public override string GetSerializedObjectForStore()
        {
            return String.Empty;
        }

        #endregion Persistence
    }
}
