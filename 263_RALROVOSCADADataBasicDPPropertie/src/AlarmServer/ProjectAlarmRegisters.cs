/*
 * Keeps one ProjectAlarmRegister per project id in a dictionary guarded by a lock on that
 * dictionary. It routes project lifecycle steps and alarm-settings property changes to the
 * matching register. A register must be added before properties of that project are added or
 * removed, since those calls throw when none exists. ActivateRegister starts communication,
 * SetStopRequest signals a stop, and WaitToStopAsync shuts down and disposes the register, but
 * only while the parent diag reports stopping. Removing the dictionary entry is a separate step,
 * RemoveAlarmRegister_ThreadSafe.
 */
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
	internal class ProjectAlarmRegisters
	{
		private Dictionary<Guid, ProjectAlarmRegister> m_Registers;

		/// <summary>
		/// Static, and null when no logger factory is set, which is why every use goes through ?.
		/// </summary>
		private static ILogger m_Logger = Shared.ScadaServerTraceSource.LoggerFactory?.CreateLogger<ProjectAlarmRegisters>();


		public ProjectAlarmRegisters()
		{
			m_Registers = new Dictionary<Guid, ProjectAlarmRegister>();
		}

		public void AddAlarmRegister_ThreadSafe(Project project, ProjectAlarmServerConfiguration alarmConfiguration,
		string alarmSubmitterInstanceId, string alarmSubmitterInstanceName)
		{
			if (project == null) throw new ArgumentNullException(nameof(project));

			try
			{
				lock (m_Registers)
				{
					// A second add for the same project id keeps the existing register and ignores
					// the new configuration and submitter details.
					if (!m_Registers.TryGetValue(project.Id, out var existingProjectAlarmRegister))
					{
						var newProjectAlarmRegister = new ProjectAlarmRegister(project, alarmConfiguration, alarmSubmitterInstanceId, alarmSubmitterInstanceName);
						m_Registers.Add(project.Id, newProjectAlarmRegister);
					}
				}
			}
			catch (Exception exc)
			{
				// Rewraps any failure, including one from the ProjectAlarmRegister constructor,
				// keeping the original as the inner exception.
				throw new Exception($"Failed adding Alarm Server register. {exc.Message}", exc);
			}
		}

		/// <summary>
		/// Unlike adding, failures here are logged and not rethrown. The entry is removed without
		/// Dispose being called in this method.
		/// </summary>
		internal void RemoveAlarmRegister_ThreadSafe(Project project)
		{
			if (project == null) throw new ArgumentNullException(nameof(project));

			try
			{
				lock (m_Registers)
				{
					if (m_Registers.ContainsKey(project.Id))
					{
						m_Registers.Remove(project.Id);
					}
				}
			}
			catch (Exception exc)
			{
				m_Logger?.LogError("Removing Alarm server register (project: {0}) : {1}", project.Name, exc);
			}
		}

		public void AddProperty_ThreadSafe(AlarmServerSettingsValueProperty valueProperty)
		{
			// Routes by the owning project of the property's data point, so the property must
			// already belong to a data point in a project.
			var projectId = valueProperty.ParentDataPoint.ParentProject.Id;

			lock (m_Registers)
			{
				if (m_Registers.TryGetValue(projectId, out var register))
				{
					// Runs while m_Registers is still locked, so the register's own data point and
					// queue locks are taken inside this lock.
					register.AddProperty_LocksDpLockAndAlarmQueueLock(valueProperty);
				}
				else
				{
					// No register for this project means AddAlarmRegister_ThreadSafe was not
					// called for it first.
					throw new DiagSkippingException("AlarmServer register problem");
				}
			}
		}

		public void RemoveProperty_ThreadSafe(AlarmServerSettingsValueProperty valueProperty)
		{
			var projectId = valueProperty.ParentDataPoint.ParentProject.Id;

			lock (m_Registers)
			{
				if (m_Registers.TryGetValue(projectId, out var register))
				{
					register.RemoveProperty_LocksDpLockAndAlarmQueueLock(valueProperty);
				}
				else
				{
					throw new DiagSkippingException("Alarm server register problem");
				}
			}
		}

		internal void ActivateRegister(ProjectStartingParams startingParams)
		{
			lock (m_Registers)
			{
				if (m_Registers.TryGetValue(startingParams.Project.Id, out var register))
				{
					// Runs inside the dictionary lock. A project without a register is skipped
					// silently.
					register.StartCommunicationWithAlarmServer(startingParams);
				}
			}
		}

		internal void SetStopRequest(Project project)
		{
			ProjectAlarmRegister register;
			lock (m_Registers)
			{
				// Holds the lock only for the lookup. The stop request below runs outside it, and
				// a missing register is a silent no-op.
				m_Registers.TryGetValue(project.Id, out register);
			}

			register?.SetStopRequest();
		}

		internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
		{
			// Outside the stopping phase the whole method does nothing, including the null check
			// on the project.
			if (stoppingParams.ParentDiag.IsStopping())
			{
				if (stoppingParams.Project == null) throw new ArgumentNullException("project");

				ProjectAlarmRegister register;

				// Lookup only; the awaited shutdown runs outside the lock, since a lock cannot
				// span an await.
				lock (m_Registers)
				{
					m_Registers.TryGetValue(stoppingParams.Project.Id, out register);
				}

				if (register != null)
				{
					try
					{
						await register.ShutDownAsync(stoppingParams);
					}
					finally
					{
						// Runs even if shutdown throws. The dictionary entry stays until
						// RemoveAlarmRegister_ThreadSafe is called.
						register.Dispose();
					}
				}
			}
		}
	}
}
