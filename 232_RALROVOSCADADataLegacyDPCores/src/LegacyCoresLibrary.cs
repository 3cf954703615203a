/*
 * Registers the legacy script core type and ties each project's script environment to the server's
 * project lifecycle. LibraryLoaded creates one ScriptingInfrastructure and also stores it in
 * volatile storage under the library GUID. Every later hook uses that instance, so LibraryLoaded
 * must run first. On start, the environment is built before the project starts and its OnRun
 * script runs after. On stop, OnStop runs first and the environment is removed afterwards. Each
 * step reports to the "Scripting" diagnostic sub-plugin, whose phase decides whether later steps
 * run, and each actualization cycle forwards to the cycle-begin and cycle-end scripts.
 */
using RALROVO.Core.Persistence;
using RALROVO.SCADA.Data.LegacyDPCores.Scripting;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using System;

namespace RALROVO.SCADA.Data.LegacyDPCores
{
    public class LegacyCoresLibrary : ModuleLibrary<DPCoreDescription>
    {
        /// <summary>Library Id</summary>
        internal static readonly Guid m_LibraryGuid = new Guid("D613A9D0-D560-469A-9CFB-E97B20B16038");

        #region Storage keys

        /// <summary>
        /// Keys into the project's data-point key-value storage, from which
        /// ProjectScriptEnvironment reads the parts of the generated script; the imports and
        /// reference-assembly values are ';'-separated lists.
        /// </summary>
        public const string GLOBALS_KEY = "ScriptingGlobals";
        public const string IMPORTS_KEY = "ScriptingImports";
        public const string ON_ACT_CYCLE_BEGIN_KEY = "ScriptingOnActCycleBegin";
        public const string ON_ACT_CYCLE_END_KEY = "ScriptingOnActCycleEnd";
        public const string ON_RUN_KEY = "ScriptingOnRun";
        public const string ON_STOP_KEY = "ScriptingOnStop";
        public const string REF_ASSEMBLIES_KEY = "ScriptingRefAssemblies";

        #endregion Storage keys

        #region Xml namespaces

        /// <summary>Xml namespace</summary>
        public const string LegacyCoresXmlNamespace = "http://dev.jalmedor.eu/scada/datapoints/legacy-cores";

        #endregion Xml namespaces

        /// <summary>
        /// Created once in LibraryLoaded and shared by all projects; the start, stop and cycle
        /// hooks below use it without creating it themselves.
        /// </summary>
        ScriptingInfrastructure m_ScriptingInfrastructure;

        /// <summary>
        /// Name of the diagnostic sub-plugin under the parent diagnostics that all four start and
        /// stop steps report to and read their phase from.
        /// </summary>
        private const string PlugName_Scripting = "Scripting";

        public LegacyCoresLibrary() : base("Legacy datapoint cores library")
        {
            // The legacy script core is the only module description this library adds.
            this.m_ModuleDescriptions.Add(new LegacyScriptDescription());
        }

        public override Guid LibraryGuid
        {
            get
            {
                return m_LibraryGuid;
            }
        }

        public override void LibraryLoaded(IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
            {
                this.m_ScriptingInfrastructure = new ScriptingInfrastructure(serverEnvironment);
                // The same instance becomes reachable through volatile storage under the library
                // GUID and the name "ScriptingInfrastructure".
                serverEnvironment.VolatileStorage.AddToVolatileStorage(m_LibraryGuid, "ScriptingInfrastructure", this.m_ScriptingInfrastructure);
            }
        }

        /// <summary>
        /// Called when project is starting.
        /// </summary>
        /// <param name="startingParams">Information about starting parameters</param>
        public override void ProjectStarting(ProjectStartingParams startingParams)
        {
            // Phases other than the two handled here are ignored.
            switch (startingParams.Phase)
            {
                case ProjectStartingPhase.BeforeProjectStarted:
                    BeforeProjectStarted(startingParams, RunCommand.RunStart);
                    break;

                case ProjectStartingPhase.AfterProjectStarted:
                    ProjectStarted(startingParams, RunCommand.RunStart);
                    break;
            }
        }

        /// <summary>
        /// Status is set to Ok before the build so that an exception during compilation overrides
        /// it with Alert. The phase becomes Starting only when the build succeeds, and that phase
        /// is what lets ProjectStarted run OnRun later.
        /// </summary>
        private void BeforeProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            var batchFileDiag = ((DiagPlugin)startingParams.ParentDiag).SubPlugins[PlugName_Scripting];

            try
            {
                batchFileDiag.SetStatus(DiagStatus.Ok);
                m_ScriptingInfrastructure.AddProjectScriptEnvironment_ThreadSafe(startingParams.Project, runCommand);
                batchFileDiag.Phase = DiagPluginPhase.Starting;
                batchFileDiag.Stopwatch_Stop();
            }
            catch (Exception ex)
            {
                batchFileDiag.SetStatus(DiagStatus.Alert, ex);
            }
        }

        /// <summary>
        /// Runs OnRun only if BeforeProjectStarted left the sub-plugin Starting, so a project whose
        /// environment failed to build never runs OnRun. Success moves it to Running with status
        /// Running; an exception sets Alert and leaves the phase at Starting.
        /// </summary>
        private void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            var batchFileDiag = ((DiagPlugin)startingParams.ParentDiag).SubPlugins[PlugName_Scripting];

            if (batchFileDiag.IsStarting())
            {
                try
                {
                    batchFileDiag.Stopwatch_Start();
                    m_ScriptingInfrastructure.ExecuteOnRunFunction(startingParams.Project.Id);
                    batchFileDiag.Phase = DiagPluginPhase.Running;
                    batchFileDiag.SetStatus(DiagStatus.Running);
                }
                catch (Exception ex)
                {
                    batchFileDiag.SetStatus(DiagStatus.Alert, ex);
                }
            }
        }

        /// <summary>
        /// Called before project is stoped.
        /// </summary>
        /// <param name="stoppingParams">Information about stopping parameters</param>
        public override void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            switch (stoppingParams.Phase)
            {
                case ProjectStoppingPhase.BeforeProjectStopped:
                    BeforeProjectStopped(stoppingParams);
                    break;

                case ProjectStoppingPhase.AfterProjectStopped:
                    ProjectStopped(stoppingParams);
                    break;
            }
        }

        /// <summary>
        /// Runs the project's OnStop script while the sub-plugin is stopping. An exception is only
        /// recorded as LogonlyError, so the stop sequence still reaches ProjectStopped.
        /// </summary>
        private void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            var batchFileDiag = ((DiagPlugin)stoppingParams.ParentDiag).SubPlugins[PlugName_Scripting];

            if (batchFileDiag.IsStopping())
            {
                try
                {
                    batchFileDiag.Stopwatch_Start();
                    this.m_ScriptingInfrastructure.ExecuteOnStopFunction(stoppingParams.Project.Id);
                    batchFileDiag.Stopwatch_Stop();
                }
                catch (Exception ex)
                {
                    batchFileDiag.SetStatus(DiagStatus.LogonlyError, ex);
                }
            }
        }

        /// <summary>
        /// Removes the project's environment once the project has stopped, then marks the
        /// sub-plugin Stopped and NotRunning. If removal throws, the error is only logged and the
        /// phase stays as it was.
        /// </summary>
        private void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            var batchFileDiag = ((DiagPlugin)stoppingParams.ParentDiag).SubPlugins[PlugName_Scripting];

            if (batchFileDiag.IsStopping())
            {
                try
                {
                    batchFileDiag.Stopwatch_Start();
                    m_ScriptingInfrastructure.RemoveProjectScriptEnvironment_ThreadSafe(stoppingParams.Project);
                    batchFileDiag.SetStatus(DiagStatus.Stopped);
                    batchFileDiag.Phase = DiagPluginPhase.NotRunning;
                }
                catch (Exception ex)
                {
                    batchFileDiag.SetStatus(DiagStatus.LogonlyError, ex);
                }
            }
        }

        /// <summary>
        /// Called at begin of actualization cycle.
        /// </summary>
        /// <param name="project">Current project.</param>
        /// <param name="serverEnvironment">Server Environment.</param>
        /// <returns>
        /// true, if actualization cycle should neglect waiting to approachInterval time
        /// </returns>
        public override bool ActualizationCycleBegin(Project project, IServerEnvironment serverEnvironment)
        {
            // The cycle-begin script is skipped when no server environment is passed; the method
            // returns true in every case.
            if (serverEnvironment != null)
            {
                m_ScriptingInfrastructure.ExecuteOnRunCycleBeginFunction(project.Id);
            }

            return true;
        }

        /// <summary>
        /// Same pattern for the cycle-end script, again returning true in every case.
        /// </summary>
        public override bool ActualizationCycleEnd(Project project, IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
            {
                this.m_ScriptingInfrastructure.ExecuteOnRunCycleEndFunction(project.Id);
            }

            return true;
        }
    }
}
