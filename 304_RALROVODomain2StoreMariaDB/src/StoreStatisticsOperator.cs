/*
 * Times one database call and reports it to the stats server on Dispose, so callers wrap each call
 * in a using block. The constructor decides once, from Store.StatServerClient and
 * Store.StatServerId, whether reporting is on, and records the start time. Dispose then sends a
 * single message with five store-wide entries (total count, per-minute rate, transaction tracking,
 * maximum time and average time), plus four per-method entries when a method name was given.
 */
using RALROVO.StatServer.Shared;
using DM = RALROVO.StatServer.Shared.MessageOperation;
using System.Collections.Generic;
using System;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal class StoreStatisticsOperator : IDisposable
    {
        internal const string ServerMonitoringPath                      = "/";
        internal const string ServerMonitoringServerApiCallPath         = "/mariaDbCall/";
        internal const string ServerMonitoringRequestsTotalCountPath    = "/mariaDbCall/requestsTotalCount";
        internal const string ServerMonitoringRequestsPerMinuteRatePath = "/mariaDbCall/requestsPerMinute";
        internal const string ServerMonitoringSessionsPerMinuteRatePath = "/mariaDbCall/transactionsPerMinute";
        internal const string ServerMonitoringMaxRequestTimeRatePath    = "/mariaDbCall/maxRequestTime";
        internal const string ServerMonitoringAverageRequestTimeRatePath= "/mariaDbCall/averageRequestTime";

        #region Localdata
        private bool m_StatEnable;

        private string m_MethodName;
        private string m_Transaction;
        private DateTime m_Start;
        #endregion

        #region Constructors        
        internal StoreStatisticsOperator(string transaction, string methodName)
        {
            // Decided at construction: if the static client or id is set later, this instance
            // still reports nothing.
            m_StatEnable = Store.StatServerClient != null && !string.IsNullOrEmpty(Store.StatServerId);

            if (m_StatEnable)
            {
                m_MethodName = methodName;
                // An empty transaction name is replaced by a fixed value, so all calls made
                // outside a named transaction are tracked as one value under
                // transactionsPerMinute.
                m_Transaction = (string.IsNullOrEmpty(transaction)) ? "50916D3A-1038-4031-93C1-EB316216A876" : transaction;

                m_Start = DateTime.UtcNow;
            }
        }
        #endregion

        public void Dispose()
        {
            if (m_StatEnable)
            {
                // Milliseconds of UtcNow from construction to Dispose, used for both the maximum
                // and the average entries.
                Double elapsedTime = (DateTime.UtcNow - m_Start).TotalMilliseconds;

                var msg = new Message(Store.StatServerId);
                msg.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath, 1, DM.Increase));
                msg.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath, 1, DM.MarkRate));
                msg.MessageData.Add(new MessageData(ServerMonitoringSessionsPerMinuteRatePath, m_Transaction, DM.TrackSpecific));
                msg.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath, elapsedTime, DM.MaxVal));
                msg.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath, elapsedTime, DM.AddToBucket));

                // Without a method name, only the five store-wide entries are sent.
                if (string.IsNullOrEmpty(m_MethodName) == false)
                {
                    // Per-method paths append the name; for the method name
                    // GetUserExternalDomains, the count goes to
                    // /mariaDbCall/requestsTotalCount_GetUserExternalDomains.
                    msg.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "requestsTotalCount_" + m_MethodName, 1, DM.Increase));
                    msg.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "requestsPerMinute_" + m_MethodName, 1, DM.MarkRate));
                    msg.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "maxRequestTime_" + m_MethodName, elapsedTime, DM.MaxVal));
                    msg.MessageData.Add(new MessageData(ServerMonitoringServerApiCallPath + "averageRequestTime_" + m_MethodName, elapsedTime, DM.AddToBucket));
                }

                if (Store.ContextData != null)
                {
                    msg.ContextData.AddRange(Store.ContextData);
                }

                // Each Dispose call sends one message, so disposing the same instance twice
                // reports the call twice.
                Store.StatServerClient.SendMessage(msg);
            }
        }

    }
}
