using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
    /// <summary>
    /// Class for access to scripting functionality in 2.0 environment
    /// </summary>
    internal class ScriptingInfrastructure
    {
        /// <summary>
        /// Key under which the single instance is kept in the server's volatile storage, together
        /// with the library guid; the lookup below needs the same pair.
        /// </summary>
        internal const string KernelStorageId = "ScriptingInfrastructure";

        private IServerEnvironment m_ServerEnvironment;
        private ProjectScriptEnvironments m_ProjectScriptEnvironments;

        /// <summary>
        /// Returns null when the environment is null, when nothing is stored under the key, or when
        /// the stored object is of another type.
        /// </summary>
        internal static ScriptingInfrastructure GetScriptingInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
        {
            // access to scripting infrastructure is possible through server's volatile storage
            if (serverEnvironment != null)
                return serverEnvironment.VolatileStorage.GetFromVolatileStorage(LegacyCoresLibrary.m_LibraryGuid, KernelStorageId) as ScriptingInfrastructure;
            return null;
        }

        public ScriptingInfrastructure(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;
            // The constructor throws on a null environment, because EventSystemRegister is read
            // here.
            m_ProjectScriptEnvironments = new ProjectScriptEnvironments(serverEnvironment.EventSystemRegister);
        }

        /// <summary>
        /// Thread safety comes from ProjectScriptEnvironments; this class adds no locking of its
        /// own.
        /// </summary>
        internal void AddProjectScriptEnvironment_ThreadSafe(Project project, RunCommand runCommand)
        {
            m_ProjectScriptEnvironments.AddProjectScriptEnvironment_ThreadSafe(project, runCommand);
        }

        internal void RemoveProjectScriptEnvironment_ThreadSafe(Project project)
        {
            m_ProjectScriptEnvironments.RemoveProjectScriptEnvironment_ThreadSafe(project);
        }

        /// <summary>
        /// A project with no script environment is skipped without error, so the hook calls below
        /// are no-ops for projects without a script.
        /// </summary>
        internal void ExecuteOnRunFunction(Guid projectId)
        {
            // get script executor of project and call the OnRun function of that project's script
            ProjectScriptEnvironment scriptEnvironment = m_ProjectScriptEnvironments.GetProjectScriptEnvironment(projectId);
            if (scriptEnvironment != null)
                scriptEnvironment.ExecuteOnRunMethod();
        }

        internal void ExecuteOnStopFunction(Guid projectId)
        {
            // get script executor of project and call the OnStop function of that project's script
            ProjectScriptEnvironment scriptEnvironment = m_ProjectScriptEnvironments.GetProjectScriptEnvironment(projectId);
            if (scriptEnvironment != null)
                scriptEnvironment.ExecuteOnStopMethod();
        }

        internal void ExecuteOnRunCycleBeginFunction(Guid projectId)
        {
            // get script executor of project and call the OnRunCycleBegin function of that project's script
            ProjectScriptEnvironment scriptEnvironment = m_ProjectScriptEnvironments.GetProjectScriptEnvironment(projectId);
            if (scriptEnvironment != null)
                scriptEnvironment.ExecuteOnRunCycleBeginMethod();
        }

        internal void ExecuteOnRunCycleEndFunction(Guid projectId)
        {
            // get script executor of project and call the OnRunCycleEnd function of that project's script
            ProjectScriptEnvironment scriptEnvironment = m_ProjectScriptEnvironments.GetProjectScriptEnvironment(projectId);
            if (scriptEnvironment != null)
                scriptEnvironment.ExecuteOnRunCycleEndMethod();
        }

    }

}
