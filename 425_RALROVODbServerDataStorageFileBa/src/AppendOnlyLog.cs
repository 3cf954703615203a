using System;
using System.Collections.Generic;
using RALROVO.Core;
using RALROVO.Core.Configuration;
using RALROVO.Core.ServerMonitor.Core;
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend {
    /// <summary>
    /// Keeps recent values in a memory log backed by a persistent log, and moves through Empty,
    /// NormalOperation and CreatingPermanentFile while its data is merged into an archive file.
    /// </summary>
    internal class AppendOnlyLog {
        /// <summary>
        /// Every Append-only log needs to have a memory log where data is also stored.
        /// This memory log is used for reading the recent data.
        /// </summary>
        private MemoryLog m_MemoryLog;
        private PersistentLog m_PersistentLog;
        /// <summary>
        /// Volatile so the state set by one thread is seen by readers on others; the suffix means
        /// callers must hold the log-operation lock to change it.
        /// </summary>
        private volatile AppendOnlyLogState m_LogState_ReqLogOperationLock;
        // if this is true, then queries for more recent data should be done to the database frontend.
        private bool m_LogNeedsMorphingOnStartup;
        // we need to have this copy when we switch to CreatingPermanentFile because we need all the time line references when creating append archive. NORMAL OPERATION CANNOT MODIFY IT - READ ONLY.
        private List<TimeLine> m_TimeLinesOnStartCreationPermFileStart;
        // Members
        private static readonly CompressionMethod m_PersistentLogCompressionMethod = AppSettingsGetter.GetEnum("PersistentLogCompressionMethod", CompressionMethod.QuickLz, true);
        internal PermanentFileModificationTracker m_LogFileTrackerReference;
        // Properties
        internal AppendOnlyLogState LogState_ReqLogOperationLock { get { return m_LogState_ReqLogOperationLock; } }
        public bool Initialized { get { return m_PersistentLog.Initialized; } }
        internal bool LogNeedsMorphingOnStartup { get { return m_LogNeedsMorphingOnStartup; } }

        public AppendOnlyLog(string logsBasePath, string permanentFilesBasePath, string baseFileName) {
            m_MemoryLog = new MemoryLog();
            // QuickLz is passed here, not the configured m_PersistentLogCompressionMethod, so that
            // setting has no effect on this log.
            m_PersistentLog = new PersistentLog(logsBasePath, baseFileName, m_MemoryLog, CompressionMethod.QuickLz);
            m_LogState_ReqLogOperationLock = AppendOnlyLogState.Empty;
            m_TimeLinesOnStartCreationPermFileStart = null;
            // We load persistent log in the beginning because we don't have dependancy from it.
            // But then we need to take some attention if it doesn't have log data (data was empty in file and so on)
            // if persistent log is empty then state should be empty and not NormalOperation.
            this.m_PersistentLog.DoInitialize(out this.m_LogNeedsMorphingOnStartup);
            // Initialization fills the memory log from disk; if nothing was loaded the state stays
            // Empty, so an empty file never starts in NormalOperation.
            if (m_MemoryLog.HasData) { 
                this.m_LogState_ReqLogOperationLock = AppendOnlyLogState.NormalOperation;
            }
        }

        #region Log Operation Methods

        // NORMAL OPERATION
        internal void InsertData_MustBeInNormalOperation(WorkItem item, bool canModifyTimeline, out bool logFull) {
            // logFull is set by the persistent log so the caller can decide when to start creating
            // a permanent file.
            m_PersistentLog.EnqueueItem_ThreadSafe(item, canModifyTimeline, out logFull);
        }
        // NORMAL OPERATION
        internal void GetData_CanBeInAnyOperation(WorkItem item, List<StoredValue> valueBuffer) {
            // Reads only the memory log, which is why reads work in any state: the data stays
            // there until PrepareLogForEmptyOperation clears it.
            var results = m_MemoryLog.GetData(item.Id, item.GetDataParams.Value, false, false);
            // A null result adds nothing to the buffer.
            if (results != null) valueBuffer.AddRange(results);
        }

        // NORMAL OPERATION
        internal IList<StoredValue> GetParticularData_CanBeInAnyOperation(string variableId, WorkItem item) {
            return m_MemoryLog.GetParticularData(variableId, item.GetParticularDataParams.Value, false);
        }
        
        internal void UpdateVariableStats_CanBeInAnyOperation(GetVariableStatsParameters gvsp) {
            m_MemoryLog.UpdateVariableStats(gvsp);
        }

        internal void CreatePermanentFile_MustBeInCreatingPermFileOperation_ThrowsException(PermanentFileItem destFileItem) {
            // Everything queued must reach disk before the merge, so the archive never holds data
            // the log file lacks.
            m_PersistentLog.EnsureEverythingIsSaved("Wait for save - creating permanent file.");
            // Uses the timeline snapshot taken in StartPermFileCreation; this throws if called
            // without that snapshot, i.e. outside CreatingPermanentFile.
            destFileItem.Merge(null, m_TimeLinesOnStartCreationPermFileStart, 1000, 100000, true);
        }
        #endregion

        #region State switching methods
        
        internal void SwitchFromEmptyToNormalOperation() {
            // state switching
            if (this.m_LogState_ReqLogOperationLock != AppendOnlyLogState.Empty) return;
            m_LogState_ReqLogOperationLock = AppendOnlyLogState.NormalOperation;
            RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Changing {0}'s state to: {1}", m_PersistentLog.BaseFileName, m_LogState_ReqLogOperationLock);
        }

        internal void StartPermFileCreation(PermanentFileModificationTracker logFileTracker) {
            // The state is set before the timeline snapshot is taken.
            m_LogState_ReqLogOperationLock = AppendOnlyLogState.CreatingPermanentFile;
            RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Changing {0}'s state to: {1}", m_PersistentLog.BaseFileName, m_LogState_ReqLogOperationLock);

            // Snapshot of the timeline references, read only from here on, so the merge sees a
            // fixed set while inserts continue.
            m_TimeLinesOnStartCreationPermFileStart = m_MemoryLog.GetCopyOfAllTimeLineReferences();
            m_LogFileTrackerReference = logFileTracker;
            // Delete is called on the tracker when creation starts and again when the log is
            // emptied.
            this.m_LogFileTrackerReference.Delete();
        }

        internal void PrepareLogForEmptyOperation_MustBeInCreatingPermFileOperation() {
            // Order matters: the file is readied for new data and the memory log cleared before
            // the state returns to Empty, so no reader sees Empty with old data.
            m_PersistentLog.PrepareFileForNewData();
            m_MemoryLog.Clear();
            m_TimeLinesOnStartCreationPermFileStart = null;
            // Requires StartPermFileCreation to have run first; otherwise the tracker reference is
            // null and this throws.
            m_LogFileTrackerReference.Delete();
            m_LogFileTrackerReference = null;
            m_LogState_ReqLogOperationLock = AppendOnlyLogState.Empty;
            RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Changing {0}'s state to: {1}", m_PersistentLog.BaseFileName, m_LogState_ReqLogOperationLock);
        }

        #endregion

        #region Logging worker loop
        internal void Shutdown() {
            // Shutdown errors are logged and swallowed so the caller's shutdown sequence
            // continues.
            try {
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Shutting down pers log...");
                m_PersistentLog.Shutdown();
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Pers log shut down");
            } catch (Exception ex) {
                RalrovoDbTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Pers log shut down problem: {0}",ex.ToString());
            }
        }
        #endregion
        internal void MaintenanceKick(DateTime utcNow, int logNr, ValuesStore serverMonitoringValues) {
            m_PersistentLog.MaintenanceKick(utcNow, logNr, serverMonitoringValues);
        }

        internal long GetTotalRecordsInMemoryLog() {
            return m_MemoryLog.TotalRecordCount_BetterImplementationNeeded;
        }
    }
}
