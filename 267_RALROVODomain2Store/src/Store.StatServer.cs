/*
 * Sends per-call usage statistics of store operations to a stat server. A StoreStatisticsOperator
 * is created at the start of a store method inside a using block. Its constructor decides from the
 * static Store settings whether statistics are on and records the start time. Dispose then builds
 * one message with global and per-method counters, rates and durations and sends it through
 * Store.StatServerClient. The static Store.PassiveStatDataSentNextTime, shared by all instances,
 * limits the extra lazy-operation gauge to about once every 500 ms.
 */
using RALROVO.Domain2.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Store
{
    /// <summary>
    /// The duration is taken in Dispose, so it must be disposed once, right after the measured
    /// work; an instance that is never disposed sends nothing.
    /// </summary>
    internal class StoreStatisticsOperator : IDisposable
    {
        internal const string ServerMonitoringPath = "/";
        internal const string ServerMonitoringServerApiCallPath = "/storeApiCall/";
        /// <summary>
        /// These paths share the "/storeApiCall/" prefix; Dispose also sends per-method variants
        /// that append "_" and the method name.
        /// </summary>
        internal const string ServerMonitoringRequestsTotalCountPath = ServerMonitoringServerApiCallPath + "requestsTotalCount";
        internal const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "requestsPerMinute";
        internal const string ServerMonitoringSessionsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "transactionsPerMinute";
        internal const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath + "maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath + "averageRequestTime";
        internal const string ServerMonitoringServerApiPath = "/storeApi/";
        /// <summary>
        /// Sent only when the 500 ms throttle lets a call through, and reported as SET_ACTUAL.
        /// </summary>
        internal const string ServerMonitoringlazyActionListCountPath = ServerMonitoringServerApiPath + "lazyActionListCount";

        /// <summary>
        /// When false, the other fields stay unset and Dispose does nothing.
        /// </summary>
        bool m_StatEnable = false;
        string m_MethodName = null;
        string m_Transaction = null;
        DateTime m_Start;
        Shared.Audit.AuditMessageCtx m_AuditMessageCtx = null;

        internal StoreStatisticsOperator(string transaction, string methodName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // All four conditions must hold. Filter entries are matched as substrings of the
            // method name: a filter of ["Metadata"] enables AddUserMetadataInfoAsync but not
            // GetUserExternalDomains, and a null or empty filter enables every method.
            m_StatEnable = ((Store.StatServerClient != null)) && (string.IsNullOrEmpty(Store.StatServerId) == false) && (Store.SaveMonitoringToStatServer_StoreExtraStats == true) && (Store.SaveMonitoringToStatServer_StoreExtraStatsFilter == null || Store.SaveMonitoringToStatServer_StoreExtraStatsFilter.Count == 0 || Store.SaveMonitoringToStatServer_StoreExtraStatsFilter.Any(x => methodName.Contains(x)));
            if (m_StatEnable == true)
            {
                m_MethodName = methodName;
                // Calls without a transaction name all fall back to one fixed id, so the
                // RATE_UNIQUE transactions metric counts them as a single transaction.
                m_Transaction = string.IsNullOrEmpty(transaction) ? "367A4EBD-1CE2-48B7-9664-D25413993F0F" : transaction;
                m_AuditMessageCtx = auditMessageCtx;
                m_Start = DateTime.UtcNow;
            }
        }

        public void Dispose()
        {
            if (m_StatEnable == true)
            {
                Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.StoreStatisticsOperator", null, true);
                try
                {
                    // Milliseconds since construction: created at 10:00:00.000 and disposed at
                    // 10:00:00.250 gives 250.
                    double timeMs = (DateTime.UtcNow - m_Start).TotalMilliseconds;

                    bool storeSendSecondStats = false;
                    double storeCurrentActionList = 0;
                    // The next-send time is kept as a DateTime binary long so it can be replaced
                    // with Interlocked.Exchange. Once it has passed, this call moves it 500 ms
                    // ahead and attaches the lazy action list count.
                    if (DateTime.FromBinary(Store.PassiveStatDataSentNextTime) <= DateTime.UtcNow)
                    {
                        storeSendSecondStats = true;
                        System.Threading.Interlocked.Exchange(ref Store.PassiveStatDataSentNextTime, System.DateTime.UtcNow.AddMilliseconds(500).ToBinary());
                        storeCurrentActionList = LazyOperations.LazyOperationManager.GetActionLstCount();
                    }

                    StatServer.Shared.Message message = new StatServer.Shared.Message(Store.StatServerId, Store.StatServerDataSource);
                    message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringRequestsTotalCountPath, 1, StatServer.Shared.MessageOperation.INCREMENT));
                    message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringRequestsPerMinuteRatePath, 1, StatServer.Shared.MessageOperation.RATE));
                    message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringSessionsPerMinuteRatePath, this.m_Transaction, StatServer.Shared.MessageOperation.RATE_UNIQUE));
                    message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringMaxRequestTimeRatePath, timeMs, StatServer.Shared.MessageOperation.RATE_MAX));
                    message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringAverageRequestTimeRatePath, timeMs, StatServer.Shared.MessageOperation.RATE_AVERAGE));
                    if (storeSendSecondStats == true)
                    {
                        message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringlazyActionListCountPath, storeCurrentActionList, StatServer.Shared.MessageOperation.SET_ACTUAL));
                    }

                    if (string.IsNullOrEmpty(m_MethodName) == false)
                    {
                        // Per-method copies of the counters, such as
                        // "/storeApiCall/requestsTotalCount_AddUserMetadataInfoAsync"; the
                        // transactions metric has no per-method copy.
                        message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringRequestsTotalCountPath + "_" + m_MethodName, 1, StatServer.Shared.MessageOperation.INCREMENT));
                        message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringRequestsPerMinuteRatePath + "_" + m_MethodName, 1, StatServer.Shared.MessageOperation.RATE));
                        message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringMaxRequestTimeRatePath + "_" + m_MethodName, timeMs, StatServer.Shared.MessageOperation.RATE_MAX));
                        message.MessageData.Add(new StatServer.Shared.MessageData(ServerMonitoringAverageRequestTimeRatePath + "_" + m_MethodName, timeMs, StatServer.Shared.MessageOperation.RATE_AVERAGE));
                    }

                    // The configured context data is copied into every message.
                    if (Store.ContextData != null)
                        message.ContextData.AddRange(Store.ContextData);

                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.StoreStatisticsOperator.SendMessage", null, true);
                    try
                    {
                        // Exceptions from SendMessage are not caught here; the finally blocks only
                        // stop the timings before the exception leaves Dispose.
                        Store.StatServerClient.SendMessage(message);
                    }
                    finally
                    {
                        Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.StoreStatisticsOperator.SendMessage", null, true);
                    }
                }
                finally
                {
                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.StoreStatisticsOperator", null, true);
                }
            }
        }
    }
}
