/*
 * Reports alarm points that have left the alarm state since a stored snapshot. Initialize, or
 * InitializeFromStore given an empty string, records the ids of the points for which the base
 * class's EvaluateAlarmPoint_NeedToLock returns true. InitializeFromStore given a non-empty string
 * restores those ids from JSON instead. EvaluateAlarmPointCondition then reports every snapshot
 * point that now evaluates false and hands those points to the caller's inserter. One of the two
 * initializers must run first, because evaluation uses the logger and the id list that they set.
 */
using System;
using System.Collections.Generic;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Persistence;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Alarm.Condition
{
    public class AlarmPointChangeFromAlarmCondition : AlarmPointConditionBase
    {
        private ILogger m_Logger;
        private ILoggerFactory m_LoggerFactory;
        /// <summary>
        /// Ids of the points that evaluated true when the condition was initialized.
        /// EvaluateAlarmPointCondition only reads this list, so the snapshot stays fixed between
        /// initializations.
        /// </summary>
        private List<string> m_ApInAlarm;

        public AlarmPointChangeFromAlarmCondition() : this(Guid.Empty)
        {
            
        }

        public AlarmPointChangeFromAlarmCondition(Guid id) : base(id)
        {
            
        }

        public AlarmPointChangeFromAlarmCondition(Guid id, bool enableChangeGraphCtxData) : base(id, enableChangeGraphCtxData)
        {
            
        }

        public AlarmPointChangeFromAlarmCondition(Guid id, AlarmStateTransitionFilter alarmStateFilter, bool enableChangeGraphCtxData) : base(id, alarmStateFilter, enableChangeGraphCtxData)
        {
            
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory.CreateLogger<AlarmPointChangeToAlarmCondition>();

            m_ApInAlarm = new List<string>();
            // The callback runs while the "alarmPoints" context data is held in an upgradable
            // lock. If that data or its merged list is null, the snapshot stays empty.
            var r1 = ctxEvalData.EnumerateContextDataInUpgradableLock<AlarmPoints>(AlarmPoints.AlarmPointCtxDataKey, (evalCtxDataLock, data) =>
            {
                var apAllList = data?.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock);
                if (apAllList != null)
                {
                    foreach (var ap in apAllList)
                    {
                        var evalAp = EvaluateAlarmPoint_NeedToLock(ap);
                        if (evalAp)
                        {
                            // Build m_ApInAlarm-List.
                            m_ApInAlarm.Add(ap.GetId());

                        }
                    }
                }
            });

            m_Logger.LogTrace($"{nameof(AlarmPointChangeFromAlarmCondition)}.{nameof(Initialize)}: {m_ApInAlarm.Count}, Guid={Id}, {nameof(ctxEvalData.GroupId)}={ctxEvalData.GroupId}");
        }
            
        /// <summary>
        /// Example: snapshot {A, B}; now A evaluates false, B true and C false. The diffs are [A]
        /// and the result is true; C is ignored because it was never in the snapshot.
        /// </summary>
        public override ConditionEvalResult EvaluateAlarmPointCondition(ConditionEvalCtx ctxEvalData, Action<AlarmPoints, List<AlarmPoint>, GraphStateCtxItemsOperationType> dataToGraphStateCtxInserter)
        {
            var result = false;

            var r1 = ctxEvalData.EnumerateContextDataInUpgradableLock<AlarmPoints>(AlarmPoints.AlarmPointCtxDataKey, (evalCtxDataLock, data) =>
            {
                var allApList = data?.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock);
                if (allApList != null)
                {
                    var diffs = new List<AlarmPoint>();
                    foreach (var ap in allApList)
                    {
                        var apAlarm = EvaluateAlarmPoint_NeedToLock(ap);

                        var wasApInAlarm = m_ApInAlarm.Contains(ap.GetId());
                        if (wasApInAlarm && (apAlarm == false))
                        {
                            diffs.Add(ap);
                        }
                    }
                    if (diffs.Count > 0)
                    {
                        result = true;
                        // Only the points that changed are passed, with AddOnly, and only when at
                        // least one point qualifies.
                        dataToGraphStateCtxInserter(data, diffs, GraphStateCtxItemsOperationType.AddOnly);
                    }
                }
            });

            // A failed enumeration is logged as an error, and the result stays false because the
            // callback did not set it.
            if (r1.ResultCodeType == ResultCodeType.Ok)
            {
                m_Logger.LogTrace($"{nameof(AlarmPointChangeFromAlarmCondition)}.Evaluate: {r1}; evalResult={result}, Guid={Id}, {nameof(ctxEvalData.GroupId)}={ctxEvalData.GroupId}");
            }
            else
            {
                m_Logger.LogError($"{nameof(AlarmPointChangeFromAlarmCondition)}.Evaluate: {r1}");
            }

            return new ConditionEvalResult(result);
        }

        public override string GetConditionType()
        {
            // JSON - should be camelcase.
            return "alarmPointChangeFromAlarm";
        }

        /// <summary>
        /// A non-empty stored string restores the snapshot without reading the current context
        /// data. A null or empty string rebuilds the snapshot from the current data.
        /// </summary>
        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            if (!string.IsNullOrEmpty(serializedObjectFromStore))
            {
                m_LoggerFactory = loggerFactory;
                m_Logger = loggerFactory.CreateLogger<AlarmPointChangeToAlarmCondition>();
                m_ApInAlarm = new List<string>();
                m_ApInAlarm.AddRange(Json.DeserializeCustomObject<List<string>>(serializedObjectFromStore));
            }
            else
            {
                Initialize(conditionEvalCtx, loggerFactory);
            }
            m_Logger.LogTrace($"{nameof(AlarmPointChangeFromAlarmCondition)}.{nameof(InitializeFromStore)}: {m_ApInAlarm.Count}, Guid={Id}, {nameof(conditionEvalCtx.GroupId)}={conditionEvalCtx.GroupId}");
        }

        /// <summary>
        /// Writes only the id list, which is the form InitializeFromStore reads back.
        /// </summary>
        public override string GetSerializedObjectForStore()
        {
            return Json.SerializeCustomObject(m_ApInAlarm);
        }
    }
}
