/*
 * Reports server monitoring statistics to a StatServer client. InitializeRatingsStore reads the
 * engine config, creates the client only when monitoring is enabled, and starts a repeating timer
 * whose ticks run RatePassiveData. When an extra option is on, it also copies the client settings
 * into static Store fields. RateIt builds a per-request message of counters, rates and durations.
 * RatePassiveData builds a periodic message of current gauge values. Both messages go out through
 * SendRatingMessage, and both callers check m_StatServerEnabled first, because the client exists
 * only when that flag is set.
 */
namespace RALROVO.Domain2.Engine {
    using System;
    using System.Linq;
    using System.Net;
    using System.Timers;
    using Extensions;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RALROVO.Domain2.Shared.Audit;
    using RALROVO.Domain2.Shared.Config;
    using RALROVO.Domain2.Shared.DebugDiagnostic;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Shared.RemoteData;
    using RALROVO.Domain2.Store;
    using RALROVO.StatServer.Shared;

    /// <summary>
    /// API Server Monitoring Implementation
    /// </summary>
    public partial class Domain2ApiImpl {
        /// <summary>
        /// Initializes the ratings store.
        /// </summary>
        /// <param name="engineconfig">The engineconfig.</param>
        /// <exception cref="DomainException">Error during Domain2API_Impl init!</exception>
        private void InitializeRatingsStore(EngineConfig engineconfig) {
            // Any failure during setup is wrapped in a DomainException of type UNKNOWN_ERROR. This
            // includes IPAddress.Parse rejecting a malformed address and the timer rejecting an
            // interval that is not positive.
            try {
                this.m_StatServerEnabled = engineconfig.SaveMonitoringToStatServer;
                this.m_StatServerId = engineconfig.ServerMonitoringServerName;

                int port = engineconfig.ServerMonitoringUdpPort;
                string ip = engineconfig.ServerMonitoringIpAddress;
                int maximumMessageSize = engineconfig.ServerMonitoringMaxMessageSize;

                // The client is created only when monitoring is enabled. RateIt and
                // RatePassiveData check the same flag, so they never reach the client when it was
                // not created.
                if (this.m_StatServerEnabled) {
                    IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                    this.m_StatServerClient = new StatServerClient(serverEndPoint, maximumMessageSize, ProtocolVersion.VERSION_FOUR, this.m_LoggerFactory, this.m_EngineConfig.ServerMonitoringSocketSendTimeoutMs);
                }

                // With context data set to null, RateIt and RatePassiveData skip the AddRange
                // step, and the Store also receives null.
                this.m_ContextData = null;
                // The timer is created and started whether or not monitoring is enabled; each tick
                // checks the flag and does nothing when it is off.
                this.m_RatingSaveTimer = new System.Timers.Timer();
                this.m_RatingSaveTimer.Elapsed += this.RatePassiveData;
                // The config value is in seconds and is converted to milliseconds, for example 60
                // becomes 60000.
                this.m_RatingSaveTimer.Interval = this.m_EngineConfig.ServerMonitoringPeriodForPassiveData * 1000;
                // AutoReset makes Elapsed fire again after each interval. System.Timers raises
                // Elapsed on thread-pool threads, so a slow tick can overlap the next one.
                this.m_RatingSaveTimer.AutoReset = true;
                this.m_RatingSaveTimer.Start();

                // Se añaden estas asignaciones para que las estadísticas de las claves
                // se envíen directamente desde Store y no desde Engine.
                if (this.m_StatServerEnabled && engineconfig.SaveMonitoringToStatServer_StoreExtraStats) {
                    // The filter string is split on ';', so "a;b" becomes the list ["a","b"],
                    // while a null or empty filter becomes null. These static Store fields are set
                    // only when both monitoring and the extra-stats option are on.
                    Store.SaveMonitoringToStatServer_StoreExtraStats = engineconfig.SaveMonitoringToStatServer_StoreExtraStats;
                    Store.SaveMonitoringToStatServer_StoreExtraStatsFilter = string.IsNullOrEmpty(engineconfig.SaveMonitoringToStatServer_StoreExtraStatsFilter) ? null : engineconfig.SaveMonitoringToStatServer_StoreExtraStatsFilter.Split(';').ToList();
                    Store.StatServerClient = this.m_StatServerClient;
                    Store.StatServerId = this.m_StatServerId;
                    Store.StatServerDataSource = DataSourceName;
                    Store.ContextData = this.m_ContextData;
                }
            } catch (Exception ex) {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during Domain2API_Impl init!", ex);
            }
        }

        /// <summary>
        /// Rates a message
        /// </summary>
        /// <param name="apiMethodName">Method name of the API call</param>
        /// <param name="requestMessageLength">Request data volume</param>
        /// <param name="responseMessageLength">Response data volume</param>
        /// <param name="clientKey">The request's client key.</param>
        /// <param name="messageDuration">The message duration.</param>
        /// <param name="concurrentRequests">The concurrent requests.</param>
        /// <param name="debugDiagnostic">The debug diagnostic object.</param>
        /// <param name="clientKeyPresent">if set to <c>true</c> [client key present].</param>
        internal void RateIt(string apiMethodName, double requestMessageLength, double responseMessageLength, string clientKey, double messageDuration, int concurrentRequests, DebugDiagnostic debugDiagnostic, bool clientKeyPresent = true) {
            // When monitoring is off, no message is built and no timing is recorded.
            if (this.m_StatServerEnabled) {
                TimePerformanceVer2.GetInstance.Start(debugDiagnostic?.DebugDiagnosticId, "Engine.Rating", null, true);

                try {
                    Message message = new Message(this.m_StatServerId, DataSourceName);
                    // These are global metrics. Every request adds 1 to the total and per-minute
                    // request counts, adds the request and response byte counts, and feeds the
                    // concurrent-request value into per-minute max and average.
                    message.MessageData.Add(new MessageData(ServerMonitoringRequestsTotalCountPath, 1, MessageOperation.INCREMENT));
                    message.MessageData.Add(new MessageData(ServerMonitoringRequestsPerMinuteRatePath, 1, MessageOperation.RATE));
                    message.MessageData.Add(new MessageData(ServerMonitoringBytesReceivedTotalCountPath, requestMessageLength, MessageOperation.INCREMENT));
                    message.MessageData.Add(new MessageData(ServerMonitoringBytesReceivedPerMinuteRatePath, requestMessageLength, MessageOperation.RATE));
                    message.MessageData.Add(new MessageData(ServerMonitoringBytesTransmittedTotalCountPath, responseMessageLength, MessageOperation.INCREMENT));
                    message.MessageData.Add(new MessageData(ServerMonitoringBytesTransmittedPerMinuteRatePath, responseMessageLength, MessageOperation.RATE));
                    message.MessageData.Add(new MessageData(ServerMonitoringConcurrentRequestsMaxPerMinutePath, concurrentRequests, MessageOperation.RATE_MAX));
                    message.MessageData.Add(new MessageData(ServerMonitoringConcurrentRequestsAvgPerMinutePath, concurrentRequests, MessageOperation.RATE_AVERAGE));
                    // RATE_UNIQUE with the client key counts distinct keys per minute; the entry
                    // is left out when the caller says no key is present.
                    if (clientKeyPresent) {
                        message.MessageData.Add(new MessageData(ServerMonitoringSessionsPerMinuteRatePath, clientKey, MessageOperation.RATE_UNIQUE));
                    }

                    // The duration feeds both the per-minute maximum and the per-minute average
                    // request time.
                    message.MessageData.Add(new MessageData(ServerMonitoringMaxRequestTimeRatePath, messageDuration, MessageOperation.RATE_MAX));
                    message.MessageData.Add(new MessageData(ServerMonitoringAverageRequestTimeRatePath, messageDuration, MessageOperation.RATE_AVERAGE));

                    // Per-method copies use the global path plus "_" and the method name, for
                    // example "<requests total path>_GetIsChange". Concurrency and session metrics
                    // are not repeated per method, and nothing per method is sent when the name is
                    // null or empty.
                    if (!string.IsNullOrEmpty(apiMethodName)) {
                        message.MessageData.Add(new MessageData($"{ServerMonitoringRequestsTotalCountPath}_{apiMethodName}", 1, MessageOperation.INCREMENT));
                        message.MessageData.Add(new MessageData($"{ServerMonitoringRequestsPerMinuteRatePath}_{apiMethodName}", 1, MessageOperation.RATE));
                        message.MessageData.Add(new MessageData($"{ServerMonitoringBytesReceivedTotalCountPath}_{apiMethodName}", requestMessageLength, MessageOperation.INCREMENT));
                        message.MessageData.Add(new MessageData($"{ServerMonitoringBytesReceivedPerMinuteRatePath}_{apiMethodName}", requestMessageLength, MessageOperation.RATE));
                        message.MessageData.Add(new MessageData($"{ServerMonitoringBytesTransmittedTotalCountPath}_{apiMethodName}", responseMessageLength, MessageOperation.INCREMENT));
                        message.MessageData.Add(new MessageData($"{ServerMonitoringBytesTransmittedPerMinuteRatePath}_{apiMethodName}", responseMessageLength, MessageOperation.RATE));

                        message.MessageData.Add(new MessageData($"{ServerMonitoringMaxRequestTimeRatePath}_{apiMethodName}", messageDuration, MessageOperation.RATE_MAX));
                        message.MessageData.Add(new MessageData($"{ServerMonitoringAverageRequestTimeRatePath}_{apiMethodName}", messageDuration, MessageOperation.RATE_AVERAGE));
                    }

                    if (this.m_ContextData != null) {
                        message.ContextData.AddRange(this.m_ContextData);
                    }

                    // The send is timed as its own child entry inside the overall "Engine.Rating"
                    // timing.
                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic?.DebugDiagnosticId, "Engine.Rating.SendMessage", null, true);

                    try {
                        this.SendRatingMessage(message);
                    } finally {
                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic?.DebugDiagnosticId, "Engine.Rating.SendMessage", null, true);
                    }
                } finally {
                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic?.DebugDiagnosticId, "Engine.Rating", null, true);
                }
            }
        }

        /// <summary>
        /// Executed when the periodical store rating timer goes off
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event argument</param>
        private async void RatePassiveData(object sender, ElapsedEventArgs e) {
            // As an async void timer handler, this method is the only place its exceptions can be
            // caught; the catch logs them as critical so they do not escape the handler.
            try {
                if (this.m_StatServerEnabled) {
                    Message message = new Message(this.m_StatServerId, DataSourceName);
                    // SET_ACTUAL sends the current value: token count, number of users with
                    // tokens, and the process working set in bytes.
                    message.MessageData.Add(new MessageData(ServerMonitoringTokenPrincipalCountPath, Store.GetInstance().GetAllTokensCount(), MessageOperation.SET_ACTUAL));
                    message.MessageData.Add(new MessageData(ServerMonitoringUniquePrincipalCountPath, Store.GetInstance().GetAllUsersWithTokensCount(), MessageOperation.SET_ACTUAL));
                    message.MessageData.Add(new MessageData(ServerMonitoringProcessPhysicalMemoryUsedPath, Environment.WorkingSet, MessageOperation.SET_ACTUAL));

                    // The statistics tuple is read in order: Item1 as the domains count, Item2 as
                    // users and Item3 as groups.
                    var stats = await Store.GetInstance().GetStatisticsInfoAsync(null, null, null);
                    message.MessageData.Add(new MessageData(ServerMonitoringDomainsCountPath, stats.Item1, MessageOperation.SET_ACTUAL));
                    message.MessageData.Add(new MessageData(ServerMonitoringUsersCountPath, stats.Item2, MessageOperation.SET_ACTUAL));
                    message.MessageData.Add(new MessageData(ServerMonitoringGroupsCountPath, stats.Item3, MessageOperation.SET_ACTUAL));

                    if (this.m_ContextData != null) {
                        message.ContextData.AddRange(this.m_ContextData);
                    }

                    this.SendRatingMessage(message);
                }
            } catch (Exception ex) {
                this.Logger.LogCritical(ex, " >> RALROVO.Domain2 Server Exception (RatePassiveData)");
            }
        }

        /// <summary>
        /// Sends a rating message
        /// </summary>
        /// <param name="message">Message to get rated</param>
        /// <exception cref="Exception"><c>Exception</c>.</exception>
        private void SendRatingMessage(Message message) {
            // Both callers in this file check the flag before calling, so this exception is
            // reached only by another caller while monitoring is disabled.
            if (!this.m_StatServerEnabled) {
                throw new Exception("StatServer is not enabled.");
            }

            this.m_StatServerClient.SendMessage(message);
        }
    }
}
