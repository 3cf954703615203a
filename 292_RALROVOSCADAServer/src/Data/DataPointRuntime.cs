/*
 * Drives one data point through a project run: it starts and stops the point's value properties,
 * action properties, alarm and core, runs the core on each cycle, and adds the point's figures to
 * the project statistics. Start brings up value properties, then action properties, then the
 * alarm, then the core; Stop goes the other way, touching only items the diagnostics record marks
 * as started. LocalRun reads the block state under the alarm/block lock, then runs the core
 * outside that lock, passing this object as the ILocalRunServices through which the core raises,
 * cancels, acknowledges and resets alarms. The last run result is kept for UpdateStats.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.Core.Extensions;
using RALROVO.Core.Multithreading;

namespace RALROVO.SCADA.Server.Data
{
    class DataPointRuntime : ILocalRunServices
    {
        /// <summary>
        /// The point whose properties, alarm, block and core this runtime drives; only Initialize
        /// checks it for null, every other member dereferences it directly.
        /// </summary>
        private DataPoint m_DataPoint;
        /// <summary>
        /// Passed to the core and to property Start/Stop, and supplies the EventSystemRegister that
        /// every alarm operation here reports to.
        /// </summary>
        private KernelImplementation m_Kernel;

        /// <summary>
        /// Result of the latest LocalRun, or LocalRunResult.Empty when the core was skipped;
        /// UpdateStats reads only its CommErrorOnOutputProperty flag.
        /// </summary>
        private LocalRunResult m_LastLocalRunResult;

        /// <summary>
        /// Taken once from the project runtime in the constructor and handed out unchanged through
        /// RunningLocalTasks.
        /// </summary>
        private TaskRegister m_TaskRegister;

        internal string Name { get { return m_DataPoint.Name; } }

        internal Guid Id { get { return m_DataPoint.Id; } }

        internal bool IsScript { get { return m_DataPoint.Core.IsScript(); } }

        public DataPointRuntime(DataPoint dataPoint, ProjectRuntime projectRuntime, KernelImplementation kernel)
        {
            this.m_DataPoint = dataPoint;
            this.m_Kernel = kernel;
            // The register reference is copied here, so a register the project runtime assigns
            // later is not seen by this object.
            m_TaskRegister = projectRuntime.TaskRegister;
        }

        //----------------------------------------------------------------------------

        internal bool Initialize_RunsFromStartProjectBackgroundTask(RunCommand runCommand)
        {
            // Returns false without initializing anything when the point, its core or the kernel
            // is missing; otherwise the core's own Initialize result is returned.
            if ((m_DataPoint == null) || (m_DataPoint.Core == null) || (m_Kernel == null))
                return false;

            return m_DataPoint.Core.Initialize(runCommand, m_Kernel);
        }

        //----------------------------------------------------------------------------

        internal void LocalRun(DateTime utcNow)
        {
            // Starts as true so a point with no block runs its core normally.
            bool blockActive = true;

            // Refreshing and reading the block status, and cancelling the alarm, all happen under
            // the same lock that the alarm operations below take, so they cannot interleave.
            lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                Block dpBlock = m_DataPoint.Block;
                if (dpBlock != null)
                {
                    dpBlock.UpdateBlockStatus_ReqSyncLockForAlarmAndBlockLock(DateTime.UtcNow);

                    // The core runs only when neither the FullBlock nor the MemoryBlock bit is
                    // set; a state that is not NoBlock but has neither bit still lets the core
                    // run, while the next check still cancels the alarm.
                    blockActive = ((dpBlock.BlockStatus_ReqSyncLockForAlarmAndBlockLock.State & (BlockState.FullBlock | BlockState.MemoryBlock)) == 0);

                    // Any block other than NoBlock cancels an existing alarm; the already-locked
                    // variant is used because the lock is held here.
                    if ((dpBlock.BlockStatus_ReqSyncLockForAlarmAndBlockLock.State != BlockState.NoBlock) && (m_DataPoint.Alarm != null))
                    {
                        this.CancelAlarm_AlreadyLockedBySyncLockForAlarmAndBlockAccess("Cancel because of DP block.");
                    }
                }
            }

            if (blockActive && m_DataPoint.Core != null)
            {
                // Runs outside the lock, since the core may call back into RaiseAlarm or
                // CancelAlarm, which take the lock themselves.
                m_LastLocalRunResult = m_DataPoint.Core.LocalRun(this);
                // The changed flag is read and reset in one call, so LastChange is stamped only
                // when this run changed the point.
                if (m_DataPoint.GetChangedAndResetFlag())
                {
                    m_DataPoint.LastChange_WillLockSyncLockForAlarmAndBlockAccess = DateTime.UtcNow;
                }
                // Pending actions are handled after the core run, so they act on the values it
                // just produced.
                m_DataPoint.TreatPendingActions_LocksSyncLockForAlarmAndBlockAccess();
            }
            else
            {
                // When the core is skipped, any pending action is discarded and the result is
                // reset, so UpdateStats does not count a comm error left over from an earlier run.
                m_DataPoint.PendingAction_MustBeSetOrGetButCannotBeModified = null;
                m_LastLocalRunResult = LocalRunResult.Empty;
            }
        }

        //----------------------------------------------------------------------------

        internal void UpdateStats(DateTime limitTime, ref DynamicProjectStats ds)
        {
            // ds is shared across all points of the project by ref; each point only increments
            // counters or replaces extremes.
            if (m_LastLocalRunResult.CommErrorOnOutputProperty)
                ds.ComErrorCount++;

            if (m_DataPoint.Alarm != null)
            {
                AlarmStatus alarmStatus;
                lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    // The status is copied under the lock and its bits are tested outside it; one
                    // status can raise several counters, for example Active plus Acknowledged adds
                    // one to both.
                    alarmStatus = m_DataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock;
                }

                AlarmState as2 = alarmStatus.State;

                if ((as2 & AlarmState.Active) != 0)
                    ds.AlarmActiveCount++;

                if ((as2 & AlarmState.Acknowledged) != 0)
                    ds.AlarmAckCount++;

                if ((as2 & AlarmState.Memory) != 0)
                    ds.AlarmMemCount++;
            }

            lock (m_DataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties)
            {
                // Only the property named "Output" feeds the time figures; a point without it
                // leaves the newest/oldest fields and the old-value count untouched.
                DPValueProperty outputValueProperty = m_DataPoint.GetValueProperty("Output");
                if (outputValueProperty != null)
                {
                    DateTime ts = outputValueProperty.GetAttributes().TimeStamp;

                    // Strict comparisons mean that on equal timestamps the point seen first keeps
                    // the newest or oldest slot.
                    if (ts > ds.NewestActTime)
                    {
                        ds.NewestActTime = ts;
                        ds.NewestDpId = m_DataPoint.Id;
                    }
                    if (ts < ds.OldestActTime)
                    {
                        ds.OldestActTime = ts;
                        ds.OldestDpId = m_DataPoint.Id;
                    }
                    // The test is inclusive: a timestamp exactly equal to limitTime counts as
                    // older than the limit.
                    if (ts <= limitTime)
                    {
                        ds.OutputValuePropertyOlderThanLimitTimeCount++;
                    }
                }
            }
        }

        #region Start

        //----------------------------------------------------------------------------
        // Run from StartProjectInternal (background)
        internal void Start_RunsFromStartProjectBackgroundTask(RunCommand runCommand, DiagDatapoint diagDatapoint)
        {
            if (m_DataPoint.ValueProperties != null)
            {
                foreach (KeyValuePair<string, DPValueProperty> keyValuePair in m_DataPoint.ValueProperties)
                {
                    // Each sub-item starts in its own try block, and failures go to the
                    // diagnostics record, so one failing property does not stop the rest or the
                    // core from starting.
                    try
                    {
                        keyValuePair.Value.Start(runCommand, m_Kernel, this);
                        diagDatapoint.SubItem_Started("ValueProperty", keyValuePair.Key);
                    }
                    catch (Exception ex)
                    {
                        diagDatapoint.SubItem_AddError("ValueProperty", keyValuePair.Key, ex);
                    }
                }
            }

            if (m_DataPoint.ActionProperties != null)
            {
                foreach (KeyValuePair<string, DPActionProperty> actionPropertyKeyVal in m_DataPoint.ActionProperties)
                {
                    try
                    {
                        actionPropertyKeyVal.Value.Start(runCommand, m_Kernel, this);
                        diagDatapoint.SubItem_Started("ActionProperty", actionPropertyKeyVal.Key);
                    }
                    catch (Exception ex)
                    {
                        diagDatapoint.SubItem_AddError("ActionProperty", actionPropertyKeyVal.Key, ex);
                    }
                }
            }

            if (m_DataPoint.Alarm != null)
            {
                try
                {
                    lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                    {
                        // Alarm setup runs under the alarm/block lock like every other alarm
                        // access in this class.
                        m_DataPoint.Alarm.SetupOnStart();
                    }
                    diagDatapoint.SubItem_Started("Alarm", null);
                }
                catch (Exception ex)
                {
                    diagDatapoint.SubItem_AddError("Alarm", null, ex);
                }
                // The handler is attached outside the try block, so it is subscribed even when
                // SetupOnStart threw.
                m_DataPoint.Alarm.AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock += Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock;
            }

            if (m_DataPoint.Core != null)
            {
                try
                {
                    // The core starts last, after all properties and the alarm have been started.
                    m_DataPoint.Core.Start(runCommand);
                    diagDatapoint.SubItem_Started("Core", null);
                }
                catch (Exception ex)
                {
                    diagDatapoint.SubItem_AddError("Core", null, ex);
                }
            }
        }

        //----------------------------------------------------------------------------

        void Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock(DataPoint dp, AlarmStatus alarmStatus)
        {
            // The dp argument is ignored; the trace and the forwarded event both use this
            // runtime's own data point.
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Alarm status of {0}: {1}", m_DataPoint.Name, alarmStatus);
            if (OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock != null)
            {
                // Subscribers are called synchronously from within the alarm's status-change
                // event, with the data point as the only argument.
                OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock(m_DataPoint);
            }
        }

        #endregion

        #region Stop

        //----------------------------------------------------------------------------
        internal void Stop_ReqProjectDataWriteLock(DiagDatapoint diagDatapoint)
        {
            // Stop runs in reverse start order, core first and value properties last; each part is
            // stopped only if the diagnostics record shows it started, and errors are recorded
            // without halting the rest.
            if ((m_DataPoint.Core != null) && diagDatapoint.SubItem_WasStarted("Core", null))
            {
                try
                {
                    m_DataPoint.Core.Stop();
                    diagDatapoint.SubItem_Stopped("Core", null);
                }
                catch (Exception ex)
                {
                    diagDatapoint.SubItem_AddError("Core", null, ex);
                }
            }

            if ((m_DataPoint.Alarm != null) && diagDatapoint.SubItem_WasStarted("Alarm", null))
            {
                try
                {
                    // Stopping the alarm only detaches the status handler; the alarm's state
                    // itself is left as it is.
                    m_DataPoint.Alarm.AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock -= Alarm_AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock;
                    diagDatapoint.SubItem_Stopped("Alarm", null);
                }
                catch (Exception ex)
                {
                    diagDatapoint.SubItem_AddError("Alarm", null, ex);
                }
            }

            if (m_DataPoint.ActionProperties != null)
            {
                foreach (KeyValuePair<string, DPActionProperty> keyValuePair in m_DataPoint.ActionProperties)
                {
                    if (diagDatapoint.SubItem_WasStarted("ActionProperty", keyValuePair.Key))
                    {
                        try
                        {
                            keyValuePair.Value.Stop(m_Kernel, this);
                            diagDatapoint.SubItem_Stopped("ActionProperty", keyValuePair.Key);
                        }
                        catch (Exception ex)
                        {
                            diagDatapoint.SubItem_AddError("ActionProperty", keyValuePair.Key, ex);
                        }
                    }
                }
            }

            if (m_DataPoint.ValueProperties != null)
            {
                foreach (KeyValuePair<string, DPValueProperty> keyValuePair in m_DataPoint.ValueProperties)
                {
                    if (diagDatapoint.SubItem_WasStarted("ValueProperty", keyValuePair.Key))
                    {
                        try
                        {
                            keyValuePair.Value.Stop(m_Kernel, this);
                            diagDatapoint.SubItem_Stopped("ValueProperty", keyValuePair.Key);
                        }
                        catch (Exception ex)
                        {
                            diagDatapoint.SubItem_AddError("ValueProperty", keyValuePair.Key, ex);
                        }
                    }
                }
            }
        }

        #endregion

        #region ILocalRunServices Members

        //----------------------------------------------------------------------------

        public void RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine)
        {
            // Does nothing for a point without an alarm; otherwise the block state is checked
            // under the lock in the same step as the raise.
            if (m_DataPoint.Alarm != null)
            {
                lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    // A raise takes effect only with no block or a NoBlock state; under any other
                    // block the request is turned into a cancel.
                    if ((m_DataPoint.Block == null) || (m_DataPoint.Block.BlockStatus_ReqSyncLockForAlarmAndBlockLock.State == BlockState.NoBlock))
                    {
                        m_DataPoint.Alarm.RaiseAlarm_ReqSyncLockForAlarmAndBlockLock(logLine, m_Kernel.EventSystemRegister);
                    }
                    else
                    {
                        m_DataPoint.Alarm.CancelAlarm_ReqSyncLockForAlarmAndBlockLock("Cancelled because of DP block.", m_Kernel.EventSystemRegister);

                        // While blocked, a memorized alarm is also cleared, in the name of
                        // SystemIdentity.System, so a blocked point keeps no alarm memory.
                        if ((m_DataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock.State & AlarmState.Memory) == AlarmState.Memory)
                        {
                            m_DataPoint.Alarm.ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock("Reset because of DP block.", SystemIdentity.System, m_Kernel.EventSystemRegister);
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------------------

        public void CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine)
        {
            if (m_DataPoint.Alarm != null)
            {
                lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    // Delegates to the already-locked variant so LocalRun, which holds the lock,
                    // can share the same cancel logic.
                    this.CancelAlarm_AlreadyLockedBySyncLockForAlarmAndBlockAccess(logLine);
                }
            }
        }

        //----------------------------------------------------------------------------

        private void CancelAlarm_AlreadyLockedBySyncLockForAlarmAndBlockAccess(string logLine)
        {
            // Callers must hold the alarm/block lock and have checked that Alarm is not null,
            // since it is dereferenced here without a check.
            m_DataPoint.Alarm.CancelAlarm_ReqSyncLockForAlarmAndBlockLock(logLine, m_Kernel.EventSystemRegister);

            if (m_DataPoint.Block != null)
            {
                // Same rule as RaiseAlarm: after cancelling under a block other than NoBlock, any
                // alarm memory is also reset.
                if (m_DataPoint.Block.BlockStatus_ReqSyncLockForAlarmAndBlockLock.State != BlockState.NoBlock)
                {
                    if ((m_DataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock.State & AlarmState.Memory) == AlarmState.Memory)
                    {
                        m_DataPoint.Alarm.ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock("Reset because of DP block.", SystemIdentity.System, m_Kernel.EventSystemRegister);
                    }
                }
            }
        }

        //----------------------------------------------------------------------------

        public void AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity)
        {
            // Forwards with forceAcknowledge set to false.
            this.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(logLine, identity, false);
        }

        //----------------------------------------------------------------------------

        public void AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity, bool forceAcknowledge)
        {
            if (m_DataPoint.Alarm != null)
            {
                lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    // The acknowledgement is recorded with the caller's identity and log line.
                    m_DataPoint.Alarm.AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock(logLine, identity, m_Kernel.EventSystemRegister);
                }
            }
        }

        //----------------------------------------------------------------------------

        public void ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity)
        {
            // Forwards with forceReset set to false.
            this.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(logLine, identity, false);
        }

        //----------------------------------------------------------------------------

        public void ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity, bool forceReset)
        {
            if (m_DataPoint.Alarm != null)
            {
                lock (m_DataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                {
                    // Resets the alarm memory for the given identity under the alarm/block lock;
                    // this works whether or not the point is blocked.
                    m_DataPoint.Alarm.ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock(logLine, identity, m_Kernel.EventSystemRegister);
                }
            }
        }

        //----------------------------------------------------------------------------

        public event AlarmStateChangedDelegate OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock;

        //----------------------------------------------------------------------------

        public TaskRegister RunningLocalTasks { get { return m_TaskRegister; } }

        #endregion

    }
}
