/*
 * Declares helper types for the SCADA-to-Vision converter: a factory delegate that builds an
 * asynchronous driver for one channel, a device helper that commits pending read groups, structs
 * for per-project Cymerex DB driver settings, and a struct of conversion options. The delegate
 * receives the channel, its data points, the Guid-to-DataPoint map, the communication-error delay,
 * the DP tracker and the project's TorsaRix configuration together.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    public partial class ScadaDataConverter
    {
        #region Private types

        /// <summary>
        /// Signature shared by the driver factories, so one call site can build any driver type
        /// from the same set of channel inputs.
        /// </summary>
        delegate AsyncDriverBase ConverterEngineDelegate(
            string channelName, IDataUpdatingDriver driver, IDataUpdateChannel channel,
            DataPointsCollection dataPoints,
            Dictionary<Guid, DataPoint> visionDataPointMapping, int commErrorDelay,
            DataPointTracker dpTracker, ProjectTorsaRixConfiguration projectTorsaRixConfig);

        partial class SscpDeviceInfo
        {
            /// <summary>
            /// Adds the offset-and-length work group and then the UID-only work group to the
            /// device. A group is skipped when it is null or has no elements, so an unused group
            /// never reaches the device.
            /// </summary>
            public void AddLast()
            {
                if ((Work_UseOffsetAndLengthGroup != null) && (Work_UseOffsetAndLengthGroup.ElementsCount > 0))
                    Device.AddReadGroup(Work_UseOffsetAndLengthGroup);

                if ((Work_CommUidOnlyGroup != null) && (Work_CommUidOnlyGroup.ElementsCount > 0))
                    Device.AddReadGroup(Work_CommUidOnlyGroup);
            }
        }

        /// <summary>
        /// Holds the parsed form of the CymerexDbDriverParameters string, one entry per project.
        /// </summary>
        struct CymerexDbDriverParameters
        {
            /// <summary>
            /// Each entry pairs one project name with its channel list.
            /// </summary>
            public List<CymerexDbDriverProjectParameters> ProjectsParameters;
        }

        struct CymerexDbDriverProjectParameters
        {
            public string ProjectName;
            /// <summary>
            /// Names of the channels that belong to ProjectName.
            /// </summary>
            public List<string> Channels;
        }
        #endregion

        public struct ScadaConverterParameters
        {
            public string SourcePath;
            public string RwInstanceName;
            public string BaseOutputPath;
            public bool ConvertSchemas;
            public bool UseAlvoTixAlarmDpCore;
            public bool UseV2Drivers;
            public bool NoSqlHistoryWhenHystOnly;
            public string FileHistoryPath;
            public bool FileHistoryReadOnly;
            public bool UseForceRefreshSetting;
            public int CommErrorDelay;
            public string FullControlRight;
            public string AlarmOperationRight;
            public string ReadOnlyRight;
            public bool PreserveTabs;
            public bool ImportAsTimeSpanWithTimeVariableInSource;
            public string SchemaButtonStyle;
            public bool ForceCymerexDbDriver;
            /// <summary>
            /// Unparsed text; the CymerexDbDriverParameters struct above holds its parsed
            /// per-project form.
            /// </summary>
            public string CymerexDbDriverParameters;
            public bool UseRcLink;
            /// <summary>
            /// Nullable, so null means no setting was given, as distinct from an explicit true or
            /// false.
            /// </summary>
            public bool? SetEmptyGroupsVisibility;
            public bool ProjectsConfigOnly;
            public bool UseDbProfiles;
            public string UploadServerUrl;
            public string UploadServerUser;
            public string UploadServerPassword;
            public int UploadServerTimeout;
            public bool LoadGroupsListFromFile;
            public string SchemaLinksMappingFile;
            public bool ForceProjectStartAfterUpload;
            public bool NoTorsaRixV1Settings;
            public bool MemoryIsAlarmState;
            public string OverflowBuffersPath;
            public bool CreateProfilesForDpGroups;
            public bool CreateCymerexAnalyticsConfig;
            public bool PeriodicExportAsEnergis;
            public bool OnlyWithEnergisNodeId;
            public bool DeleteDatax;
            public string ExcludeFromUploadListFile;
            public bool ProjectsRunOnServerStart;
            public bool SetRightsForProjects;
            /// <summary>
            /// Nullable like SetEmptyGroupsVisibility: null leaves the choice unset.
            /// </summary>
            public bool? ForceDbSave;
            public bool AllowAcknowledgedMemoryAlarmState;
            public string AlarmStateMappingFile;
            public bool ForceAlarmMemoryForScripts;
            public bool NoSchemas;
        }
    }
}
