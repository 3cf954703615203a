/*
 * Times store calls and reports them to the stat server. An operator is created when a call
 * starts, as in the using block in Store.GetConn, and on Dispose it builds one message of
 * counters, rates and durations and sends it through Store.StatServerClient. The base class gets
 * its metric paths from its two subclasses, which differ only in path prefix and root name. It
 * decides once, in its constructor, whether statistics are on, from Store's static fields.
 * StoreStatisticsOperator_BothCallTogether builds one operator of each kind and sends their data
 * itself, merged into one message when possible.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.StatServer.Shared;
using System;
using System.Linq;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal abstract class StoreStatisticsOperatorBase : IDisposable
    {
        /// <summary>
        /// Metric paths supplied by the subclass; GetMessageForStatServer also derives per-method
        /// paths from them by appending "_" and the method name.
        /// </summary>
        string m_ServerMonitoringRequestsTotalCountPath;
        string m_ServerMonitoringRequestsPerMinuteRatePath;
        string m_ServerMonitoringSessionsPerMinuteRatePath;
        string m_ServerMonitoringMaxRequestTimeRatePath;
        string m_ServerMonitoringAverageRequestTimeRatePath;
        string m_RootName;

        /// <summary>
        /// Fixed at construction. When false the fields below stay unset and Dispose does nothing.
        /// </summary>
        bool m_StatEnable;
        string m_MethodName;

        string m_Transaction;
        DateTime m_Start;
        AuditMessageCtx m_AuditMessageCtx;

        internal StoreStatisticsOperatorBase(string rootName,
            string serverMonitoringRequestsTotalCountPath,
            string serverMonitoringRequestsPerMinuteRatePath,
            string serverMonitoringSessionsPerMinuteRatePath,
            string serverMonitoringMaxRequestTimeRatePath,
            string serverMonitoringAverageRequestTimeRatePath,
            string transaction, string methodName, AuditMessageCtx auditMessageCtx)
        {
            this.m_ServerMonitoringRequestsTotalCountPath = serverMonitoringRequestsTotalCountPath;
            this.m_ServerMonitoringRequestsPerMinuteRatePath = serverMonitoringRequestsPerMinuteRatePath;
            this.m_ServerMonitoringSessionsPerMinuteRatePath = serverMonitoringSessionsPerMinuteRatePath;
            this.m_ServerMonitoringMaxRequestTimeRatePath = serverMonitoringMaxRequestTimeRatePath;
            this.m_ServerMonitoringAverageRequestTimeRatePath = serverMonitoringAverageRequestTimeRatePath;
            this.m_RootName = rootName;

            m_StatEnable = IsStatsEnabled(methodName);
            if (m_StatEnable)
            {
                m_MethodName = methodName;

                // A null or empty transaction name is replaced by one fixed string, so every call
                // without a transaction counts as the same single value in the unique-transactions
                // metric.
                this.m_Transaction = string.IsNullOrEmpty(transaction) ? "50916D3A-1038-4031-93C1-EB316216A876" : transaction;

                m_AuditMessageCtx = auditMessageCtx;
                // The measured duration runs from here until the message is built in Dispose.
                m_Start = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Example: with a filter list of ["Open"], "OpenConnection" is reported and a method name
        /// without that substring is not. A null or empty list enables every method once the
        /// client, id and flag are set.
        /// </summary>
        public static bool IsStatsEnabled(string methodName)
        {
            return
                Store.StatServerClient != null &&
                !string.IsNullOrEmpty(Store.StatServerId) &&
                Store.SaveMonitoringToStatServer_StoreExtraStats &&
                (Store.SaveMonitoringToStatServer_StoreExtraStatsFilter == null ||
                    Store.SaveMonitoringToStatServer_StoreExtraStatsFilter.Count == 0 ||
                    Store.SaveMonitoringToStatServer_StoreExtraStatsFilter.Any(x => methodName.Contains(x)));
        }
        /// <summary>
        /// Example: a cache-layer operator for "OpenConnection" disposed 12 ms after creation gives
        /// five general entries, then four more under paths such as
        /// "/mariaDbCacheCall/requestsTotalCount_OpenConnection", carrying 1, 1, 12 and 12.
        /// </summary>
        public RALROVO.StatServer.Shared.Message GetMessageForStatServer()
        {
            // Elapsed milliseconds since construction; m_Start is set only when statistics are
            // enabled.
            var requestTime = (DateTime.UtcNow - m_Start).TotalMilliseconds;
            var message = new RALROVO.StatServer.Shared.Message(Store.StatServerId, Store.StatServerDataSource);

            // Requests
            message.MessageData.Add(new MessageData(m_ServerMonitoringRequestsTotalCountPath, 1, MessageOperation.INCREMENT));
            message.MessageData.Add(new MessageData(m_ServerMonitoringRequestsPerMinuteRatePath, 1, MessageOperation.RATE));

            // Sessions
            message.MessageData.Add(new MessageData(m_ServerMonitoringSessionsPerMinuteRatePath, m_Transaction, MessageOperation.RATE_UNIQUE));

            message.MessageData.Add(new MessageData(m_ServerMonitoringMaxRequestTimeRatePath, requestTime, MessageOperation.MAX));
            message.MessageData.Add(new MessageData(m_ServerMonitoringAverageRequestTimeRatePath, requestTime, MessageOperation.RATE_AVERAGE));

            // The transaction-rate metric has no per-method variant; only counts and durations are
            // split by method.
            if (!string.IsNullOrEmpty(m_MethodName))
            {
                message.MessageData.Add(new MessageData(m_ServerMonitoringRequestsTotalCountPath + "_" + m_MethodName, 1, MessageOperation.INCREMENT));
                message.MessageData.Add(new MessageData(m_ServerMonitoringRequestsPerMinuteRatePath + "_" + m_MethodName, 1, MessageOperation.RATE));
                message.MessageData.Add(new MessageData(m_ServerMonitoringMaxRequestTimeRatePath + "_" + m_MethodName, requestTime, MessageOperation.MAX));
                message.MessageData.Add(new MessageData(m_ServerMonitoringAverageRequestTimeRatePath + "_" + m_MethodName, requestTime, MessageOperation.RATE_AVERAGE));
            }

            //extra config -> params (static shared)
            if (Store.ContextData != null)
            {
                // The same static context entries are attached to every message.
                message.ContextData.AddRange(Store.ContextData);
            }

            return message;
        }
        /// <summary>
        /// The Start/Stop pair times the sending itself. The finally block makes Stop run even when
        /// SendMessage throws, and the exception still leaves Dispose.
        /// </summary>
        public void Dispose()
        {
            if (m_StatEnable)
            {
                TimePerformanceVer2.GetInstance.Start(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB." + m_RootName + ".StoreStatisticsOperator", null, true);
                try
                {
                    var message = GetMessageForStatServer();
                    Store.StatServerClient.SendMessage(message);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB." + m_RootName + ".StoreStatisticsOperator", null, true);
                }
            }
        }
    }
    /// <summary>
    /// Reports under the "/mariaDbCacheCall/" prefix. Store.GetConn uses it to time connection
    /// opening.
    /// </summary>
    internal class StoreStatisticsOperator_MariaDbCacheLayerCall : StoreStatisticsOperatorBase
    {
        internal const string ServerMonitoringPath = "/";
        internal const string ServerMonitoringServerApiCallPath = "/mariaDbCacheCall/";
        internal const string ServerMonitoringRequestsTotalCountPath = "/mariaDbCacheCall/requestsTotalCount";
        internal const string ServerMonitoringRequestsPerMinuteRatePath = "/mariaDbCacheCall/requestsPerMinute";
        internal const string ServerMonitoringSessionsPerMinuteRatePath = "/mariaDbCacheCall/transactionsPerMinute";

        internal const string ServerMonitoringMaxRequestTimeRatePath = "/mariaDbCacheCall/maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath = "/mariaDbCacheCall/averageRequestTime";

        /// <summary>
        /// auditMessageCtx is optional here; without it the debug timing in Dispose gets a null
        /// diagnostic id.
        /// </summary>
        internal StoreStatisticsOperator_MariaDbCacheLayerCall(string transaction, string methodName, AuditMessageCtx auditMessageCtx = null) :
            base("MariaDbCacheCall",
                ServerMonitoringRequestsTotalCountPath,
                ServerMonitoringRequestsPerMinuteRatePath,
                ServerMonitoringSessionsPerMinuteRatePath,
                ServerMonitoringMaxRequestTimeRatePath,
                ServerMonitoringAverageRequestTimeRatePath,
                transaction, methodName, auditMessageCtx)
        {
        }
    }
    /// <summary>
    /// Same metrics under the "/mariaDbCall/" prefix, and here the audit context must be passed
    /// explicitly.
    /// </summary>
    internal class StoreStatisticsOperator_MariaDbCall : StoreStatisticsOperatorBase
    {
        internal const string ServerMonitoringPath = "/";
        internal const string ServerMonitoringServerApiCallPath = "/mariaDbCall/";
        internal const string ServerMonitoringRequestsTotalCountPath = "/mariaDbCall/requestsTotalCount";
        internal const string ServerMonitoringRequestsPerMinuteRatePath = "/mariaDbCall/requestsPerMinute";
        internal const string ServerMonitoringSessionsPerMinuteRatePath = "/mariaDbCall/transactionsPerMinute";

        internal const string ServerMonitoringMaxRequestTimeRatePath = "/mariaDbCall/maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath = "/mariaDbCall/averageRequestTime";

        internal StoreStatisticsOperator_MariaDbCall(string transaction, string methodName, AuditMessageCtx auditMessageCtx) :
            base("MariaDbCall",
                ServerMonitoringRequestsTotalCountPath,
                ServerMonitoringRequestsPerMinuteRatePath,
                ServerMonitoringSessionsPerMinuteRatePath,
                ServerMonitoringMaxRequestTimeRatePath,
                ServerMonitoringAverageRequestTimeRatePath,
                transaction, methodName, auditMessageCtx)
        {
        }
    }

    /// <summary>
    /// Records one call in both the cache-layer and the database metrics. The two inner operators
    /// are never disposed, so they send nothing themselves and this class sends their data.
    /// </summary>
    internal class StoreStatisticsOperator_BothCallTogether : IDisposable
    {
        bool m_StatEnable;
        AuditMessageCtx m_AuditMessageCtx;

        StoreStatisticsOperatorBase[] m_AllInstances;

        internal StoreStatisticsOperator_BothCallTogether(string transaction, string methodName, AuditMessageCtx auditMessageCtx)
        {
            // Same check each inner operator repeats, so the inner operators are enabled whenever
            // this one is.
            m_StatEnable = StoreStatisticsOperatorBase.IsStatsEnabled(methodName);
            if (m_StatEnable)
            {
                m_AuditMessageCtx = auditMessageCtx;
                m_AllInstances = new[] {
                                        new StoreStatisticsOperator_MariaDbCacheLayerCall(transaction, methodName, auditMessageCtx) as StoreStatisticsOperatorBase,
                                        new StoreStatisticsOperator_MariaDbCall(transaction, methodName, auditMessageCtx) as StoreStatisticsOperatorBase
                                        };
            }
        }

        public void Dispose()
        {
            if (m_StatEnable && m_AllInstances != null)
            {
                bool separateSending = false;
                TimePerformanceVer2.GetInstance.Start(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.BothCallTogether.StoreStatisticsOperator", null, true);
                try
                {
                    // Both durations are measured from each inner operator's construction, which
                    // happens just before this Dispose call.
                    var message = m_AllInstances[0]?.GetMessageForStatServer();
                    var message2 = m_AllInstances[1]?.GetMessageForStatServer();

                    if (message == null)
                        message = message2;
                    else
                    {
                        // Messages for the same server and data source are merged by appending the
                        // second one's entries, so one send carries both prefixes. Otherwise the
                        // second message is sent on its own.
                        if (message2 != null && message.ServerId == message2.ServerId && message.DataSource == message2.DataSource)
                        {
                            //merge
                            message.MessageData.AddRange(message2.MessageData);
                        }
                        else if (message2 != null)
                            separateSending = true;
                    }

                    if (message != null)
                    {
                        Store.StatServerClient.SendMessage(message);
                    }
                    if (separateSending)
                    {
                        Store.StatServerClient.SendMessage(message2);
                    }
                }
                finally
                {
                    // The debug timing records whether the data went out as one merged message or
                    // as two.
                    TimePerformanceVer2.GetInstance.Stop(m_AuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.BothCallTogether.StoreStatisticsOperator", "merged=" + (!separateSending).ToString(), true);
                }
            }

        }


    }
}
