/*
 * Keeps one ProjectAlarmRegister per project Id in a dictionary, and every lookup or change locks
 * on that dictionary. AddAlarmRegister_ThreadSafe creates a project's register.
 * AddProperty_ThreadSafe and RemoveProperty_ThreadSafe route alarm-settings value properties to
 * the register of their data point's project. ActivateRegister starts communication with the alarm
 * server, while SetStopRequest and WaitToStopAsync shut the register down and dispose it. A
 * register must already exist before properties are routed to it, otherwise a
 * DiagSkippingException is thrown.
 */
using System;
using System.Collections.Generic;

using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    internal class ProjectAlarmRegisters
    {
        /// <summary>
        /// Keyed by project Id. The dictionary itself also serves as the lock object.
        /// </summary>
        private Dictionary<Guid, ProjectAlarmRegister> m_Registers;

        public ProjectAlarmRegisters()
        {
            m_Registers = new Dictionary<Guid, ProjectAlarmRegister>();
        }

        /// <summary>
        /// A second add for the same project returns silently and keeps the first register with its
        /// configuration. Any failure, including one from the register constructor, is rethrown as
        /// a new Exception whose message carries the original message and which keeps the original
        /// as its inner exception.
        /// </summary>
        public void AddAlarmRegister_ThreadSafe(Project project, ProjectAlarmServerConfiguration alarmConfiguration, string alarmSubmitterInstanceId, string alarmSubmitterInstanceName)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            try
            {
                lock (m_Registers)
                {
                    ProjectAlarmRegister register;
                    if (m_Registers.TryGetValue(project.Id, out register))
                    {
                        // Register already created.
                        return;
                    }

                    register = new ProjectAlarmRegister(project, alarmConfiguration, alarmSubmitterInstanceId, alarmSubmitterInstanceName);
                    m_Registers.Add(project.Id, register);
                }
            }
            catch (Exception x)
            {
                throw new Exception(string.Format("Failed adding Alarm Server register. {0}", x.Message), x);
            }
        }

        /// <summary>
        /// Only drops the dictionary entry, without stopping or disposing the register. A project
        /// with no entry is a no-op, and errors are traced instead of rethrown.
        /// </summary>
        internal void RemoveAlarmRegister_ThreadSafe(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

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
            catch (Exception x)
            {
                ScadaServerTraceSource.Engine.TraceEvent(
                     System.Diagnostics.TraceEventType.Error,
                     0,
                     "Removing Alarm server register (project: {0}) : {1}",
                     project.Name,
                     x);
            }
        }

        /// <summary>
        /// Finds the project through the property's data point. The register call runs while the
        /// dictionary lock is still held, so any locks it takes are acquired after that lock.
        /// </summary>
        public void AddProperty_ThreadSafe(AlarmServerSettingsValueProperty valueProperty)
        {
            Guid projectId = valueProperty.ParentDataPoint.ParentProject.Id;

            lock (m_Registers)
            {
                ProjectAlarmRegister register;
                if (m_Registers.TryGetValue(projectId, out register))
                {
                    register.AddProperty_LocksDpLockAndAlarmQueueLock(valueProperty);
                    return;
                }

                // Reached only when the project has no register, for example when properties are
                // added before AddAlarmRegister_ThreadSafe has run.
                throw new DiagSkippingException("AlarmServer register problem");
            }
        }

        public void RemoveProperty_ThreadSafe(AlarmServerSettingsValueProperty valueProperty)
        {
            Guid projectId = valueProperty.ParentDataPoint.ParentProject.Id;

            lock (m_Registers)
            {
                ProjectAlarmRegister register;
                if (m_Registers.TryGetValue(projectId, out register))
                {
                    register.RemoveProperty_LocksDpLockAndAlarmQueueLock(valueProperty);
                    return;
                }

                throw new DiagSkippingException("Alarm server register problem");
            }
        }

        /// <summary>
        /// A project without a register is silently ignored.
        /// </summary>
        internal void ActivateRegister(ProjectStartingParams startingParams)
        {
            lock (m_Registers)
            {
                ProjectAlarmRegister theRegister;
                if (m_Registers.TryGetValue(startingParams.Project.Id, out theRegister))
                {
                    theRegister.StartCommunicationWithAlarmServer(startingParams);
                }
            }
        }

        /// <summary>
        /// The register is looked up under the lock, but SetStopRequest is called after the lock is
        /// released, so stopping does not hold the dictionary lock.
        /// </summary>
        internal void SetStopRequest(Project project)
        {
            ProjectAlarmRegister register;
            lock (m_Registers)
            {
                m_Registers.TryGetValue(project.Id, out register);
            }
            if (register != null)
            {
                register.SetStopRequest();
            }
        }

        /// <summary>
        /// Does nothing unless the parent diagnostics report that the project is stopping. Only
        /// after that check does a null project throw ArgumentNullException.
        /// </summary>
        internal async System.Threading.Tasks.Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
            if (!stoppingParams.ParentDiag.IsStopping())
            {
                // We don't kill the communication directlly from the engine.
                return;
            }

            if (stoppingParams.Project == null)
            {
                throw new ArgumentNullException("project");
            }

            // The register is fetched under the lock and shut down outside it, because C# does not
            // allow await inside a lock block.
            ProjectAlarmRegister register;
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
                    // The register is disposed even when ShutDownAsync throws. It stays in the
                    // dictionary until RemoveAlarmRegister_ThreadSafe drops it.
                    register.Dispose();
                }
            }
        }
    }
}
