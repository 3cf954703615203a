/*
 * Adds alarm-specific behaviour to the notification library base. It keeps a per-group flag that
 * holds back a group's graphs until its alarm points have been written at least once, and it
 * offers locked read and write access to a group's "alarmPoints" context data. Adding or replacing
 * a group seeds the flag, removing a group deletes it, and a successful
 * ChangeAlarmPointsPropertyInLock sets it to true, which IsGroupGraphsReadyToRun_NeedToReadLock
 * then reports. The flag dictionary has no synchronization of its own, so every change to its
 * entries here is made inside a group lock callback of the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationLibrary.Alarm.Data;
using RALROVO.NotificationLibrary.Base;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using RALROVO.StatServer.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Alarm
{
    public class AlarmLibrary : NotificationLibraryBase
    {
        //instance properties/methods
        private Dictionary<Guid, bool> m_GroupApsFirstRefreshDone;

        public AlarmLibrary() : base() 
        {
        }

        //overrides - implementation of abstraction from NotificationLibraryBase
        public override void Initialize<AlarmPoint, AlarmPointPaths>(
            Domain2Client domain2Client, AuthRequest domain2Credentials,
            NotificationGateClient notificationGateClient,
            ILoggerFactory loggerFactory,
            IAudit audit,
            double refreshControllerInterval, double readMessageInterval, double storeSynchroInterval,
            Func<IEnumerable<AlarmPoint>, string, Task<bool>> requestToChangeCtxDataStateCallback,
            Func<IEnumerable<AlarmPointPaths>, Task<IEnumerable<AlarmPoint>>> resolverItemPathsToItems,
            StoreInitializer[] storeInitializers,
            bool storesWriteStatesHistory,
            StatServerClient statServerClient,
            String statServerId,
            ContextData[] statServerContextData,
            double statServerPassiveDataInterval,
            bool statServerStoreExtraStats,
            string statServerDataSource,
            CancellationToken applicationStoppingToken,
            TimeSpan ackCodeValidTo_WhenCreateNew,
            ActionControllerInitializer[] actionControllerInitializers,
            bool processGraphsEnabled = true)
        {
            // The dictionary is created before base.Initialize runs, so it already exists if that
            // call reaches the overrides below that read or write it.
            m_GroupApsFirstRefreshDone = new Dictionary<Guid, bool>();

            //initialize base class
            base.Initialize<AlarmPoint, AlarmPointPaths>(domain2Client, domain2Credentials, notificationGateClient, loggerFactory, audit, refreshControllerInterval, readMessageInterval, storeSynchroInterval, 
                requestToChangeCtxDataStateCallback, resolverItemPathsToItems, storeInitializers, storesWriteStatesHistory,
                statServerClient, statServerId, statServerContextData, statServerPassiveDataInterval, statServerStoreExtraStats, statServerDataSource,
                applicationStoppingToken, ackCodeValidTo_WhenCreateNew, actionControllerInitializers, processGraphsEnabled);

            //composition init
            m_Logger = loggerFactory.CreateLogger<AlarmLibrary>();
        }

        public override void GraphRestarted(Graph graph, ConditionEvalCtx conditionEvalCtx)
        {
            //Not in use for this type of graph
        }

        public override string GetLibraryType()
        {
            return "AlarmLibrary";
        }

        /// <summary>
        /// A group that has no entry in the dictionary is treated as not ready, the same as a
        /// stored false. For example, a group id that was never added, or was already removed,
        /// returns false.
        /// </summary>
        protected override bool IsGroupGraphsReadyToRun_NeedToReadLock(Guid groupId)    //returns false, if there was not full refresh of AlarmPoints yet
        {
            if (m_GroupApsFirstRefreshDone.ContainsKey(groupId) == false)
                return false;

            return m_GroupApsFirstRefreshDone[groupId];
        }

        protected override async Task<Result> AddOrReplaceGroupImmediately_Internal(Group groupFromOutside, DateTime utcTimeBorderForSkippingActions)
        {
            //set ContextData NOT ready, if there is no AlarmPointCondition
            bool changeInActiveCount = false;
            // The flag starts true, so the graphs may run at once, when ContextData is null, empty
            // or has no "alarmPoints" entry. A group that has such an entry starts false and waits
            // for ChangeAlarmPointsPropertyInLock to succeed.
            if ((groupFromOutside.ContextData == null) || (groupFromOutside.ContextData.Count == 0) || !groupFromOutside.ContextData.Any(x => x.GetKey() == "alarmPoints"))
                changeInActiveCount = true;
            // The flag is written before the base call, so it is already in place when the base
            // adds or replaces the group.
            SetGroupApsFirstRefreshDone(groupFromOutside.Id, changeInActiveCount);

            var result = await base.AddOrReplaceGroupImmediately_Internal(groupFromOutside, utcTimeBorderForSkippingActions);
            return result;
        }

        /// <summary>
        /// The flag entry is removed (a null value) before the base removes the group, so a later
        /// readiness check for this id returns false.
        /// </summary>
        public override Result RemoveGroup(Guid groupId)
        {
            //remove from dictionary + flag
            SetGroupApsFirstRefreshDone(groupId, null);

            var result = base.RemoveGroup(groupId);
            return result;
        }

        //new methods

        public Result ChangeAlarmPointsPropertyInLock(Guid groupId, IEnumerable<string> alarmPointIds, Action<AlarmPoint> writeAction)
        {
            // Runs writeAction on each alarm point of the group whose GetId() is in alarmPointIds.
            // This happens under the group's upgradable lock and, only when at least one point
            // matches, under the context data's write lock as well. Ids with no matching point are
            // ignored. Any exception that reaches this method is logged and returned as an Error
            // result instead of being thrown.
            try
            {
                var result = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
                {
                    var resQuery = condEvalCtx.EnumerateContextDataInUpgradableLock<AlarmPoints>("alarmPoints", (evalCtxDataLock, condEvalCtxData) =>
                    {
                        if (condEvalCtxData != null)
                        {
                            //enumeratorDelegate inside read lock for len of enumeration
                            var itemsToChange = condEvalCtxData.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock).Where(p => alarmPointIds.Contains(p.GetId()));
                            // itemsToChange is a deferred LINQ query: Count() evaluates it once
                            // here, and the foreach below evaluates it again after the write lock
                            // is taken.
                            if (itemsToChange.Count() > 0)
                            {
                                //upgrade to write lock to change item
                                evalCtxDataLock.EnterWriteLock();
                                try
                                {
                                    // Each change is logged before and after with the point's
                                    // state. Once all points are done, the hash-recalculation flag
                                    // tells the context data that its items changed.
                                    foreach (AlarmPoint ap in itemsToChange)
                                    {
                                        m_Logger.LogInformation($"AlarmPoint in groupId={groupId} is going to change; projectId={ap.ProjectId}, pointId={ap.PointId}, state={ap.State}");
                                        writeAction(ap);
                                        m_Logger.LogInformation($"AlarmPoint in groupId={groupId} changed; projectId={ap.ProjectId}, pointId={ap.PointId}, state={ap.State}");
                                    }

                                    //set flag to context that one item changed
                                    condEvalCtxData.AlarmPointsHashRecalculateNeeded = true;
                                }
                                finally
                                {
                                    // Releasing the lock in finally keeps the write lock from
                                    // staying held if writeAction throws.
                                    evalCtxDataLock.ExitWriteLock();
                                }
                            }
                        }
                    });
                    // An Ok query result unblocks the group's graphs even when no point matched,
                    // because only the result code is checked.
                    if ((resQuery != null) && (resQuery.ResultCodeType == ResultCodeType.Ok))
                    {
                        SetGroupApsFirstRefreshDone_NeedToLock(groupId, true);
                        m_Logger.LogInformation($"Group {groupId} -> SetGroupApsFirstRefreshDone set to TRUE, AlarmGraphs are UNBLOCKED");
                    }
                    else
                        m_Logger.LogError($"ChangeAlarmPointsPropertyInLock({GetLibraryType()}) subResult: {groupId}/{alarmPointIds.Count()}: {resQuery.ToString()}");

                    return resQuery;
                });

                // LogHelper sends Ok results to trace and anything else, including null, to error.
                LogHelper($"ChangeAlarmPointsPropertyInLock({GetLibraryType()}): {groupId}/{alarmPointIds.Count()}: {result.ToString()}", result);
                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "AlarmLibrary.ChangeAlarmPointsPropertyInLock");
                return new Result(ResultCodeType.Error, ex);
            }
        }

        public Result ReadAlarmPointsInReadLock(Guid groupId, Action<IEnumerable<AlarmPoint>> readAction)
        {
            try
            {
                // Uses the same upgradable group lock as the write method and passes all points of
                // "alarmPoints" to readAction inside the enumeration callback. It neither changes
                // the readiness flag nor takes a write lock.
                var result = MakeChangeToGroupInUpgradableLock(groupId, true, (groupsLock, group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
                {
                    var resQuery = condEvalCtx.EnumerateContextDataInUpgradableLock<AlarmPoints>("alarmPoints", (evalCtxDataLock, condEvalCtxData) =>
                    {
                        readAction(condEvalCtxData.GetDataItemsAllTypedInUpgradableLock(evalCtxDataLock));
                    });
                    return resQuery;
                });
                LogHelper($"ReadAlarmPointsInReadLock({GetLibraryType()}): {groupId}: {result.ToString()}", result);
                return result;
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "AlarmLibrary.ReadAlarmPointsInReadLock");
                return new Result(ResultCodeType.Error, ex);
            }
        }

        /// <summary>
        /// A new id is generated on each call, so every preview gets a distinct condition instance.
        /// </summary>
        public override ICondition MessagePreviewGetDummyCondition()
        {
            //only AlarmPointCondition is usable
            var dummyCondition = new Condition.AlarmPointActiveCountCondition(Guid.NewGuid(), 1);
            return dummyCondition;
        }

        public override string MessagePreviewGetCtxDataKey()
        {
            // This key must match the one used in ChangeAlarmPointsPropertyInLock, in
            // ReadAlarmPointsInReadLock and in the readiness check of
            // AddOrReplaceGroupImmediately_Internal.
            return "alarmPoints";
        }

        //private methods 

        private void SetGroupApsFirstRefreshDone(Guid groupId, bool? value) //LOCK!
        {
            try
            {
                // The flag is set inside the group write lock taken by the base helper. The
                // helper's result is only traced and exceptions are only logged, so callers cannot
                // tell whether the flag was set.
                var result = MakeChangeToGroupInWriteLock(groupId, false, (group, groupGraphsReadyToRun, condEvalCtx, actualGraphStates) =>
                {
                    SetGroupApsFirstRefreshDone_NeedToLock(groupId, value);
                    return new Result(ResultCodeType.Ok);
                });
                m_Logger.LogTrace($"SetGroupApsFirstRefreshDone({GetLibraryType()}): {groupId}/{value}: {result.ToString()}");
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "AlarmLibrary.SetGroupApsFirstRefreshDone");
            }
        }

        private void SetGroupApsFirstRefreshDone_NeedToLock(Guid groupId, bool? value) //NOLOCK!
        {
            try
            {
                // Null removes the entry; any other value adds the entry or overwrites it. The
                // caller must already hold the group lock, as both callers in this class do.
                if (value == null)
                {
                    //remove
                    if (m_GroupApsFirstRefreshDone.ContainsKey(groupId))
                        m_GroupApsFirstRefreshDone.Remove(groupId);
                }
                else
                {
                    //add or change
                    if (m_GroupApsFirstRefreshDone.ContainsKey(groupId) == false)
                        m_GroupApsFirstRefreshDone.Add(groupId, value.Value);
                    else
                        m_GroupApsFirstRefreshDone[groupId] = value.Value;
                }
                m_Logger.LogTrace($"SetGroupApsFirstRefreshDone_NeedToLock({GetLibraryType()}): {groupId}/{value}");
            }
            catch (Exception ex)
            {
                m_Logger.LogError(ex, "AlarmLibrary.SetGroupApsFirstRefreshDone_NeedToLock");
            }
        }

        private void LogHelper(string logMessage, Result result)    //NOLOCK!
        {
            // A null result takes the error branch, because the null-conditional comparison
            // evaluates to false.
            if (result?.ResultCodeType == ResultCodeType.Ok)
                m_Logger.LogTrace(logMessage);
            else
                m_Logger.LogError(logMessage);
        }
    }
}
