/*
 * Times one storage call in the notification module and, when disposed, reports it to a statistics
 * server in a single message. The constructor reads from the parent module whether reporting is
 * possible and records the start time. Dispose computes the elapsed time and sends a request
 * count, a per-minute rate, a maximum and an average, both overall and for the given method name,
 * along with the parent's context data. Wrapping the measured call in a using block ends the
 * timing when the block exits, even on an exception.
 */
using RALROVO.StatServer.Shared;
using System;

namespace RALROVO.SCADA.Modules.Notifications
{
    internal class StoreStatisticsOperator : IDisposable
    {
        private const string ServerMonitoringPath = "/";
        private const string ServerMonitoringServerApiCallPath = @"/notificationModule/strStorageCall";
        private const string ServerMonitoringRequestsTotalCountPath = @"/notificationModule/strStorageCallrequestsTotalCount";
        private const string ServerMonitoringRequestsPerMinuteRatePath = @"/notificationModule/strStorageCallrequestsPerMinute";
        private const string ServerMonitoringMaxRequestTimeRatePath = @"/notificationModule/strStorageCallmaxRequestTime";
        private const string ServerMonitoringAverageRequestTimeRatePath = @"/notificationModule/strStorageCallaverageRequestTime";
        private bool m_StatEnable = false;
        private string m_MethodName;
        private DateTime m_Start;
        private NotificationModule m_ParentObject = null;

        internal StoreStatisticsOperator(string methodName, NotificationModule parentObject)
        {
            m_ParentObject = parentObject;
            // Reporting needs both a client and a non-empty server id. If either is missing at
            // construction, Dispose sends nothing, even if both are set later.
            m_StatEnable = (parentObject.StatServerClient != null) && (!string.IsNullOrEmpty(parentObject.StatServerId));
            if (m_StatEnable)
            {
                m_MethodName = methodName;
                m_Start = DateTime.UtcNow;
            }
        }

        public void Dispose()
        {
            if (m_StatEnable)
            {
                // For example, a start at 12:00:00.000 and disposal at 12:00:00.250 give 250,
                // which feeds both the maximum and the average entries.
                double elapsedMilliseconds = (DateTime.UtcNow - m_Start).TotalMilliseconds;
                Message statMessage = new Message(m_ParentObject.StatServerId, m_ParentObject.DataSource);
                statMessage.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath,
                    1, MessageOperation.INCREMENT));
                statMessage.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath,
                    1, MessageOperation.RATE));
                statMessage.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath,
                    elapsedMilliseconds, MessageOperation.MAX));
                statMessage.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath,
                    elapsedMilliseconds, MessageOperation.RATE_AVERAGE));
                // With a method name such as "Save", the same four entries are repeated under
                // paths ending in "_Save", so per-method figures sit beside the overall ones.
                if (!string.IsNullOrEmpty(m_MethodName))
                {
                    statMessage.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath + "_" + m_MethodName,
                            1, MessageOperation.INCREMENT));
                    statMessage.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath + "_" + m_MethodName,
                        1, MessageOperation.RATE));
                    statMessage.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath + "_" + m_MethodName,
                        elapsedMilliseconds, MessageOperation.MAX));
                    statMessage.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath + "_" + m_MethodName,
                        elapsedMilliseconds, MessageOperation.RATE_AVERAGE));
                }
                if (m_ParentObject.StatServerContextData != null)
                {
                    statMessage.ContextData.AddRange(m_ParentObject.StatServerContextData);
                }
                // All entries travel in one message, so the overall and per-method figures are
                // sent together.
                m_ParentObject.StatServerClient.SendMessage(statMessage);
            }
        }
    }
}
