/*
 * Keeps one ProjectScriptEnvironment per project id, guarded by a lock on the dictionary itself.
 * An environment is compiled outside the lock and added only after compilation succeeds, so a
 * failed build leaves nothing registered. Removal takes the entry out under the lock and destroys
 * it outside. Lookups return null for unknown ids.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
    class ProjectScriptEnvironments
    {
        private IEventSystemRegister m_EventSystemRegister;
        private Dictionary<Guid, ProjectScriptEnvironment> m_Environments;

        public ProjectScriptEnvironments(IEventSystemRegister eventSystemRegister)
        {
            m_EventSystemRegister = eventSystemRegister;
            m_Environments = new Dictionary<Guid, ProjectScriptEnvironment>();
        }
        internal void AddProjectScriptEnvironment_ThreadSafe(Project project, RunCommand runCommand)
        {
            ProjectScriptEnvironment projEnv = new ProjectScriptEnvironment(project, m_EventSystemRegister, runCommand);
            projEnv.CreateAndCompileSource(); //can throw exception

            lock (m_Environments)
            {
                // Dictionary.Add throws if the project id is already registered, even though the
                // new environment has already been compiled.
                m_Environments.Add(project.Id, projEnv);
            }
        }

        internal void RemoveProjectScriptEnvironment_ThreadSafe(Project project)
        {
            ProjectScriptEnvironment projEnv;

            lock (m_Environments)
            {
                if (m_Environments.TryGetValue(project.Id, out projEnv))
                    m_Environments.Remove(project.Id);
            }

            // An unknown project id leaves projEnv null, making removal a no-op.
            if (projEnv != null)
            {
                projEnv.Destroy();
                projEnv = null;
            }
        }

        internal ProjectScriptEnvironment GetProjectScriptEnvironment(Guid projectId)
        {
            ProjectScriptEnvironment env;
            lock (m_Environments)
            {
                if (m_Environments.TryGetValue(projectId, out env))
                    return env;
            }

            return null;
        }
    }
}
