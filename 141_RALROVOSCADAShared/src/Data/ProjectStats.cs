/*
 * Defines the serialized shapes for project listings and per-project runtime statistics, plus
 * status helpers and argument bundles for project start, stop and change. Each serializable struct
 * maps its fields to named XML attributes, elements or lists in a fixed namespace through IReader
 * and IWriter. The container structs ProjectList and ProjectStats hold lists of the item structs
 * ProjectListItem and ProjectStatsItem. Read paths supply a default for every absent attribute,
 * and write paths skip optional parts that are null or empty, so after a round trip a list can
 * come back null or empty instead of as written. ProjectStatusChecker interprets the ProjectStatus
 * flags held in the statistics records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.ServerMonitor.Shared;
using RALROVO.Core.Time;
using RALROVO.Core.Types;
using RALROVO.SCADA.Shared.Misc;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Core;
using System.IO.Compression;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// One entry of a project listing: identifier, display name and time zone id, each stored as an
	/// attribute in the projects namespace.
	/// </summary>
	[SerializationGuid("45070E3E-4EFC-4182-882F-29AFE5E4CA91")]
	public struct ProjectListItem : IRalrovoSerializable
	{
		public Guid ProjectId;
		public string ProjectName;
		public string TimezoneId;

		public Guid TypeId
		{
			// Resolved from the struct's runtime type through SerializationGuidAttribute rather
			// than stored in each instance.
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public string DefaultName
		{
			get { return "pli"; }
		}

		public void ReadFrom(IReader reader)
		{
			Guid guid = Guid.Empty;
			string name = string.Empty;
			string timezoneId = string.Empty;
			// Absent attributes fall back to the locals above: Guid.Empty for the id and an empty
			// string for the name and time zone.
			this.ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/projects", "id", guid);
			this.ProjectName = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/projects", "name", name);
			this.TimezoneId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/projects", "timezoneId", timezoneId);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/projects", "id", this.ProjectId);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/projects", "name", this.ProjectName);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/projects", "timezoneId", this.TimezoneId);
		}

		public override string ToString()
		{
			// Shows only the id, formatted with the invariant culture so the text does not depend
			// on the current thread culture.
			return string.Format(CultureInfo.InvariantCulture, "ProjId: {0}", this.ProjectId);
		}
	}

	/// <summary>
	/// A listing of projects together with a server hash string and an optional list of collision
	/// items.
	/// </summary>
	[SerializationGuid("931AE6B7-1841-4A03-9AD2-28BA9D399790")]
	public struct ProjectList : IRalrovoSerializable
	{
		public string ServerHash;
		public List<ProjectListItem> Projects;
		public List<CollisionItem> Collisions;

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public string DefaultName
		{
			get { return "projectList"; }
		}

		public void ReadFrom(IReader reader)
		{
			// A missing sh attribute yields an empty string, not null.
			this.ServerHash = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/projects", "sh", string.Empty);
			IList<ProjectListItem> projectItems = reader.ReadListOfObjects<ProjectListItem>("http://dev.vendor.example/scada/projects", "projects", "p", new object[0]);
			// Projects stays null when the reader returns no list, so callers must check it before
			// iterating.
			if (projectItems != null)
			{
				this.Projects = new List<ProjectListItem>(projectItems);
			}
			else
			{
				this.Projects = null;
			}
			IList<CollisionItem> collisionItems = reader.ReadListOfObjects<CollisionItem>("http://dev.vendor.example/scada/projects", "collisions", "c", new object[0]);
			// Unlike Projects, an empty collision list is also turned into null, so after a read
			// Collisions is either null or holds at least one item.
			if (collisionItems != null && collisionItems.Count > 0)
			{
				this.Collisions = new List<CollisionItem>(collisionItems);
				return;
			}
			this.Collisions = null;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/projects", "sh", this.ServerHash);
			// Null lists are left out of the output entirely.
			if (this.Projects != null)
			{
				writer.WriteListOfObjects<ProjectListItem>("http://dev.vendor.example/scada/projects", "projects", "p", this.Projects);
			}
			// A non-null but empty Collisions list is still written, yet ReadFrom turns it back
			// into null.
			if (this.Collisions != null)
			{
				writer.WriteListOfObjects<CollisionItem>("http://dev.vendor.example/scada/projects", "collisions", "c", this.Collisions);
			}
		}
	}

	/// <summary>
	/// Statistics for one project: identity, instance and storage ids, and a ProjectStatRecord
	/// holding the status, the data point count and the dynamic runtime counters.
	/// </summary>
	[SerializationGuid("0527B744-D143-485C-89FC-4357789DD6BA")]
	public struct ProjectStatsItem : IRalrovoSerializable
	{
		public Guid ProjectId;
		public string ProjectName;
		public string ScadaInstanceId;
		public string ProjectStorageId;
		public ProjectStatRecord StatsRecord;

		public string DefaultName
		{
			get { return "psi"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			this.ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/proj-stats", "id", Guid.Empty);
			this.ProjectName = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "name", string.Empty);
			// Only the s attribute is read for the status, and a missing one gives
			// ProjectStatus.Stopped; the dynamic values below default to zero counts,
			// DateTime.MinValue for LastRun, DateTimeHelper.UtcMin for the activity times and
			// Guid.Empty for the data point ids.
			this.StatsRecord.Status = reader.ReadValueAsAttribute<ProjectStatus>("http://dev.vendor.example/scada/proj-stats", "s", ProjectStatus.Stopped);
			this.StatsRecord.DpCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "dpCnt", 0);
			this.StatsRecord.DynamicStats.LastRun = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/scada/proj-stats", "lastRun", DateTime.MinValue);
			this.StatsRecord.DynamicStats.LastCycleDuration = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/scada/proj-stats", "lastCycleDur", TimeSpan.Zero);
			this.StatsRecord.DynamicStats.ComErrorCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "comErrCnt", 0);
			this.StatsRecord.DynamicStats.AlarmActiveCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "alrActCnt", 0);
			this.StatsRecord.DynamicStats.AlarmAckCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "alrAckCnt", 0);
			this.StatsRecord.DynamicStats.AlarmMemCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "alrMemCnt", 0);
			this.StatsRecord.DynamicStats.DpEvaluationProblemCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "dpEvalProblemCnt", 0);
			this.StatsRecord.DynamicStats.NewestActTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/scada/proj-stats", "newestActTime", DateTimeHelper.UtcMin);
			this.StatsRecord.DynamicStats.OldestActTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/scada/proj-stats", "oldestActTime", DateTimeHelper.UtcMin);
			this.StatsRecord.DynamicStats.NewestDpId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/proj-stats", "newestDpId", Guid.Empty);
			this.StatsRecord.DynamicStats.OldestDpId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/proj-stats", "oldestDpId", Guid.Empty);
			this.StatsRecord.DynamicStats.OutputValuePropertyOlderThanLimitTimeCount = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "outValPropsOTTimeLimCnt", 0);
			// The instance and storage ids default to empty strings when absent.
			this.ScadaInstanceId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "scadaInstanceId", string.Empty);
			this.ProjectStorageId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "projectStorageId", string.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			// For a stopped project the dynamic counters are replaced with exactly the defaults
			// ReadFrom uses, so a stopped item is written without stale runtime figures. The
			// assignment changes this instance's own StatsRecord, so the instance WriteTo runs on
			// keeps the reset values afterwards.
			if (this.StatsRecord.Status == ProjectStatus.Stopped)
			{
				this.StatsRecord.DynamicStats = new DynamicProjectStats
				{
					LastRun = DateTime.MinValue,
					LastCycleDuration = TimeSpan.Zero,
					ComErrorCount = 0,
					AlarmActiveCount = 0,
					AlarmAckCount = 0,
					AlarmMemCount = 0,
					DpEvaluationProblemCount = 0,
					OutputValuePropertyOlderThanLimitTimeCount = 0,
					NewestActTime = DateTimeHelper.UtcMin,
					OldestActTime = DateTimeHelper.UtcMin,
					NewestDpId = Guid.Empty,
					OldestDpId = Guid.Empty
				};
			}
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/proj-stats", "id", this.ProjectId);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "name", this.ProjectName);
			// The status is written twice, as rs and as s; ReadFrom reads only s.
			writer.WriteValueAsAttribute<ProjectStatus>("http://dev.vendor.example/scada/proj-stats", "rs", this.StatsRecord.Status);
			writer.WriteValueAsAttribute<ProjectStatus>("http://dev.vendor.example/scada/proj-stats", "s", this.StatsRecord.Status);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "dpCnt", this.StatsRecord.DpCount);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/proj-stats", "lastRun", this.StatsRecord.DynamicStats.LastRun);
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/scada/proj-stats", "lastCycleDur", this.StatsRecord.DynamicStats.LastCycleDuration);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "comErrCnt", this.StatsRecord.DynamicStats.ComErrorCount);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "alrActCnt", this.StatsRecord.DynamicStats.AlarmActiveCount);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "alrAckCnt", this.StatsRecord.DynamicStats.AlarmAckCount);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "alrMemCnt", this.StatsRecord.DynamicStats.AlarmMemCount);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "dpEvalProblemCnt", this.StatsRecord.DynamicStats.DpEvaluationProblemCount);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/proj-stats", "newestActTime", this.StatsRecord.DynamicStats.NewestActTime);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/scada/proj-stats", "oldestActTime", this.StatsRecord.DynamicStats.OldestActTime);
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/proj-stats", "newestDpId", this.StatsRecord.DynamicStats.NewestDpId);
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/proj-stats", "oldestDpId", this.StatsRecord.DynamicStats.OldestDpId);
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "outValPropsOTTimeLimCnt", this.StatsRecord.DynamicStats.OutputValuePropertyOlderThanLimitTimeCount);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "scadaInstanceId", this.ScadaInstanceId);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "projectStorageId", this.ProjectStorageId);
		}
	}

	/// <summary>
	/// Paged response of project statistics: a next offset, an optional server state, an error
	/// message element, a data version string and the list of per-project items.
	/// </summary>
	[SerializationGuid("08C3ED1B-CB46-41C7-A02C-7F7DE810920D")]
	public struct ProjectStats : IRalrovoSerializable, INextOffsetResponse, IDataVersion
	{
		/// <summary>
		/// Exposes m_NextOffset for INextOffsetResponse; it travels in the nextValOfs attribute.
		/// </summary>
		public int NextOffset
		{
			get { return this.m_NextOffset; }
			set { this.m_NextOffset = value; }
		}

		public string ServerState
		{
			get { return this.m_ServerState; }
			set { this.m_ServerState = value; }
		}

		public string DataVersion
		{
			get { return this.m_DataVersion; }
			set { this.m_DataVersion = value; }
		}

		/// <summary>
		/// Assigns every field and presizes Stats with a capacity of ten; a default-constructed
		/// ProjectStats instead has Stats null, which WriteTo tolerates.
		/// </summary>
		public ProjectStats(int nextOffset, string dataVersion)
		{
			this.m_NextOffset = nextOffset;
			this.m_ServerState = null;
			this.ErrorMessage = null;
			this.m_DataVersion = dataVersion;
			this.Stats = new List<ProjectStatsItem>(10);
		}
		public string DefaultName
		{
			get
			{
				return "projStats";
			}
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// A missing nextValOfs gives 0.
			this.m_NextOffset = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "nextValOfs", 0);
			// A missing serverState stays null, which matches WriteTo omitting it when null; the
			// error message is read as an element, not an attribute.
			this.m_ServerState = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "serverState", (string)null);
			this.ErrorMessage = reader.ReadValueAsElement<string>("http://dev.vendor.example/scada/proj-stats", "errMsg", (string)null);
			this.m_DataVersion = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "dataVersion", string.Empty);
			// Stats is never null after a read: a null result from the reader becomes a new empty
			// list.
			IList<ProjectStatsItem> statsItems = reader.ReadListOfObjects<ProjectStatsItem>("http://dev.vendor.example/scada/proj-stats", "projects", "project", new object[0]);
			if (statsItems != null)
			{
				this.Stats = new List<ProjectStatsItem>(statsItems);
				return;
			}
			this.Stats = new List<ProjectStatsItem>();
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/proj-stats", "nextValOfs", this.m_NextOffset);
			if (this.m_ServerState != null)
			{
				writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "serverState", this.m_ServerState);
			}
			// errMsg is written even when null, unlike serverState.
			writer.WriteValueAsElement<string>("http://dev.vendor.example/scada/proj-stats", "errMsg", this.ErrorMessage);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/proj-stats", "dataVersion", this.m_DataVersion);
			// A null or empty Stats writes no projects list at all.
			if (this.Stats != null && this.Stats.Count > 0)
			{
				writer.WriteListOfObjects<ProjectStatsItem>("http://dev.vendor.example/scada/proj-stats", "projects", "project", this.Stats);
			}
		}
		/// <summary>
		/// The namespace used by every attribute and list of ProjectStats and ProjectStatsItem.
		/// </summary>
		public const string ProjectStatsFileXmlNamespace = "http://dev.vendor.example/scada/proj-stats";
		public string ErrorMessage;
		private int m_NextOffset;
		private string m_ServerState;
		private string m_DataVersion;
		public List<ProjectStatsItem> Stats;
	}

	/// <summary>
	/// Interprets ProjectStatus values that may carry modifier flags alongside the base state.
	/// </summary>
	public static class ProjectStatusChecker
	{
		/// <summary>
		/// Clears only the Problem flag and then requires exactly LocalRun, so LocalRun with
		/// Problem counts as running, while any other flag still set beside LocalRun makes the
		/// result false.
		/// </summary>
		public static bool IsRunning(ProjectStatus status)
		{
			// Mask out all additional status modifying info
			status &= ~ProjectStatus.Problem;
			return status == ProjectStatus.LocalRun;
		}

		/// <summary>
		/// Clears both Error and Problem before comparing with Stopped, so a stopped project
		/// carrying an error or problem flag still counts as stopped; IsRunning keeps Error in its
		/// comparison.
		/// </summary>
		public static bool IsStopped(ProjectStatus status)
		{
			// Mask out all additional status modifying info
			status &= ~(ProjectStatus.Error | ProjectStatus.Problem);
			return status == ProjectStatus.Stopped;
		}
	}

	/// <summary>
	/// Arguments for one phase of starting a project: the phase, the project, the server
	/// environment, a time limit and a parent diagnostic object. The constructor only copies its
	/// arguments.
	/// </summary>
	public struct ProjectStartingParams
	{
		public ProjectStartingParams(ProjectStartingPhase phase, Project project, SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, DateTime timeLimitUtc, SCADA.Shared.Diagnostics.DiagBase parentDiag)
		{
			this.Phase = phase;
			this.Project = project;
			this.ServerEnvironment = serverEnvironment;
			this.TimeLimitUtc = timeLimitUtc;
			this.ParentDiag = parentDiag;
		}

		public ProjectStartingPhase Phase;
		public Project Project;
		public SCADA.Shared.Plugins.IServerEnvironment ServerEnvironment;
		public DateTime TimeLimitUtc;
		public SCADA.Shared.Diagnostics.DiagBase ParentDiag;
	}

	/// <summary>
	/// Same shape as ProjectStartingParams, with a ProjectStoppingPhase in place of the starting
	/// phase.
	/// </summary>
	public struct ProjectStoppingParams
	{
		public ProjectStoppingParams(ProjectStoppingPhase phase, Project project, SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, DateTime timeLimitUtc, SCADA.Shared.Diagnostics.DiagBase parentDiag)
		{
			this.Phase = phase;
			this.Project = project;
			this.ServerEnvironment = serverEnvironment;
			this.TimeLimitUtc = timeLimitUtc;
			this.ParentDiag = parentDiag;
		}

		public ProjectStoppingPhase Phase;
		public Project Project;
		public SCADA.Shared.Plugins.IServerEnvironment ServerEnvironment;
		public DateTime TimeLimitUtc;
		public SCADA.Shared.Diagnostics.DiagBase ParentDiag;
	}

	/// <summary>
	/// Same shape again, carrying a ProjectChangeType instead of a phase.
	/// </summary>
	public struct ProjectChangeParams
	{
		public ProjectChangeParams(ProjectChangeType changeType, Project project, SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, DateTime timeLimitUtc, SCADA.Shared.Diagnostics.DiagBase parentDiag)
		{
			this.ChangeType = changeType;
			this.Project = project;
			this.ServerEnvironment = serverEnvironment;
			this.TimeLimitUtc = timeLimitUtc;
			this.ParentDiag = parentDiag;
		}

		public ProjectChangeType ChangeType;
		public Project Project;
		public SCADA.Shared.Plugins.IServerEnvironment ServerEnvironment;
		public DateTime TimeLimitUtc;
		public SCADA.Shared.Diagnostics.DiagBase ParentDiag;
	}
}
