/*
 * Keeps one alarm register per running project and answers alarm history queries from an external
 * alarm server. Project lifecycle calls drive the registers in order: BeforeProjectStarted loads
 * the project's configuration and adds a register, ProjectStarted activates it,
 * BeforeProjectStopped sets its stop request, WaitToStopAsync awaits it, and ProjectStopped
 * removes it. Settings properties are added to or removed from the registers only for data points
 * that have an alarm. For history, FilterOutDataPointsForHistory keeps the points that carry the
 * settings property, GetAlarmHistoryAsync sends their alarm point ids to the server, and
 * CreateAlarmHistory maps the returned records back to data point ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using RALROVO.AlarmServer.ServerAccess.V2;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.RemoteAccess;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Backend;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    /// <summary>
    /// An instance is looked up per kernel in volatile storage by the library GUID and
    /// KernelStorageId, and it also serves as the IAlarmHistoryProvider.
    /// </summary>
    internal class AlarmServerInfrastructure : IAlarmHistoryProvider
    {
        internal const string KernelStorageId = "AlarmServerInfrastructure";

        private ProjectAlarmRegisters m_AlarmRegisters;
        private IServerEnvironment m_ServerEnvironment;

        /// <summary>
        /// Returns null when no environment is given, and also when the stored object is absent or
        /// of another type, because of the as cast.
        /// </summary>
        internal static AlarmServerInfrastructure GetAlarmServerInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
            {
                return serverEnvironment.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, KernelStorageId) as AlarmServerInfrastructure;
            }
            return null;
        }

        public AlarmServerInfrastructure(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;
            m_AlarmRegisters = new ProjectAlarmRegisters();
        }

        internal void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // Proceeds only when bit 0 of runCommand is set, so a value of 3 continues and a value
            // of 2 returns without adding a register.
            if (((int)runCommand & 1) != 1)
            {
                return;
            }

            // Blocks on .Result until the configuration is loaded; a failed load surfaces here as
            // an AggregateException, and no register is added.
            ProjectAlarmServerConfiguration configuration = ProjectAlarmServerConfiguration.LoadConfigurationAsync(startingParams.Project.Id, startingParams.ServerEnvironment).Result;
            // A configuration that belongs to a different project is rejected before any register
            // is created.
            if (configuration.ProjectId != startingParams.Project.Id)
            {
                throw new ArgumentException(string.Format("Bad project alarm server configuration for project {0}", startingParams.Project.Id));
            }

            // Both string arguments are the kernel id in XmlConvert form.
            m_AlarmRegisters.AddAlarmRegister_ThreadSafe(startingParams.Project, configuration,
                XmlConvert.ToString(startingParams.ServerEnvironment.KernelId),
                XmlConvert.ToString(startingParams.ServerEnvironment.KernelId));
        }

        internal void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            // Removal happens only when the parent diagnostics report a stop, which is the same
            // test BeforeProjectStopped uses for the stop request.
            if (stoppingParams.ParentDiag.IsStopping())
            {
                m_AlarmRegisters.RemoveAlarmRegister_ThreadSafe(stoppingParams.Project);
            }
        }

        internal void RegisterProperty(AlarmServerSettingsValueProperty alarmServerSettingsValueProperty, ILocalRunServices localRunServices)
        {
            // Points without an alarm are skipped, and UnregisterProperty applies the same test so
            // that additions and removals stay paired.
            if (alarmServerSettingsValueProperty.ParentDataPoint.Alarm != null)
            {
                m_AlarmRegisters.AddProperty_ThreadSafe(alarmServerSettingsValueProperty);
            }
        }

        internal void UnregisterProperty(AlarmServerSettingsValueProperty alarmServerSettingsValueProperty, ILocalRunServices localRunServices)
        {
            if (alarmServerSettingsValueProperty.ParentDataPoint.Alarm != null)
            {
                m_AlarmRegisters.RemoveProperty_ThreadSafe(alarmServerSettingsValueProperty);
            }
        }

        internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // Runs for any runCommand, unlike BeforeProjectStarted, which adds a register only
            // when bit 0 is set.
            m_AlarmRegisters.ActivateRegister(startingParams);
        }

        internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            if (stoppingParams.ParentDiag.IsStopping())
            {
                m_AlarmRegisters.SetStopRequest(stoppingParams.Project);
            }
        }

        internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
            // Hands the wait to the registers; BeforeProjectStopped sets the stop request for the
            // project beforehand.
            await m_AlarmRegisters.WaitToStopAsync(stoppingParams);
        }

        /// <summary>
        /// Returns the same array when every point carries the settings property. Otherwise Except
        /// builds a new array, which also drops repeated points: for [A, B, A] where only B lacks
        /// the property, the result is [A].
        /// </summary>
        public DataPoint[] FilterOutDataPointsForHistory(GenericEffectiveRightsTable rightsTable, DataPoint[] dataPoints)
        {
            // The list is created only when the first point to drop is found, so the common case
            // allocates nothing.
            List<DataPoint> dataPointsToFilter = null;
            for (int i = 0; i < dataPoints.Length; i++)
            {
                DataPoint dataPoint = dataPoints[i];
                if (!(dataPoint.ValueProperties["JalmeDorAlrSvr_V1"] is AlarmServerSettingsValueProperty))
                {
                    if (dataPointsToFilter == null)
                    {
                        dataPointsToFilter = new List<DataPoint>();
                    }
                    dataPointsToFilter.Add(dataPoint);
                }
            }
            if (dataPointsToFilter != null)
            {
                dataPoints = dataPoints.Except(dataPointsToFilter).ToArray();
            }
            return dataPoints;
        }

        public async Task<AlarmHistory> GetAlarmHistoryAsync(Guid projectId, DataPoint[] dataPoints, DateTime utcFrom, DateTime utcTo, int offset, int count)
        {
            // The configuration is loaded again on every call, and its URL and credentials set up
            // the client.
            ProjectAlarmServerConfiguration configuration = await ProjectAlarmServerConfiguration.LoadConfigurationAsync(projectId, m_ServerEnvironment);
            AlarmServerClient alarmServer = null;
            try
            {
                // The client is closed in the finally block whether the query succeeds or throws.
                alarmServer = new AlarmServerClient("AlarmServerAccess", new Uri(configuration.Url), false);
                alarmServer.Credentials = configuration.Credentials;

                // Points without the settings property contribute no id, so this list can be
                // shorter than dataPoints.
                List<string> alarmPointIds = new List<string>(dataPoints.Length);
                foreach (DataPoint dataPoint in dataPoints)
                {
                    AlarmServerSettingsValueProperty settingsProperty = dataPoint.ValueProperties["JalmeDorAlrSvr_V1"] as AlarmServerSettingsValueProperty;
                    if (settingsProperty != null)
                    {
                        alarmPointIds.Add(settingsProperty.GetTypedValue<AlarmServerSettingsValue>().Id);
                    }
                }

                // offset and count page the server query, and the server's NextOffset is passed
                // back as NextValueOffset.
                GetHistoryOfAlarmPointsResult alarmServerHistory = await alarmServer.GetHistoryOfAlarmPointsAsync(alarmPointIds.ToArray(), utcFrom, utcTo, offset, count);
                return CreateAlarmHistory(projectId, dataPoints, alarmServerHistory);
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
            AlarmHistory alarmHistory = new AlarmHistory
            {
                ProjectId = projectId,
                NextValueOffset = alarmServerHistory.NextOffset,
                History = new List<AlarmHistoryItem>()
            };

            // A null server history still yields an AlarmHistory with an empty list and the next
            // offset.
            if (alarmServerHistory.History != null)
            {
                Dictionary<string, DataPoint> alarmServerDps = new Dictionary<string, DataPoint>();
                for (int i = 0; i < dataPoints.Length; i++)
                {
                    DataPoint dataPoint = dataPoints[i];
                    AlarmServerSettingsValueProperty settingsProperty = dataPoint.ValueProperties["JalmeDorAlrSvr_V1"] as AlarmServerSettingsValueProperty;
                    if (settingsProperty != null)
                    {
                        // Because this uses indexer assignment, if two points share an alarm point
                        // id, the later point wins.
                        alarmServerDps[settingsProperty.GetTypedValue<AlarmServerSettingsValue>().Id] = dataPoint;
                    }
                }

                foreach (AlarmRecord alarmRecord in alarmServerHistory.History)
                {
                    DataPoint recordDataPoint;
                    // Records whose id matches none of the requested points are dropped.
                    if (alarmServerDps.TryGetValue(alarmRecord.Id, out recordDataPoint))
                    {
                        // ProjectAlarmRegister converts the server's generic state, and the
                        // record's ClientChangeTime becomes the time stamp.
                        alarmHistory.History.Add(new AlarmHistoryItem
                        {
                            DpId = recordDataPoint.Id,
                            Status = new AlarmHistoryStatus
                            {
                                Importance = alarmRecord.Importance,
                                User = alarmRecord.User,
                                LogLine = alarmRecord.LogLine,
                                State = ProjectAlarmRegister.ConvertFromAlarmServerGenericState(alarmRecord.GenericState),
                                TimeStamp = alarmRecord.ClientChangeTime
                            }
                        });
                    }
                }
            }
            return alarmHistory;
        }

        public static readonly Guid AlarmServerSubmitterTypeId = new Guid("E6E4764A-E2D8-4ADB-A407-301C475D04B9");
    }
}
