using System;
using System.Diagnostics;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;

namespace RALROVO.SCADA.Server.Data
{
	/// <summary>
	/// Represents active project inside kernel.
	/// </summary>
	internal class ProjectRuntime
	{
		/// <summary>
		/// Gets the kernel.
		/// </summary>
		/// <value>The kernel.</value>
		public KernelImplementation Kernel
		{
			get { return m_Kernel; }
		}
		/// <summary>
		/// Gets the name of the project.
		/// </summary>
		/// <value>The name of the project.</value>
		public string Name
		{
			get { return m_Project.Name; }
		}
		/// <summary>
		/// Gets the project.
		/// </summary>
		/// <value>The project.</value>
        public Project Project
        {
            get { return m_Project; }
        }
		/// <summary>
		/// Gets the data points collection runtime.
		/// </summary>
		/// <value>The data points collection runtime.</value>
		internal DataPointCollectionRuntime DataPointsRuntime
		{
			get { return m_DataPoints; }
		}
		/// <summary>
		/// Reference to the project.
		/// </summary>
        private Project m_Project;
		/// <summary>
		/// Object for data points collection runtime.
		/// </summary>
		private DataPointCollectionRuntime m_DataPoints;
		/// <summary>
		/// Kernel instance.
		/// </summary>
		private KernelImplementation m_Kernel;
		/// <summary>
		/// Multithreading tasks register.
		/// </summary>
		private TaskRegister m_TaskRegister;
		/// <summary>
		/// Project info record.
		/// </summary>
		private ActiveProjectInfo m_ProjectInfo;
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectRuntime"/> class.
		/// </summary>
		/// <param name="projectInfo">The project info.</param>
		/// <param name="project">The project.</param>
		/// <param name="kernel">The kernel.</param>
		public ProjectRuntime(ActiveProjectInfo projectInfo, Project project, KernelImplementation kernel)
		{
			// All three are required; a null in any of them fails here rather than later in a
			// property or start/stop call.
			if (projectInfo == null || project == null || kernel == null) throw new ArgumentNullException("ProjectRuntime.ctor()");
			m_ProjectInfo = projectInfo;
			m_Project = project;
			m_Kernel = kernel;
			m_TaskRegister = new TaskRegister();
			// The data point runtime is built once from the project passed here, so replacing the
			// project later does not rebuild it.
			m_DataPoints = new DataPointCollectionRuntime(m_Kernel, this, project.DataPointsCollection);
		}
		/// <summary>
		/// Resets the project after re-loading.
		/// This method is executed after the project data are written to file.
		/// </summary>
		/// <param name="project">The project.</param>
		internal void ResetProject_ReqProjectDataWriteLock(Project project)
		{
			// Only the project reference is swapped; the data point runtime and task register keep
			// the objects they were created with.
			m_Project = project;
		}
		/// <summary>
		/// Gets or sets the status of the project.
		/// </summary>
		/// <value>The status of the project.</value>
		internal ProjectStatus ProjectStatus_ReqProjectDataWriteLock_ForWrite
		{
			// Reading the status needs only the read lock, while writing it passes the current
			// project along with the new status.
			get { return m_ProjectInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock; }
			set { m_ProjectInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(value, this.m_Project); }
		}		
		/// <summary>
		/// Gets the task register.
		/// </summary>
		/// <value>The task register.</value>
		internal TaskRegister TaskRegister
		{
			get { return m_TaskRegister; }
		}
		/// <summary>
		/// Sets the start signal.
		/// </summary>
		/// <param name="runCommand">The run command.</param>
		/// <param name="acceptingDataMode"></param>
		/// <param name="timeLimitUtc"></param>
		internal void SetStartSignal_ReqProjectDataWriteLock(RunCommand runCommand, DateTime timeLimitUtc, bool acceptingDataMode = false)
		{
			// A loaded project that does not run is Stopped (no bit), so only acceptingDataMode adds
			// a flag to check: AcceptingNewData.
			m_ProjectInfo.CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus.Stopped | (acceptingDataMode ? ProjectStatus.AcceptingNewData : ProjectStatus.Stopped));
			// LocalStart (run) is the only accepted command; any other value throws after the status
			// check but before the status is changed.
			if (runCommand == RunCommand.LocalStart)
			{
				// Starting is added to the same flags that were just checked, so the loaded
				// and data-receiving state is kept.
				m_ProjectInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(ProjectStatus.Starting | ProjectStatus.Stopped | (acceptingDataMode ? ProjectStatus.AcceptingNewData : ProjectStatus.Stopped), this.m_Project);
			}
			else
			{
				throw new ArgumentException("Invalid specification of runCommand: " + runCommand);
			}
            // The kernel is told to start only after the status is set to StartPending. The
            // diagnostics lookup by project id is expected to have an entry for this project.
            var startingParams = new ProjectStartingParams(ProjectStartingPhase.StartRequested, this.Project,this.Kernel, timeLimitUtc, Kernel.DiagScada.Projects[this.Project.Id]);
		    m_Kernel.ProjectStarting(startingParams);
		}
		/// <summary>
		/// Sets the stop signal.
		/// </summary>
		internal void SetStopSignal_ReqProjectDataWriteLock(DateTime timeLimitUtc)
		{
			// A stop is only accepted from the Running state.
			m_ProjectInfo.CheckProjectStatus_ReqProjectDataWriteLock(ProjectStatus.LocalRun);
			var loadStatus = m_ProjectInfo.ProjectStatus_UseSetPropertyForAssignment_ReqProjectDataReadLock;
			// StopPending is ORed into the current flags instead of replacing them, so Running
			// stays set until the kernel finishes stopping.
			ProjectStatus setLoadStatus = loadStatus | ProjectStatus.Stopping;
			m_ProjectInfo.SetProjectStatus_UseSetPropertyForAssignment_ReqProjectDataWriteLock(setLoadStatus, Project);
			// This uses the project id from the info record, while the start path uses Project.Id.
			m_Kernel.ProjectStopping(new ProjectStoppingParams(ProjectStoppingPhase.StopRequested, this.Project, this.Kernel, timeLimitUtc, this.Kernel.DiagScada.Projects[this.m_ProjectInfo.ProjectId]));
		}
		/// <summary>
		/// Executes the actions.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <param name="actions">The actions.</param>
		/// <param name="rightsTable">The rights table.</param>
		/// <param name="principal">The principal.</param>
		/// <returns>Result of the operation; guids of set-properties (and also set-and-write-properties) operations.</returns>
		internal IRalrovoSerializable ExecuteActions_ReqProjectDataReadLock(ProjectStatus status, ActionDefinitions actions, GenericEffectiveRightsTable rightsTable, PrincipalBase principal)
		{
			try
			{
				// Every exception is traced on the engine source and then thrown again to the
				// caller.
				return m_DataPoints.ExecuteActions(status, actions, rightsTable, principal);
			}
			catch (Exception ex)
			{
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, @"Exception during ExecuteActions: {0}", ex);
				throw ex;
			}
		}

		/// <summary>
		/// This method directly sets the properties, albeit without executing the property-specific pre-action
		/// logic, which is normally invoked by the regular Set pseudo-action. 
		/// The purpose of this method is to support the SET pseudo-action, which has no means of carrying out
		/// its job by itself. Using the pre-action logic in this case results in recursion - the pre-action
		/// logic invokes this method again.
		/// </summary>
		/// <param name="dataPointValues"></param>
		/// <param name="rightsTable"></param>
		internal void SetPropertiesDirectly_ReqProjectDataReadLock(DataPointValues dataPointValues, GenericEffectiveRightsTable rightsTable)
		{
			try
			{
				m_DataPoints.SetPropertiesDirectly(dataPointValues, rightsTable);
			}
			catch (Exception ex)
			{
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during SetPropertiesDirectly: {0}", ex);
				throw ex;
			}
		}

		/// <summary>
		/// The result maps each alarm operation id to whether it succeeded and, if it failed, its
		/// exception.
		/// </summary>
		internal System.Collections.Generic.Dictionary<Guid, Tuple<bool, Exception>> ExecuteAlarmOperations_ReqProjectDataReadLock(ProjectStatus projectStatus, AlarmOperations alarmOperations, GenericEffectiveRightsTable rightsTable, IRalrovoIdentity identity)
		{
			try
			{
				return m_DataPoints.ExecuteAlarmOperations(projectStatus, alarmOperations, rightsTable, identity, m_Kernel.EventSystemRegister);
			}
			catch (Exception ex)
			{
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, @"Exception during ExecuteAlarmOperations: {0}", ex);
				throw ex;
			}
		}

		internal void SetProjectPriorityRefresh_ReqProjectDataReadLock(Guid[] dpIds, GenericEffectiveRightsTable rightsTable)
		{
			// A null or empty id list is rejected before any data point is touched.
			if (dpIds == null) throw new ArgumentNullException("dpIds");
			if (dpIds.Length == 0) throw new ArgumentException($"No dpIds defined");

			try
			{
				m_DataPoints.SetProjectPriorityRefresh(dpIds, rightsTable);
			}
			catch (Exception ex)
			{
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, @"Exception during SetProjectPriorityRefresh: {0}", ex);
				throw ex;
			}
		}


	}
}
