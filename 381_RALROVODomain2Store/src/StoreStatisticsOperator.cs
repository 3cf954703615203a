/*
 * Times one store API call and reports it to the statistics server when disposed, so callers wrap
 * the call in a using block. Whether reporting happens is fixed at construction from Store's
 * static client and server id; when it is off, Dispose sends nothing. Each report carries a global
 * counter, a rate, and the maximum and average duration, plus per-method copies of these. At most
 * about every 500 ms it also carries the lazy-action list count, gated by a next-send time shared
 * through Store.
 */
using System;

namespace RALROVO.Domain2.Store
{
    internal class StoreStatisticsOperator : IDisposable
    {
        #region Constants
        internal const string ServerMonitoringPath = "/";
        /// <summary>
        /// Paths are built by concatenation, so for example the total-count key is
        /// "/storeApiCall/requestsTotalCount", and its per-method form appends an underscore and
        /// the method name.
        /// </summary>
        internal const string ServerMonitoringServerApiCallPath = ServerMonitoringPath + "storeApiCall/";
        internal const string ServerMonitoringRequestsTotalCountPath = ServerMonitoringServerApiCallPath + "requestsTotalCount";
        internal const string ServerMonitoringRequestsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "requestsPerMinute";
        internal const string ServerMonitoringSessionsPerMinuteRatePath = ServerMonitoringServerApiCallPath + "transactionsPerMinute";
        internal const string ServerMonitoringMaxRequestTimeRatePath = ServerMonitoringServerApiCallPath + "maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath = ServerMonitoringServerApiCallPath + "averageRequestTime";
        internal const string ServerMonitoringServerApiPath = ServerMonitoringPath + "storeApi/";
        internal const string ServerMonitoringlazyActionListCountPath = ServerMonitoringServerApiPath + "lazyActionListCount";
        #endregion

        #region Variables
        private bool m_StatEnable;
        private string m_MethodName;
        private string m_Transaction;
        private DateTime m_Start;
        #endregion

        #region Constructor
        internal StoreStatisticsOperator(string transaction, string methodName)
        {
            // Both a client and a non-empty server id are required; otherwise the other fields
            // stay unset and Dispose skips all work.
            this.m_StatEnable = (Store.StatServerClient != null && !string.IsNullOrEmpty(Store.StatServerId));
            if (this.m_StatEnable)
            {
                this.m_MethodName = methodName;
                // A null or empty transaction name is replaced by a fixed GUID string, so the
                // transactions-per-minute entry always has a value.
                this.m_Transaction = string.IsNullOrEmpty(transaction) ? "367A4EBD-1CE2-48B7-9664-D25413993F0F" : transaction;

                this.m_Start = DateTime.UtcNow;
            }
        }
        #endregion
        #region IDisposable implementation
        public void Dispose()
        {
            if (this.m_StatEnable)
            {
                // Elapsed time in milliseconds since construction, used for both the max and the
                // average entries.
                double tmp = (DateTime.UtcNow - this.m_Start).TotalMilliseconds;
                bool needSendLazyActionsCount = false;
                double actionListCount = 0;
                // Store keeps the next send time as a DateTime in binary form in a long, so it can
                // be swapped with Interlocked.Exchange; once that time has passed, this call sends
                // the lazy-action count and moves the time 500 ms ahead.
                if (DateTime.FromBinary(Store.PassiveStatDataSentNextTime) <= DateTime.UtcNow)
                {
                    needSendLazyActionsCount = true;
                    System.Threading.Interlocked.Exchange(ref Store.PassiveStatDataSentNextTime, DateTime.UtcNow.AddMilliseconds(500).ToBinary());
                    actionListCount = LazyOperations.LazyOperationManager.GetActionLstCount();
                }

                StatServer.Shared.Message msg = new StatServer.Shared.Message(Store.StatServerId);
                msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringRequestsTotalCountPath, 1, StatServer.Shared.MessageOperation.Increment));
                msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringRequestsPerMinuteRatePath, 1, StatServer.Shared.MessageOperation.Rate));
                // The transaction name itself is sent with Set under the transactions-per-minute
                // path.
                msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringSessionsPerMinuteRatePath, this.m_Transaction, StatServer.Shared.MessageOperation.Set));
                msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringMaxRequestTimeRatePath, tmp, StatServer.Shared.MessageOperation.Max));
                msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringAverageRequestTimeRatePath, tmp, StatServer.Shared.MessageOperation.Avg));

                if (needSendLazyActionsCount)
                {
                    msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringlazyActionListCountPath, actionListCount, StatServer.Shared.MessageOperation.Value));
                }

                if (!string.IsNullOrEmpty(this.m_MethodName))
                {
                    // With method name GetUserExternalDomains this adds keys such as
                    // "/storeApiCall/requestsTotalCount_GetUserExternalDomains"; an empty name
                    // adds no per-method entries.
                    msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringRequestsTotalCountPath + "_" + this.m_MethodName, 1, StatServer.Shared.MessageOperation.Increment));
                    msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringRequestsPerMinuteRatePath + "_" + this.m_MethodName, 1, StatServer.Shared.MessageOperation.Rate));
                    msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringMaxRequestTimeRatePath + "_" + this.m_MethodName, tmp, StatServer.Shared.MessageOperation.Max));
                    msg.MessageData.Add(new StatServer.Shared.MessageData(StoreStatisticsOperator.ServerMonitoringAverageRequestTimeRatePath + "_" + this.m_MethodName, tmp, StatServer.Shared.MessageOperation.Avg));
                }

                if (Store.ContextData != null)
                {
                    // Shared context data from Store is copied onto every message when present.
                    msg.ContextData.AddRange(Store.ContextData);
                }

                Store.StatServerClient.SendMessage(msg);
            }
        }
        #endregion
    }
}
