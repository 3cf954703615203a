/*
 * Keeps one TorsaRix engine per SCADA project, keyed by project Id, in a dictionary that every
 * member locks on before reading or writing it. Projects get their engine through
 * AddEngine_ThreadSafe. Settings value properties are then routed to the engine of the project
 * that owns their parent data point. Activation, stop requests and shutdown look the engine up
 * under the lock and call it after the lock is released. An engine must be added before properties
 * for its project are added or removed, otherwise those calls throw DiagSkippingException.
 */
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    /// <summary>Datenbankinterface zur Dateneinspeisung von SCADAcore Serverapplikation in JalmeDor.RT2's „BackwardsComp.RT2“ Datenbank</summary>
    internal class ProjectTorsaRixEngines
    {
        /// <summary>
        /// Maps project Id to that project's engine. The dictionary object itself is the lock
        /// shared by all members here.
        /// </summary>
        private Dictionary<Guid, ProjectTorsaRixEngine> m_Engines;
        /// <summary>
        /// This is null when no logger factory exists, so every log call uses ?. and errors are
        /// then dropped without trace.
        /// </summary>
        private static ILogger? m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<ProjectTorsaRixEngines>();

        /// <summary>Verwaltung aller/mehrerer TorsaRix-Engines der SCADA-Projekte/-Serverapp. </summary>
        public ProjectTorsaRixEngines()
        {
            m_Engines = new Dictionary<Guid, ProjectTorsaRixEngine>();
        }

        /// <summary>Fügt für ein bestimmtes Projekt die Datenbank-Engine zum Dictionary hinzu. </summary>
        /// <param name="project">SCADA-Projekt (erforderlich)</param>
        /// <param name="dbConfiguration">Datenbankkonfiguration</param>
        public void AddEngine_ThreadSafe(Project project, ProjectTorsaRixConfiguration dbConfiguration)
        {
            // The null check sits outside the try, so a null project reaches the caller as an
            // exception instead of being logged.
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            try
            {
                lock (m_Engines)
                {
                    // A second add for the same project Id keeps the existing engine; the new
                    // configuration is ignored and no engine is constructed for it.
                    if (!m_Engines.TryGetValue(project.Id, out _))
                    {
                        ProjectTorsaRixEngine projectTorsaRixEngine = new ProjectTorsaRixEngine(project, dbConfiguration);
                        m_Engines.Add(project.Id, projectTorsaRixEngine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from constructing the engine are logged and swallowed. The project is
                // then left without an engine, and later property calls for it throw.
                m_Logger?.LogError("Adding JalmeDor DB engine (project: {0}) : {1}", project.Name, ex);
            }
        }

        internal void RemoveEngine_ThreadSafe(Project project)
        {
            if (project is null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            try
            {
                lock (m_Engines)
                {
                    // Only the dictionary entry is dropped; this method makes no call on the
                    // removed engine.
                    if (m_Engines.ContainsKey(project.Id))
                    {
                        m_Engines.Remove(project.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("Removing JalmeDor DB engine (project: {0}) : {1}", project.Name, ex);
            }
        }

        /// <summary>Fügt der JalmeDor DB-Verbindung für „projectTorsaRixSettingsPropertyMap“-Konfiguration die „valueProperty“ hinzu. </summary>
        /// <param name="valueProperty">Eine der „JalmeDor DB settings“-value-properties:<br/>TorsaRixSettingValueProperty || DatabaseCleanupValueProperty</param>
        public void AddProperty_ThreadSafe(TorsaRixSettingsValueProperty valueProperty)
        {
            // The engine is chosen through the property's parent data point and that data point's
            // project, so both must be set before this call.
            Guid projectId = valueProperty.ParentDataPoint.ParentProject.Id;
            lock (m_Engines)
            {
                // Assure JalmeDor DB engine
                if (m_Engines.TryGetValue(projectId, out ProjectTorsaRixEngine? torsaRixEngine))
                {
                    torsaRixEngine.AddProperty_ThreadSave(valueProperty);
                }
                else
                {
                    // Nothing here catches this exception, unlike the engine add and remove
                    // methods; the lock is released as it leaves the block.
                    throw new DiagSkippingException("TorsaRix engine problem");
                }
            }
        }

        internal void RemoveProperty_ThreadSafe(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
        {
            Guid projectId = torsaRixSettingsValueProperty.ParentDataPoint.ParentProject.Id;
            lock (m_Engines)
            {
                // Assure JalmeDor DB engine
                if (m_Engines.TryGetValue(projectId, out ProjectTorsaRixEngine? torsaRixEngine))
                {
                    torsaRixEngine.RemoveProperty_ThreadSave(torsaRixSettingsValueProperty);
                }
                else
                {
                    throw new DiagSkippingException("TorsaRix engine problem");
                }
            }
        }

        internal void Activate(Project project)
        {
            // Assure JalmeDor DB engine
            ProjectTorsaRixEngine? torsaRixEngine;
            lock (m_Engines)
            {
                // Only the lookup runs under the lock, so the engine call below does not hold it.
                // A project with no engine is silently ignored.
                m_Engines.TryGetValue(project.Id, out torsaRixEngine);
            }

            if (torsaRixEngine is not null)
            {
                torsaRixEngine.Activate();
            }
        }

        internal void SetStopRequest(Project project)
        {
            // Assure JalmeDor DB engine
            ProjectTorsaRixEngine? torsaRixEngine;
            lock (m_Engines)
            {
                // Same lookup pattern as Activate; with no engine registered, the stop request
                // does nothing.
                m_Engines.TryGetValue(project.Id, out torsaRixEngine);
            }

            if (torsaRixEngine is not null)
            {
                torsaRixEngine.SetStopRequest();
            }
        }

        /// <summary>Wartet darauf, dass die Task (ProjectStartStopType.Manual) bzw. der Thread (ProjectStartStopType.Offline) sanft beendet wird und bereitgestellten Ressourcen frei gibt. </summary>
        internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
            // iff stop is requested 
            if (!stoppingParams.ParentDiag.IsStopping())
            {
                // Returns without touching the engine unless the parent diagnostics report that
                // stopping is under way.
                return;
            }

            // Assure JalmeDor DB engine
            ProjectTorsaRixEngine? engine;
            lock (m_Engines)
            {
                m_Engines.TryGetValue(stoppingParams.Project.Id, out engine);
            }

            if (engine is not null)
            {
                try
                {
                    // Dispose in the finally block runs even when shutdown throws; that exception
                    // still propagates to the caller after disposal.
                    await engine.ShutDownAsync(stoppingParams);
                }
                finally
                {
                    engine.Dispose();
                }
            }
        }
    }
}
