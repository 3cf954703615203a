/*
 * ImportFromFiles turns a Vision-proxy export under sourcePath into SCADA configuration files
 * under baseOutputPath\scada. The export is rwGlobal.xml plus one XML file per station, with
 * optional schema, chart, groups, slide-show and data-usage files. The method reads the global
 * file, builds one project group per domain and one Project per station, and writes per-project
 * data, hardware, alarm-server, TorsaRix and file-history configs along with schema and chart
 * folders. The fields m_SchemaTracker, m_ChartTracker and m_DpTrackers are filled in the station
 * loop and then read by SchemaConverter, so schema conversion has to come after the import.
 * projects.config and behaviors.config are written last, and the projects are uploaded afterwards
 * if a server URL is given.
 */
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Config;
using RALROVO.Core.Extensibility;
using RALROVO.Core.LocationBasedServices;
using RALROVO.Core.Persistence.DataStorage;
using RALROVO.Core.Persistence.ObjectIdentification;
using RALROVO.Core.Persistence.ObjectIdentification.CollectionSupport;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Plugin;
using RALROVO.Core.Plugin.SimplePluginSupport;
using RALROVO.SCADA.Data.BasicDPCores.Groups;
using RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;
using RALROVO.SCADA.Data.BasicDPProperties.InformationFlags;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.Comm;
using RALROVO.SCADA.Data.RcLink.Parameters;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.RtI2C.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CymerexDb.Parameters;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP.HWProperties.NodeProperties;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix.ChannelConfiguration;
using RALROVO.SCADA.Data.AlvoTixDPCores.LegacyParams.Comm;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Parameters;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.Coils.Comm;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.DiscreteInputs.Comm;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.HoldingRegisters.Comm;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.Inputs.Comm;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.SerialLink.BasicPack.Parameters;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.EthernetLink.BasicPack.Parameters;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SCTcpClient.Channels.BasicPack.Parameters;
using RALROVO.JalmeDor.RT2Com.Files.Drivers.Common;
using RALROVO.JalmeDor.RT2Com.Files.Drivers.CymerexDB;
using RALROVO.JalmeDor.RT2Com.Files.Drivers.SSC_P.Abstraction;
using RALROVO.JalmeDor.RT2Com.Files.Channels.BasicPack.Parameters;
using RALROVO.JalmeDor.RT2Com.Drivers.Zalrator.HWProperties;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.AlvoTixChannel.Parameters;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.Baudrate;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.DataLengthBits;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.Parity;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.StopBits;
using RALROVO.JalmeDor.SCADA.RuntimeExtensions.Drivers.CommonParams;
using RALROVO.SCADA.Data.RcLink.Parameters.NodeAddress;
using RALROVO.SCADA.Data.RcLink.Parameters.NodeAssignment;
using RALROVO.SCADA.Data.RcLink.Parameters.Command;
using RALROVO.SCADA.Data.RcLink.Parameters.Gateway;
using RALROVO.SCADA.Data.RcLink.Parameters.PollingChannel;
using RALROVO.SCADA.Data.RcLink.Parameters.Tag;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Modules.Notifications.Data;
using RALROVO.SCADA.Modules.Notifications.Shared;
using RALROVO.SCADA.Modules.Schemas;
using RALROVO.SCADA.Modules.Schemas.Implementation.LocationSettings;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.AuxLines;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Background;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Events;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Gadgets;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Gadgets.Data;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Options;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Rights;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Texts;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Validation;
using RALROVO.SCADA.Modules.Schemas.Rights;
using RALROVO.SCADA.Shared.Alarming;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.History.Chart.Rights;
using RALROVO.SCADA.Shared.History.File;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage.FileSystemStorage;
using RALROVO.SCADA.Data.BasicDPProperties.AlarmServer;
using RALROVO.SCADA.Data.BasicDPProperties.FileHistory;
using RALROVO.SCADA.Source.Cymerex.V2.DAL.MySql.Configuration;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.Server.Data.Storage.Mysql.Common.Configuration;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.SCADA.Source.Cymerex.V2.DAL.MySql.Configuration.TimerSupport.FastTimer;
using RALROVO.SCADA.Source.Cymerex.V2.DAL.MySql.Configuration.TimerSupport.MediumTimer;
using RALROVO.SCADA.Source.Cymerex.V2.DAL.MySql.Configuration.TimerSupport.SlowTimer;
using RALROVO.SCADA.Data.CymerexAnalyticsDPCores;
using RALROVO.Vision.Proxy.DataConverter;
using RALROVO.Vision.Proxy.DataConverter.Engine;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Common;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Common.DataPointGroups;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.Groups;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.Graph;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.Notifications;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    public partial class ScadaDataConverter
    {
        /// <summary>
        /// Most of these flags are logged first and then passed on to ImportDataPoints,
        /// SetupProjectHistoryConfiguration, ModifyForRt2Communication or UploadProjects.
        /// sourcePath and baseOutputPath are joined to file names by plain string concatenation, so
        /// both need a trailing separator. For example, baseOutputPath "C:\out\" gives
        /// "C:\out\scada\cfg\projects.config". overflowBuffersPath and fileHistoryPath are
        /// dereferenced without a null check.
        /// </summary>
        public void ImportFromFiles(
            string sourcePath,
            string rwInstanceName,
            string baseOutputPath,
            bool convertSchemas,
            bool useAlvoTixAlarmDpCore,
            bool useV2Drivers,
            bool noSqlHistoryWhenHystOnly,
            string fileHistoryPath,
            bool fileHistoryReadOnly,
            bool useForceRefreshSetting,
            int commErrorDelay,
            string fullControlRight,
            string alarmOperationRight,
            string readOnlyRight,
            bool preserveTabs,
            bool importAsTimeSpanWithTimeVariableInSource,
            string schemaButtonStyle,
            bool forceCymerexDbDriver,
            string cymerexDbDriverParameters,
            bool useRcLink,
            bool? setEmptyGroupsVisibility,
            bool projectsConfigOnly,
            bool useDbProfiles,
            string uploadServerUrl,
            string uploadServerUser,
            string uploadServerPassword,
            int uploadServerTimeout,
            bool loadGroupsListFromFile,
            string schemaLinksMappingFile,
            bool forceProjectStartAfterUpload,
            bool noTorsaRixV1Settings,
            bool allowAcknowledgedMemoryAlarmState,
            string overflowBuffersPath,
            bool createProfilesForDpGroups,
            bool createCymerexAnalyticsConfig,
            bool periodicExportAsEnergis,
            bool onlyWithEnergisNodeId,
            bool deleteDatax,
            string excludeFromUploadListFile,
            bool projectsRunOnServerStart,
            bool setRightsForProjects,
            bool? forceDbSave,
            string alarmStateMappingFile,
            bool forceAlarmMemoryForScripts,
            bool noSchemas)
        {
            // This is kept in a field rather than a local because the station loop checks
            // m_UseV2Drivers to decide whether ModifyForRt2Communication runs for each project.
            m_UseV2Drivers = useV2Drivers;
            if (m_UseV2Drivers)
                WriteToLog("- using v2 drivers");
            // The two alarm sub-options are logged only when the AlvoTix alarm core is on. Their
            // values are still passed to ImportDataPoints for every station either way.
            if (useAlvoTixAlarmDpCore)
            {
                WriteToLog("- using AlvoTix Alarm DP Core");
                if (allowAcknowledgedMemoryAlarmState)
                    WriteToLog("  - allowing ACKNOWLEDGED MEMORY state");
                if (forceAlarmMemoryForScripts)
                    WriteToLog("  - forcing MEMORY alarm state enabled");
            }

            // The mapping file is only named in the log here. ImportDataPoints receives the path
            // unchanged for each station.
            if (!string.IsNullOrEmpty(alarmStateMappingFile))
                WriteToLog($"- using alarm state mappings from: {alarmStateMappingFile}");

            if (fileHistoryReadOnly)
                WriteToLog("- read-only file history");
            if (useForceRefreshSetting)
                WriteToLog("- using force-refresh setting");

            // A zero or negative delay is not logged. The raw value is still handed to
            // ModifyForRt2Communication when v2 drivers are in use.
            if (commErrorDelay > 0)
                WriteToLog($"- setting comm error delay: {commErrorDelay} sec");

            // The log shows the user-group naming used later for schema and chart rights: the
            // suffix is appended to the project name after an underscore. For example, project
            // "Pump1" with fullControlRight "FC" gives the group "Pump1_FC".
            if (fullControlRight != null && fullControlRight.Length > 0)
                WriteToLog($"- setting full control rights for: [project_name]_{fullControlRight}");

            if (alarmOperationRight != null && alarmOperationRight.Length > 0)
                WriteToLog($"- setting alarm operation rights for: [project_name]_{alarmOperationRight}");

            if (readOnlyRight != null && readOnlyRight.Length > 0)
                WriteToLog($"- setting read only rights for: [project_name]_{readOnlyRight}");

            // setRightsForProjects is forwarded to GetProjectItemWithRights for each project that
            // is added to a domain group.
            if (setRightsForProjects)
                WriteToLog($"- setting rights for whole projects");


            if (preserveTabs)
                WriteToLog("- trying to preserve tabs in string interfaces");

            // The TimeSpan import option reaches ImportDataPoints. forceCymerexDbDriver goes both
            // to ImportDataPoints and, with v2 drivers, to ModifyForRt2Communication.
            if (importAsTimeSpanWithTimeVariableInSource)
                WriteToLog("- importing as TimeSpan if source variable is SSCP Time");

            // schemaButtonStyle and cymerexDbDriverParameters are read without a null check, so
            // callers must pass non-null strings. An empty string means none.
            if (schemaButtonStyle.Length > 0)
                WriteToLog($"- using \"{schemaButtonStyle}\" schema button style");
            if (forceCymerexDbDriver)
                WriteToLog("- using CymerexDb driver for all communication");
            if (cymerexDbDriverParameters.Length > 0)
                WriteToLog($"- cymerexDbDriver parameters: \"{cymerexDbDriverParameters}\"");
            // A null setEmptyGroupsVisibility leaves visibility alone. It also stops the
            // per-station groups list file from being loaded further down.
            if (setEmptyGroupsVisibility.HasValue)
                WriteToLog($"- setting empty groups visibility to: \"{setEmptyGroupsVisibility.Value}\"");
            if (useDbProfiles)
                WriteToLog($"- using DB profiles");
            // The same non-empty URL test later decides whether chart and schema configs are kept
            // in dictionaries and whether UploadProjects runs at all.
            if (uploadServerUrl != null && uploadServerUrl.Length > 0)
            {
                WriteToLog($"- projects will be uploaded to: \"{uploadServerUrl}\" after conversion");
                if (forceProjectStartAfterUpload)
                    WriteToLog($"- projects will be forced to start after upload");
                if (deleteDatax)
                    WriteToLog($"- current values file (.datax) will be deleted on project upload");
            }
            if (schemaLinksMappingFile != null && schemaLinksMappingFile != string.Empty)
                WriteToLog($"- using schema links mapping file: \"{schemaLinksMappingFile}\" ");

            // An empty value defaults to a scada folder under the output path. For example,
            // baseOutputPath "C:\out\" is trimmed to "C:\out" and gives "C:\out\scada". A null
            // value throws here.
            if (overflowBuffersPath.Length == 0)
                overflowBuffersPath = $"{baseOutputPath.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}scada";
            // The Energis flags are only logged and then forwarded to ImportDataPoints.
            // onlyWithEnergisNodeId is mentioned in the log only when periodic export is on.
            if (periodicExportAsEnergis)
            {
                WriteToLog($"- periodical export flag converts to Energis export tag");
                if (onlyWithEnergisNodeId)
                    WriteToLog($"  - only for datapoints with defined Energis node Id");
            }
            // Trailing separators are trimmed so the subfolders appended later with a single
            // backslash are not doubled. For example, "D:\buf\" becomes "D:\buf", and the alarm
            // buffers then land in "D:\buf\alarm_overflow_buffers".
            overflowBuffersPath = overflowBuffersPath.TrimEnd(Path.DirectorySeparatorChar);
            WriteToLog($"- base path for overflow buffers: {overflowBuffersPath}");
            if (projectsRunOnServerStart)
                WriteToLog($"- setting projects to run on server startup");
            // A null list means nothing is excluded. Station ids read from the file are kept out
            // of projects.config, the domain groups, the run behaviors and schema conversion. In
            // the full import their data and config files are still written.
            List<Guid> projectsToExportList = null;
            if (excludeFromUploadListFile != null && excludeFromUploadListFile.Length > 0)
                projectsToExportList = LoadProjectListFromFile(excludeFromUploadListFile);
            // The logged value is the negation of forceDbSave: true gives the TorsaRix
            // configuration ReadOnly false, so it logs FALSE. Null keeps the ReadOnly setting from
            // rwGlobal.
            if (forceDbSave != null)
                WriteToLog($"- force DB read-only mode to {(forceDbSave.Value ? "FALSE" : "TRUE")}");

            // noSchemas is only logged here and passed to UploadProjects. The schema and chart
            // files below are still produced.
            if (noSchemas)
                WriteToLog($"- no schemas and charts will be converted");

            string rwGlobalFilename = "rwGlobal.xml";
            // Both setup calls come before every RalrovoXmlSerializer read and write in this
            // method, starting with rwGlobal.xml just below.
            PrepareTypes_Fixme_ToBeSolvedInADifferentWay();
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
            // rwGlobal supplies the domains and stations to iterate and the list of stations to
            // start. It also holds the TorsaRix and alarm-server connection settings that are
            // copied into each project.
            RALROVO.Vision.Proxy.Shared.VisionDataModel.RwGlobal rwGlobal = new RalrovoXmlSerializer(sourcePath + rwGlobalFilename, null).ReadRoot<RALROVO.Vision.Proxy.Shared.VisionDataModel.RwGlobal>("http://dev.jalmedor.eu/vision-proxy", "rwGlobal", null);
            ProjectCollection projects = new ProjectCollection();
            // projects.config is written once right away, while the collection is still empty.
            // This call's EnsurePathExists prepares the cfg folder that the behaviors.config
            // writers use, since they do not call it themselves. The file is rewritten with the
            // filled collection at the end of either branch.
            RalrovoXmlSerializer projectsConfigWriter = new RalrovoXmlSerializer(EnsurePathExists($"{baseOutputPath}scada\\cfg\\projects.config"), null);
            projectsConfigWriter.WriteRoot("http://dev.jalmedor.eu/vision-proxy", "projects", projects);

            // A kernel is built only so ProjectBehaviors gets a KernelId; the KernelImplementation
            // object itself is not kept. Its persistent store is rooted at baseOutputPath followed
            // by scada.
            KernelInitializationParameters kernelInitParams = new KernelInitializationParameters
            {
                InstanceName = "DataConverter",
                ConfigFileSpecified = true
            };
            DiagScada kernelDiagnostics = new DiagScada("SCADA-conversion");
            kernelDiagnostics.SetStatus(DiagStatus.Normal);
            ProjectBehaviors projectBehaviors = new ProjectBehaviors(new KernelImplementation(kernelInitParams, kernelDiagnostics, new ScadaFileSystemPersistentStore($"{baseOutputPath}scada")).KernelId);

            // Both trackers are recreated on each call, so mappings from an earlier import are not
            // mixed into this one. The station loop adds station, schema and chart mappings, and
            // SchemaConverter receives these trackers.
            m_SchemaTracker = new NameGuidTracker();
            m_ChartTracker = new NameGuidTracker();

            // Without an upload URL these stay null. The station loop then skips storing
            // per-project schema and chart configs, and no upload happens.
            Dictionary<Guid, ProjectCharts> chartProject = null;
            Dictionary<Guid, ProjectSchemas> schemaProject = null;
            if (uploadServerUrl != null && uploadServerUrl.Length > 0)
            {
                chartProject = new Dictionary<Guid, ProjectCharts>();
                schemaProject = new Dictionary<Guid, ProjectSchemas>();
            }
            // Config-only mode builds the same domain groups and rights as the full import. It
            // then writes projects.config and behaviors.config and returns. It does not read
            // station files, fill trackers, write project folders or upload.
            if (projectsConfigOnly)
            {
                foreach (RALROVO.Vision.Proxy.Shared.VisionDataModel.StationsDomain domain in rwGlobal.Domains)
                {
                    // Each domain group gets two permission tags. The first gives ScadaAdmins five
                    // project permissions; the second gives AllUsers Control, DatapointsChange and
                    // RightsChange. projectDomainsRights and domainPermissionCollection are reused
                    // to build the second tag.
                    Permissions projectDomainsRights =
                        new Permissions
                        {
                            new
                                RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.Control,
                                    true),

                            new
                                RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.ArchiveControl,
                                    true),

                            new
                                RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(
                                    ProjectPermission.ArchiveRightsEdit, true),

                            new
                                RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(
                                    ProjectPermission.DatapointsChange, true),

                            new
                                RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.RightsChange,
                                    true)
                        };
                    PermissionAssignmentCollection domainPermissionAssignments =
                        new PermissionAssignmentCollection
                        {
                            {
                                new PermissionAssignment(
                                    new PermissionOwner(PermissionOwnerType.UserGroup, "ScadaAdmins"),
                                    projectDomainsRights)
                            }
                        };
                    PermissionCollectionTag domainPermissionCollection = new PermissionCollectionTag(domainPermissionAssignments);
                    // The domain name becomes the group name. The group is added even when every
                    // station in it is excluded.
                    TaggableGroup<TaggableProjectItem> tabGroup = new TaggableGroup<TaggableProjectItem>(domain.Name);
                    projects.AddProjectGroup(tabGroup);
                    tabGroup.AddTag(domainPermissionCollection);

                    projectDomainsRights = new Permissions
                    {
                        new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.Control, true),
                        new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.DatapointsChange, true),
                        new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.RightsChange, true)
                    };
                    PermissionAssignmentCollection projectPermissionAssignments = new PermissionAssignmentCollection
                    {
                        {
                            new PermissionAssignment(
                                new PermissionOwner(PermissionOwnerType.UserGroup, "AllUsers"),
                                projectDomainsRights)
                        }
                    };
                    domainPermissionCollection = new PermissionCollectionTag(projectPermissionAssignments);
                    tabGroup.AddTag(domainPermissionCollection);

                    foreach (RALROVO.Vision.Proxy.Shared.VisionDataModel.Station station in domain.Stations)
                    {
                        // Any failure for a station in config-only mode is swallowed. That station
                        // simply gets no project entry, and the loop moves on to the next one.
                        try
                        {
                            if (projectsToExportList == null || !projectsToExportList.Exists(n => n.Equals(station.Id)))
                            {
                                // Every project gets the same fixed time zone id and a location
                                // with empty GPS coordinates.
                                Project project = new Project(station.Name, station.Id, "Europe/Prague");
                                project.Location = new Location();
                                project.Location.GpsCoordinates = Gps.Empty;
                                projects.AddProject(project);
                                tabGroup.Add(GetProjectItemWithRights(project,
                                    setRightsForProjects,
                                    fullControlRight,
                                    alarmOperationRight,
                                    readOnlyRight));
                                // A run behavior is added for every kept project when
                                // projectsRunOnServerStart is set. Otherwise it is added only for
                                // stations listed in StartupSettings.StationsToRun, matched on
                                // both domain name and station name; Find returns null when
                                // nothing matches.
                                if (projectsRunOnServerStart || rwGlobal.StartupSettings.StationsToRun.Find(s => s.DomainName == domain.Name && s.Name == station.Name) != null)
                                    projectBehaviors.AddBehavior(new ProjectBehavior(station.Id, new RunSettings(RunCommand.Run)));
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                // This write replaces the empty projects.config written at the start.
                projectsConfigWriter.WriteRoot("http://dev.jalmedor.eu/scada/projects", "projects", projects);

                RalrovoXmlSerializer projectBehaviorsWriter = new RalrovoXmlSerializer($"{baseOutputPath}scada\\cfg\\behaviors.config", null);
                projectBehaviorsWriter.WriteRoot("http://dev.jalmedor.eu/scada/project-behaviors", "projectBehaviors", projectBehaviors);

                WriteToLog("Projects and behaviors config saved.");
                return;
            }
            // The full import repeats the domain group and rights setup of config-only mode. It
            // then converts each station of the domain and, if convertSchemas is set, converts
            // schemas afterwards.
            foreach (RALROVO.Vision.Proxy.Shared.VisionDataModel.StationsDomain domain in rwGlobal.Domains)
            {
                Permissions projectDomainsRights = new Permissions
                {
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.Control, true),
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.ArchiveControl, true),
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.ArchiveRightsEdit, true),
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.DatapointsChange, true),
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.RightsChange, true)
                };
                PermissionAssignmentCollection domainPermissionAssignments = new PermissionAssignmentCollection
                {
                    {
                        new PermissionAssignment(
                            new PermissionOwner(PermissionOwnerType.UserGroup, "ScadaAdmins"), projectDomainsRights)
                    }
                };
                PermissionCollectionTag domainPermissionCollection = new PermissionCollectionTag(domainPermissionAssignments);
                TaggableGroup<TaggableProjectItem> tabGroup = new TaggableGroup<TaggableProjectItem>(domain.Name);
                projects.AddProjectGroup(tabGroup);
                tabGroup.AddTag(domainPermissionCollection);

                projectDomainsRights = new Permissions
                {
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.Control, true),
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.DatapointsChange, true),
                    new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(ProjectPermission.RightsChange, true)
                };
                PermissionAssignmentCollection projectPermissionAssignments = new PermissionAssignmentCollection
                {
                    {
                        new PermissionAssignment(
                            new PermissionOwner(PermissionOwnerType.UserGroup, "AllUsers"), projectDomainsRights)
                    }
                };
                domainPermissionCollection = new PermissionCollectionTag(projectPermissionAssignments);
                tabGroup.AddTag(domainPermissionCollection);

                foreach (RALROVO.Vision.Proxy.Shared.VisionDataModel.Station station in domain.Stations)
                {
                    try
                    {
                        // The Project is built before the exclusion check, so an excluded station
                        // is still converted and its files are written. The check only keeps it
                        // out of projects.config and the domain group.
                        WriteToLog($"Converting project: {station.Name}");
                        Project project = new Project(station.Name, station.Id, "Europe/Prague");
                        project.Location = new Location();
                        project.Location.GpsCoordinates = Gps.Empty;
                        if (projectsToExportList == null || !projectsToExportList.Exists(n => n.Equals(station.Id)))
                        {
                            projects.AddProject(project);
                            tabGroup.Add(GetProjectItemWithRights(project, setRightsForProjects, fullControlRight, alarmOperationRight, readOnlyRight));
                        }
                        // The station id and name are registered with both trackers before any
                        // schema or chart mapping for this project is added.
                        m_SchemaTracker.AddStationMapping(station.Id, station.Name);
                        m_ChartTracker.AddStationMapping(station.Id, station.Name);

                        // A new DataPointTracker per station is kept in m_DpTracker and also
                        // stored under the project id in m_DpTrackers. SchemaConverter later
                        // fetches it back by project id. The registration happens even when the
                        // station XML file is missing.
                        m_DpTracker = new DataPointTracker();
                        m_DpTrackers.AddDataPointTracker(project.Id, m_DpTracker);

                        // Without a station XML file nothing more is done for this station. No
                        // data, config, schema or chart files are written and no run behavior is
                        // added, but the project stays in projects.config unless it is excluded.
                        if (File.Exists($"{sourcePath}{station.Name}.xml"))
                        {
                            SerializationParameters serializationParams = new SerializationParameters();
                            // PreserveTabs is set only for reading the station file; the schema
                            // and chart reads get other parameters.
                            serializationParams.SetData("PreserveTabs", preserveTabs);
                            RALROVO.Vision.Proxy.Shared.VisionDataModel.Station rwWareStation = new RalrovoXmlSerializer($"{sourcePath}{station.Name}.xml", serializationParams).ReadRoot<RALROVO.Vision.Proxy.Shared.VisionDataModel.Station>("http://dev.jalmedor.eu/vision-proxy", "station", null);
                            ProjectHWConfiguration conf;
                            RALROVO.Vision.Proxy.Shared.VisionDataModel.Groups.Groups usedGroupsList = new Groups();
                            // The per-station groups list is read only when a visibility value is
                            // set, loading from file is enabled and the file exists. A read
                            // failure is logged, and the import continues with the Groups object
                            // created just above. In every other case GroupsList is set to an
                            // empty list.
                            if (setEmptyGroupsVisibility != null && loadGroupsListFromFile && File.Exists($"{sourcePath}{station.Name}_groups_list.xml"))
                            {
                                try
                                {
                                    usedGroupsList = new RalrovoXmlSerializer($"{sourcePath}{station.Name}_groups_list.xml", null).ReadRoot<Groups>("http://dev.jalmedor.eu/vision-proxy", "jalmeDorDataPointGroups", null);
                                    WriteToLog($"- groups list to set visibility for: \"{project.Name}\" loaded from: \"{$"{sourcePath}{station.Name}_groups_list.xml"}\"");
                                }
                                catch
                                {
                                    WriteToLog($"- no groups list to set visibility for: \"{project.Name}\" found");
                                }
                            }
                            else
                                usedGroupsList.GroupsList = new List<Group>();

                            RALROVO.SCADA.History.BasicPack.Shared.ProjectTorsaRixConfiguration torsaRixv2Conf = null;
                            // With DB profiles, the v2 history configuration is created before the
                            // data points are imported, using the station's data point count. It
                            // is kept both in m_ProjectTorsaRixConfig and in torsaRixv2Conf for
                            // the steps after ImportDataPoints; otherwise torsaRixv2Conf stays
                            // null.
                            if (useDbProfiles)
                            {
                                m_ProjectTorsaRixConfig = torsaRixv2Conf = SetupProjectHistoryConfiguration(station, project, rwGlobal, rwWareStation.DataPoints.Count, overflowBuffersPath, createProfilesForDpGroups, forceDbSave);
                            }

                            WriteToLog($"[{station.Name}]: importing data points...");
                            // ImportDataPoints returns the converted data point collection and
                            // hands back the hardware configuration through conf. conf is
                            // serialized to the .hwconfig file further down and, with v2 drivers,
                            // is first passed to ModifyForRt2Communication.
                            DataPointsCollection imported = ImportDataPoints(project, rwWareStation, out conf, rwGlobal, useAlvoTixAlarmDpCore, noSqlHistoryWhenHystOnly,
                                fullControlRight, alarmOperationRight, readOnlyRight, importAsTimeSpanWithTimeVariableInSource, forceCymerexDbDriver, useRcLink,
                                cymerexDbDriverParameters, setEmptyGroupsVisibility, usedGroupsList, useDbProfiles, allowAcknowledgedMemoryAlarmState, createProfilesForDpGroups,
                                noTorsaRixV1Settings, periodicExportAsEnergis, onlyWithEnergisNodeId, alarmStateMappingFile, forceAlarmMemoryForScripts);

                            if (useDbProfiles)
                            {
                                // With DB profiles, the collection receives the common keys, the
                                // v2 TorsaRix configuration and a history provider register as
                                // plugin data. All of this happens before the collection is
                                // written to the .data file.
                                SetCommonRcwDbV2Keys(imported, true, torsaRixv2Conf);
                                imported.PluginData.SetData<RALROVO.SCADA.History.BasicPack.Shared.ProjectTorsaRixConfiguration>(RALROVO.SCADA.History.BasicPack.Shared.ProjectTorsaRixConfiguration.PluginDataTypeId, torsaRixv2Conf);
                                RALROVO.SCADA.Shared.History.HistoryProvidersRegister historyProviders = new RALROVO.SCADA.Shared.History.HistoryProvidersRegister();
                                historyProviders.HistoryProvidersPriorityList = new List<RALROVO.SCADA.Shared.History.HistoryProviderItem>();
                                // History providers are ranked by priority: 100, then 90, then 70.
                                // The 90 entry is left out when noTorsaRixV1Settings is set,
                                // leaving only the 100 and 70 entries.
                                historyProviders.HistoryProvidersPriorityList.Add(new RALROVO.SCADA.Shared.History.HistoryProviderItem
                                {
                                    HistoryProviderId = new Guid("5FD1AA45-59FD-4D23-B775-80EDD06A13B7"),
                                    Priority = 100
                                });
                                if (!noTorsaRixV1Settings)
                                {
                                    historyProviders.HistoryProvidersPriorityList.Add(new RALROVO.SCADA.Shared.History.HistoryProviderItem
                                    {
                                        HistoryProviderId = new Guid("689E32FA-24A2-448E-9374-6158E6E6CB15"),
                                        Priority = 90
                                    });
                                }
                                historyProviders.HistoryProvidersPriorityList.Add(new RALROVO.SCADA.Shared.History.HistoryProviderItem
                                {
                                    HistoryProviderId = new Guid("7fa3f8d7-d73d-4d6f-9e30-e424690a22b4"),
                                    Priority = 70
                                });
                                imported.PluginData.SetData<RALROVO.SCADA.Shared.History.HistoryProvidersRegister>(RALROVO.SCADA.Shared.History.HistoryProvidersRegister.PluginDataTypeId, historyProviders);
                            }

                            if (createCymerexAnalyticsConfig)
                            {
                                // The analytics configuration holds exactly one profile with a
                                // fixed id and a fixed server address. The same configuration is
                                // attached for every station when the flag is set.
                                imported.PluginData.SetData<CymerexAnalyticsConfiguration>(CymerexAnalyticsConfiguration.PluginDataTypeId, new CymerexAnalyticsConfiguration
                                {
                                    Profiles = new List<CymerexAnalyticsSettingsProfile>
                                    {
                                        new CymerexAnalyticsSettingsProfile
                                        {
                                            Id = "maProfile1",
                                            MAServerUrl = new Uri("http://analytics-dev.example:8666")
                                        }
                                    }.ToArray()
                                });
                            }

                            // Scripting settings are copied into the collection's key-value
                            // storage. Only RefAssemblies and Imports lose leading semicolons; for
                            // example, ";a;b" becomes "a;b". The script bodies are stored exactly
                            // as read.
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingRefAssemblies", station.ScriptingDefinitions.RefAssemblies.TrimStart(';'));
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingImports", station.ScriptingDefinitions.Imports.TrimStart(';'));
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingGlobals", station.ScriptingDefinitions.Globals);
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingOnRun", station.ScriptingDefinitions.OnRun);
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingOnStop", station.ScriptingDefinitions.OnStop);
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingOnActCycleBegin", station.ScriptingDefinitions.OnActCycleBegin);
                            imported.KeyValueStorage.AddToKeyValueStorage("ScriptingOnActCycleEnd", station.ScriptingDefinitions.OnActCycleEnd);

                            // This BasicDPProperties TorsaRix configuration is the one written to
                            // .torsarixconfig. It is a different type from the History.BasicPack
                            // configuration used with DB profiles.
                            RALROVO.SCADA.Data.BasicDPProperties.TorsaRix.ProjectTorsaRixConfiguration projectTorsaRixConfiguration = new RALROVO.SCADA.Data.BasicDPProperties.TorsaRix.ProjectTorsaRixConfiguration(project);
                            projectTorsaRixConfiguration.Url = rwGlobal.TorsaRixSettings.Url;
                            projectTorsaRixConfiguration.UserName = rwGlobal.TorsaRixSettings.UserName;
                            // The password is taken unchanged from rwGlobal and stored with
                            // PlainText encoding.
                            projectTorsaRixConfiguration.Password = new PasswordEntry(PasswordEncoding.PlainText,
                                rwGlobal.TorsaRixSettings.Password);
                            // forceDbSave overrides the global setting by negation: true gives
                            // ReadOnly false, false gives ReadOnly true, and null keeps the value
                            // from rwGlobal.
                            projectTorsaRixConfiguration.ReadOnly = forceDbSave != null ? !forceDbSave.Value :
                                rwGlobal.TorsaRixSettings.ReadOnly;
                            projectTorsaRixConfiguration.PathForOverflowBuffers = $@"{overflowBuffersPath}\torsarix_overflow_buffers";
                            // The record queue scales with the station at three records per data
                            // point, so 200 data points give a queue length of 600. A single save
                            // carries at most 500 records.
                            projectTorsaRixConfiguration.OverflowBuffersMaxSize = 100000;
                            projectTorsaRixConfiguration.FileOverflowBuffersEnabled = true;
                            projectTorsaRixConfiguration.MaxValueRecordsInOneSave = 500;
                            projectTorsaRixConfiguration.MaxValueRecordsQueueLength = rwWareStation.DataPoints.Count * 3;
                            projectTorsaRixConfiguration.AsyncGetDataUnsupported = false;

                            // ModifyForRt2Communication receives the collection, the hardware
                            // configuration and the TorsaRix configuration before any of them is
                            // serialized. Any change it makes to them therefore reaches the .data,
                            // .hwconfig and .torsarixconfig files.
                            if (m_UseV2Drivers)
                                ModifyForRt2Communication(imported, conf, commErrorDelay, forceCymerexDbDriver, projectTorsaRixConfiguration, cymerexDbDriverParameters, project.Name);

                            // The .data file is written before the collection is attached to the
                            // project with SetDataPointCollection. The return value of
                            // EnsurePathExists is used as the file name.
                            RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(EnsurePathExists($"{baseOutputPath}scada\\projects\\{project.Id}\\{project.Id}.data"), null);
                            serializer.WriteRoot("http://dev.jalmedor.eu/scada/datapoints", "data", imported);

                            project.SetDataPointCollection(imported);

                            RalrovoXmlSerializer hw = new RalrovoXmlSerializer(EnsurePathExists($"{baseOutputPath}scada\\projects\\{project.Id}\\{project.Id}.hwconfig"), null);
                            hw.WriteRoot("http://dev.jalmedor.eu/scada/comm-project-hw-config", "projectHwConfig", conf);

                            // The alarm-server tree path places each project under the global
                            // root. For example, root "Plants" and project "Pump1" give
                            // "Plants/Pump1".
                            RALROVO.SCADA.Data.BasicDPProperties.AlarmServer.ProjectAlarmServerConfiguration projectAlarmServerConfiguration = new RALROVO.SCADA.Data.BasicDPProperties.AlarmServer.ProjectAlarmServerConfiguration(project.Id);
                            projectAlarmServerConfiguration.Url = rwGlobal.AlarmServerSettings.Url;
                            projectAlarmServerConfiguration.Credentials = new ServerCredentials(rwGlobal.AlarmServerSettings.UserName, new PasswordEntry(PasswordEncoding.PlainText, rwGlobal.AlarmServerSettings.Password));
                            projectAlarmServerConfiguration.AlarmServerTreeRootPath = $"{rwGlobal.AlarmServerSettings.AlarmServerTreeRootPath}/{project.Name}";
                            projectAlarmServerConfiguration.OverflowBuffersPath = $@"{overflowBuffersPath}\alarm_overflow_buffers";
                            projectAlarmServerConfiguration.FileOverflowBuffersEnabled = true;
                            projectAlarmServerConfiguration.FileOverflowBuffersMaxSize = 100000;

                            // File history is forced to local time and one file per day. The save
                            // interval is LongHistoryF read as seconds, so 60 gives one minute.
                            // The path is fileHistoryPath with trailing backslashes trimmed, plus
                            // the project id and a closing backslash; for example, "D:\hist\"
                            // gives "D:\hist\<project id>\".
                            RALROVO.SCADA.Data.BasicDPProperties.FileHistory.ProjectFileHistoryConfiguration projectFileHistoryConfiguration = new RALROVO.SCADA.Data.BasicDPProperties.FileHistory.ProjectFileHistoryConfiguration(project);
                            projectFileHistoryConfiguration.ForceUseLocalTime = true;
                            projectFileHistoryConfiguration.Path = $"{fileHistoryPath.TrimEnd('\\')}\\{project.Id}\\";
                            projectFileHistoryConfiguration.SingleFilePeriod = RALROVO.SCADA.Data.BasicDPProperties.FileHistory.ProjectFileHistoryConfiguration.FileCreationPeriod.OncePerDay;
                            projectFileHistoryConfiguration.SaveInterval = TimeSpan.FromSeconds(station.LongHistoryF);
                            projectFileHistoryConfiguration.PathForOverflowBuffers = $@"{overflowBuffersPath}\filehistory_overflow_buffers";
                            projectFileHistoryConfiguration.OverflowBuffersMaxSize = 100000;
                            projectFileHistoryConfiguration.FileOverflowBuffersEnabled = true;
                            projectFileHistoryConfiguration.ReadOnly = fileHistoryReadOnly;

                            // These three writers do not call EnsurePathExists. They rely on the
                            // project folder already prepared by the EnsurePathExists calls for
                            // the .data and .hwconfig files above.
                            RalrovoXmlSerializer prConf = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\{project.Id}.alrsvrconfig", null);
                            prConf.WriteRoot("http://dev.jalmedor.eu/scada/alarm-server-config", "projectAlrSvrConfig", projectAlarmServerConfiguration);

                            prConf = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\{project.Id}.torsarixconfig", null);
                            prConf.WriteRoot("http://dev.jalmedor.eu/scada/jalmedor-db-config", "projectTorsaRixConfig", projectTorsaRixConfiguration);

                            prConf = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\{project.Id}.filehistoryconfig", null);
                            prConf.WriteRoot("http://dev.jalmedor.eu/scada/file-history-config", "projectFileHistoryConfig", projectFileHistoryConfiguration);

                            // Run behaviors are added only for projects not on the exclusion list,
                            // using the same rule as config-only mode.
                            if (projectsToExportList == null || !projectsToExportList.Exists(n => n.Equals(project.Id)))
                            {
                                if (projectsRunOnServerStart || rwGlobal.StartupSettings.StationsToRun.Find(s => s.DomainName == domain.Name && s.Name == station.Name) != null)
                                    projectBehaviors.AddBehavior(new ProjectBehavior(station.Id, new RunSettings(RunCommand.Run)));
                            }
                            // Each project gets exactly one schema group, so SchemaGroups[0] below
                            // refers to it.
                            ProjectSchemas newPs = new ProjectSchemas();
                            newPs.AddSchemaGroup(new TaggableGroup<TaggableSchemaItem>("schema_group"));

                            // The schema group gets two tags. ScadaAdmins and the optional
                            // "<project>_<fullControlRight>" group get Control, EditorAccess and
                            // EditorChange. AllUsers and the optional alarm-operation and
                            // read-only groups get Control only.
                            projectDomainsRights = new Permissions
                            {
                                new
                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.Control, true),

                                new
                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.EditorAccess, true),

                                new
                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.EditorChange, true)
                            };
                            PermissionAssignmentCollection schemaGroupPermissionAssignments =
                                new PermissionAssignmentCollection
                                {
                                    {
                                        new PermissionAssignment(
                                            new PermissionOwner(PermissionOwnerType.UserGroup, "ScadaAdmins"),
                                            projectDomainsRights)
                                    }
                                };
                            if (fullControlRight != null && fullControlRight.Length > 0)
                                schemaGroupPermissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.UserGroup, $"{project.Name}_{fullControlRight}"),
                                                        projectDomainsRights));
                            PermissionCollectionTag schemaGroupPermissionCollection = new PermissionCollectionTag(schemaGroupPermissionAssignments);

                            newPs.SchemaGroups[0].AddTag(schemaGroupPermissionCollection);

                            projectDomainsRights = new Permissions
                            {
                                new
                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.Control, true)
                            };
                            schemaGroupPermissionAssignments = new PermissionAssignmentCollection
                            {
                                {
                                    new PermissionAssignment(
                                        new PermissionOwner(PermissionOwnerType.UserGroup, "AllUsers"),
                                        projectDomainsRights)
                                }
                            };
                            if (alarmOperationRight != null && alarmOperationRight.Length > 0)
                                schemaGroupPermissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.UserGroup, $"{project.Name}_{alarmOperationRight}"),
                                                        projectDomainsRights));
                            if (readOnlyRight != null && readOnlyRight.Length > 0)
                                schemaGroupPermissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.UserGroup, $"{project.Name}_{readOnlyRight}"),
                                                        projectDomainsRights));
                            schemaGroupPermissionCollection = new PermissionCollectionTag(schemaGroupPermissionAssignments);
                            newPs.SchemaGroups[0].AddTag(schemaGroupPermissionCollection);

                            // The existing schemas folder is deleted recursively, removing schema
                            // files left from a previous run. Any failure, such as a missing
                            // folder, is ignored, and the folder is recreated next.
                            try
                            {
                                Directory.Delete($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas", true);
                            }
                            catch (Exception)
                            {
                            }
                            EnsurePathExists($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\schemas.config");
                            SerializationParameters schemaSerializationParameters = new SerializationParameters();
                            // SerializeSchemaGadgets applies only to the .sch.imported files
                            // written with these parameters.
                            schemaSerializationParameters.SetData("SerializeSchemaGadgets", true);
                            // Schemas are collected together with their source Id and added to the
                            // group only after sorting with SchemaOrderComparison. The group order
                            // therefore follows that comparison, not the order of station.Schemas.
                            List<Tuple<int, TaggableSchemaItem>> schemaOrderList = new List<Tuple<int, TaggableSchemaItem>>();
                            foreach (RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.Schema schemaEntry in station.Schemas)
                            {
                                RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.Schema rwWareSchema = null;
                                bool result = true;

                                WriteToLog($" - reading schema: {schemaEntry.Name}");
                                try
                                {
                                    // Each schema is read from "<station>-<schema>.xml" in
                                    // sourcePath. A read failure is logged, that schema is
                                    // skipped, and the remaining schemas continue.
                                    rwWareSchema = new RalrovoXmlSerializer($"{sourcePath}{rwWareStation.Name}-{schemaEntry.Name}.xml", null).ReadRoot<RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema.Schema>("http://dev.jalmedor.eu/vision-proxy", "schema", null);
                                }
                                catch (Exception e)
                                {
                                    WriteToLog($"Exception during loading schema: [{schemaEntry.Name} - {station.Name}]: \"{e.ToString()}\"");
                                    result = false;
                                }
                                if (result)
                                {
                                    RALROVO.SCADA.Modules.Schemas.Schema schema = new RALROVO.SCADA.Modules.Schemas.Schema(rwWareSchema.GUID, schemaEntry.Name);
                                    TaggableSchemaItem taggableSchemaItem = new TaggableSchemaItem(schema);
                                    // Each allowed user gets a separate permission tag with full
                                    // schema rights, owned by that user rather than by a group.
                                    foreach (string assignedRight in rwWareSchema.AllowedUsers)
                                    {
                                        Permissions schemaRights =
                                            new Permissions
                                            {
                                                new
                                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.Control, true),
                                                new
                                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.EditorAccess,
                                                        true),
                                                new
                                                    RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermissionItem(
                                                        RALROVO.SCADA.Modules.Schemas.Rights.SchemaPermission.EditorChange, true)
                                            };

                                        PermissionAssignmentCollection schemaPermissionAssignments =
                                            new PermissionAssignmentCollection
                                            {
                                                { new PermissionAssignment(
                                                    new PermissionOwner(PermissionOwnerType.User, assignedRight), schemaRights)
                                            }
                                            };

                                        PermissionCollectionTag permissionCollection = new PermissionCollectionTag(schemaPermissionAssignments);
                                        taggableSchemaItem.AddTag(permissionCollection);
                                    }
                                    schemaOrderList.Add(Tuple.Create(rwWareSchema.Id, taggableSchemaItem));
                                    // If AddSchema throws, the error is logged, but the item stays
                                    // in the sort list. The .sch.imported file is still written
                                    // and the tracker mapping is still added.
                                    try
                                    {
                                        newPs.AddSchema(schema);
                                    }
                                    catch (Exception fuckup)
                                    {
                                        WriteToLog($"Exception during adding schema: [{schema.Name} - {station.Name}]: \"{fuckup.ToString()}\"");
                                    };
                                    RalrovoXmlSerializer serializerSchema = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\{rwWareSchema.GUID}.sch.imported", schemaSerializationParameters);
                                    serializerSchema.WriteRoot("http://dev.jalmedor.eu/vision-proxy", "schema", rwWareSchema);
                                    // These name-to-GUID mappings are in m_SchemaTracker when it
                                    // is later handed to each SchemaConverter.
                                    m_SchemaTracker.AddMapping(project.Id, rwWareSchema.Name, rwWareSchema.GUID);
                                }
                            }
                            schemaOrderList.Sort(SchemaOrderComparison);
                            foreach (Tuple<int, TaggableSchemaItem> taggableSchemaItem in schemaOrderList)
                                newPs.SchemaGroups[0].Add(taggableSchemaItem.Item2);

                            // The slide-show file is optional. A read error is logged, and
                            // SlideShow keeps the value from the new ProjectSchemas.
                            if (File.Exists($"{sourcePath}{station.Name}_schema_slide_show.xml"))
                            {
                                try
                                {
                                    RALROVO.SCADA.Modules.Schemas.AutoPlay.SchemaSlideShow loadedSs = new RalrovoXmlSerializer($"{sourcePath}{station.Name}_schema_slide_show.xml", null).ReadRoot<RALROVO.SCADA.Modules.Schemas.AutoPlay.SchemaSlideShow>("http://dev.jalmedor.eu/scada/schemas", "schemaSlideShowConfig", null);
                                    newPs.SlideShow = loadedSs;
                                }
                                catch (Exception slideshowExp)
                                {
                                    WriteToLog($"Exception during loading schema slideshow: [{station.Name}]: \"{slideshowExp.ToString()}\"");
                                }
                            }

                            // schemas.config is written after the sorted items and the slide show
                            // are in place. The convertSchemas pass reads this file back.
                            RalrovoXmlSerializer schemaSerializer = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\schemas.config", null);
                            schemaSerializer.WriteRoot("http://dev.jalmedor.eu/scada/schemas", "schemaConfig", newPs);

                            // The config is kept only when an upload URL was given, for
                            // UploadProjects.
                            if (schemaProject != null)
                                schemaProject[project.Id] = newPs;

                            // The optional data-usage file is read and re-serialized into the
                            // project's schemas folder as data_occurrences.xml.
                            if (File.Exists($"{sourcePath}{station.Name}_dp_usage.xml"))
                            {
                                DataOccurrencesRoot schemaDpDatabase = new RalrovoXmlSerializer($"{sourcePath}{station.Name}_dp_usage.xml", null).ReadRoot<DataOccurrencesRoot>("http://dev.jalmedor.eu/scada/schemas", "schemaDataOccurrences", null);
                                RalrovoXmlSerializer schemaDpDatabaseSerializer = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\data_occurrences.xml", null);
                                schemaDpDatabaseSerializer.WriteRoot("http://dev.jalmedor.eu/scada/schemas", "schemaDataOccurrences", schemaDpDatabase);
                            }

                            // Charts follow the same pattern as schemas: delete the folder while
                            // ignoring errors, recreate it, then set up one group with the same
                            // two-tag rights layout using chart permissions.
                            try
                            {
                                Directory.Delete($"{baseOutputPath}scada\\projects\\{project.Id}\\charts", true);
                            }
                            catch (Exception)
                            {
                            }
                            EnsurePathExists($"{baseOutputPath}scada\\projects\\{project.Id}\\charts\\charts.config");
                            ProjectCharts newPc = new ProjectCharts(null, String.Empty);
                            newPc.AddChartGroup(new TaggableGroup<TaggableChartItem>("chartTemplate_group"));
                            projectDomainsRights = new Permissions
                            {
                                new RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem(
                                    RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.Control, true),

                                new RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem(
                                    RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.EditorAccess, true),

                                new RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem(
                                    RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.EditorChange, true)
                            };
                            schemaGroupPermissionAssignments = new PermissionAssignmentCollection
                            {
                                {
                                    new PermissionAssignment(
                                        new PermissionOwner(PermissionOwnerType.UserGroup, "ScadaAdmins"),
                                        projectDomainsRights)
                                }
                            };
                            if (fullControlRight != null && fullControlRight.Length > 0)
                                schemaGroupPermissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.UserGroup, $"{project.Name}_{fullControlRight}"),
                                                        projectDomainsRights));
                            schemaGroupPermissionCollection = new PermissionCollectionTag(schemaGroupPermissionAssignments);
                            newPc.ChartGroups[0].AddTag(schemaGroupPermissionCollection);

                            projectDomainsRights = new Permissions
                            {
                                new RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem(
                                    RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.Control, true)
                            };
                            schemaGroupPermissionAssignments = new PermissionAssignmentCollection
                            {
                                {
                                    new PermissionAssignment(
                                        new PermissionOwner(PermissionOwnerType.UserGroup, "AllUsers"),
                                        projectDomainsRights)
                                }
                            };
                            if (alarmOperationRight != null && alarmOperationRight.Length > 0)
                                schemaGroupPermissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.UserGroup, $"{project.Name}_{alarmOperationRight}"),
                                                        projectDomainsRights));
                            if (readOnlyRight != null && readOnlyRight.Length > 0)
                                schemaGroupPermissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.UserGroup, $"{project.Name}_{readOnlyRight}"),
                                                        projectDomainsRights));
                            schemaGroupPermissionCollection = new PermissionCollectionTag(schemaGroupPermissionAssignments);
                            newPc.ChartGroups[0].AddTag(schemaGroupPermissionCollection);

                            // Chart templates are read from "<station>-<chart>.atpl.xml". Unlike
                            // the schema reads, these have no local try, so a missing or
                            // unreadable template ends the station and with it the whole import.
                            foreach (GraphTemplate charts in station.GraphTemplates)
                            {
                                ChartTemplate loadedChart = new RalrovoXmlSerializer($"{sourcePath}{rwWareStation.Name}-{charts.Name}.atpl.xml", null).ReadRoot<ChartTemplate>("http://dev.jalmedor.eu/scada/charts", "chartTemplate", null);
                                // The chart keeps the id and name of the loaded template. The same
                                // id names the .chart file and the chart tracker mapping.
                                Chart newChart = new Chart(loadedChart.Id, loadedChart.Name);
                                newPc.AddChart(newChart);
                                TaggableChartItem taggableChartItem = new TaggableChartItem(newChart);
                                foreach (string assignedRight in charts.AllowedUsers)
                                {
                                    Permissions chartRights = new Permissions
                                    {
                                        new ChartPermissionItem(ChartPermission.Control, true),
                                        new ChartPermissionItem(ChartPermission.EditorAccess, true),
                                        new ChartPermissionItem(ChartPermission.EditorChange, true)
                                    };

                                    PermissionAssignmentCollection schemaPermissionAssignments =
                                        new PermissionAssignmentCollection
                                        {
                                            { new PermissionAssignment(
                                                new PermissionOwner(PermissionOwnerType.User, assignedRight), chartRights)
                                        }
                                        };

                                    PermissionCollectionTag permissionCollection = new PermissionCollectionTag(schemaPermissionAssignments);
                                    taggableChartItem.AddTag(permissionCollection);
                                }
                                newPc.ChartGroups[0].Add(taggableChartItem);
                                m_ChartTracker.AddMapping(project.Id, loadedChart.Name, loadedChart.Id);

                                RalrovoXmlSerializer serializerChart = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\charts\\{loadedChart.Id}.chart", null);
                                serializerChart.WriteRoot("http://dev.jalmedor.eu/scada/charts", "chartTemplate", loadedChart);
                            }

                            RalrovoXmlSerializer chartSerializer = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\charts\\charts.config", null);
                            chartSerializer.WriteRoot("http://dev.jalmedor.eu/scada/charts", "chartConfig", newPc);

                            if (chartProject != null)
                                chartProject[project.Id] = newPc;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure for a station is rethrown as an ApplicationException that
                        // carries only the station name and message, not the original exception.
                        // It ends the whole import: projects.config and behaviors.config are not
                        // rewritten and nothing is uploaded.
                        throw new ApplicationException($"Exception during importing: [{station.Name}] Message: {e.Message}");
                    }
                }

                // Schema conversion runs inside the domain loop over every project in
                // projects.Projects. By then this also includes projects from earlier domains,
                // while excluded projects are never in it.
                if (convertSchemas)
                {
                    // The image list is initialized again for each domain, before that domain's
                    // pass over the projects.
                    SchemaConverter.InitProjectsSchemasImagesList();
                    foreach (Project project in projects.Projects)
                    {
                        // Projects without a schemas.config are skipped. A station without its XML
                        // file writes none in this run.
                        if (File.Exists($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\schemas.config"))
                        {
                            RalrovoXmlSerializer meDeserializer = new RalrovoXmlSerializer($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\schemas.config", null);
                            RALROVO.SCADA.Modules.Schemas.ProjectSchemas lastPs = meDeserializer.ReadRoot<RALROVO.SCADA.Modules.Schemas.ProjectSchemas>("http://dev.jalmedor.eu/scada/schemas", "schemaConfig", null);
                            foreach (RALROVO.SCADA.Modules.Schemas.Schema schemaEntry in lastPs.Schemas)
                            {
                                try
                                {
                                    WriteToLog($"[{project.Name}]: Converting schema: {schemaEntry.Name}");
                                    // schemaButtonStyle is parsed into ButtonStyle, ignoring case,
                                    // for each schema. An empty or unknown name throws and is
                                    // caught below, so every schema is then logged as failed. Each
                                    // converter uses this project's data point tracker, the schema
                                    // and chart trackers, and bitmaps from "<project>-bitmaps" in
                                    // sourcePath. It reads the .sch.imported file and writes the
                                    // .sch file next to it.
                                    SchemaConverter scC = new SchemaConverter(m_DpTrackers.GetDataPointTracker(project.Id), m_SchemaTracker, $"{sourcePath}{project.Name}-bitmaps", $"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\img\\", m_ChartTracker, m_DpTrackers, useAlvoTixAlarmDpCore, (RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ButtonStyle)Enum.Parse(typeof(RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls.ButtonStyle), schemaButtonStyle, true), baseOutputPath, project.Id, schemaLinksMappingFile);
                                    scC.Convert($"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\{schemaEntry.Id}.sch.imported", $"{baseOutputPath}scada\\projects\\{project.Id}\\schemas\\{schemaEntry.Id}.sch");
                                }
                                catch (Exception e)
                                {
                                    // A failing schema is logged, and the remaining schemas of the
                                    // project still convert.
                                    WriteToLog($"[{project.Name}]: Exception when converting schema: {schemaEntry.Name}\n{e.ToString()}");
                                }
                            }
                        }
                    }
                }
            }

            // This final write replaces the empty projects.config with every non-excluded project
            // and all the domain groups.
            projectsConfigWriter = new RalrovoXmlSerializer(EnsurePathExists($"{baseOutputPath}scada\\cfg\\projects.config"), null);
            projectsConfigWriter.WriteRoot("http://dev.jalmedor.eu/scada/projects", "projects", projects);

            // behaviors.config is written without EnsurePathExists and relies on the cfg folder
            // already prepared for projects.config.
            RalrovoXmlSerializer projectBehaviorsWriter2 = new RalrovoXmlSerializer($"{baseOutputPath}scada\\cfg\\behaviors.config", null);
            projectBehaviorsWriter2.WriteRoot("http://dev.jalmedor.eu/scada/project-behaviors", "projectBehaviors", projectBehaviors);

            // UploadProjects receives a copy of the project list, the kept chart and schema
            // configs, the exclusion file path, and the start, .datax and noSchemas flags.
            if (uploadServerUrl != null && uploadServerUrl != string.Empty)
            {
                UploadProjects(baseOutputPath, new List<Project>(projects.Projects), uploadServerUrl, uploadServerUser, uploadServerPassword, uploadServerTimeout, chartProject, schemaProject, forceProjectStartAfterUpload, deleteDatax, excludeFromUploadListFile, noSchemas);
            }
        }
    }
}
