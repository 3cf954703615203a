/*
 * Defines the serializable project status snapshot. ProjectStatsItem carries one project's id,
 * name, SCADA instance and storage ids plus a ProjectStatRecord spread over named attributes.
 * ProjectStats wraps a list of these items with an offset, a data version, an optional server
 * state and an error message, and passes the list to the reader and writer, which process each
 * item through its own ReadFrom and WriteTo. Both types use the ProjectStatsFileXmlNamespace
 * constant, so attribute names and namespace must match on both sides. ProjectStatusChecker turns
 * flag combinations of ProjectStatus into running or stopped tests, and three parameter structs
 * bundle what a plugin receives for a start, stop or change phase.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Backend;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared;
using RALROVO.Core.ServerMonitor.Shared;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// TypeId returns the GUID given in this attribute, read back through
    /// SerializationGuidAttribute.GetTypeGuid on the runtime type.
    /// </summary>
    [SerializationGuid("0527B744-D143-485C-89FC-4357789DD6BA")]
    public struct ProjectStatsItem : IRalrovoSerializable
    {
        public string DefaultName => "psi";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public Guid ProjectId;

        public string ProjectName;

        public string ScadaInstanceId;

        /// <summary>
        /// Id of storage where project lies on the server that controls project run..
        /// </summary>
        public string ProjectStorageId;
  
        /// <summary>
        /// Holds both the static project state and the nested DynamicStats runtime figures;
        /// ReadFrom and WriteTo address its members directly rather than serializing it as one
        /// object.
        /// </summary>
        public ProjectStatRecord StatsRecord;

        /// <summary>
        /// Fills every field from attributes in the project-stats namespace, and any absent
        /// attribute leaves the given default. For example, a record without "dpCnt" yields DpCount
        /// 0, and one without "s" yields Status Stopped with RunCommand Stop. Only "s" is read for
        /// the status, and the "rs" attribute that WriteTo also emits is not consulted.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "id", Guid.Empty);
            ProjectName = reader.ReadValueAsAttribute<string>(ProjectStats.ProjectStatsFileXmlNamespace, "name", string.Empty);
            StatsRecord.Status = reader.ReadValueAsAttribute<ProjectStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "s", ProjectStatus.Stopped);
            StatsRecord.RunCommand = reader.ReadValueAsAttribute<RunCommand>(ProjectStats.ProjectStatsFileXmlNamespace, "rc", RunCommand.Stop);
            StatsRecord.DpCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "dpCnt", 0);
            StatsRecord.PropertiesStatus = reader.ReadValueAsAttribute<PropertiesStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "propsStatus", PropertiesStatus.Unknown);
            // The property and data timestamps are nullable, so a missing attribute yields null
            // rather than a minimum date, unlike LastRun below.
            StatsRecord.PropertiesLastChange = reader.ReadValueAsAttribute<DateTime?>(ProjectStats.ProjectStatsFileXmlNamespace, "propsLastChange", null);
            StatsRecord.PropertiesLoadedAt = reader.ReadValueAsAttribute<DateTime?>(ProjectStats.ProjectStatsFileXmlNamespace, "propsLoadedAt", null);
            StatsRecord.DataStatus = reader.ReadValueAsAttribute<ProjectDataStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "dataStatus", ProjectDataStatus.Unknown);
            StatsRecord.DataLoadedAt = reader.ReadValueAsAttribute<DateTime?>(ProjectStats.ProjectStatsFileXmlNamespace, "dataLoadedAt", null);

            // Runtime counters default to 0 and Guids to Guid.Empty. LastRun falls back to
            // DateTime.MinValue while the act times fall back to DateTimeHelper.UtcMin, the same
            // values WriteTo emits for a stopped project, so a stopped record reads back with its
            // reset figures.
            StatsRecord.DynamicStats.LastRun = reader.ReadValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "lastRun", DateTime.MinValue);
            StatsRecord.DynamicStats.LastCycleDuration = reader.ReadValueAsAttribute<TimeSpan>(ProjectStats.ProjectStatsFileXmlNamespace, "lastCycleDur", TimeSpan.Zero);
            StatsRecord.DynamicStats.ComErrorCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "comErrCnt", 0);
            StatsRecord.DynamicStats.AlarmActiveCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "alrActCnt", 0);
            StatsRecord.DynamicStats.AlarmAckCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "alrAckCnt", 0);
            StatsRecord.DynamicStats.AlarmMemCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "alrMemCnt", 0);
            StatsRecord.DynamicStats.DpEvaluationProblemCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "dpEvalProblemCnt", 0);
            StatsRecord.DynamicStats.NewestActTime = reader.ReadValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "newestActTime", DateTimeHelper.UtcMin);
            StatsRecord.DynamicStats.OldestActTime = reader.ReadValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "oldestActTime", DateTimeHelper.UtcMin);
            StatsRecord.DynamicStats.NewestDpId = reader.ReadValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "newestDpId", Guid.Empty);
            StatsRecord.DynamicStats.OldestDpId = reader.ReadValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "oldestDpId", Guid.Empty);
            StatsRecord.DynamicStats.FailedScriptsCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "failedScriptsCnt", 0);
            StatsRecord.DynamicStats.FirstFailedScriptDpId = reader.ReadValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "firstFailedScriptDpId", Guid.Empty);
            StatsRecord.DynamicStats.FirstEvalProblemDpId = reader.ReadValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "firstEvalProblemDpId", Guid.Empty);
            StatsRecord.DynamicStats.OutputValuePropertyOlderThanLimitTimeCount = reader.ReadValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "outValPropsOTTimeLimCnt", 0);

            // Both identifiers default to an empty string, so input that lacks them still reads
            // without error.
            ScadaInstanceId = reader.ReadValueAsAttribute<string>(ProjectStats.ProjectStatsFileXmlNamespace, "scadaInstanceId", string.Empty); //2016-05-03
            ProjectStorageId = reader.ReadValueAsAttribute<string>(ProjectStats.ProjectStatsFileXmlNamespace, "projectStorageId", string.Empty); //2016-06-08
        }

        /// <summary>
        /// Emits the attributes under the same names ReadFrom expects. For a Stopped project it
        /// first replaces StatsRecord.DynamicStats on this instance with a fresh
        /// DynamicProjectStats, so the instance itself changes, not only the written output.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            // if the project is stopped, dynamic stats are empty
            if (StatsRecord.Status == ProjectStatus.Stopped)
            {
                // Only the fields assigned below are set explicitly. FailedScriptsCount,
                // FirstFailedScriptDpId and FirstEvalProblemDpId keep whatever a new
                // DynamicProjectStats starts with.
                DynamicProjectStats emptyStats = new DynamicProjectStats();
                emptyStats.LastRun = DateTime.MinValue;
                emptyStats.LastCycleDuration = TimeSpan.Zero;
                emptyStats.ComErrorCount = 0;
                emptyStats.AlarmActiveCount = 0;
                emptyStats.AlarmAckCount = 0;
                emptyStats.AlarmMemCount = 0;
                emptyStats.DpEvaluationProblemCount = 0;
                emptyStats.OutputValuePropertyOlderThanLimitTimeCount = 0;
                emptyStats.NewestActTime = DateTimeHelper.UtcMin;
                emptyStats.OldestActTime = DateTimeHelper.UtcMin;
                emptyStats.NewestDpId = Guid.Empty;
                emptyStats.OldestDpId = Guid.Empty;
                StatsRecord.DynamicStats = emptyStats;
            }

            writer.WriteValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "id", ProjectId);
            writer.WriteValueAsAttribute<string>(ProjectStats.ProjectStatsFileXmlNamespace, "name", ProjectName);
            // The status is written twice, under "rs" and "s", with the same value; ReadFrom
            // restores it from "s".
            writer.WriteValueAsAttribute<ProjectStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "rs", StatsRecord.Status); 
            writer.WriteValueAsAttribute<ProjectStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "s", StatsRecord.Status);
            writer.WriteValueAsAttribute<RunCommand>(ProjectStats.ProjectStatsFileXmlNamespace, "rc", StatsRecord.RunCommand);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "dpCnt", StatsRecord.DpCount);
            writer.WriteValueAsAttribute<PropertiesStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "propsStatus", StatsRecord.PropertiesStatus);
            // The three timestamps are written through the DateTime overload, while ReadFrom reads
            // them back as DateTime?.
            writer.WriteValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "propsLastChange", StatsRecord.PropertiesLastChange);
            writer.WriteValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "propsLoadedAt", StatsRecord.PropertiesLoadedAt);
            writer.WriteValueAsAttribute<ProjectDataStatus>(ProjectStats.ProjectStatsFileXmlNamespace, "dataStatus", StatsRecord.DataStatus);
            writer.WriteValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "dataLoadedAt", StatsRecord.DataLoadedAt);

            // For a stopped project these are the reset values assigned above; for any other
            // status they are the live figures held in StatsRecord.
            writer.WriteValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "lastRun", StatsRecord.DynamicStats.LastRun);
            writer.WriteValueAsAttribute<TimeSpan>(ProjectStats.ProjectStatsFileXmlNamespace, "lastCycleDur", StatsRecord.DynamicStats.LastCycleDuration);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "comErrCnt", StatsRecord.DynamicStats.ComErrorCount);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "alrActCnt", StatsRecord.DynamicStats.AlarmActiveCount);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "alrAckCnt", StatsRecord.DynamicStats.AlarmAckCount);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "alrMemCnt", StatsRecord.DynamicStats.AlarmMemCount);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "dpEvalProblemCnt", StatsRecord.DynamicStats.DpEvaluationProblemCount);
            writer.WriteValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "newestActTime", StatsRecord.DynamicStats.NewestActTime);
            writer.WriteValueAsAttribute<DateTime>(ProjectStats.ProjectStatsFileXmlNamespace, "oldestActTime", StatsRecord.DynamicStats.OldestActTime);
            writer.WriteValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "newestDpId", StatsRecord.DynamicStats.NewestDpId);
            writer.WriteValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "oldestDpId", StatsRecord.DynamicStats.OldestDpId);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "failedScriptsCnt", StatsRecord.DynamicStats.FailedScriptsCount);
            writer.WriteValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "firstFailedScriptDpId", StatsRecord.DynamicStats.FirstFailedScriptDpId);
            writer.WriteValueAsAttribute<Guid>(ProjectStats.ProjectStatsFileXmlNamespace, "firstEvalProblemDpId", StatsRecord.DynamicStats.FirstEvalProblemDpId);
            writer.WriteValueAsAttribute<int>(ProjectStats.ProjectStatsFileXmlNamespace, "outValPropsOTTimeLimCnt", StatsRecord.DynamicStats.OutputValuePropertyOlderThanLimitTimeCount);

            writer.WriteValueAsAttribute<string>(ProjectStats.ProjectStatsFileXmlNamespace, "scadaInstanceId", ScadaInstanceId); //2016-05-03
            writer.WriteValueAsAttribute<string>(ProjectStats.ProjectStatsFileXmlNamespace, "projectStorageId", ProjectStorageId); //2016-06-08
        }
    }

    /// <summary>
    /// Container for a batch of ProjectStatsItem entries plus the offset and version values
    /// required by INextOffsetResponse and IDataVersion.
    /// </summary>
    [SerializationGuid("08C3ED1B-CB46-41C7-A02C-7F7DE810920D")]
    public struct ProjectStats : IRalrovoSerializable, INextOffsetResponse, IDataVersion
    {
        /// <summary>
        /// ProjectStatsItem uses the same constant, so the envelope and its items share one
        /// namespace.
        /// </summary>
        public const string ProjectStatsFileXmlNamespace = "http://dev.vendor.example/scada/proj-stats";

        public string DefaultName => "projStats";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// ErrorMessage is serialized as an element, unlike every other scalar in this struct,
        /// which is written as an attribute.
        /// </summary>
        public string ErrorMessage;
        int m_NextOffset;
        string m_ServerState;
        string m_DataVersion;
        public List<ProjectStatsItem> Stats;

        /// <summary>
        /// These properties are plain pass-throughs to the backing fields and do no checks; they
        /// are serialized as "nextValOfs", "serverState" and "dataVersion".
        /// </summary>
        public int NextOffset { get { return m_NextOffset; } set { m_NextOffset = value; } }
        public string ServerState { get { return m_ServerState; } set { m_ServerState = value; } }
        public string DataVersion { get { return m_DataVersion; } set { m_DataVersion = value; } }

        /// <summary>
        /// Sets ServerState and ErrorMessage to null and creates an empty list with an initial
        /// capacity of 10. A default(ProjectStats) leaves Stats null instead, which WriteTo
        /// tolerates.
        /// </summary>
        public ProjectStats(int nextOffset, string dataVersion)
        {
            m_NextOffset = nextOffset;
            m_ServerState = null;
            ErrorMessage = null;
            m_DataVersion = dataVersion;
            Stats = new List<ProjectStatsItem>(10);
        }

        /// <summary>
        /// Absent values become offset 0, a null server state, a null error message and an empty
        /// data version.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_NextOffset = reader.ReadValueAsAttribute<int>(ProjectStatsFileXmlNamespace, "nextValOfs", 0);
            m_ServerState = reader.ReadValueAsAttribute<string>(ProjectStatsFileXmlNamespace, "serverState", null);
            ErrorMessage = reader.ReadValueAsElement<string>(ProjectStatsFileXmlNamespace, "errMsg", null);
            m_DataVersion = reader.ReadValueAsAttribute<string>(ProjectStatsFileXmlNamespace, "dataVersion", string.Empty);

            // Stats is non-null after this step: a null result becomes an empty list, and
            // otherwise the items are copied into a new List.
            IList<ProjectStatsItem> stats = reader.ReadListOfObjects<ProjectStatsItem>(ProjectStatsFileXmlNamespace, "projects", "project");
            if (stats != null)
                Stats = new List<ProjectStatsItem>(stats);
            else
                Stats = new List<ProjectStatsItem>();
        }

        /// <summary>
        /// Mirrors ReadFrom with two omissions. serverState is skipped when null, which matches
        /// ReadFrom's null default, and the projects list is skipped when null or empty; ReadFrom
        /// turns a null list result into an empty list.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int>(ProjectStatsFileXmlNamespace, "nextValOfs", m_NextOffset);
            if (m_ServerState != null) writer.WriteValueAsAttribute<string>(ProjectStatsFileXmlNamespace, "serverState", m_ServerState);
            writer.WriteValueAsElement<string>(ProjectStatsFileXmlNamespace, "errMsg", ErrorMessage);
            writer.WriteValueAsAttribute<string>(ProjectStatsFileXmlNamespace, "dataVersion", m_DataVersion);

            if (Stats != null && Stats.Count > 0)
                writer.WriteListOfObjects<ProjectStatsItem>(ProjectStatsFileXmlNamespace, "projects", "project", Stats);
        }
    }

    /// <summary>
    /// Helper class for easier checks for different variants of ProjectStatus.
    /// </summary>
    public static class ProjectStatusChecker
    {
        /// <summary>
        /// Clears the Fatal flag and then requires exactly LocalRun. LocalRun | Fatal counts as
        /// running, but LocalRun combined with any other flag does not.
        /// </summary>
        public static bool IsRunning(ProjectStatus status)
        {
            status &= ~ProjectStatus.Fatal;
            return status == ProjectStatus.LocalRun;
        }

        /// <summary>
        /// Clears Fatal and StartFailed and then requires exactly Stopped, so Stopped | StartFailed
        /// | Fatal still counts as stopped.
        /// </summary>
        public static bool IsStopped(ProjectStatus status)
        {
            status &= ~(ProjectStatus.Fatal | ProjectStatus.StartFailed);
            return status == ProjectStatus.Stopped;
        }
    }

    /// <summary>
    /// Parameters for starting of project.
    /// </summary>
    public struct ProjectStartingParams
    {
        /// <summary>
        /// Phase of project start, that is about to be executed, plugin updated to new phase.
        /// </summary>
        public ProjectStartingPhase Phase;
        /// <summary>
        /// Last committed version of project for start.
        /// </summary>
        public Project Project;
        /// <summary>
        /// Server environment informium.
        /// </summary>
        public IServerEnvironment ServerEnvironment;
        /// <summary>
        /// Time limit, checked by the plugin, to determine timeout.
        /// </summary>
        public DateTime TimeLimitUtc;
        /// <summary>
        /// Reference to parent diagnostic, for sub diagnostics creation.
        /// </summary>
        public DiagBase ParentDiag;

        /// <summary>
        /// Copies each argument into the field of the same name without validation, so null
        /// references pass through unchanged.
        /// </summary>
        public ProjectStartingParams(ProjectStartingPhase phase, Project project, IServerEnvironment serverEnvironment, DateTime timeLimitUtc, DiagBase parentDiag)
        {
            Phase = phase;
            Project = project;
            ServerEnvironment = serverEnvironment;
            TimeLimitUtc = timeLimitUtc;
            ParentDiag = parentDiag;
        }
    }

    /// <summary>
    /// Parameters for stopping of project.
    /// </summary>
    public struct ProjectStoppingParams
    {
        /// <summary>
        /// Phase of project stop, that is about to be executed, plugin updated to new phase.
        /// </summary>
        public ProjectStoppingPhase Phase;
        /// <summary>
        /// Last committed version of project for stop.
        /// </summary>
        public Project Project;
        /// <summary>
        /// Server environment informium.
        /// </summary>
        public IServerEnvironment ServerEnvironment;
        /// <summary>
        /// Time limit, checked by the plugin, to determine timeout.
        /// </summary>
        public DateTime TimeLimitUtc;
        /// <summary>
        /// Reference to parent diagnostic, for sub diagnostics creation.
        /// </summary>
        public DiagBase ParentDiag;

        /// <summary>
        /// Copies each argument into the field of the same name without validation, so null
        /// references pass through unchanged.
        /// </summary>
        public ProjectStoppingParams(ProjectStoppingPhase phase, Project project, IServerEnvironment serverEnvironment, DateTime timeLimitUtc, DiagBase parentDiag)
        {
            Phase = phase;
            Project = project;
            ServerEnvironment = serverEnvironment;
            TimeLimitUtc = timeLimitUtc;
            ParentDiag = parentDiag;
        }
    }

    /// <summary>
    /// Parameters for change of project.
    /// </summary>
    public struct ProjectChangeParams
    {
        /// <summary>
        /// Type of change that is about to be executed.
        /// </summary>
        public ProjectChangeType ChangeType;
        /// <summary>
        /// Last committed version of project above change.
        /// </summary>
        public Project Project;
        /// <summary>
        /// Server environment informium.
        /// </summary>
        public IServerEnvironment ServerEnvironment;
        /// <summary>
        /// Time limit, checked by the plugin, to determine timeout.
        /// </summary>
        public DateTime TimeLimitUtc;
        /// <summary>
        /// Reference to parent diagnostic, for sub diagnostics creation.
        /// </summary>
        public DiagBase ParentDiag;

        /// <summary>
        /// Copies each argument into the field of the same name without validation, so null
        /// references pass through unchanged.
        /// </summary>
        public ProjectChangeParams(ProjectChangeType changeType, Project project, IServerEnvironment serverEnvironment, DateTime timeLimitUtc, DiagBase parentDiag)
        {
            ChangeType = changeType;
            Project = project;
            ServerEnvironment = serverEnvironment;
            TimeLimitUtc = timeLimitUtc;
            ParentDiag = parentDiag;
        }
    }
}
