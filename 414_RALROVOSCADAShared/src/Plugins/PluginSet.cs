/*
 * Loads plugin libraries from a path through a LibraryClient and passes project lifecycle
 * notifications to each loaded library in the order the client enumerates them. For each project
 * notification, it looks up the library's node in the DiagPlugins held in the params' ParentDiag,
 * by library name. It then points ParentDiag at that node before the call and, for start and stop,
 * times the call and updates the node's phase and status. An exception from one library is caught
 * so the remaining libraries are still notified. Such failures are logged and, for project
 * notifications, also registered as system events against the project.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;

namespace RALROVO.SCADA.Shared.Plugins
{
	using Microsoft.Extensions.Logging;

	/// <summary>
	/// Set of plugins.
	/// </summary>
	/// <typeparam name="T">Project environment interface.</typeparam>
	public abstract class PluginSet<T>
	{
		/// <summary>
		/// Server loader used as project environment.
		/// </summary>
		protected LibraryClient<T> m_Plugins;

		/// <summary>Logger for events.</summary>
		private ILogger m_Logger;
		#region CONSTRUCTION



		/// <summary>
		/// Constructs the library and loads modules.
		/// </summary>
		/// <param name="loggerFactory">Factory of loggers.</param>
		/// <param name="serverEnvironment">Server Environment.</param>
		/// <param name="pluginsPath">Path to plugins.</param>
		public PluginSet(ILoggerFactory loggerFactory,IServerEnvironment serverEnvironment, string pluginsPath)
		{
			// With a null factory m_Logger stays null, and every later log call is skipped by the
			// null-conditional operator.
			m_Logger = loggerFactory?.CreateLogger<PluginSet<T>>();

			// A loading failure is logged and then rethrown, so no set is built without its
			// plugins.
			try
			{
				m_Plugins = new LibraryClient<T>(serverEnvironment,pluginsPath, loggerFactory);
			}
			catch (Exception e)
			{
				m_Logger?.LogError("Library loading problem. PluginsPath:{0}, exc:{1}", pluginsPath, e.ToString());
				// A bare throw keeps the original exception and its stack trace for the caller.
				throw;
			}
		}

		/// <summary>
		/// Gets the available libraries.
		/// </summary>
		/// <value>The available libraries.</value>
		public List<ModuleLibrary<T>> AvailableLibraries
		{
			get
			{
				// Each get enumerates the libraries into a new list, so changing the returned list
				// does not change the loaded set.
				List<ModuleLibrary<T>> list = new List<ModuleLibrary<T>>();
				foreach (ModuleLibrary<T> library in m_Plugins)
				{
					list.Add(library);
				}
				return list;
			}
		}


		#endregion


		#region ActualizationCycle
		/// <summary>
		/// Performs the notifications about the project change.
		/// </summary>
		/// <param name="changeParams">Project change specification.</param>
		public void ProjectChange(ProjectChangeParams changeParams)
		{
			// ParentDiag must hold a DiagPlugins when the method is called; the outer node is
			// captured here because the loop overwrites ParentDiag with each library's own node.
			var diag = (DiagPlugins)changeParams.ParentDiag;

			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				// The lookup sits outside the try, so an exception thrown here is not caught and
				// ends the loop for the remaining libraries.
				var dplugin = diag[library.Name];
				try
				{
					// After the loop ParentDiag is left pointing at the node of the last library
					// enumerated.
					changeParams.ParentDiag = dplugin;
					library.ProjectChange(changeParams);
				}
				catch (Exception exc)
				{
					// A change failure only adds a project event built lazily by the lambda;
					// unlike start and stop, it neither logs nor changes the node's status.
					changeParams.ServerEnvironment.EventSystemRegister.AddNewEvent(changeParams.Project.Id,
						() => EventRecord.NewSystem("SYSTEM_ERR", "Project change problem. ChangeType:\"{0}\", lib:\"{1}\", exc:\"{2}\"",
						changeParams.ChangeType, library.LibraryGuid, exc.ToString())
					);
				}
			}
		}

        /// <summary>
        /// Informs all modules about project starting stages.
        /// </summary>
        /// <param name="startingParams">The starting params.</param>
        public void ProjectStarting(ProjectStartingParams startingParams)
		{
			var diag = (DiagPlugins)startingParams.ParentDiag;

			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				var dplugin = diag[library.Name];
				// Libraries whose node is not in the starting state are skipped without any call.
				if (dplugin.IsStarting())
				{
					try
					{
						startingParams.ParentDiag = dplugin;
						dplugin.Stopwatch_Start();
						library.ProjectStarting(startingParams);
						// Reached only when the call returns normally; on an exception the
						// stopwatch is not stopped.
						dplugin.Stopwatch_Stop();
					}
					catch (Exception exc)
					{
						// The caught exception is kept on the node together with the StartFailed
						// status.
						dplugin.SetStatus(DiagStatus.StartFailed, exc);

						m_Logger?.LogError("Project start problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}",
							startingParams.Project.Id, startingParams.Project.Name, startingParams.Phase, library.LibraryGuid, exc.ToString());

						startingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(startingParams.Project.Id,
						() => EventRecord.NewSystem("SYSTEM_ERR",
						"Project start problem. Phase:\"{0}\", Library Id:\"{1}\"",
						startingParams.Phase, library.LibraryGuid)
						);
					}
				}
			}
		}

		/// <summary>
		/// Sends notifications to all libraries to wait for completion of asynchronous phase of starting the project.
		/// </summary>
		/// <param name="startingParams">Starting params.</param>
		/// <returns>Waiting task.</returns>
		public async Task WaitToCompleteStartingPhase(ProjectStartingParams startingParams)
		{
			var diag = (DiagPlugins)startingParams.ParentDiag;

			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				var dplugin = diag[library.Name];
				if (dplugin.IsStarting())
				{
					try
					{
						startingParams.ParentDiag = dplugin;
						dplugin.Stopwatch_Start();
						// Libraries are awaited one after another, so a slow library delays every
						// library after it.
						await library.WaitToCompleteStartingPhase(startingParams);

						// The finished start phase becomes the node's phase; for example,
						// DataPointsStarted sets DiagPluginPhase.Started.
						switch (startingParams.Phase)
						{
							case ProjectStartingPhase.BeforeDataPointsInitialization: dplugin.Phase = DiagPluginPhase.Prepared; break;
							case ProjectStartingPhase.DataPointsInitialized: dplugin.Phase = DiagPluginPhase.Inited; break;
							case ProjectStartingPhase.DataPointsStarted: dplugin.Phase = DiagPluginPhase.Started; break;
							case ProjectStartingPhase.EvaluationStarted: dplugin.Phase = DiagPluginPhase.Eval; break;
							// This throw is inside the try, so an unknown phase marks the node
							// StartFailed and is logged like a plugin failure.
							default: throw new Exception("Unknown starting project phase: " + startingParams.Phase.ToString());
						}

						// Only completing the EvaluationStarted phase sets the Started status;
						// earlier phases change just the phase.
						if (startingParams.Phase == ProjectStartingPhase.EvaluationStarted) dplugin.SetStatus(DiagStatus.Started);
					}
					catch (Exception exc)
					{
						dplugin.SetStatus(DiagStatus.StartFailed, exc);

						m_Logger?.LogError("Project start, phase completion problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}",
							startingParams.Project.Id, startingParams.Project.Name, startingParams.Phase, library.LibraryGuid, exc.ToString());

						startingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(startingParams.Project.Id,
						() => EventRecord.NewSystem("SYSTEM_ERR",
						"Project start, phase completion problem. Phase:\"{0}\", Library Id:\"{1}\"",
						startingParams.Phase, library.LibraryGuid)
						);
					}
				}
			}
		}

        /// <summary>
        /// Informs all modules about project stopping stages.
        /// </summary>
        /// <param name="stoppingParams">Stopping params.</param>
        public void ProjectStopping(ProjectStoppingParams stoppingParams)
		{
			var diag = (DiagPlugins)stoppingParams.ParentDiag;

			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				var dplugin = diag[library.Name];
				// Unlike starting, every library is called here regardless of its node's state.
				try
				{
					stoppingParams.ParentDiag = dplugin;
					dplugin.Stopwatch_Start();
					library.ProjectStopping(stoppingParams);
					dplugin.Stopwatch_Stop();
				}
				catch (Exception exc)
				{
					dplugin.SetStatus(DiagStatus.StopFailed, exc);

					m_Logger?.LogError("Project stop problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}",
						stoppingParams.Project.Id, stoppingParams.Project.Name, stoppingParams.Phase, library.LibraryGuid, exc.ToString());

					stoppingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(stoppingParams.Project.Id,
					() => EventRecord.NewSystem("SYSTEM_ERR",
					"Project stop problem. Phase:\"{0}\", Library Id:\"{1}\"",
					stoppingParams.Phase, library.LibraryGuid)
					);
				}
			}
		}

        /// <summary>Waits to complete stopping phase.</summary>
        /// <param name="stoppingParams">The stopping params.</param>
        /// <returns>Awaiter.</returns>
        public async Task WaitToCompleteStoppingPhase(ProjectStoppingParams stoppingParams)
		{
			var diag = (DiagPlugins)stoppingParams.ParentDiag;
			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				var dplugin = diag[library.Name];
				// The state is read before the call, so a library that changes its node's state
				// during the call is still handled by its state beforehand.
				bool waitAndProcess = dplugin.IsStopping();
				try
				{
					stoppingParams.ParentDiag = dplugin;
					if (waitAndProcess) dplugin.Stopwatch_Start();
					// Every library is awaited, even one whose node is not stopping; only stopping
					// nodes are timed.
					await library.WaitToCompleteStoppingPhaseAsync(stoppingParams);

					// Failed nodes also get their phase stepped back, but only stopping nodes can
					// receive the Stopped status below.
					if (waitAndProcess || dplugin.IsFailed())
					{
						switch (stoppingParams.Phase)
						{
							// The mapping runs in reverse of starting: BeforeStoppingEvaluation
							// sets Eval, EvaluationStopped sets Started, and DataPointsFinished
							// sets None.
							case ProjectStoppingPhase.BeforeStoppingEvaluation: dplugin.Phase = DiagPluginPhase.Eval; break;
							case ProjectStoppingPhase.EvaluationStopped: dplugin.Phase = DiagPluginPhase.Started; break;
							case ProjectStoppingPhase.DataPointsFinished: dplugin.Phase = DiagPluginPhase.None; break;
							default: throw new Exception("Unknown stopping project phase: " + stoppingParams.Phase.ToString());
						}

						if (waitAndProcess && stoppingParams.Phase == ProjectStoppingPhase.DataPointsFinished)
						{
							dplugin.SetStatus(DiagStatus.Stopped);
						}
					}
				}
				catch (Exception exc)
				{
					// A node that was not stopping keeps its current status, while the error is
					// still logged and registered as an event.
					if (waitAndProcess) dplugin.SetStatus(DiagStatus.StopFailed, exc);

					m_Logger?.LogError("Project stop, phase completion problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}",
						stoppingParams.Project.Id, stoppingParams.Project.Name, stoppingParams.Phase, library.LibraryGuid, exc.ToString());

					stoppingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(stoppingParams.Project.Id,
					() => EventRecord.NewSystem("SYSTEM_ERR",
					"Project stop, phase completion problem. Phase:\"{0}\", Library Id:\"{1}\"",
					stoppingParams.Phase, library.LibraryGuid)
					);
				}
			}
		}

        /// <summary>
        /// Sends events about project actualization cycle.
        /// </summary>
        /// <param name="project">Project.</param>
        /// <param name="serverEnvironment">Environment.</param>
        public void ActualizationCycleBegin(Project project, IServerEnvironment serverEnvironment)
		{
			// Actualization errors are only logged; no diagnostic node or project event is
			// touched.
			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				try
				{
					library.ActualizationCycleBegin(project, serverEnvironment);
				}
				catch (Exception exc)
				{
					m_Logger?.LogError("Project {0} actualization cycle begin exception: {1}", project.Name, exc.ToString());
				}
			}
		}

		/// <summary>
		/// Sends events about project actualization cycle.
		/// </summary>
		/// <param name="project">Project.</param>
		/// <param name="serverEnvironment">Environment.</param>
		public void ActualizationCycleEnd(Project project, IServerEnvironment serverEnvironment)
		{
			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				try
				{
					library.ActualizationCycleEnd(project, serverEnvironment);
				}
				catch (Exception exc)
				{
					m_Logger?.LogError("Project {0} actualization cycle end exception: {1}", project.Name, exc.ToString());
				}
			}
		}

		/// <summary>
		/// Unloads all libraries.
		/// </summary>
		public void UnloadPlugins()
		{
			// Each library is unloaded in its own try, so one failed unload does not stop the
			// rest.
			foreach (ModuleLibrary<T> library in m_Plugins)
			{
				try
				{
					library.UnloadLibrary();
				}
				catch (Exception exc)
				{
					m_Logger?.LogError("Unload library problem. Library: {0} exc: {1}", library.LibraryGuid, exc.ToString());
				}
			}
		}

		#endregion


	}
}
