/*
 * Converts an older station's data points into history settings on new data points, and supplies
 * helpers for hardware parsing and project upload. SetupProjectHistoryConfiguration builds the
 * project's history profiles first. SetupSqlHistoryForDataPoint then runs once per data point and
 * reads the shared fields m_CurrentOldDataPoint, m_CurrentNewDataPoint, m_ProjectTorsaRixConfig
 * and m_DpTracker, so those fields must be set before each call. SetCommonRcwDbV2Keys then scans
 * every TorsaRix_V2 association, narrows the key sets per profile, can strip those keys from the
 * data points, and copies them into the matching profile's save params. UploadProjectDemo drives a
 * server client through stop, upload and start, polling the project status after each step, while
 * the static helpers derive parsing parameters, day codes and an INI password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Runtime.ExceptionServices;
using RALROVO.SCADA.Server.Services.Browsing;
using RALROVO.Core;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.BusinessLogic.Shared.Grouping;
using RALROVO.SCADA.BusinessLogic.Shared.Localizations;
using RALROVO.SCADA.BusinessLogic.Shared;
using RALROVO.SCADA.Data.BasicDPCores;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.History.BasicPack.TorsaRix_V2;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.Data.LegacyDPCores;
using RALROVO.SCADA.Data.LegacyDPProperties;
using RALROVO.SCADA.Data.CymerexAnalyticsDPCores;
using RALROVO.SCADA.Data.AlvoTixDPCores;
using RALROVO.SCADA.Server;
using RALROVO.SCADA.Server.Plugin.Communication;
using RALROVO.SCADA.Server.Plugin.Hardware;
using RALROVO.SCADA.Server.Plugin.Hardware.HmiDevices;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Services.DpUpdateServiceCommunication;
using RALROVO.SCADA.ServerAccess;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data.ProjectConfiguration;
using RALROVO.SCADA.Shared.Localizations;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Services.BrowseProvider;
using RALROVO.SCADA.Shared.Services.ScadaServerCommunication;
using RALROVO.JalmeDor.RT2Com.Drivers.Zalrator;
using RALROVO.JalmeDor.RT2Com.Drivers.Zalrator.Parser;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.AlvoTixChannel;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Zalrator;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sbus;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sscp;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sscp.ChannelParser;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Io;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Io.DbLayer;
using RALROVO.Drivers.Sscp.Shared.Parser;
using RALROVO.JalmeDor.RT2Com.Drivers.SscpConnectorBasic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcLink;
using RALROVO.SCADA.Data.AlvoTixDPProperties;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionObjects;
using RALROVO.SCADA.Shared.Services.ScadaClientCommunication;
using RALROVO.SCADA.Server.Services.Rt2ScadaServices;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    public partial class ScadaDataConverter
    {
        /// <summary>
        /// For upload project to server method testing - now it is not used yet, but anytime will be helpful
        /// </summary>
        private static void UploadProjectDemo()
        {
            // Every failure in the sequence is logged and the method still reaches the final
            // prompt. A failed Wait or Result surfaces as an AggregateException wrapping the
            // server error.
            try
            {
                WriteToLog(@"Press enter to start");
                // Blocks until a line is read from standard input, so this method needs an
                // interactive console.
                Console.ReadLine();
                var uri = new Uri("http://localhost:8520/");
                string directory = @".\";
                var initPluginParams = new[] {new InitPluginParams() {RelativePath = directory} };
                var entry = new RALROVO.Core.Access.Server.PasswordEntry(PasswordEncoding.PlainText, "YOUR_PASSWORD"); 
                // The client is disposed at the end of this block, after the start has been
                // confirmed or an exception has left the block.
                using (var c = new ScadaClient(uri, initPluginParams))
                {
                    WriteToLog(@"Getting data");
                    // The data file is read before the stop request, so a missing or unreadable
                    // file ends the run before the server project is touched.
                    var dpc = GetDataPoints(@"c:\temp\rc_export\scada\projects\569b85ee-89de-47dd-b757-eb1add8e7c68\569b85ee-89de-47dd-b757-eb1add8e7c68.data");
                    var loginCredentialsAdmin = new ServerCredentials("admin", entry);
                    Guid projectId = new Guid("569b85ee-89de-47dd-b757-eb1add8e7c68");
                    WriteToLog(@"Stopping project");
                    // Wait only blocks until the request completes; the loop below polls until the
                    // status actually reports stopped.
                    c.SetProjectStateAsync(new SetProjectStateRequest()
                    {
                        Credentials = loginCredentialsAdmin,
                        ProjectId = projectId,
                        Command = ProjectStateCommand.Stop
                    }).Wait();
                    //wait while stopped
                    ProjectStats projectStats;
                    ProjectStatsItem projectStatsItem;
                    // Polls one stats record for this project every 200 ms with no timeout, so it
                    // runs until the condition holds or a call throws. Stats[0] expects at least
                    // one item; an empty array throws, and the outer catch logs it.
                    do
                    {
                        projectStats = c.DownloadProjectStatsAsync(new GetProjectStatsRequest()
                        {
                            ProjectIds = new Guid[] {projectId},
                            Credentials = loginCredentialsAdmin,
                            Offset = 0,
                            Count = 1
                        }).Result;
                        projectStatsItem = projectStats.Stats[0];
                        WriteToLog(projectStats.Stats[0].StatsRecord.Status.ToString());
                        Thread.Sleep(200);
                    } while (!ProjectStatusChecker.IsStopped(projectStats.Stats[0].StatsRecord.Status));
                    WriteToLog(@"Uploading project");
                    // The upload is sent only after the stop has been confirmed by the loop above.
                    c.SetProjectDataAsync(new SetProjectDataRequest()
                    {
                        Credentials = loginCredentialsAdmin,
                        ProjectId = projectId,
                        ProjectData	= dpc
                    }).Wait();
                    //wait while finished
                    do
                    {
                        // Repeats until the status flags include PersistentFsResourcesLoaded;
                        // HasFlag tests only that bit, whatever other bits are set.
                        projectStats = c.DownloadProjectStatsAsync(new GetProjectStatsRequest()
                        {
                            ProjectIds = new Guid[] {projectId},
                            Credentials = loginCredentialsAdmin,
                            Offset = 0,
                            Count = 1
                        }).Result;
                        projectStatsItem = projectStats.Stats[0];
                        WriteToLog(projectStats.Stats[0].StatsRecord.Status.ToString());
                        Thread.Sleep(200);
                    } while (!projectStats.Stats[0].StatsRecord.Status.HasFlag(RALROVO.SCADA.Shared.Data.ProjectStatus.PersistentFsResourcesLoaded));
                    WriteToLog(@"Starting project");
                    // The start command follows only once the uploaded data has reached the loaded
                    // state polled above.
                    c.SetProjectStateAsync(new SetProjectStateRequest()
                    {
                        Credentials = loginCredentialsAdmin,
                        ProjectId = projectId,
                        Command = ProjectStateCommand.Start
                    }).Wait();
                    //wait while started
                    do
                    {
                        // Same polling pattern, now ending when ProjectStatusChecker.IsRunning
                        // accepts the status.
                        projectStats = c.DownloadProjectStatsAsync(new GetProjectStatsRequest()
                        {
                            ProjectIds = new Guid[] {projectId},
                            Credentials = loginCredentialsAdmin,
                            Offset = 0,
                            Count = 1
                        }).Result;
                        projectStatsItem = projectStats.Stats[0];
                        WriteToLog(projectStats.Stats[0].StatsRecord.Status.ToString());
                        Thread.Sleep(200);
                    } while (!ProjectStatusChecker.IsRunning(projectStats.Stats[0].StatsRecord.Status));
                }
            }
            catch (Exception ex)
            {
                WriteToLog(ex.ToString());
            }
            // Reached both after a successful start and after a logged exception.
            WriteToLog(@"Press Enter to stop");
            Console.ReadLine();
        }

        /// <summary>
        /// Method to get data point collection from data file.
        /// </summary>
        private static DataPointsCollection GetDataPoints(string fileName)
        {
            // File.OpenRead throws if the file is missing. The stream is disposed when this block
            // exits, so ReadRoot must finish reading before the result is returned.
            using (var lFileContentStream = File.OpenRead(fileName))
            {
                var lXmlSerializer = new RalrovoXmlSerializer(lFileContentStream);
                // ReadRoot expects the root element to carry the given namespace and the local
                // name "data"; the result is the collection later sent as ProjectData.
                return lXmlSerializer.ReadRoot<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "data");
            }
        }

        /// <summary>
        /// Prepare JalmeDor DB V2 project configuration (with precreated profiles & default settings)
        /// </summary>
        /// <param name="station"></param>
        /// <param name="project"></param>
        /// <param name="rw"></param>
        /// <param name="dpCount"></param>
        /// <param name="overflowBuffersPath"></param>
        /// <param name="createProfilesForDpGroups"></param>
        /// <param name="forceDbSave"></param>
        /// <returns></returns>
        private ProjectTorsaRixConfiguration SetupProjectHistoryConfiguration(Station station, RALROVO.SCADA.Shared.Data.Project project, RwGlobal rw,
            int dpCount, string overflowBuffersPath, bool createProfilesForDpGroups, bool? forceDbSave)
        {
            // station and project are taken but only dpCount, the rw settings, the path and the
            // two flags shape the profiles.
            ProjectTorsaRixConfiguration projectConfig = new ProjectTorsaRixConfiguration();
            List<TorsaRixProfile> profiles = new List<TorsaRixProfile>();

            // Make up to 8 JalmeDor_DB_V2 profiles for variables separation by DP-groups or a single default profile for all variables
            for (int i = 0; i < (createProfilesForDpGroups ? 8 : 1); i++)
            {
                var profile = new TorsaRixProfile();
                // The Id is the value that associations store as ProfileId and that
                // SetCommonRcwDbV2Keys matches against, e.g. index 0 becomes "profile1" and index
                // 7 becomes "profile8".
                profile.Id = string.Format("profile{0}", i + 1);
                profile.CommunicationTimeout = TimeSpan.FromSeconds(180);
                profile.FileOverflowBuffersEnabled = true;
                profile.MaxValueRecordsInOneSave = 500;
                // The queue length scales with the project size: 1000 data points give a queue of
                // 3000 value records, written at most 500 per save.
                profile.MaxValueRecordsQueueLength = dpCount * 3;
                profile.Name = string.Format("profile{0}", i+1);
                profile.OverflowBuffersMaxSize = 100000;
                profile.Password = new RALROVO.Core.Access.Server.PasswordEntry(PasswordEncoding.PlainText, rw.TorsaRixSettings.Password);
                // Appends a backslash and the folder name, e.g. "C:\proj" becomes
                // "C:\proj\torsarix_v2_overflow_buffers"; an input that already ends in a
                // backslash yields a doubled separator.
                profile.PathForOverflowBuffers = string.Format("{0}\\torsarix_v2_overflow_buffers", overflowBuffersPath);
                // forceDbSave true gives ReadOnly false and false gives ReadOnly true; when null,
                // the ReadOnly flag from the rw settings is used unchanged.
                profile.ReadOnly = forceDbSave.HasValue ? !(bool)forceDbSave : rw.TorsaRixSettings.ReadOnly;
                profile.Url = rw.TorsaRixSettings.Url;
                profile.UserName = rw.TorsaRixSettings.UserName;
                // Key sets start empty here; SetCommonRcwDbV2Keys fills them later for profiles
                // that data points reference.
                profile.SaveParams = new TorsaRixSaveParams
                {
                    DecimalPlacesForDouble = 2,
                    KeyRemoveSet = null,
                    KeyAddSet = null                    
                };

                profiles.Add(profile);
            }
            projectConfig.Profiles = profiles.ToArray();
            return projectConfig;
        }


 
        private RALROVO.Db.Server.Shared.KeyValuePair[] GetCommonDbKeys(RALROVO.SCADA.Shared.Data.Project project)
        {
            return null;
        }

        private RALROVO.Db.Server.Shared.KeyValuePair[] RemoveCommonKeys(RALROVO.Db.Server.Shared.KeyValuePair[] keysIn, string[] keysCommon)
        {
            return null;
        }

        private void SetCommonRcwDbV2Keys(DataPointsCollection dataPointsCollection, bool removeDuplicateKeys, RALROVO.SCADA.History.BasicPack.Shared.ProjectTorsaRixConfiguration rcwdbProjectConfig)
        {
            // Per-profile working sets keyed by ProfileId: added key/value pairs in one
            // dictionary, removed key names in the other.
            Dictionary<string, RALROVO.Db.Server.Shared.KeyValuePair[]> addDictionary = new Dictionary<string, RALROVO.Db.Server.Shared.KeyValuePair[]>();
            Dictionary<string, string[]> removeDictionary = new Dictionary<string, string[]>();

            // Only Profiles is checked on rcwdbProjectConfig, so the config object itself must not
            // be null; if any check fails, nothing is changed. Each association must be a
            // TorsaRixProfileAssociation with DetailedParameters set, otherwise the cast yields
            // null and the member access throws.
            if (dataPointsCollection != null && dataPointsCollection.DataPoints != null && rcwdbProjectConfig.Profiles != null)            
            {
                foreach (var dp in dataPointsCollection.DataPoints)
                {
                    // Find key parameters duplicate values per profile id
                    var rcwProperty = dp.GetValueProperty("TorsaRix_V2") as RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2.TorsaRixSettingsValueProperty;
                    if (rcwProperty != null)
                    {
                        var rcwSettings = rcwProperty.GetTypedValue<TorsaRixSettingsValue>();
                        if (rcwSettings.Associations != null)
                        {
                            for (int i = 0; i < rcwSettings.Associations.Length; i++)
                            {
                                var rcwAssociation = rcwSettings.Associations[i] as TorsaRixProfileAssociation;
                                
                                // Find dictionary of duplicates per profile id
                                RALROVO.Db.Server.Shared.KeyValuePair[] keysAdd = null;
                                RALROVO.Db.Server.Shared.KeyValuePair[] duplicatesAdd = null;
                                // The first association seen for a profile seeds the entry with
                                // its own KeyAddSet. Each later one replaces the entry with
                                // GetDuplicateKeyValuePairs of the stored set and its own, so the
                                // entry narrows as associations are visited.
                                addDictionary.TryGetValue(rcwAssociation.ProfileId, out keysAdd);
                                // The null test cannot tell a missing entry from a stored null, so
                                // once a profile's set becomes null, the next association seeds it
                                // again with its own keys.
                                if (keysAdd == null)
                                    duplicatesAdd = rcwAssociation.DetailedParameters.KeyAddSet;                                    
                                else
                                    duplicatesAdd = TorsaRixSaveParams.GetDuplicateKeyValuePairs(keysAdd, rcwAssociation.DetailedParameters.KeyAddSet);
                                
                                addDictionary[rcwAssociation.ProfileId] = duplicatesAdd;
  
                                string[] keysRemove = null;
                                string[] duplicatesRemove = null;
                                // The removed-key names follow the same seed-then-narrow steps,
                                // using GetDuplicateKeys.
                                removeDictionary.TryGetValue(rcwAssociation.ProfileId, out keysRemove);
                                if (keysRemove == null)
                                    duplicatesRemove = rcwAssociation.DetailedParameters.KeyRemoveSet;
                                else
                                    duplicatesRemove = TorsaRixSaveParams.GetDuplicateKeys(keysRemove, rcwAssociation.DetailedParameters.KeyRemoveSet);
                                removeDictionary[rcwAssociation.ProfileId] = duplicatesRemove;                                
                            }
                        }
                    }
                   
                }

                // Remove duplicate key parameters per profile id
                if (removeDuplicateKeys)
                {
                    // Runs only after the first pass has covered every data point, so each
                    // association is reduced by the final per-profile set rather than a partial
                    // one. Both passes visit the same associations, so every ProfileId met here is
                    // already a dictionary key.
                    foreach (var dp in dataPointsCollection.DataPoints)
                    {
                        // Remove duplicate key parameters from DP per profile id
                        var rcwProperty = dp.GetValueProperty("TorsaRix_V2") as RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2.TorsaRixSettingsValueProperty;
                        if (rcwProperty != null)
                        {
                            var rcwSettings = rcwProperty.GetTypedValue<TorsaRixSettingsValue>();
                            if (rcwSettings.Associations != null)
                            {
                                for (int i = 0; i < rcwSettings.Associations.Length; i++)
                                {
                                    var rcwAssociation = rcwSettings.Associations[i] as TorsaRixProfileAssociation;

                                    // Each association keeps only the pairs left after
                                    // RemoveKeyValuePairs takes out its profile's set; the removed
                                    // names are reduced the same way.
                                    rcwAssociation.DetailedParameters.KeyAddSet = TorsaRixSaveParams.RemoveKeyValuePairs(rcwAssociation.DetailedParameters.KeyAddSet, addDictionary[rcwAssociation.ProfileId]);
                                    rcwAssociation.DetailedParameters.KeyRemoveSet = TorsaRixSaveParams.RemoveKeys(rcwAssociation.DetailedParameters.KeyRemoveSet, removeDictionary[rcwAssociation.ProfileId]);                                }
                            }
                        }

                    }
                }

                // Set duplicate key parameters per profile id into profiles save params
                for (int i = 0; i < rcwdbProjectConfig.Profiles.Length; i++)
                {
                    if (addDictionary.ContainsKey(rcwdbProjectConfig.Profiles[i].Id))
                        rcwdbProjectConfig.Profiles[i].SaveParams.KeyAddSet = addDictionary[rcwdbProjectConfig.Profiles[i].Id];                        
                    if (removeDictionary.ContainsKey(rcwdbProjectConfig.Profiles[i].Id))
                        rcwdbProjectConfig.Profiles[i].SaveParams.KeyRemoveSet = removeDictionary[rcwdbProjectConfig.Profiles[i].Id];                        
                }
            }
        }


        /// <summary>
        /// Association to DB for single DataPoint.
        /// </summary>
        /// <param name="station"></param>
        /// <param name="noSqlHistoryWhenHystOnly"></param>
        /// <param name="useDpGroupsProfiles"></param>
        private void SetupSqlHistoryForDataPoint(Station station, bool noSqlHistoryWhenHystOnly, bool useDpGroupsProfiles)
        {
            // Reads m_CurrentOldDataPoint and writes into m_CurrentNewDataPoint. It needs
            // m_ProjectTorsaRixConfig built by SetupProjectHistoryConfiguration, since the profile
            // Id is picked from it.
            TorsaRixSettingsValue newTorsaRixSettings = new TorsaRixSettingsValue();

            // History is set up when SQL history exists, or when hysteresis history with
            // properties exists and noSqlHistoryWhenHystOnly is false. E.g. no SQL history,
            // hysteresis present and the flag true: nothing is added.
            if (m_CurrentOldDataPoint.HasSqlHistory ||
                    (!noSqlHistoryWhenHystOnly && m_CurrentOldDataPoint.HasHystHistory && m_CurrentOldDataPoint.HystHistProperties != null)
                )
            {
                TorsaRixProfileAssociation profileAssociation = new TorsaRixProfileAssociation();
                // Set variable parameters for JalmeDor DB history
                var dbRowKeys = new List<RALROVO.Db.Server.Shared.KeyValuePair>();
                // Two key layouts: AlvoTixRt points use their AlvoTixRt id and a lowercase
                // variable GUID; all others use station-path keys and an uppercase DP GUID.
                if (m_CurrentOldDataPoint.AlvoTixRtHistProperties != null)
                {
                     dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(true, "AlvoTixRtId", m_CurrentOldDataPoint.AlvoTixRtHistProperties.AlvoTixRtId));
                     dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(true, "GUID", m_CurrentOldDataPoint.AlvoTixRtHistProperties.VariableGuid.ToString().ToLowerInvariant()));
                }
                else
                {
                    // TechDPName is taken only when the path has at least 3 segments, and
                    // GroupName only when it has at least 4. E.g. "/Tech/Group/DP" splits into "",
                    // "Tech", "Group", "DP" and gives both; "/Tech/DP" gives Tech and an empty
                    // group.
                    string[] dpPath = station.DataPointTree.GetDataPointPath(m_CurrentOldDataPoint.Guid).Split('/');
                    dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(true, "StationName", station.Name));
                    dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(false, "TechDPName", dpPath.Length >= 3 ? dpPath[1] : ""));
                    dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(false, "GroupName", dpPath.Length >= 4 ? dpPath[2] : ""));
                    dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(false, "DPName", m_CurrentOldDataPoint.Name));
                    dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(true, "DPGuid", m_CurrentOldDataPoint.Guid.ToString().ToUpperInvariant()));
                }                
                // ClientId is the name of the machine running this code, added in both layouts.
                dbRowKeys.Add(new RALROVO.Db.Server.Shared.KeyValuePair(false, "ClientId", Environment.MachineName));

                profileAssociation.ValueProvider = new RALROVO.SCADA.Data.HistoryProperties.BasicPack.DpValuePropertyValueProvider
                {
                    NameOfPropertyToStore = "Output"
                };

                // Association with single profile if no extra profiles or with extra profile for certain DP group
                profileAssociation.ProfileId = m_ProjectTorsaRixConfig.Profiles[(useDpGroupsProfiles && m_CurrentOldDataPoint.DpGroup < m_ProjectTorsaRixConfig.Profiles.Length) ? m_CurrentOldDataPoint.DpGroup : 0].Id;

                // The per-point keys are stored on the association; SetCommonRcwDbV2Keys may later
                // move the shared ones into the profile.
                profileAssociation.DetailedParameters = new TorsaRixSaveParams
                {
                    DecimalPlacesForDouble = 2,
                    KeyRemoveSet = null,
                    KeyAddSet = dbRowKeys.ToArray()                    
                };    

                List<RALROVO.SCADA.Data.HistoryProperties.BasicPack.ProfileAssociation> associationList = new List<RALROVO.SCADA.Data.HistoryProperties.BasicPack.ProfileAssociation>();
                associationList.Add(profileAssociation);
                newTorsaRixSettings.Associations = associationList.ToArray();

                // SQL history adds a sampling trigger with a period of LongHistoryF seconds;
                // hysteresis history adds an on-change trigger. A point can carry both.
                List<TriggerCondition> conditionList = new List<TriggerCondition>();
                if (m_CurrentOldDataPoint.HasSqlHistory)
                {
                    conditionList.Add(new SamplingTriggerCondition(TimeSpan.FromSeconds(station.LongHistoryF)));
                }
                // A negative MinChangeRate leaves out the on-change trigger entirely.
                if (m_CurrentOldDataPoint.HasHystHistory && m_CurrentOldDataPoint.HystHistProperties != null && m_CurrentOldDataPoint.HystHistProperties.MinChangeRate >= 0)
                {
                    try
                    {
                        DPProperty hystInterfaceDp = null;
                        // If the hysteresis interface maps to a property, that property's name is
                        // used with Value hysteresis; otherwise an empty name with BoolValue. Any
                        // exception is logged and the point keeps its other triggers.
                        m_DpTracker.GetInterfaceMapping(m_CurrentOldDataPoint).TryGetValue(m_CurrentOldDataPoint.HystHistProperties.HystInterface, out hystInterfaceDp);
                        conditionList.Add(new OnChangeTriggerCondition(
                            TimeSpan.FromSeconds(m_CurrentOldDataPoint.HystHistProperties.MinChangeRate >= 0 ? m_CurrentOldDataPoint.HystHistProperties.MinChangeRate : 0), 
                            hystInterfaceDp != null ? hystInterfaceDp.Name : string.Empty, 
                            hystInterfaceDp != null ? OnChangeTriggerCondition.ChangeTriggerHysteresis.Value : OnChangeTriggerCondition.ChangeTriggerHysteresis.BoolValue));
                    }
                    catch (Exception ex)
                    {
                        WriteToLog(string.Format("[{0}]: Exception when creating history onChange trigger: {1}\n{2}", station.Name, m_CurrentOldDataPoint.Name, ex.ToString()));
                    }
                }
                profileAssociation.Triggers = new HistoryTriggers
                {
                    Conditions = conditionList.ToArray()
                };                

                // Settings are attached only when the Output property supports history; otherwise
                // the built settings are dropped. The indexer requires the new point to have an
                // Output property.
                if (HasHistorySupport(m_CurrentNewDataPoint.ValueProperties["Output"]))
                {
                    var newTorsaRixSettingsVP = new TorsaRixSettingsValueProperty("TorsaRix_V2", m_CurrentNewDataPoint);
                    newTorsaRixSettingsVP.SetValue(newTorsaRixSettings, ValuePropertyAttributes.NowAndGood, false);
                    m_CurrentNewDataPoint.AddValueProperty(newTorsaRixSettingsVP);
                }
                
            }

        }
        
        /// <summary>
        /// Both switches branch on the same variable type: AI/AO fields get a four-entry data map
        /// and DI/DO fields a two-entry map. Real types map to REAL, integer types to INT and DI/DO
        /// to BIT. Any other type throws ArgumentException in the first switch, so the second
        /// default is never reached.
        /// </summary>
        public static IOBinaryParsingBaseParameters GetIOBinaryParams(ZalratorHWAddress hwAddress)
        {
            byte[] dataMap = null;
            switch (hwAddress.VariableType)
            {
                case ZalratorHWAddress.ZalratorVariableType.RealAIFields:
                case ZalratorHWAddress.ZalratorVariableType.IntegerAIFields:
                case ZalratorHWAddress.ZalratorVariableType.RealAOFields:
                case ZalratorHWAddress.ZalratorVariableType.IntegerAOFields:
                    {
                        dataMap = new byte[] { 4, 3, 2, 1 };
                        break;
                    }
                case ZalratorHWAddress.ZalratorVariableType.DIField:
                case ZalratorHWAddress.ZalratorVariableType.DOField:
                    {
                        dataMap = new byte[] { 2, 1 };
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown DbNet/IP variable type.");
                    }
            }

            IOBinaryParsingBaseParameters.VariableType varType = IOBinaryParsingBaseParameters.VariableType.None;
            switch (hwAddress.VariableType)
            {
                case ZalratorHWAddress.ZalratorVariableType.RealAIFields:
                case ZalratorHWAddress.ZalratorVariableType.RealAOFields:
                    {
                        varType = IOBinaryParsingBaseParameters.VariableType.REAL;
                        break;
                    }
                case ZalratorHWAddress.ZalratorVariableType.IntegerAIFields:
                case ZalratorHWAddress.ZalratorVariableType.IntegerAOFields:
                    {
                        varType = IOBinaryParsingBaseParameters.VariableType.INT;
                        break;
                    }
                case ZalratorHWAddress.ZalratorVariableType.DIField:
                case ZalratorHWAddress.ZalratorVariableType.DOField:
                    {
                        varType = IOBinaryParsingBaseParameters.VariableType.BIT;
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown DbNet/IP variable type.");
                    }
            }

            
            return new IOBinaryParsingBaseParameters(varType, 0, 0, dataMap);
        }

        /// <summary>
        /// The returned array has as many codes as RowEnd, which is 2 or 7. Any other row count
        /// throws ArgumentException naming the address and the count.
        /// </summary>
        public static short[] GetTpgDayCodes(ZalratorHWAddress hwAddress)
        {
            switch (hwAddress.RowEnd)
            {
                case 2:
                    {
                        return new short[] { 0x1F, 0x60 };
                    }
                case 7:
                    {
                        return new short[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40 };
                    }
                default:
                    {
                        throw new ArgumentException(string.Format("Invalid TPG format '{0}' - unsupported rows count '{1}'.", hwAddress.Name, hwAddress.RowEnd));
                    }
            }
        }

        /// <summary>
        /// Returns the value after the first '=' on the first line that starts with "Password",
        /// e.g. "Password=1234" gives 1234. The match is case-sensitive and also accepts longer
        /// keys such as "PasswordX".
        /// </summary>
        public static uint ParseHwIniFilePassword(string hwIniPath)
        {            
            // PASSWORD IN HW INI?
            uint consumptionPassword = 0;
            // The catch turns every failure into one ArgumentException with no inner exception,
            // including the missing-key exception thrown inside. Failures include a missing file,
            // a line with no '=', a non-numeric value or one outside the uint range.
            try
            {
                // Read header in ini file
                using (StreamReader sr = new StreamReader(hwIniPath))
                {                  
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith("Password"))
                        {
                            consumptionPassword = Convert.ToUInt32(line.Split('=')[1]);
                            return consumptionPassword;
                        }
                    }
                    throw new ArgumentException($"Invalid hw INI file '{hwIniPath}' content. Missing password key.");                                            
                }
            }
            catch
            {
                throw new ArgumentException($"Invalid hw INI file '{hwIniPath}' content. Cannot process password key.");
            }
        }
    }
}
