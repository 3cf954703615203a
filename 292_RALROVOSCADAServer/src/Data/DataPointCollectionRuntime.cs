/*
 * Runs the data points of one project. The constructor wraps each configured data point in a
 * DataPointRuntime, and DoLocalRun, once the start task schedules it, evaluates them in order and
 * publishes statistics for each cycle to the project. The static start and stop tasks drive a set
 * of projects through kernel phases in lockstep. They use each project's diagnostic objects both
 * to report progress and to decide which projects and data points take part in each later step.
 * Client requests for actions, direct value writes, alarm operations and priority refresh are
 * checked against the caller's rights table on the original data points. One flag guarded by a
 * lock keeps an evaluation cycle and the draining of the deferred action queue from running at the
 * same time, and each cycle drains the queue when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.Core.Nt;
using RALROVO.Core.Extensions;
using RALROVO.Core.Time;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Collections;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Diagnostics;
using System.Globalization;

namespace RALROVO.SCADA.Server.Data
{
    using RALROVO.Core.Configuration;
    using RALROVO.Core.Multithreading;
    using RALROVO.SCADA.Shared.Plugins.DataPoints;
    using RALROVO.SCADA.Shared.Plugins.DPProperties;
    using RALROVO.SCADA.Shared.Plugins.Modules;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Obsahuje bežící datový bod v rámci projektů.
    /// </summary>
    internal class DataPointCollectionRuntime
    {
        // minimální cyklická perioda vyhodnocování projektu 
        private static readonly TimeSpan m_MinimalProjEvalPeriod = TimeSpan.FromMilliseconds(AppSettingsGetter.GetInt32("MinimalProjEvalPeriod", 1000, 0, Int32.MaxValue));

        /// <summary>
        /// Set after the first evaluation cycle in which any data point threw; nothing in this
        /// class clears it. With LogOnlyFirstProjectEvaluationProblem on, it suppresses error
        /// logging in all later cycles.
        /// </summary>
        private volatile bool m_HasLocalRunException;
        /// <summary>
        /// Counts entered evaluation cycles. It is incremented before any data point runs, so the
        /// first cycle is 1. Together with the every-Xth-cycle settings it decides which data
        /// points run in a cycle.
        /// </summary>
        private int m_LocalRunCycles;
        internal const int NumberOfDPRunsBetweenPause = 1000;
        internal const int PauseTimeoutBetweenRuns = 100;

        /// <summary>
        /// True while either DoLocalRun or ExecuteWaitingActions owns the project's data points; it
        /// is read and written only under m_IsLocalRunOrActionsRunningLock. A cycle that finds it
        /// set is skipped entirely. A drain that finds it set leaves the queued actions for a later
        /// call.
        /// </summary>
        private bool m_IsLocalRunOrActionsRunning_ReqLock;
        private object m_IsLocalRunOrActionsRunningLock;
        /// <summary>
        /// Fronta s požadavky na odložené vykonání akcí u datových bodů.
        /// </summary>
        private IActionsRegister m_ExecuteActionsQueue;

        /// <summary>
        /// Pole prvků, které umí vykonávat datový bod.
        /// </summary>
        private DataPointRuntime[] m_RunnableDataPoints;

        /// <summary>
        /// Pole datových bodů, které byly původně použity na začátku spouštění projektu.
        /// </summary>
        private DataPointsCollection m_OriginalDataPoints;

        /// <summary>
        /// Maps a data point Id to its runtime. It is built in the constructor, set to null when
        /// the project stops, and read by GetDpRuntime.
        /// </summary>
        private Dictionary<Guid, DataPointRuntime> m_IdToDpRuntimeMapping;

        /// <summary>
        /// Datový prvek pro periodické spouštění projektu.
        /// </summary>
        private PeriodicalRuntimeItem m_RuntimeItem;

        private ProjectRuntime m_ProjectRuntime;

        /// <summary>
        /// Kernel used for running actions and for ending each evaluation cycle; the cycle start
        /// goes through the project runtime's own Kernel instead.
        /// </summary>
        private KernelImplementation m_Kernel;

        /// <summary>
        /// The sleeper handle and the one-second time base are used only for the optional wait
        /// until the next whole minute before a cycle evaluates its data points.
        /// </summary>
        private AsyncSleep.Sleeper m_Sleeper;
        private AsyncSleep m_TimeBase1s;


        /// <summary>
        /// Builds one DataPointRuntime per data point, in the collection's order, which is also the
        /// order in which DoLocalRun evaluates them.
        /// </summary>
        public DataPointCollectionRuntime(KernelImplementation kernel, ProjectRuntime projectRuntime, DataPointsCollection dataPoints)
        {
            List<DataPointRuntime> dpRuns = new List<DataPointRuntime>();
            m_ProjectRuntime = projectRuntime;
            m_Kernel = kernel;
            m_OriginalDataPoints = dataPoints;
            m_Sleeper = new AsyncSleep.Sleeper();
            m_TimeBase1s = new AsyncSleep(TimeSpan.FromSeconds(1));

            foreach (var dp in dataPoints.DataPoints)
            {
                DataPointRuntime runtimedp = new DataPointRuntime(dp, projectRuntime, m_Kernel);
                dpRuns.Add(runtimedp);
            }
            m_RunnableDataPoints = dpRuns.ToArray();
            // DoLocalRun and ExecuteWaitingActions both lock on this object when they test or
            // change the running flag.
            m_IsLocalRunOrActionsRunningLock = new object();
            m_IsLocalRunOrActionsRunning_ReqLock = false;
            // Deferred actions land in this register when a data point core does not handle an
            // action itself. ExecuteWaitingActions later casts it back to ActionRegister to drain
            // it.
            m_ExecuteActionsQueue = new ActionRegister(ScadaServerTraceSource.LoggerFactory, 10);

            // ToDictionary rejects duplicate keys, so two data points with the same Id make the
            // constructor throw ArgumentException.
            m_IdToDpRuntimeMapping = m_RunnableDataPoints.ToDictionary(n => n.Id);
        }

        /// <summary>
        /// Body of one scheduled evaluation cycle, wrapped by the PeriodicalRuntimeItem created
        /// during start. It returns at once when local runs are switched off or when another cycle
        /// or an action drain holds the running flag, so overlapping calls never evaluate data
        /// points in parallel. Otherwise it evaluates each eligible data point and gathers
        /// statistics. It publishes them to the project and finally releases the flag and drains
        /// queued actions.
        /// </summary>
        private void DoLocalRun()
        {
            // The setting is read on every call, so local runs can be switched off by
            // configuration while the project keeps running. This return and the one below sit
            // outside the try, so they neither clear a flag they did not set nor drain actions.
            if (AppSettingsGetter.GetBool("DoProjectsLocalRun", true) == false)
            {
                return;
            }

            // Test-and-set under the lock: only the caller that changes the flag from false to
            // true goes on to evaluate.
            lock (m_IsLocalRunOrActionsRunningLock)
            {
                if (m_IsLocalRunOrActionsRunning_ReqLock)
                {
                    return;
                }
                m_IsLocalRunOrActionsRunning_ReqLock = true;
            }

            int dpCount = 0;
            int secDelayed = 0;

            try
            {
                // Upravím funkci na začátku každého cyklu projektového vyhodnocování
                m_ProjectRuntime.Kernel.ProjectActualizationCycleBegin(m_ProjectRuntime.Project);

                // The oldest time starts at the latest possible value and the newest at the
                // earliest, so any real timestamp compares as older and newer respectively. The
                // empty Guids mean no data point has been recorded yet.
                DynamicProjectStats projStats = new DynamicProjectStats
                {
                    OldestActTime = DateTimeHelper.UtcMax,
                    NewestActTime = DateTimeHelper.UtcMin,
                    OldestDpId = Guid.Empty,
                    NewestDpId = Guid.Empty,
                };

                m_LocalRunCycles++;

                DateTime startTime = DateTime.UtcNow;
                // Cut-off handed to each UpdateStats call, 15 minutes before the cycle start; for
                // example, a start at 10:30:00 gives 10:15:00.
                DateTime legalStatTime = startTime.AddMinutes(-15);

                // The array is null after the project has stopped. A cycle then still publishes
                // statistics with no data points counted.
                if (m_RunnableDataPoints != null)
                {
                    dpCount = m_RunnableDataPoints.Length;
                    bool anyLocalRunProblem = false;

                    // 25.4.18 #15994 Zapnuli jsme na každý projekt možnost spouštění vždy v náběhu t + 60 s.
                    if (AppSettingsGetter.GetBool("LocalRunForProjectStartEveryMinuteIn0s", false))
                    {
                        // Waits until the next whole minute: at second 45 the wait is 15 s, and at
                        // second 0 it is a full 60 s rather than zero. Wait() keeps the cycle from
                        // going on until the delay ends.
                        secDelayed = 60 - DateTime.UtcNow.Second;
                        // Asynchronní pauza, která nenechá vlákno uspat
                        m_TimeBase1s.Sleep(m_Sleeper, TimeSpan.FromSeconds(secDelayed)).Wait();
                    }

                    // Pokud je potřeba, lze pro některé projekty zpomalit vyhodnocování skriptů a dp.
                    int scriptDpLocalRunEveryXthCycle = AppSettingsGetter.GetInt32("ScriptDpLocalRunEveryXthCycle", 1, 1, Int32.MaxValue);
                    // Both settings default to 1 and are clamped to at least 1, so the modulo
                    // checks below never divide by zero.
                    int nonScriptDpLocalRunEveryXthCycle = AppSettingsGetter.GetInt32("NonScriptDpLocalRunEveryXthCycle", 1, 1, Int32.MaxValue);

                    for (int i = 0; i < dpCount; i++)
                    {
                        try
                        {
                            // A data point runs only on cycles whose count is a multiple of its
                            // kind's setting. With ScriptDpLocalRunEveryXthCycle = 3, script
                            // points run on cycles 3, 6 and 9, while non-script points with the
                            // default of 1 run every cycle. Skipped points add nothing to the
                            // statistics.
                            if ((m_RunnableDataPoints[i].IsScript == true && m_LocalRunCycles % scriptDpLocalRunEveryXthCycle != 0) ||
                                (m_RunnableDataPoints[i].IsScript == false && m_LocalRunCycles % nonScriptDpLocalRunEveryXthCycle != 0))
                            {
                                // Přeskočí se vyhodnocení datového bodu
                                continue;
                            }
                            // Every data point receives the same cycle start time, not the moment
                            // at which its own turn comes.
                            m_RunnableDataPoints[i].LocalRun(startTime);
                            m_RunnableDataPoints[i].UpdateStats(legalStatTime, ref projStats);
                        }
                        catch (Exception e)
                        {
                            // A throwing data point is counted by kind, and the first failing Id
                            // of each kind is kept. The loop then goes on with the next data
                            // point, so one failure does not end the cycle.
                            if (m_RunnableDataPoints[i].IsScript)
                            {
                                projStats.FailedScriptsCount++;
                                if (projStats.FirstFailedScriptDpId == Guid.Empty)
                                {
                                    projStats.FirstFailedScriptDpId = m_RunnableDataPoints[i].Id;
                                }
                            }
                            else
                            {
                                projStats.DpEvaluationProblemCount++;
                                if (projStats.FirstEvalProblemDpId == Guid.Empty)
                                {
                                    projStats.FirstEvalProblemDpId = m_RunnableDataPoints[i].Id;
                                }
                            }

                            anyLocalRunProblem = true;
                            // The setting is read at each failure. When it is on, errors are
                            // logged only while m_HasLocalRunException is still false. That flag
                            // is set only after the loop, so every failure of the first faulty
                            // cycle is logged and none from later cycles.
                            bool onlyFirstErrorToLog = AppSettingsGetter.GetBool("LogOnlyFirstProjectEvaluationProblem", false);
                            if ((onlyFirstErrorToLog && !m_HasLocalRunException) || !onlyFirstErrorToLog)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "[{3}]: Problem with DP run: {0}[{1}] ({2})", m_RunnableDataPoints[i].Name, m_RunnableDataPoints[i].Id, e.ToString(), m_ProjectRuntime.Name);
                            }
                        }
                    }

                    if (anyLocalRunProblem)
                    {
                        m_HasLocalRunException = true;
                    }
                }

                // Statistics are published twice: first with a preliminary duration that covers
                // only data point evaluation, then again after ProjectActualizationCycleEnd with a
                // duration that includes that call.
                projStats.LastRun = startTime;
                // Předběžná hodnota
                projStats.LastCycleDuration = DateTime.UtcNow - startTime;
                m_ProjectRuntime.Project.SetRuntimeStatus(projStats);

                // Upravím funkci na konci každého cyklu projektového vyhodnocování
                m_Kernel.ProjectActualizationCycleEnd(m_ProjectRuntime.Project);
                // Definitivní hodnota
                projStats.LastCycleDuration = DateTime.UtcNow - startTime;
                m_ProjectRuntime.Project.SetRuntimeStatus(projStats);
            }
            finally
            {
                // The flag must be cleared before ExecuteWaitingActions runs; that method takes
                // the same flag and would otherwise find it set and leave every queued action
                // waiting. Because this is in finally, the flag is released and the queue drained
                // even when evaluation setup or statistics publishing throws.
                lock (m_IsLocalRunOrActionsRunningLock)
                {
                    m_IsLocalRunOrActionsRunning_ReqLock = false;
                }
                ExecuteWaitingActions();
            }
        }




        /// <summary>
        /// Starts the given projects together in ordered steps: diagnostic setup, the kernel phase
        /// for data points, datax files and alarms, data point initialization, the kernel
        /// preparation phase, data point start, the kernel plugin and module phase, scheduling of
        /// DoLocalRun, and the kernel phase that enables the evaluation timer. Before each step a
        /// project is checked with IsStarting, so a project whose diagnostics leave the starting
        /// state drops out of all later steps. projectRuntimes is enumerated many times and must
        /// yield the same projects each time.
        /// </summary>
        internal static async Task ExecuteStartProjectBackgroundTask(
            IEnumerable<ProjectRuntime> projectRuntimes,
            KernelImplementation kernel,
            DateTime timeLimitUtc,
            IRalrovoIdentity identity)
        {
            try
            {
                foreach (ProjectRuntime projectRuntime in projectRuntimes)
                {
                    DiagProject diagProject = kernel.DiagScada.Projects[projectRuntime.Project.Id];

                    // Projects whose diagnostics already show Error are left as they are and are
                    // not prepared for starting here.
                    if (diagProject.Status != DiagStatus.Error)
                    {
                        diagProject.SetStatus(DiagStatus.InProgress);
                        diagProject.ExpectedStatus = DiagExpectedStatus.SuccessfullyStarted;
                        // CancelAfter passes the caller's time limit on to this project's
                        // diagnostics.
                        diagProject.CancelAfter = timeLimitUtc;

                        foreach (DataPointRuntime dpRuntime in projectRuntime.DataPointsRuntime.m_RunnableDataPoints)
                        {
                            diagProject.Datapoints[dpRuntime.Id].SetStatus(DiagStatus.InProgress);
                        }

                        diagProject.CorePlugins.SetStatus(DiagStatus.InProgress);
                        foreach (var corePlugin in kernel.DataPointCorePlugins.AvailableLibraries)
                        {
                            diagProject.CorePlugins[corePlugin.Name].SetStatus(DiagStatus.InProgress);
                        }

                        diagProject.PropertyPlugins.SetStatus(DiagStatus.InProgress);
                        foreach (var propertyPlugin in kernel.PropertyPlugins.AvailableLibraries)
                        {
                            diagProject.PropertyPlugins[propertyPlugin.Name].SetStatus(DiagStatus.InProgress);
                        }

                        diagProject.SystemModules.SetStatus(DiagStatus.InProgress);
                        foreach (var systemModule in kernel.SystemModules.AvailableLibraries)
                        {
                            diagProject.SystemModules[systemModule.Name].SetStatus(DiagStatus.InProgress);
                        }

                        diagProject.Tasks.SetStatus(DiagStatus.InProgress);
                    }
                }

                // One params object is shared by all projects and phases. Phase, Project and
                // ParentDiag are overwritten before each use, so each callee sees only the current
                // project and phase.
                ProjectStartingParams startingParams = new ProjectStartingParams(
                    ProjectStartingPhase.Start_DataPoints_DataxFiles_Setup_And_Alarms,
                    null,
                    kernel,
                    timeLimitUtc,
                    kernel.DiagScada.Projects);


                // 1. Nastavení Diag Projects + 2. Init (init core plugins)
                foreach (ProjectRuntime projectRuntime in projectRuntimes)
                {
                    // This first phase only waits, through kernel.WaitToCompleteStartingPhase, for
                    // each starting project in turn, and it completes before any data point is
                    // initialized.
                    if (kernel.DiagScada.Projects[projectRuntime.Project.Id].IsStarting())
                    {
                        startingParams.Project = projectRuntime.Project;
                        startingParams.ParentDiag = kernel.DiagScada.Projects[projectRuntime.Project.Id];

                        await kernel.WaitToCompleteStartingPhase(startingParams);
                    }
                }


                // DataPointRuntimes - InitForBackground

                foreach (ProjectRuntime projectRuntime in projectRuntimes)
                {
                    if (kernel.DiagScada.Projects[projectRuntime.Project.Id].IsStarting())
                    {
                        int countFailed = 0;

                        foreach (DataPointRuntime dpRuntime in projectRuntime.DataPointsRuntime.m_RunnableDataPoints)
                        {
                            DiagDatapoint diagDatapoint = kernel.DiagScada.Projects[projectRuntime.Project.Id].Datapoints[dpRuntime.Id];

                            try
                            {
                                diagDatapoint.SetStatus(DiagStatus.InProgress);

                                // A successful initialization moves the data point to
                                // StartInitializationPhase, which the start loop below requires; a
                                // false result counts as a failure.
                                if (dpRuntime.Initialize_RunsFromStartProjectBackgroundTask(RunCommand.StartProject))
                                {
                                    diagDatapoint.Phase = DiagDatapointPhase.StartInitializationPhase;
                                }
                                else
                                {
                                    ++countFailed;
                                    // Error is set only while the point is still InProgress, so a
                                    // status already set during initialization is not overwritten.
                                    if (diagDatapoint.Status == DiagStatus.InProgress)
                                    {
                                        diagDatapoint.SetStatus(DiagStatus.Error, null, "Start initialization failed.");
                                    }
                                }

                                diagDatapoint.Stopwatch_Stop();
                            }
                            catch (Exception e)
                            {
                                // An exception marks the data point as Error without counting it
                                // in countFailed, so the logged count covers only false results.
                                diagDatapoint.SetStatus(DiagStatus.Error, e);
                            }
                        }

                        // One error line per project sums up the failures, for example "for 2 of
                        // 40 datapoints".
                        if (countFailed > 0)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 77, "Failed starting initialization of project {0} for {1} of {2} datapoints.",
                                projectRuntime.Project.Id,
                                countFailed,
                                projectRuntime.DataPointsRuntime.m_RunnableDataPoints.Length);
                        }
                    }
                }


                // ParentDiag is reset to the project collection before each phase, because the
                // previous step left it pointing at one project's diagnostics.
                startingParams.Phase = ProjectStartingPhase.Start_Prepare_DataPoint_Evaluation_Timer_Setup_Behavior_Facility;
                startingParams.ParentDiag = kernel.DiagScada.Projects;
                await ExecuteKernelProjectStartingPhase(projectRuntimes, startingParams);


                // DataPointRuntimes - StartForBackground

                foreach (ProjectRuntime projectRuntime in projectRuntimes)
                {
                    if (kernel.DiagScada.Projects[projectRuntime.Project.Id].IsStarting())
                    {
                        foreach (DataPointRuntime dpRuntime in projectRuntime.DataPointsRuntime.m_RunnableDataPoints)
                        {
                            DiagDatapoint diagDatapoint = kernel.DiagScada.Projects[projectRuntime.Project.Id].Datapoints[dpRuntime.Id];

                            // Only points that are still starting and finished initialization are
                            // started, so points that failed or threw during initialization are
                            // skipped.
                            if (diagDatapoint.IsStarting() && diagDatapoint.Phase == DiagDatapointPhase.StartInitializationPhase)
                            {
                                try
                                {
                                    diagDatapoint.Stopwatch_Start();
                                    dpRuntime.Start_RunsFromStartProjectBackgroundTask(RunCommand.StartProject, diagDatapoint);
                                    diagDatapoint.Phase = DiagDatapointPhase.StartPhase;
                                    diagDatapoint.SetStatus(DiagStatus.Running);
                                }
                                catch (Exception e)
                                {
                                    diagDatapoint.SetStatus(DiagStatus.Error, e);
                                    // A data point whose start throws stays without StartPhase and
                                    // Running. The start loop goes on with the later points.
                                    continue;
                                }
                            }
                        }
                    }
                }


                startingParams.Phase = ProjectStartingPhase.Start_CorePlugins_PropertyPlugins_SystemModules_Setup_And_Starting_Tasks;
                startingParams.ParentDiag = kernel.DiagScada.Projects;
                await ExecuteKernelProjectStartingPhase(projectRuntimes, startingParams);


                // Signalizace DataPoints
                foreach (ProjectRuntime projectRuntime in projectRuntimes)
                {
                    if (kernel.DiagScada.Projects[projectRuntime.Project.Id].IsStarting())
                    {
                        TimeSpan suggestedEvalPeriod = projectRuntime.Project.SuggestedEvalPeriod;
                        // The evaluation period is the project's suggested period, but never below
                        // m_MinimalProjEvalPeriod (the MinimalProjEvalPeriod setting, 1000 ms by
                        // default). A suggestion of 500 ms yields 1000 ms, and one of 5 s stays 5
                        // s.
                        projectRuntime.DataPointsRuntime.m_RuntimeItem =
                            new PeriodicalRuntimeItem(
                                new RunningProjectDescriptor(projectRuntime.DataPointsRuntime.DoLocalRun),
                                suggestedEvalPeriod > m_MinimalProjEvalPeriod ? suggestedEvalPeriod : m_MinimalProjEvalPeriod);

                        // From here on the executor may call DoLocalRun. The stop task removes
                        // this same item by reference, so the field must keep it until then.
                        kernel.Data.RuntimeExecutor.AddForScheduling(projectRuntime.DataPointsRuntime.m_RuntimeItem);
                    }
                }


                startingParams.Phase = ProjectStartingPhase.Start_CorePlugins_PropertyPlugins_SystemModules_Enabling_Timer_Of_Evaluation;
                startingParams.ParentDiag = kernel.DiagScada.Projects;
                await ExecuteKernelProjectStartingPhase(projectRuntimes, startingParams);
            }
            catch (Exception e)
            {
                // After logging, the exception propagates to the caller once the finally block
                // below has reported each project.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception during starting project(s): {0}", e);

                throw;
            }
            finally
            {
                foreach (ProjectRuntime projectRuntime in projectRuntimes)
                {
                    DiagProject diagProject = kernel.DiagScada.Projects[projectRuntime.Project.Id];

                    // Only projects still starting are finalized. The group statuses are set to
                    // Running before the project itself, and the status read back afterwards
                    // decides the event: Running or CompletedWithWarnings produce a start event,
                    // any other value an error event.
                    if (diagProject.IsStarting())
                    {
                        diagProject.Datapoints.SetStatus(DiagStatus.Running);
                        diagProject.CorePlugins.SetStatus(DiagStatus.Running);
                        diagProject.PropertyPlugins.SetStatus(DiagStatus.Running);
                        diagProject.SystemModules.SetStatus(DiagStatus.Running);
                        diagProject.Tasks.SetStatus(DiagStatus.Running);
                        diagProject.SetStatus(DiagStatus.Running);

                        DiagStatus resultStatus = diagProject.Status;

                        // The duration is formatted in invariant culture with two decimals, for
                        // example 12.3456 s becomes "12.35"; it is "N/A" when the stopwatch gives
                        // no duration.
                        string durationValue =
                            diagProject.Stopwatch_GetDuration() is var duration && duration != null ? string.Format(CultureInfo.InvariantCulture, "{0:F2}", duration.Value.TotalSeconds) : "N/A";

                        if (resultStatus == DiagStatus.Running || resultStatus == DiagStatus.CompletedWithWarnings)
                        {
                            // The event record is built by a lambda, so the register decides when
                            // to create it; resultStatus and durationValue are captured as
                            // computed here.
                            kernel.EventSystemRegister.AddNewEvent(projectRuntime.Project.Id,
                                () => EventRecord.New(identity,
                                    "PROJECT_CONTROL",
                                    resultStatus == DiagStatus.CompletedWithWarnings ? "Project started with warnings. Duration: {0} s." : "Project started. Duration: {0} s.",
                                    durationValue));
                        }
                        else
                        {
                            kernel.EventSystemRegister.AddNewEvent(projectRuntime.Project.Id,
                                () => EventRecord.New(identity,
                                    "PROJECT_CONTROL_ERROR",
                                    "Start project failed. Final project status: {0}. Duration: {1} s.",
                                    resultStatus,
                                    durationValue));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs one kernel phase for all starting projects in two passes. It first calls
        /// ProjectStarting on each project's kernel, then awaits WaitToCompleteStartingPhase for
        /// each, so every project's phase is begun before the first wait. The shared params get the
        /// current project and its diagnostics before each call, and ParentDiag is left on the last
        /// project's diagnostics when the method returns.
        /// </summary>
        private static async Task ExecuteKernelProjectStartingPhase(
            IEnumerable<ProjectRuntime> projectRuntimes,
            ProjectStartingParams startingParams)
        {
            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                DiagProject diagProject = startingParams.ServerEnvironment.DiagScada.Projects[projectRuntime.Project.Id];

                if (diagProject.IsStarting())
                {
                    startingParams.Project = projectRuntime.Project;
                    startingParams.ParentDiag = diagProject;

                    projectRuntime.Kernel.ProjectStarting(startingParams);
                }
            }

            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                DiagProject diagProject = startingParams.ServerEnvironment.DiagScada.Projects[projectRuntime.Project.Id];

                // The starting check is repeated in the second pass, so a project that left the
                // starting state after its phase began is not waited on.
                if (diagProject.IsStarting())
                {
                    startingParams.Project = projectRuntime.Project;
                    startingParams.ParentDiag = diagProject;

                    await projectRuntime.Kernel.WaitToCompleteStartingPhase(startingParams);
                }
            }
        }


        /// <summary>
        /// Stops the given projects in ordered steps: the kernel phase for the evaluation timer and
        /// alarms, removal of DoLocalRun from scheduling and a wait for any running cycle, the
        /// kernel phase for core plugins and tasks, stopping of each data point, saving of current
        /// values, joining of the project's tasks, the final kernel phase, and status and event
        /// reporting. Later steps are filtered by IsStopping on the project, data point or task
        /// diagnostics. With isPartialRollback set, the same steps run but no stop or error event
        /// is written.
        /// </summary>
        internal static async Task ExecuteStopProjectBackgroundTask(
            IEnumerable<ProjectRuntime> projectRuntimes,
            KernelImplementation kernel,
            DateTime timeLimitUtc,
            bool isPartialRollback,
            IRalrovoIdentity identity)
        {
            ProjectStoppingParams stoppingParams = new ProjectStoppingParams(
                ProjectStoppingPhase.Stop_Evaluation_Timer_And_Alarms,
                null,
                kernel,
                timeLimitUtc,
                kernel.DiagScada.Projects);

            // Unlike the later steps, this first phase is waited on for every given project
            // without an IsStopping check, and only through WaitToCompleteStoppingPhase.
            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                DiagProject diagProject = kernel.DiagScada.Projects[projectRuntime.Project.Id];

                stoppingParams.Project = projectRuntime.Project;
                stoppingParams.ParentDiag = kernel.DiagScada.Projects[projectRuntime.Project.Id];

                await kernel.WaitToCompleteStoppingPhase(stoppingParams);
            }



            // Stop Executor!!
            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                // The item is removed from scheduling for all stopping projects before any wait,
                // so no new cycle begins while the waits below run.
                if (kernel.DiagScada.Projects[projectRuntime.Project.Id].IsStopping())
                {
                    kernel.Data.RuntimeExecutor.RemoveFromScheduling(projectRuntime.DataPointsRuntime.m_RuntimeItem);
                }
            }

            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                ProjectRuntime projRuntime = projectRuntime;
                DiagProject diagProject = kernel.DiagScada.Projects[projRuntime.Project.Id];

                // Waits for a cycle already in progress. This happens for every project, but the
                // field is cleared only for projects that are still stopping.
                await kernel.Data.RuntimeExecutor.WaitForFinish(projRuntime.DataPointsRuntime.m_RuntimeItem);

                if (diagProject.IsStopping())
                {
                    projRuntime.DataPointsRuntime.m_RuntimeItem = null;
                }
            }

            stoppingParams.Phase = ProjectStoppingPhase.Stop_CorePlugins_Stopping_Tasks;
            // ExecuteKernelProjectStoppingPhase casts ParentDiag to DiagProjects, so it must be
            // set to the collection before each phase.
            stoppingParams.ParentDiag = kernel.DiagScada.Projects;
            await ExecuteKernelProjectStoppingPhase(projectRuntimes, stoppingParams);



            // DataPointRuntimes - StopForBackground

            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                ProjectRuntime projRuntime = projectRuntime;
                DiagProject diagProject = kernel.DiagScada.Projects[projRuntime.Project.Id];

                // A null array means an earlier stop already released the data points; the data
                // point and save steps are then skipped for this project.
                if (projectRuntime.DataPointsRuntime.m_RunnableDataPoints != null)
                {
                    for (int i = 0; i < projectRuntime.DataPointsRuntime.m_RunnableDataPoints.Length; ++i)
                    {
                        DiagDatapoint diagDatapoint = diagProject.Datapoints[projectRuntime.DataPointsRuntime.m_RunnableDataPoints[i].Id];

                        if (diagDatapoint.IsStopping())
                        {
                            try
                            {
                                // A point already in the Stopped phase is not stopped again but
                                // still gets Stopped status. A throwing stop gives
                                // StoppedWithError, and the loop goes on with the next point.
                                if (diagDatapoint.Phase != DiagDatapointPhase.Stopped)
                                {
                                    projectRuntime.DataPointsRuntime.m_RunnableDataPoints[i].Stop_ReqProjectDataWriteLock(diagDatapoint);
                                    diagDatapoint.Phase = DiagDatapointPhase.Stopped;
                                }

                                diagDatapoint.SetStatus(DiagStatus.Stopped);
                            }
                            catch (Exception e)
                            {
                                diagDatapoint.SetStatus(DiagStatus.StoppedWithError, e);
                            }
                        }
                    }



                    // Na závěr - uložení hodnot do datax souboru
                    if (diagProject.IsStopping())
                    {
                        try
                        {
                            // Project datax info is removed both before the save and in finally,
                            // so it is gone whether the save succeeds or throws. The catch only
                            // logs, so a failed save does not end the stop.
                            kernel.Data.RemoveProjectDataxInfo(projRuntime.Project.Id);

                            // Current values are saved from the original data points together with
                            // their collection's data version.
                            await kernel.Data.SaveDataPointCurrentValuesAsync(
                                projRuntime.Project.Id,
                                projRuntime.DataPointsRuntime.m_OriginalDataPoints.DataVersion,
                                projRuntime.DataPointsRuntime.m_OriginalDataPoints.DataPoints.ToArray());
                        }
                        catch
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Failed to save datax file of just stopped project {0}.",
                                projRuntime.Project.Id);
                        }
                        finally
                        {
                            kernel.Data.RemoveProjectDataxInfo(projRuntime.Project.Id);
                        }


                        // After this, GetDpRuntime returns null and a later DoLocalRun finds no
                        // data points to evaluate.
                        projRuntime.DataPointsRuntime.m_IdToDpRuntimeMapping = null;
                        projRuntime.DataPointsRuntime.m_RunnableDataPoints = null;
                    }
                }
            }



            // Úkoly
            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                DiagTasks diagTasks = kernel.DiagScada.Projects[projectRuntime.Project.Id].Tasks;

                if (diagTasks.IsStopping())
                {
                    diagTasks.Stopwatch_Start();

                    try
                    {
                        // Waits for the project's registered tasks. An exception from the join
                        // marks the task diagnostics StoppedWithError instead of ending the stop.
                        await projectRuntime.TaskRegister.Join();
                        diagTasks.SetStatus(DiagStatus.Stopped);
                    }
                    catch (Exception e)
                    {
                        diagTasks.SetStatus(DiagStatus.StoppedWithError, e);
                    }
                }
            }


            stoppingParams.Phase = ProjectStoppingPhase.Stop_Behavior_Facility_DP_Evaluation_Variables;
            stoppingParams.ParentDiag = kernel.DiagScada.Projects;
            await ExecuteKernelProjectStoppingPhase(projectRuntimes, stoppingParams);

            // Each group and the project are set to Stopped only if they are still stopping, so an
            // error status reached earlier is kept. The status read back then decides between the
            // stop event and the error event.
            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                DiagProject diagProject = kernel.DiagScada.Projects[projectRuntime.Project.Id];

                if (diagProject.Datapoints.IsStopping())
                {
                    diagProject.Datapoints.SetStatus(DiagStatus.Stopped);
                }

                if (diagProject.CorePlugins.IsStopping())
                {
                    diagProject.CorePlugins.SetStatus(DiagStatus.Stopped);
                }

                if (diagProject.PropertyPlugins.IsStopping())
                {
                    diagProject.PropertyPlugins.SetStatus(DiagStatus.Stopped);
                }

                if (diagProject.SystemModules.IsStopping())
                {
                    diagProject.SystemModules.SetStatus(DiagStatus.Stopped);
                }

                if (diagProject.IsStopping())
                {
                    diagProject.SetStatus(DiagStatus.Stopped);
                }

                DiagStatus resultStatus = diagProject.Status;

                string durationValue =
                    diagProject.Stopwatch_GetDuration() is var duration && duration != null ? string.Format(CultureInfo.InvariantCulture, "{0:F2}", duration.Value.TotalSeconds) : "N/A";

                if (!isPartialRollback)
                {
                    if (resultStatus == DiagStatus.Stopped)
                    {
                        kernel.EventSystemRegister.AddNewEvent(projectRuntime.Project.Id,
                            () => EventRecord.New(identity, "PROJECT_CONTROL", "Project stopped. Duration: {0} s.", durationValue));
                    }
                    else
                    {
                        kernel.EventSystemRegister.AddNewEvent(projectRuntime.Project.Id,
                            () => EventRecord.New(identity,
                                "PROJECT_CONTROL_ERROR",
                                "Stop project failed. Final project status: {0}. Duration: {1} s.",
                                resultStatus,
                                durationValue));
                    }
                }
            }
        }


        /// <summary>
        /// Runs one stopping phase in two passes like its start counterpart, but for every given
        /// project without a state filter. ParentDiag must be the DiagProjects collection on entry,
        /// since it is cast here. The method then overwrites it with each project's diagnostics,
        /// which is why callers reset it before every phase.
        /// </summary>
        private static async Task ExecuteKernelProjectStoppingPhase(
            IEnumerable<ProjectRuntime> projectRuntimes,
            ProjectStoppingParams stoppingParams)
        {
            DiagProjects diagProjects = (DiagProjects)stoppingParams.ParentDiag;

            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                stoppingParams.Project = projectRuntime.Project;
                stoppingParams.ParentDiag = diagProjects[projectRuntime.Project.Id];

                projectRuntime.Kernel.ProjectStopping(stoppingParams);
            }

            foreach (ProjectRuntime projectRuntime in projectRuntimes)
            {
                stoppingParams.Project = projectRuntime.Project;
                stoppingParams.ParentDiag = diagProjects[projectRuntime.Project.Id];

                await projectRuntime.Kernel.WaitToCompleteStoppingPhase(stoppingParams);
            }
        }

        #region Actions - Metody zajišťující zpracování Akcí u datového bodu

        /// <summary>
        /// Runs a batch of client-requested actions and returns null. Items for unknown data points
        /// are skipped silently. Every other item is checked for the UseActionPropertiesItem right,
        /// a known action property and a running project. Failed checks are collected rather than
        /// thrown, so the valid items of the batch still run. At the end one AggregateException
        /// lists every collected message, one per line.
        /// </summary>
        internal IRalrovoSerializable ExecuteActions(
            ProjectStatus projectStatus,
            ActionDefinitions actions,
            GenericEffectiveRightsTable rightsTable,
            PrincipalBase principal)
        {
            if (actions != null && actions.Actions != null)
            {
                List<Exception> exceptions = new List<Exception>();

                foreach (ActionDefinitionItem actionItem in actions.Actions)
                {
                    DataPoint dp = m_OriginalDataPoints[actionItem.DataPointId];
                    if (dp != null)
                    {
                        if (rightsTable.PermissionGranted(dp, DataPointPermissionItem.UseActionPropertiesItem))
                        {
                            DPActionProperty dPAction = dp.ActionProperties[actionItem.PropertyName];
                            if (dPAction != null)
                            {
                                if (ProjectStatusChecker.IsRunning(projectStatus))
                                {
                                    ExecuteActionLocally(dp, dPAction, actionItem.ExecutionParameter, principal, m_Kernel);
                                    // Draining right after each action runs any work that the
                                    // action deferred to the queue. If a cycle holds the running
                                    // flag, this drain does nothing and the cycle's own drain
                                    // picks the work up.
                                    ExecuteWaitingActions();
                                }
                                else
                                {
                                    exceptions.Add(new InvalidOperationException(string.Format("{0} - {1}: Invalid project state: {2}", actionItem.DataPointId, actionItem.PropertyName, projectStatus.ToString())));
                                }
                            }
                            else
                            {
                                exceptions.Add(new InvalidOperationException(string.Format("{0} - {1}: Unknown property", actionItem.DataPointId, actionItem.PropertyName)));
                            }
                        }
                        else
                        {
                            exceptions.Add(new UnauthorizedAccessException(string.Format("{0} - {1}: Cannot use this action property.", actionItem.DataPointId, actionItem.PropertyName)));
                        }
                    }
                }
                if (exceptions.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    exceptions.ForEach(n => sb.AppendLine(n.Message));
                    throw new AggregateException(string.Format("Execute actions throwed some exceptions.\n{0}", sb.ToString()), exceptions);
                }
            }
            return null;
        }

        /// <summary>
        /// Zpracuje zadanou akci u datového bodu, pokud má datový bod jádro.
        /// </summary>
        /// <param name="dataPoint">Datový bod, u kterého se zpracovávají akce</param>
        /// <param name="action">Akce, která se má zpracovávat u datového bodu</param>
        /// <param name="parameter">Umožňuje libovolná data předat kernel modulu implementujícího vykonání akce u datového bodu</param>
        /// <param name="principal">Principal uživatele, pod kterým se akce odesílá</param>
        /// <param name="serverEnvironment">Serverové prostředí</param>
        /// <returns>Vždy null</returns>
        private IRalrovoSerializable ExecuteActionLocally(
            DataPoint dataPoint,
            DPActionProperty action,
            ActionParameterSerializationWrapper parameter,
            PrincipalBase principal,
            IServerEnvironment serverEnvironment)
        {
            // Nothing happens for a data point without a core, and no event is written. If the
            // core reports the action as not executed, the property's default handling runs and
            // may use m_ExecuteActionsQueue to defer work to ExecuteWaitingActions. An ACTION_EXEC
            // event with the data point's path is written only when no handler reported writing
            // its own log.
            if (dataPoint.Core != null)
            {
                ExecuteActionResult result = dataPoint.Core.ExecuteAction(action, parameter, principal, serverEnvironment, GetDpRuntime(dataPoint.Id));
                if (result.Executed == false)
                {
                    result = action.ExecuteActionInDefaultManner(parameter, principal, serverEnvironment.EventSystemRegister, m_ExecuteActionsQueue);
                }

                if (result.LogWritten == false)
                {
                    serverEnvironment.EventSystemRegister.AddNewEventOfDatapoint(dataPoint.ParentProject.Id, dataPoint.Id, () => EventRecord.New(principal?.Identity, "ACTION_EXEC", "Action \"{0}\" executed on \"{1}\"",
                        action.Name, dataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(dataPoint)));
                }
            }

            return null;
        }

        private DataPointRuntime GetDpRuntime(Guid dpId)
        {
            DataPointRuntime result;
            // The field is read once into a local because the stop task sets it to null; checking
            // and using the same reference avoids a null dereference between the two steps.
            // Unknown Ids and stopped projects both give null.
            var map = m_IdToDpRuntimeMapping;
            if (map != null && map.TryGetValue(dpId, out result))
            {
                return result;
            }
            return null;
        }

        #region SetPropertiesDirectly
        /// <summary>
        /// Writes values straight into the value properties of the original data points, each with
        /// NowAndGood attributes. Unknown data points, points without value properties, points
        /// lacking the UseActionPropertiesItem right and unknown property names are skipped without
        /// error. Unlike ExecuteActions, this does not check the project status.
        /// </summary>
        internal void SetPropertiesDirectly(
            DataPointValues dataPointValues,
            GenericEffectiveRightsTable rightsTable)
        {
            if (dataPointValues != null && dataPointValues.Values != null)
            {
                ValuePropertyAttributes valuePropertyAttributes = ValuePropertyAttributes.NowAndGood;

                foreach (DataPointValueItem dataPointValueItem in dataPointValues.Values)
                {
                    DataPoint dataPoint = this.m_OriginalDataPoints[dataPointValueItem.DataPointId];

                    if (dataPoint != null && dataPoint.ValueProperties != null && rightsTable.PermissionGranted(dataPoint, DataPointPermissionItem.UseActionPropertiesItem))
                    {
                        foreach (DPValueProperty dpp in dataPointValueItem.Properties)
                        {
                            object value = dpp.GetValue();

                            DPValueProperty valueProperty = dataPoint.ValueProperties[dpp.Name];
                            if (valueProperty != null)
                            {
                                valueProperty.SetValue(value, valuePropertyAttributes, false);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #endregion

        #region Alarmy - Metody zajišťující zpracování operací nad alarmem datového bodu

        /// <summary>
        /// Provádí zadané alarmové operace.
        /// Modifikováno v rámci #5864. Stará se o kontrolu oprávnění zda lze vykonávat operace.
        /// </summary>
        /// <param name="projectStatus">Stav projektu.</param>
        /// <param name="alarmOperations">Seznam operací.</param>
        /// <param name="rightsTable">Práva uživatele.</param>
        /// <returns>Tabulka {ID datového bodu, ID úspěchu}</returns>
        internal Dictionary<Guid, Tuple<bool, Exception>> ExecuteAlarmOperations(ProjectStatus projectStatus, AlarmOperations alarmOperations, GenericEffectiveRightsTable rightsTable, IRalrovoIdentity identity,
            IEventSystemRegister eventSystems)
        {
            // The result has one entry for each data point with an operation other than Nothing,
            // and a later operation on the same data point overwrites the earlier entry. A missing
            // data point or one without an alarm yields (true, null), since res starts as true and
            // no check changes it.
            var result = new Dictionary<Guid, Tuple<bool, Exception>>();
            if (alarmOperations != null && alarmOperations.Operations != null)
            {
                foreach (var alarmOperation in alarmOperations.Operations)
                {
                    if (alarmOperation.Operation != AlarmOperation.Nothing)
                    {
                        DataPoint dp = m_OriginalDataPoints[alarmOperation.DataPointId];

                        bool res = true;
                        Exception err = null;

                        if (dp != null && dp.Alarm != null)
                        {
                            if (rightsTable.PermissionGranted(dp, DataPointPermissionItem.ExecuteAlarmActionsItem))
                            {
                                if (ProjectStatusChecker.IsRunning(projectStatus))
                                {
                                    // Acknowledge and reset are called while holding the data
                                    // point's alarm-and-block lock. Any other operation value does
                                    // nothing inside it but is still reported as a success.
                                    lock (dp.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
                                    {
                                        switch (alarmOperation.Operation)
                                        {
                                            case AlarmOperation.Acknowledge:
                                                dp.Alarm.AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock("ACK (S)", identity, eventSystems);
                                                break;
                                            case AlarmOperation.Reset:
                                                dp.Alarm.ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock("RST (S)", identity, eventSystems);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    res = false;
                                    err = new InvalidOperationException("Invalid project state: " + projectStatus);
                                }
                            }
                            else
                            {
                                res = false;
                                err = new UnauthorizedAccessException("Cannot execute this alarm operation on DP = " + alarmOperation.DataPointId);
                            }
                        }
                        result[alarmOperation.DataPointId] = new Tuple<bool, Exception>(res, err);
                    }
                }
            }
            return result;
        }

        #endregion

        #region SetProjectPriorityRefresh

        /// <summary>
        /// Nastaví příznak pro opětovné zapsání hodnot 
        /// bodů 
        /// </summary>
        /// <param name="dpIds">Příslušné body</param>
        /// <param name="rightsTable">Práva uživatele na body</param>
        internal void SetProjectPriorityRefresh(Guid[] dpIds, GenericEffectiveRightsTable rightsTable)
        {
            // Needs only the ViewDataPointItem right. Unknown Ids are skipped, and every value
            // property of each permitted point is signalled for priority refresh.
            for (int i = 0; i < dpIds.Length; i++)
            {
                DataPoint dp = m_OriginalDataPoints[dpIds[i]];
                if (dp != null && rightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                {
                    if (dp.ValueProperties != null)
                    {
                        foreach (var pair in dp.ValueProperties)
                        {
                            pair.Value.PriorityRefreshSignalled();
                        }
                    }
                }
            }
        }

        #endregion


        #region V pozadí vyhodnocené povely - setting akce, transfery a alarmy

        /// <summary>
        /// Provede akce čekající v poli akcí k vykonání.
        /// </summary>
        private void ExecuteWaitingActions()
        {
            // Drains the deferred action queue only when no cycle or other drain holds the running
            // flag; otherwise it returns and the actions stay queued. succ_req records whether
            // this call took the flag, so finally releases it only in that case. execTime is taken
            // on entry and is the start of the batch's time budget.
            bool succ_req = false;
            DateTime execTime = DateTime.UtcNow;

            try
            {
                lock (m_IsLocalRunOrActionsRunningLock)
                {
                    if (m_IsLocalRunOrActionsRunning_ReqLock == false)
                    {
                        m_IsLocalRunOrActionsRunning_ReqLock = true;
                        succ_req = true;
                    }
                }

                if (succ_req == true)
                {
                    ActionRegister queue = (ActionRegister)m_ExecuteActionsQueue;

                    List<Tuple<DataPoint, Action>> toRun = new List<Tuple<DataPoint, Action>>();

                    // The queue is copied and cleared under its own lock, and the actions run
                    // outside that lock. Actions enqueued in the meantime wait for the next drain.
                    lock (queue.m_WaitingPendingActions_ReqLock)
                    {
                        toRun.AddRange(queue.m_WaitingPendingActions_ReqLock);
                        queue.m_WaitingPendingActions_ReqLock.Clear();
                    }

                    // Each batch gets a budget of 1800 ms from when this method was entered.
                    // Actions reached after that point are not invoked in this batch. They are put
                    // back into the queue for a later call.
                    DateTime timeLimit = execTime.AddMilliseconds(1800);

                    foreach (var action in toRun)
                    {
                        if (DateTime.UtcNow < timeLimit)
                        {
                            try
                            {
                                // An action that throws is logged, and the loop moves on to the
                                // next one.
                                action.Item2();
                            }
                            catch (Exception ex)
                            {
                                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Execute waiting actions error " + ex.Message);
                            }
                        }
                        else
                        {
                            // Put-back actions go to the end of the list, behind any actions added
                            // while this batch ran.
                            lock (queue.m_WaitingPendingActions_ReqLock)
                            {
                                queue.m_WaitingPendingActions_ReqLock.Add(action);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-action try, such as a failed cast to ActionRegister, are
                // logged and not rethrown, and finally still releases the flag.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Execute waiting actions error " + ex.Message);
            }
            finally
            {
                if (succ_req)
                {
                    lock (m_IsLocalRunOrActionsRunningLock)
                    {
                        m_IsLocalRunOrActionsRunning_ReqLock = false;
                    }
                }
            }
        }
        #endregion
    }
}
