/*
 * Keeps one ProjectFileHistoryEngine per project id and forwards engine creation, property
 * registration, start, stop and save kicks to it. Every method locks the dictionary, and the
 * property and kick calls take the engine's SaveGroup lock inside that lock.
 */
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	internal class ProjectFileHistoryEngines
	{
		private Dictionary<Guid, ProjectFileHistoryEngine> m_Engines;

		public ProjectFileHistoryEngines()
		{
			m_Engines = new Dictionary<Guid, ProjectFileHistoryEngine>();
		}

        public void AddEngine_ThreadSafe(RALROVO.SCADA.Shared.Data.Project project, ProjectFileHistoryConfiguration historyConfiguration)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			try
			{
				lock (m_Engines)
				{
					ProjectFileHistoryEngine engine = null;
					// When an engine already exists for the project id it is kept, and the new
					// configuration is ignored.
					if (!m_Engines.TryGetValue(project.Id, out engine))
					{
						engine = new ProjectFileHistoryEngine(historyConfiguration, project);
						m_Engines.Add(project.Id, engine);
					}
				}
			}
			catch (Exception e)
			{
				// Errors, including the engine constructor rejecting an empty path, are traced but
				// not rethrown, so the project still starts.
				ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"Adding file history engine (project: {0}) : {1}", project.Name, e);
			}
		}

		public void AddProperty_ThreadSafe(FileHistorySettingsValueProperty valueProperty)
		{
			Guid projId = valueProperty.ParentDataPoint.ParentProject.Id;

			lock (m_Engines)
			{
				ProjectFileHistoryEngine engine;
					
					if(m_Engines.TryGetValue(projId, out engine))
					{
						engine.AddProperty_ThreadSave(valueProperty);
						return;
					}
					// The caller receives DiagSkippingException when the property's project has no
					// engine.
					throw new DiagSkippingException("FileHistory engine problem");
			}
		}

		internal void KickFileHistorySaving()
		{
			// All engines in one round get the same timestamp.
			DateTime utcNow = DateTime.UtcNow;

			lock (m_Engines)
			{
				foreach (ProjectFileHistoryEngine engine in m_Engines.Values)
				{
					engine.KickFileHistorySaving(utcNow);
				}
			}
		}

		internal void InitializeEnginesOnProjectStarted(RALROVO.SCADA.Shared.Data.Project project)
		{
			lock (m_Engines)
			{
				foreach (ProjectFileHistoryEngine engine in m_Engines.Values)
				{
					engine.InitializeOnProjectStarted(project);
				}
			}
		}

		internal void RemoveEngine_ThreadSafe(RALROVO.SCADA.Shared.Data.Project project)
		{
			if (project == null)
			{
				return;
			}
			lock (m_Engines)
			{
				// Removing an id that is not present does nothing.
				m_Engines.Remove(project.Id);
			}
		}
	}
}
