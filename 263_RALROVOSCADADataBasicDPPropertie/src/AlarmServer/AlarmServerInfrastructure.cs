/*
 * Keeps one cache of alarm-server settings per project and answers alarm-history requests from it,
 * while the project start and stop hooks hand the per-data-point alarm registers to a shared
 * ProjectAlarmRegisters object. ProjectChange fills or empties the cache on Create, Reload and
 * Delete, and GetAlarmHistoryAsync reads it under the same lock. The register side has its own
 * lifecycle: BeforeProjectStarted loads its own copy of the configuration and adds the register,
 * RegisterProperty and UnregisterProperty add and remove points, and ProjectStarted activates the
 * register. On shutdown, BeforeProjectStopped requests a stop, WaitToStopAsync awaits it, and
 * ProjectStopped removes the register. History is fetched by alarm-server id and then mapped back
 * to data points.
 */
using RALROVO.AlarmServer.ServerAccess.V2;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.RemoteAccess;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    /// <summary>
    /// Infrastruktura pro komunikaci s AlarmServerem.
    /// Jedna se o spolecny interface pro vsechny Projekty.
    /// </summary>
    internal class AlarmServerInfrastructure : IAlarmHistoryProvider
    {
        /// <summary>
        /// The logger is null when the factory is null, and every use goes through ?. so logging is
        /// then skipped.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<AlarmServerInfrastructure>();

        /// <summary>
        /// The instance is found in kernel volatile storage by this key together with the library
        /// guid.
        /// </summary>
        internal const string KernelStorageId = nameof(AlarmServerInfrastructure);

        /// <summary>
        /// O Id pro registraci u AlarmServeru
        /// </summary>
        public static readonly Guid AlarmServerSubmitterTypeId = new Guid("E6E4764A-E2D8-4ADB-A407-301C475D04B9");

        /// <summary>
        /// Zajmuje se na urovni Projektu registraci u AlarmServeru.
        /// </summary>
        private ProjectAlarmRegisters m_AlarmRegisters;
        /// <summary>
        /// Ukozate na ServerEnvironment (muze byt null i v produkci)
        /// </summary>
        private IServerEnvironment m_ServerEnvironment;
        /// <summary>
        /// Konfigurace AlarmServru pro jednotlive projektu.
        /// Key je ID PROJEKTU
        /// </summary>
        private readonly Dictionary<Guid, ProjectAlarmServerConfiguration> m_ProjectAlarmServerConfigurationCache_ReqLock;

        internal static AlarmServerInfrastructure GetAlarmServerInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
        {
            // Returns null when serverEnvironment is null, and the as cast also yields null when
            // the stored object is of another type.
            return serverEnvironment?.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, KernelStorageId) as AlarmServerInfrastructure;
        }

        public AlarmServerInfrastructure(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;

            m_AlarmRegisters = new ProjectAlarmRegisters();

            // The dictionary also serves as its own lock object, and every read or write below
            // happens inside lock on it.
            m_ProjectAlarmServerConfigurationCache_ReqLock = new Dictionary<Guid, ProjectAlarmServerConfiguration>();
        }

        #region Project control

        /// <summary>
        /// Voláno z ProjectChangeListeneru, pro konfiguraci přihlašování do AlarmServeru.
        /// </summary>
        internal void ProjectChange(ProjectChangeParams changeParams)
        {
            // Create and Reload config
            if (changeParams.ChangeType == ProjectChangeType.Create
                || changeParams.ChangeType == ProjectChangeType.Reload)
            {
                // Result blocks the calling thread until loading finishes, and a failed load
                // surfaces here as an AggregateException.
                var prjConfigOption = ProjectAlarmServerConfiguration.LoadConfigurationAsync(changeParams.Project.Id, changeParams.ServerEnvironment);
                var prjConfig = prjConfigOption.Result;

                // The method returns before touching the cache, so on Reload an earlier cached
                // entry for this project stays in use.
                if (prjConfig == null)
                {
                    m_Logger?.LogDebug("AlarmServer configuration for project '{0}' ({1}) not found.", changeParams.Project.Name, changeParams.Project.Id);
                    return;
                }

                //pro jistotu bych potvrdil, ze konfigurace se tyka projektu pro ktery je urcena
                if (prjConfig.ProjectId != changeParams.Project.Id)
                {
                    // The check runs before the cache is written, so a mismatched configuration is
                    // never stored.
                    throw new ArgumentException($"Bad project TorsaRix configuration of project '{changeParams.Project.Name}' ({changeParams.Project.Id}).");
                }

                lock (m_ProjectAlarmServerConfigurationCache_ReqLock)
                {
                    // The indexer overwrites any existing entry, so Reload replaces the old
                    // settings and a repeated Create does not throw the way Add would.
                    m_ProjectAlarmServerConfigurationCache_ReqLock[changeParams.Project.Id] = prjConfig;
                }
                m_Logger?.LogDebug("AlarmServer configuration for project '{0}' ({1}) (re)loaded.", changeParams.Project.Name, changeParams.Project.Id);
            }
            else if (changeParams.ChangeType == ProjectChangeType.Delete)
            {
                bool removed;

                // Remove returns false when the project was never cached, so the message below is
                // logged only for a real unload.
                lock (m_ProjectAlarmServerConfigurationCache_ReqLock)
                {
                    // Odstraneni, pokud je v cache!
                    removed = m_ProjectAlarmServerConfigurationCache_ReqLock.Remove(changeParams.Project.Id);
                }
                if (removed)
                {
                    m_Logger?.LogDebug("AlarmServer configuration for project '{0}' ({1}) unloaded.", changeParams.Project.Name, changeParams.Project.Id);
                }
            }
        }

        /// <summary>
        /// Voláno z BasicDpPropertiesLibrary pri spousteni projektu.
        /// Tady se nacita konfigurace pro dany Projekt.
        /// </summary>
        internal void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            //spousteni projektu se netyka
            if((runCommand & RunCommand.LocalStart) != RunCommand.LocalStart)
            {
                // This is a flag test. A command that combines LocalStart with other bits still
                // passes, while any command without the LocalStart bit leaves without creating a
                // register.
                return;
            }

            // The register gets its own freshly loaded configuration, separate from the cache that
            // ProjectChange maintains, and without one no register is added.
            var prjConfigOption = ProjectAlarmServerConfiguration.LoadConfigurationAsync(startingParams.Project.Id, startingParams.ServerEnvironment);
            var prjConfig = prjConfigOption.Result;

            if (prjConfig == null)
            {
                return;
            }

            // The kernel id is used as both the submitter instance id and its name, and XmlConvert
            // writes it in its culture-independent XML form.
            m_AlarmRegisters.AddAlarmRegister_ThreadSafe(
                project: startingParams.Project, 
                prjConfig, 
                alarmSubmitterInstanceId: XmlConvert.ToString(startingParams.ServerEnvironment.KernelId),
                alarmSubmitterInstanceName: XmlConvert.ToString(startingParams.ServerEnvironment.KernelId));
        }

        /// <summary>
        /// voláno po zastavení projektu
        /// </summary>
        internal void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            if (stoppingParams.ParentDiag.IsStopping())
            {
                // The register is removed only when the parent diagnostic reports stopping,
                // matching the stop request made in BeforeProjectStopped.
                m_AlarmRegisters.RemoveAlarmRegister_ThreadSafe(stoppingParams.Project);
            }
        }

        #endregion


        #region Alarm registrace jednotlivych DP.
        internal void RegisterProperty(AlarmServerSettingsValueProperty alarmServerSettingsValueProperty, ILocalRunServices localRunServices)
        {
            //registrace pouze s alarm modulem
            if (alarmServerSettingsValueProperty.ParentDataPoint.Alarm != null)
            {
                m_AlarmRegisters.AddProperty_ThreadSafe(alarmServerSettingsValueProperty);
            }
        }

        internal void UnregisterProperty(AlarmServerSettingsValueProperty alarmServerSettingsValueProperty, ILocalRunServices localRunServices)
        {
            //registrace pouze s alarm modulem
            if (alarmServerSettingsValueProperty.ParentDataPoint.Alarm != null)
            {
                m_AlarmRegisters.RemoveProperty_ThreadSafe(alarmServerSettingsValueProperty);
            }
        }


        #endregion



        #region Bezici projekt Start/Stop
        internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // Activates the register added in BeforeProjectStarted. When there was no local start
            // or no configuration, no register was added.
            m_AlarmRegisters.ActivateRegister(startingParams);
        }

        internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            if (stoppingParams.ParentDiag.IsStopping())
            {
                // The stop request is set only while stopping. WaitToStopAsync then awaits the
                // register's completion before ProjectStopped removes it.
                m_AlarmRegisters.SetStopRequest(stoppingParams.Project);
            }
        }

        internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
            await m_AlarmRegisters.WaitToStopAsync(stoppingParams);
        }
        #endregion

        /// <inheritdoc />
        public DataPoint[] FilterOutDataPointsForHistory(RALROVO.Core.Access.Control.GenericEffectiveRightsTable rightsTable, DataPoint[] dataPoints)
        {
            // The list is created only when a point must be dropped, so when all points qualify
            // the same array instance is returned with no allocation.
            List<DataPoint> forRemoval = null;
            foreach (var item in dataPoints)
            {
                // Keeps only points whose "JalmeDorAlrSvr_V1" property holds alarm-server settings;
                // all others are dropped from history.
                if (item.ValueProperties["JalmeDorAlrSvr_V1"] is AlarmServerSettingsValueProperty)
                {
                    continue;
                }

                if (forRemoval == null)
                {
                    forRemoval = new List<DataPoint>();
                }
                forRemoval.Add(item);
            }
            if (forRemoval != null)
            {
                // Except compares by default equality and yields distinct elements, so duplicate
                // entries among the kept points are collapsed as well.
                dataPoints = dataPoints.Except(forRemoval).ToArray();
            }

            return dataPoints;
        }



        #region Alarm History


        /// <summary>
        /// Succeeds only for projects that ProjectChange has cached and not yet deleted. Otherwise
        /// it throws KnownResponseException with status NoContent.
        /// </summary>
        ProjectAlarmServerConfiguration GetAlarmServerConfigurationOrThrow(Guid projectId)
        {
            ProjectAlarmServerConfiguration prjConfig;
            lock (m_ProjectAlarmServerConfigurationCache_ReqLock)
            {
                m_ProjectAlarmServerConfigurationCache_ReqLock.TryGetValue(projectId, out prjConfig);
            }
            if (prjConfig == null)
            {
                //Plugin does not know the state of TorsaRix database for given project
                //Databases may not exist
                var errMsg = $"AlarmServer is not properly configured for project '{projectId}'.";
                throw new KnownResponseException(HttpStatusCode.NoContent, errMsg, errMsg);
            }
            return prjConfig;
        }



        /// <inheritdoc />
        public async Task<AlarmHistory> GetAlarmHistoryAsync(Guid projectId, DataPoint[] dataPoints, DateTime utcFrom, DateTime utcTo, Int32 offset, Int32 count)
        {
            // An unconfigured project fails here, before any client is created.
            var prjConfig = GetAlarmServerConfigurationOrThrow(projectId);

            AlarmServerClient alarmServer = null;
            try
            {
                //request
                alarmServer = new AlarmServerClient("AlarmServerAccess", new Uri(prjConfig.Url), false);
                alarmServer.Credentials = prjConfig.Credentials;

                // Ids keep the order of the input points. Points without the settings property
                // contribute no id, so an empty id array can be sent.
                var ids = new List<string>(dataPoints.Length);
                foreach (var dp in dataPoints)
                {
                    if (dp.ValueProperties["JalmeDorAlrSvr_V1"] is AlarmServerSettingsValueProperty propAlrSvrV1)
                    {
                        ids.Add(propAlrSvrV1.GetTypedValue<AlarmServerSettingsValue>().Id);
                    }
                }

                // offset and count are passed through unchanged, and the returned NextOffset lets
                // the caller request the following page.
                var result = await alarmServer.GetHistoryOfAlarmPointsAsync(ids.ToArray(), utcFrom, utcTo, offset, count);
                return CreateAlarmHistory(projectId, dataPoints, result);
            }
            finally
            {
                if (alarmServer != null)
                {
                    alarmServer.Close();
                }
            }
        }

        private static AlarmHistory CreateAlarmHistory(Guid projectId, DataPoint[] dataPoints, GetHistoryOfAlarmPointsResult alarmServerHistory)
        {
            var history = new AlarmHistory
            {
                ProjectId = projectId,
                NextValueOffset = alarmServerHistory.NextOffset,
                History = new List<AlarmHistoryItem>()
            };

            if (alarmServerHistory.History != null)
            {
                //this mapping from alarm-V1 id should be here - VA engine plugin does not know about alarm-v1 ids
                var alarmServerIdToDataPoints = new Dictionary<string, DataPoint>(); //mapping from AlarmPointGuid to DataPoints
                for (var i = 0; i < dataPoints.Length; i++)
                {
                    var dp = dataPoints[i];
                    if (dp.ValueProperties["JalmeDorAlrSvr_V1"] is AlarmServerSettingsValueProperty propAlrSvrV1)
                    {
                        // The indexer lets a later point overwrite an earlier one with the same
                        // id. For example, points A then B both with id X map X to B only.
                        alarmServerIdToDataPoints[propAlrSvrV1.GetTypedValue<AlarmServerSettingsValue>().Id] = dp;
                    }
                }

                foreach (var item in alarmServerHistory.History)
                {
                    // History items whose id matches none of the requested points are dropped
                    // silently.
                    if (alarmServerIdToDataPoints.TryGetValue(item.Id, out DataPoint dp))
                    {
                        history.History.Add(new AlarmHistoryItem
                        {
                            DpId = dp.Id,
                            Status = new AlarmHistoryStatus
                            {
                                Importance = item.Importance,
                                User = item.User,
                                LogLine = item.LogLine,
                                State = ProjectAlarmRegister.ConvertFromAlarmServerGenericState(item.GenericState),
                                TimeStamp = item.ClientChangeTime
                            }
                        });
                    }
                }
            }

            return history;
        }

        #endregion
    }
}
