namespace RALROVO.SCADA.Shared.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using RALROVO.Core.Extensions;

	/// <summary>
	/// Derived class describing state of specific datapoint 
	/// </summary>
	public class DiagDatapoint : DiagBase
	{
		/// <summary>
		/// Group names are plain string constants, so any code that compares against them depends
		/// on these exact values staying unchanged.
		/// </summary>
		public const string ValuePropertyGroup = "ValueProperty";
		public const string ActionPropertyGroup = "ActionProperty";
		public const string CoreGroup = "Core";
		public const string AlarmGroup = "Alarm";

		/// <summary>
		/// Plain field, unlike the volatile Phase on DiagPlugin, so a write on one thread is not
		/// guaranteed to be seen at once by another.
		/// </summary>
		public DiagDatapointPhase Phase;

		/// <param name="id">dataPoint Id</param>
		public DiagDatapoint(DiagBase parent, object id) : base(parent, id, true) 
		{
			// A new data point state starts in phase None until its owner moves it on.
			Phase = DiagDatapointPhase.None;
		}

		public override string GetDiagId()
		{
			return string.Format("DP[{0}]", Id);
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			// The opening parenthesis is closed by the final Append, so any early return added
			// between them would leave the text unbalanced.
			sb.AppendFormat("(Phase: {0}", Phase);
			var status = Status;
			// Sub-item counts appear only once a start has run or a stop has finished; while
			// Starting or Stopping they are left out.
			if (status == DiagStatus.Started || status == DiagStatus.StartedWithWarnings || status == DiagStatus.StartFailed || status == DiagStatus.Stopped)
			{
				sb.AppendFormat(", Items(Started: {0}, Warnings: {1}, Errors: {2})", 
					m_StartedSubItems == null ? 0 : m_StartedSubItems.Count, 
					m_Warnings == null ? 0 : m_Warnings.Count,
					m_Errors == null ? 0 : m_Errors.Count);
			}
			sb.Append(")");
		}

		/// <summary>
		/// A data point is a leaf in text output, so its children are not written.
		/// </summary>
		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
		}

		/// <summary>
		/// A data point is a leaf in the XML response too; any alarm or core parts under it are not
		/// written.
		/// </summary>
		protected override void AddChildrenToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
		}
	}

	/// <summary>
	/// Derived class representing part of datapoint. Only datapoints and more detailed entities
	/// can be serialized.
	/// </summary>
	public class DiagDatapointAlarm : DiagBase
	{
		/// <summary>
		/// The id is always the literal "Alarm", so every alarm node reports itself as
		/// Alarm[Alarm].
		/// </summary>
		public DiagDatapointAlarm(DiagBase parent) : base(parent, "Alarm", true)
		{
		}

		public override string GetDiagId()
		{
			return string.Format("Alarm[{0}]", Id);
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
		}

		/// <summary>
		/// Nothing below an alarm takes part in a stop, so there is nothing to prepare.
		/// </summary>
		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
		}
	}

	/// <summary>
	/// Derived class representing part of datapoint. Only datapoints and more detailed entities
	/// can be serialized.
	/// </summary>
	public class DiagDatapointCore : DiagBase
	{
		/// <summary>
		/// The id is always the literal "Core", so every core node reports itself as Core[Core].
		/// </summary>
		public DiagDatapointCore(DiagBase parent) : base(parent, "Core", true)
		{
		}

		public override string GetDiagId()
		{
			return string.Format("Core[{0}]", Id);
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
		}

		/// <summary>
		/// Nothing below a core part takes part in a stop, so there is nothing to prepare.
		/// </summary>
		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
		}
	}

	/// <summary>
	/// Derived collection of Datapoints. Datapoints are added dynamically on demand:
	///		var states = DiagScada.Instance.Project.Datapoints;
	///		var dp1 = states["dpguid1"]
	///		var dp2 = states["dpguid2"]
	/// </summary>
	public class DiagDatapoints : DiagBase
	{
		#region Variables

		/// <summary>
		/// Keyed by data point guid and filled only by the indexer, so a repeated id returns the
		/// existing state.
		/// </summary>
		private System.Collections.Generic.Dictionary<System.Guid, DiagDatapoint> m_Datapoints;

		#endregion // Variables

		public DiagDatapoints(DiagBase parent) : base(parent, "Datapoints", true) 
		{
			m_Datapoints = new System.Collections.Generic.Dictionary<System.Guid, DiagDatapoint>();
		}

		public override string GetDiagId()
		{
			return this.Id.ToString();
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			sb.AppendFormat("(Stats: {0})", GetDatapointsStats());
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
			foreach (var pair in m_Datapoints)
			{
				// With ProblemsOnly set, only failed or warning data points are written; all
				// others are left out.
				if (serializationParams.ProblemsOnly == false || pair.Value.IsFailedOrWarn())
					pair.Value.AddToStringBuilder(sb, serializationParams);				
			}
		}

		/// <summary>
		/// Indexer for convenient access to datapoint states.
		/// </summary>
		/// <param name="dpId">Datapoints Id</param>
		/// <returns>Datapoint state. Never returns null because the non-existing state is created on demand.</returns>
		public DiagDatapoint this[System.Guid dpId]
		{
			get
			{
				// Lookup and insert run under one lock, so two threads asking for the same new id
				// share a single state object.
				lock (Lock)
				{
					DiagDatapoint dpState;
					if (m_Datapoints.TryGetValue(dpId, out dpState) == false)
					{
						// The guid is boxed as the node id, which GetDiagId later prints as
						// DP[guid].
						dpState = new DiagDatapoint(this, (object)dpId);
						m_Datapoints.Add(dpId, dpState);
					}
					return dpState;
				}
			}
		}

		/// <summary>
		/// Enumerates number of statuses for Datapoints.
		/// </summary>
		protected DiagStatusStats GetDatapointsStats()
		{
			// The stats start with every status at zero, so indexing a status with no data points
			// gives 0 rather than throwing.
			var result = new DiagStatusStats();
			foreach (var pair in m_Datapoints)
				result.Add(pair.Value.Status);
			return result;
		}

		/// <summary>
		/// Start rule: one data point still Starting or StartFailed makes the whole set
		/// StartFailed, while warnings alone only give StartedWithWarnings. For example, 10 Started
		/// and 1 Starting gives StartFailed.
		/// </summary>
		protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
		{
			if (statusInfo.Status == DiagStatus.Started)
			{
				// Consolidation of started state
				var stats = GetDatapointsStats();
				// Here a data point that is still Starting counts as a failure; the plugin and
				// project collections treat it only as a warning.
				if (stats[DiagStatus.Starting] + stats[DiagStatus.StartFailed] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StartFailed);
				else if (stats[DiagStatus.StartedWithWarnings] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
			}
			else if (statusInfo.Status == DiagStatus.Stopped)
			{
				// Consolidation of stopped state
				var stats = GetDatapointsStats();
				// Stop rule: any data point still Stopping or StopFailed makes the whole set
				// StopFailed.
				if (stats[DiagStatus.Stopping] + stats[DiagStatus.StopFailed] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
			}
			return statusInfo;
		}

		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
			foreach (var pair in m_Datapoints)
				pair.Value.PrepareToStop(onlyFailedNodes);
		}

		protected override void AddChildrenToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
			foreach (var pair in m_Datapoints)
			{
				if (serializationParams.ProblemsOnly == false || pair.Value.IsFailedOrWarn())
					pair.Value.AddBaseToResponse(xml, serializationParams);
			}
		}
	}

	/// <summary>
	/// Abstract class for all exceptions used in diagnostics. Using the class
	/// the thrower can pass information to catch and also ensures that exception
	/// passed to BeginSubitem are not used elsewhere.
	/// </summary>
	public abstract class DiagException : System.Exception
	{
		/// <summary>
		/// Set once in the constructor; catch sites read it to decide how the exception affects the
		/// resulting status.
		/// </summary>
		private DiagExceptionMeaning m_Meaning;
		public DiagExceptionMeaning Meaning { get { return m_Meaning; } }

		public DiagException(DiagExceptionMeaning meaning, string message, System.Exception innerException) : base(message, innerException)
		{
			m_Meaning = meaning;
		}
	}

	/// <summary>
	/// Class which can be thrown to handle gracefully some error condition. 
	/// The meaning of DiagExceptionMeaning.Warning is that the operation is
	/// completed but its result may be partially incorrect. The meaning can be
	/// set by the creator of the exception and SCADA can use the information to
	/// determine resulting status based on the meaning.
	/// </summary>
	public class DiagWarningException : DiagException
	{
		/// <summary>
		/// Always carries the Warning meaning and no inner exception.
		/// </summary>
		public DiagWarningException(string message) : base(DiagExceptionMeaning.Warning, message, null)
		{}
	}

	/// <summary>
	/// Class which can be thrown to handle gracefully some error condition. 
	/// The meaning of DiagExceptionMeaning.Skip is that the operation must not
	/// be registered at all (skipped). The error will be handled gracefully
	/// and the reason will be used for log and response.
	/// </summary>
	public class DiagSkippingException : DiagException
	{
		/// <summary>
		/// Always carries the Skip meaning and no inner exception.
		/// </summary>
		public DiagSkippingException(string message) : base(DiagExceptionMeaning.Skip, message, null)
		{}
	}

	/// <summary>
	/// Derived class describing state of plugin which can contain subitems
	/// (i.e. subplugins)
	/// </summary>
	public class DiagPlugin : DiagBase
	{
		/// <summary>
		/// Volatile so that a phase change on one thread is seen by readers on other threads.
		/// </summary>
		public volatile DiagPluginPhase Phase;
		public readonly DiagPlugins SubPlugins;

		public DiagPlugin(DiagBase parent, object id) : base(parent, id, true)
		{
			Phase = DiagPluginPhase.None;
			// The sub-plugin collection is created with skipInLog true, so in XML its children
			// appear directly under this plugin without their own wrapper node.
			this.SubPlugins = new DiagPlugins(this, "SubPlugins", true);
		}

		public override string GetDiagId()
		{
			return string.Format("Plugin[{0}]", Id);
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			sb.AppendFormat(" (Phase: {0})", Phase);
			// The sub-plugin stats are added to the line only when there are sub-plugins, which
			// keeps plugins without any on short lines.
			if (this.SubPlugins.Count > 0)
			{
				sb.Append(" ");
				this.SubPlugins.AddDetailToStringBuilderPublic(sb);
			}
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
			if (this.SubPlugins.Count > 0)
			{
				if (serializationParams.ProblemsOnly == false || this.SubPlugins.IsFailedOrWarn())
					this.SubPlugins.AddToStringBuilder(sb, serializationParams);				
			}
		}

		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
			// Sub-plugins that never got a status are not asked to stop.
			if (this.SubPlugins.Status != DiagStatus.None)
				this.SubPlugins.PrepareToStop(onlyFailedNodes);
		}

		/// <summary>
		/// Before this plugin is judged, its sub-plugins are consolidated first. A sub-plugin
		/// problem only lowers a start to StartedWithWarnings, but on stop it becomes StopFailed.
		/// </summary>
		protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
		{
			if (statusInfo.Status == DiagStatus.Started)
			{
				// Consolidation of started state
				this.SubPlugins.SetStatus(DiagStatus.Started, null, null);
				if (this.SubPlugins.Status != DiagStatus.Started)
					statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
			}
			else if (statusInfo.Status == DiagStatus.Stopped)
			{
				// Consolidation of stopped state
				this.SubPlugins.SetStatus(DiagStatus.Stopped, null, null);
				if (this.SubPlugins.Status != DiagStatus.Stopped)
					statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
			}
			return statusInfo;
		}

		protected override void AddChildrenToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
			if (this.SubPlugins.Count > 0)
				this.SubPlugins.AddBaseToResponse(xml, serializationParams);
		}
	}

	/// <summary>
	/// Derived collection of Plugins. Plugins are added dynamically on demand:
	///		var states = DiagScada.Instance.Project.Plugins;
	///		var plugin1 = states["plugin1"]
	///		var plugin2 = states["plugin2"]
	/// </summary>
	public class DiagPlugins : DiagBase
	{
		#region Variables

		/// <summary>
		/// Keyed by plugin name; entries are added only by the indexer and never removed here.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, DiagPlugin> m_Plugins;
		private bool m_SkipInLog;

		#endregion // Variables

		public DiagPlugins(DiagBase parent, object id, bool skipInLog = false) : base(parent, id, true) 
		{
			m_Plugins = new System.Collections.Generic.Dictionary<string, DiagPlugin>();
			m_SkipInLog = skipInLog;
		}

		public override string GetDiagId()
		{
			return this.Id.ToString();
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			sb.AppendFormat("(Stats: {0})", GetPluginsStats());
		}

		public void AddDetailToStringBuilderPublic(System.Text.StringBuilder sb)
		{
			this.AddDetailToStringBuilder(sb);
		}

		public int Count
		{
			get
			{
				lock (Lock)
				{
					return m_Plugins.Count;
				}
			}
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
			foreach (var pair in m_Plugins)
			{
				if (serializationParams.ProblemsOnly == false || pair.Value.IsFailedOrWarn())
					pair.Value.AddToStringBuilder(sb, serializationParams);				
			}
		}

		/// <summary>
		/// Goes straight to the internal writer, which the base class would not do on its own here.
		/// </summary>
		internal override void AddToStringBuilder(System.Text.StringBuilder sb,  DiagSerializationParams serializationParams)
		{
			AddToStringBuilderInternal(sb, serializationParams);
		}

		/// <summary>
		/// Indexer for convenient access to plugin states.
		/// </summary>
		/// <param name="name">Unique plugin name</param>
		/// <returns>Plugin state. Never returns null because the non-existing state is created on demand.</returns>
		public DiagPlugin this[string name]
		{
			get
			{
				lock (Lock)
				{
					DiagPlugin plugin;
					if (m_Plugins.TryGetValue(name, out plugin) == false)
					{
						plugin = new DiagPlugin(this, name);
						m_Plugins.Add(name, plugin);
					}
					return plugin;
				}
			}
		}

		/// <summary>
		/// Enumerates number of statuses for Plugins.
		/// </summary>
		protected DiagStatusStats GetPluginsStats()
		{
			var result = new DiagStatusStats();
			foreach (var pair in m_Plugins)
				result.Add(pair.Value.Status);
			return result;
		}

		protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
		{
			if (statusInfo.Status == DiagStatus.Started)
			{
				// Consolidation of started state
				var stats = GetPluginsStats();
				// Plugins that failed to start or are still starting only weaken the set to
				// StartedWithWarnings; unlike data points, this never turns into StartFailed.
				if (stats[DiagStatus.Starting] + stats[DiagStatus.StartFailed] + stats[DiagStatus.StartedWithWarnings] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
			}
			else if (statusInfo.Status == DiagStatus.Stopped)
			{
				// Consolidation of stopped state
				var stats = GetPluginsStats();
				if (stats[DiagStatus.Stopping] + stats[DiagStatus.StopFailed] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
			}
			return statusInfo;
		}

		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
			foreach (var pair in m_Plugins)
				pair.Value.PrepareToStop(onlyFailedNodes);
		}		

		public override void AddBaseToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
			lock (Lock)
			{
				// A collection built with skipInLog writes only its children, with no element of
				// its own, and does this under the same lock.
				if (m_SkipInLog)
				{
					AddChildrenToResponse(xml, serializationParams);
				}
				else
				{
					base.AddBaseToResponse(xml, serializationParams);
				}
			}
		}

		protected override void AddChildrenToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
			foreach (var pair in m_Plugins)
			{
				if (serializationParams.ProblemsOnly == false || pair.Value.IsFailedOrWarn())
					pair.Value.AddBaseToResponse(xml, serializationParams);
			}
		}
	}

	/// <summary>
	/// Derived class representing state of project. Mainly used for project loading
	/// to determine if caching is on (i.e. loading successfully done for current values).
	/// </summary>
	public class DiagProject : DiagBase, IDiagCancelation
	{
		#region Variables
		/// <summary>
		/// The volatile fields can be written by loader threads and read by diagnostics without
		/// taking Lock.
		/// </summary>
		public volatile DiagExpectedStatus ExpectedStatus;
		public volatile DiagProjectLoadStatus LoadDataStatus;
		public volatile DiagProjectLoadStatus LoadCurrentValuesStatus;
		public DateTime? DataLoadTimeStamp;

		/// <summary>
		/// The getters lock because Reset swaps these references; a caller that keeps an old
		/// reference keeps an orphaned subtree.
		/// </summary>
		public DiagPlugins PropertyPlugins { get { lock (Lock) return m_PropertyPlugins; } }
		public DiagPlugins CorePlugins { get { lock (Lock) return m_CorePlugins; } }
		public DiagPlugins SystemModules { get { lock (Lock) return m_SystemModules; } }
		public DiagDatapoints Datapoints { get { lock (Lock) return m_Datapoints; } }
		public DiagTasks Tasks { get { lock (Lock) return m_Tasks; } }
		#endregion // Variables

		#region Private fields
		private DiagPlugins m_PropertyPlugins;
		private DiagPlugins m_CorePlugins;
		private DiagPlugins m_SystemModules;
		private DiagDatapoints m_Datapoints;
		private DiagTasks m_Tasks;
		#endregion // Private fields

		public DiagProject(DiagBase parent, object id) : base(parent, id, true)
		{
			Reset();
		}

		/// <summary>
		/// Creates fresh, empty child collections and sets the status to None, so every earlier
		/// child state and its counts are dropped. LoadDataStatus, LoadCurrentValuesStatus and
		/// DataLoadTimeStamp are left as they are.
		/// </summary>
		public void Reset()
		{
			SetStatus(DiagStatus.None, null, null);
			ExpectedStatus = DiagExpectedStatus.None;
			m_PropertyPlugins = new DiagPlugins(this, "PropertyPlugins", false);
			m_CorePlugins = new DiagPlugins(this, "CorePlugins", false);
			m_SystemModules = new DiagPlugins(this, "SystemModules", false);
			m_Datapoints = new DiagDatapoints(this);
			m_Tasks = new DiagTasks(this);
		}

		public override string GetDiagId()
		{
			return string.Format("Project[{0}]", Id);
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
			if (serializationParams.ProblemsOnly == false || m_PropertyPlugins.IsFailedOrWarn())
				m_PropertyPlugins.AddToStringBuilder(sb, serializationParams);
			if (serializationParams.ProblemsOnly == false || m_CorePlugins.IsFailedOrWarn())
				m_CorePlugins.AddToStringBuilder(sb, serializationParams);
			if (serializationParams.ProblemsOnly == false ||m_SystemModules.IsFailedOrWarn())
				m_SystemModules.AddToStringBuilder(sb, serializationParams);
			if (serializationParams.ProblemsOnly == false ||m_Datapoints.IsFailedOrWarn())
				m_Datapoints.AddToStringBuilder(sb, serializationParams);
			if (serializationParams.ProblemsOnly == false ||m_Tasks.IsFailedOrWarn())
				m_Tasks.AddToStringBuilder(sb, serializationParams);
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			// These child statuses are read without locks, so the line is a snapshot that may mix
			// values from different moments.
			sb.AppendFormat("(CurrentValues: {0}, Props: {1}, Cores: {2}, Modules: {3}, DPs: {4}, Tasks: {5})", LoadCurrentValuesStatus, m_PropertyPlugins.Status, m_CorePlugins.Status, m_SystemModules.Status, m_Datapoints.Status, m_Tasks.Status);
		}

		protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
		{
			if (statusInfo.Status == DiagStatus.Started)
			{
				// The data point status must stay first in this array, because childStatuses[0] decides
				// between StartFailed and StartedWithWarnings below.
				var childStatuses = new [] {m_Datapoints.Status, m_PropertyPlugins.Status, m_CorePlugins.Status, m_SystemModules.Status, m_Tasks.Status};
				if (childStatuses.All(s => s == DiagStatus.Started) == false ||
					LoadCurrentValuesStatus == DiagProjectLoadStatus.LoadFailed)
				{
					// Only a data point StartFailed makes the project StartFailed. Plugin, module
					// or task problems, and a failed current-values load, give
					// StartedWithWarnings.
					statusInfo = new DiagStatusInfo(childStatuses[0] == DiagStatus.StartFailed ? DiagStatus.StartFailed : DiagStatus.StartedWithWarnings);
				}
			}
			else if (statusInfo.Status == DiagStatus.Stopped)
			{
				var childStatuses = new[] { m_Datapoints.Status, m_PropertyPlugins.Status, m_CorePlugins.Status, m_SystemModules.Status, m_Tasks.Status };
				if (childStatuses.All(s => s == DiagStatus.Stopped) == false)
					statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
			}
			return statusInfo;
		}

		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
			m_PropertyPlugins.PrepareToStop(onlyFailedNodes);
			m_CorePlugins.PrepareToStop(onlyFailedNodes);
			m_SystemModules.PrepareToStop(onlyFailedNodes);
			m_Datapoints.PrepareToStop(onlyFailedNodes);
			m_Tasks.PrepareToStop(onlyFailedNodes);
		}

		public override bool CanBeginStarting()
		{
			lock (Lock)
			{
				// A project can begin starting only after its data has loaded, and the base checks
				// must also pass.
				return LoadDataStatus == DiagProjectLoadStatus.Loaded && base.CanBeginStarting();
			}
		}

		#region IDiagCancelation

		/// <summary>
		/// If set in future, successfull completion of any operation after such time will be
		/// suppresed by use of DiagOperationCanceledException. Even if exception is raised,
		/// the status can be set to Cancelled if it is DiagStatus.Succeeded.
		/// </summary>
		public DateTime? CancelAfter
		{
			get { lock (Lock) return m_CancelAfter; }
			set { lock (Lock) m_CancelAfter = value; }
		}

		private DateTime? m_CancelAfter;

		#endregion // IDiagCancelation

		protected override void AddChildrenToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
			m_PropertyPlugins.AddBaseToResponse(xml, serializationParams);
			m_CorePlugins.AddBaseToResponse(xml, serializationParams);
			m_SystemModules.AddBaseToResponse(xml, serializationParams);
			m_Datapoints.AddBaseToResponse(xml, serializationParams);
			m_Tasks.AddBaseToResponse(xml, serializationParams);
		}

		/// <summary>
		/// The project reports its own ExpectedStatus field, which PrepareChildrenToStop in
		/// DiagProjects sets to Stopped.
		/// </summary>
		protected override DiagExpectedStatus GetExpectedStatus()
		{
			return ExpectedStatus;
		}

		protected override void AddCustomAttributesToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
			// Writes the expected status from the serialization parameters, not this project's
			// ExpectedStatus field.
			xml.WriteAttributeString("es", serializationParams.ExpectedStatus.ToString());
			if (DataLoadTimeStamp != null)
				xml.WriteAttributeString("dlt", System.Xml.XmlConvert.ToString(DataLoadTimeStamp.Value, System.Xml.XmlDateTimeSerializationMode.Utc));
		}
	}

	/// <summary>
	/// Derived collection of Projects. Projects are added dynamically on demand:
	///		var states = DiagScada.Instance.Project;
	///		var project1 = states[guid]
	///		var project2 = states[guid]
	/// </summary>
	public class DiagProjects : DiagBase
	{
		#region Variables

		private System.Collections.Generic.Dictionary<System.Guid, DiagProject> m_Projects;

		#endregion // Variables

		public DiagProjects(DiagBase parent) : base(parent, "Projects", true) 
		{
			m_Projects = new System.Collections.Generic.Dictionary<System.Guid, DiagProject>();
		}

		public override string GetDiagId()
		{
			return this.Id.ToString();
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			sb.AppendFormat("(Stats: {0})", GetProjectStats());
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
			foreach (var pair in m_Projects)
			{
				if (serializationParams.ProblemsOnly == false || pair.Value.IsFailedOrWarn())
					pair.Value.AddToStringBuilder(sb, serializationParams);				
			}
		}

		/// <summary>
		/// Unlike the indexer, this does not create an entry for an unknown id.
		/// </summary>
		public bool Exists(Guid projectId)
		{
			lock (Lock)
			{
				return m_Projects.ContainsKey(projectId);
			}
		}

		/// <summary>
		/// Indexer for convenient access to projects states.
		/// </summary>
		/// <param name="projectId">Project unique id</param>
		/// <returns>Project state. Never returns null because the non-existing state is created on demand.</returns>
		public DiagProject this[System.Guid projectId]
		{
			get
			{
				lock (Lock)
				{
					DiagProject proj;
					if (m_Projects.TryGetValue(projectId, out proj) == false)
					{
						// Reading an unknown id creates and keeps a new project, so this indexer
						// should not be used only to check for existence.
						proj = new DiagProject(this, projectId);
						m_Projects.Add(projectId, proj);
					}
					return proj;
				}
			}
		}

		public void RemoveProject(Guid projectId)
		{
			lock (Lock)
			{
				// Removing an id that is not present does nothing.
				m_Projects.Remove(projectId);
			}
		}

		/// <summary>
		/// Enumerates number of statuses for Projects.
		/// </summary>
		protected DiagStatusStats GetProjectStats()
		{
			var result = new DiagStatusStats();
			foreach (var pair in m_Projects)
				result.Add(pair.Value.Status);
			return result;
		}

		protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
		{
			if (statusInfo.Status == DiagStatus.Started)
			{
				// Consolidation of started state
				var stats = GetProjectStats();
				if (stats[DiagStatus.Starting] + stats[DiagStatus.StartFailed] + stats[DiagStatus.StartedWithWarnings] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
			}
			else if (statusInfo.Status == DiagStatus.Stopped)
			{
				// Consolidation of stopped state
				var stats = GetProjectStats();
				if (stats[DiagStatus.Stopping] + stats[DiagStatus.StopFailed] > 0)
					statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
			}
			return statusInfo;
		}

		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
			foreach (var pair in m_Projects)
			{
				// A full stop marks every project as expected Stopped. A stop of failed nodes only
				// leaves each project's expectation unchanged.
				if (onlyFailedNodes == false)
					pair.Value.ExpectedStatus = DiagExpectedStatus.Stopped;
				pair.Value.PrepareToStop(onlyFailedNodes);
			}
		}
	}

	/// <summary>
	/// Derived class describing SCADA core service state.
	/// </summary>
	public class DiagScada : DiagBase, IDiagCancelation
	{
		/// <summary>
		/// State of projects
		/// </summary>
		private DiagProjects m_Projects;
		public DiagProjects Projects { get { return m_Projects; } }

		/// <summary>
		/// A null parent makes this the root of the tree.
		/// </summary>
		public DiagScada(object id) : base(null, id, true)
		{
			m_Projects = new DiagProjects(this);
		}

		public override string GetDiagId()
		{
			return this.Id.ToString();
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
			if (serializationParams.ProblemsOnly == false || m_Projects.IsFailedOrWarn())
				m_Projects.AddToStringBuilder(sb, serializationParams);
		}

		/// <summary>
		/// Any project that does not reach the target state lowers the service to
		/// StartedWithWarnings on start, or StopFailed on stop.
		/// </summary>
		protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
		{
			if (statusInfo.Status == DiagStatus.Started)
			{
				if (m_Projects.Status != DiagStatus.Started)
					return new DiagStatusInfo(DiagStatus.StartedWithWarnings);
			}
			else if (statusInfo.Status == DiagStatus.Stopped)
			{
				if (m_Projects.Status != DiagStatus.Stopped)
					return new DiagStatusInfo(DiagStatus.StopFailed);
			}
			return statusInfo;
		}

		#region IDiagCancelation

		/// <summary>
		/// If set in future, successfull completion of any operation after such time will be
		/// suppresed by use of DiagOperationCanceledException. Even if exception is raised,
		/// the status can be set to Cancelled if it is DiagStatus.Succeeded.
		/// </summary>
		public DateTime? CancelAfter
		{
			get { lock (Lock) return m_CancelAfter; }
			set { lock (Lock) m_CancelAfter = value; }
		}
		private DateTime? m_CancelAfter;

		#endregion // IDiagCancelation

		protected override void PrepareChildrenToStop(bool onlyFailedNodes)
		{
			m_Projects.PrepareToStop(onlyFailedNodes);
		}
	}

	/// <summary>
	/// Simple structure containing status and some additional information.
	/// Used for easy passing statuses to base methods.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{ToString()}")]
	public class DiagStatusInfo : IEquatable<DiagStatusInfo>
	{
		public DiagStatus Status;
		public Exception Error;
		public string Message;
		public DateTime? Timestamp;
		/// <summary>
		/// Duration is not set by the constructor, so it is null until assigned.
		/// </summary>
		public TimeSpan? Duration;

		public DiagStatusInfo(DiagStatus status, Exception error = null, string message = null)
		{
			this.Status = status;
			this.Error = error;
			this.Message = message;
			this.Timestamp = null;
		}

		public string Error_OneLine
		{
			get
			{
				if (Error != null)
					return Error.GetMessages(true).Replace("\r\n", " | ").Replace("\n", " | ").Replace("\r", " | ");
				return null;
			}
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(Status);
			if (Message != null)
				sb.AppendFormat(" (Message: {0})", Message);
			if (Error != null)
				sb.AppendFormat(" (Error: {0})", Error.Message);
			return sb.ToString();
		}

		/// <summary>
		/// Errors are compared by reference, and Timestamp and Duration are ignored. GetHashCode is
		/// not overridden, so hashed collections do not use this equality.
		/// </summary>
		public bool Equals(DiagStatusInfo other)
		{
			return other != null && Status == other.Status && Error == other.Error && Message == other.Message;
		}

		/// <summary>
		/// A single shared instance with public fields, so changing its fields changes it for every
		/// user.
		/// </summary>
		public static readonly DiagStatusInfo None = new DiagStatusInfo(DiagStatus.None);
	}

	/// <summary>
	/// Dictionary class containing number of statuses.
	/// </summary>
	public class DiagStatusStats : Dictionary<DiagStatus, int>
	{
		public DiagStatusStats()
		{
			// Every enum value is pre-filled with 0, so the indexer never throws KeyNotFound for a
			// status.
			foreach (var s in Enum.GetValues(typeof(DiagStatus)))
				Add((DiagStatus)s, 0);
		}

		/// <summary>
		/// Adds just one item of given status
		/// </summary>
		/// <param name="status"></param>
		public void Add(DiagStatus status)
		{
			// Because all keys are pre-filled, the Add branch below is reached only for a value
			// outside the defined enum members.
			if (this.ContainsKey(status))
				this[status]++;
			else
				this.Add(status, 1);
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			foreach (var s in Enum.GetValues(typeof(DiagStatus)))
			{
				int count;
				if (TryGetValue((DiagStatus)s, out count) && count > 0)
					sb.AppendFormat("{0}:{1}, ", s, count);
			}
			// Trims the trailing ", ". For example, "Started:3, StartFailed:1, " becomes
			// "Started:3, StartFailed:1".
			if (sb.Length != 0)
				return sb.ToString(0, sb.Length - 2);
			return "no items";
		}
	}

	/// <summary>
	/// Derived collection of Tasks. Tasks are added dynamically on demand:
	///		var tasks = DiagScada.Instance.Project.Tasks;
	///		var task1 = tasks["task1"]
	///		var task2 = tasks["task2"]
	/// </summary>
	public class DiagTasks : DiagBase
	{
		public DiagTasks(DiagBase parent) : base(parent, "Tasks", true) 
		{
		}

		public override string GetDiagId()
		{
			return this.Id.ToString();
		}

		protected override void AddDetailToStringBuilder(System.Text.StringBuilder sb)
		{
			var status = Status;
			if (status == DiagStatus.Started || status == DiagStatus.StartedWithWarnings || status == DiagStatus.StartFailed || status == DiagStatus.Stopped)
			{
				// Unlike the data point version, this has no leading phase or parentheses, and it
				// writes nothing while Starting or Stopping.
				sb.AppendFormat("Items(Started: {0}, Warnings: {1}, Errors: {2})", 
					m_StartedSubItems == null ? 0 : m_StartedSubItems.Count, 
					m_Warnings == null ? 0 : m_Warnings.Count,
					m_Errors == null ? 0 : m_Errors.Count);
			}
		}

		protected override void AddChildrenToStringBuilder(System.Text.StringBuilder sb, DiagSerializationParams serializationParams)
		{
		}

		protected override void AddChildrenToResponse(System.Xml.XmlTextWriter xml, DiagSerializationParams serializationParams)
		{
		}
	}

}
