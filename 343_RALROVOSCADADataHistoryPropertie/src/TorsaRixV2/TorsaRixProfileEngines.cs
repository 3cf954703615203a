/*
 * Keeps the TorsaRix profile engines of each project, in a map keyed by project id and then
 * profile id. A second map with the same keys holds the profile definitions. Engines are created
 * from the project's plugin configuration and get data point properties through AddProperty and
 * RemoveProperty. Activate, SetStopRequest and WaitToStopAsync drive them, and WaitToStopAsync
 * also shuts them down and disposes them. Lookups from a data point go through its "TorsaRix_V2"
 * value property and its first TorsaRixProfileAssociation. Each of the two maps serves as its own
 * lock.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using my = RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	class TorsaRixProfileEngines
	{
		private static ILogger m_Logger;
		/// <summary>
		/// Maps project id to profile id to engine, and is also the lock guarding itself.
		/// </summary>
		private Dictionary<Guid, Dictionary<string, TorsaRixProfileEngine>> m_Engines;
		/// <summary>
		/// Uses the same keys as m_Engines but holds profile definitions; AddEngine fills it and
		/// GetDbProfileInstance reads it.
		/// </summary>
		private Dictionary<Guid, Dictionary<string, TorsaRixProfile>> m_DbProfilesMapping;
		/// <summary>
		/// Set after the first GetDbProfileInstance call; it is one flag for all projects, not one
		/// per project.
		/// </summary>
		private bool m_DbProfilesMappingInitialized = false;

		static TorsaRixProfileEngines()
		{
			m_Logger = my.ScadaServerTraceSource.LoggerFactory?.CreateLogger<TorsaRixProfileEngines>();
		}

		public TorsaRixProfileEngines()
		{
			m_Engines = new Dictionary<Guid, Dictionary<string, TorsaRixProfileEngine>>();
			m_DbProfilesMapping = new Dictionary<Guid, Dictionary<string, TorsaRixProfile>>();
		}

		/// <summary>
		/// An engine is created only for a profile id the project does not have yet. A second
		/// profile with the same id is ignored and its mapping is not updated. Errors are logged
		/// and not rethrown.
		/// </summary>
		public void AddEngine(Project project, TorsaRixProfile dbProfile)
		{
			if (project == null) throw new ArgumentNullException("project");
			if (dbProfile == null) throw new ArgumentNullException("dbProfile");

			try
			{
				lock (m_Engines)
				{
					Dictionary<string, TorsaRixProfileEngine> projEngines;
					if (m_Engines.TryGetValue(project.Id, out projEngines) == false)
					{
						projEngines = new Dictionary<string, TorsaRixProfileEngine>();
						m_Engines.Add(project.Id, projEngines);
					}

					TorsaRixProfileEngine engine;
					if (projEngines.TryGetValue(dbProfile.Id, out engine) == false)
					{
						engine = new TorsaRixProfileEngine(project, dbProfile);
						projEngines.Add(dbProfile.Id, engine);

						// persistent mapping profiles dictionary
						AddDbEngineMapping(project.Id, dbProfile.Id, dbProfile);
					}
				}
			}
			catch (Exception ex)
			{
				m_Logger?.LogError("Adding JalmeDor DB v2 engine (project: {0} dbProfile: {1}) : {2}", project.Name, dbProfile.Name, ex);
			}
		}

		internal void Initialize(Project project)
		{
			// Reads the project's TorsaRix configuration from plugin data and adds an engine for
			// each profile; AddEngine skips ids already present, so a second call adds no
			// duplicate engines.
			var mcfg = project.DataPointsCollection.PluginData.GetData<ProjectTorsaRixConfiguration>(ProjectTorsaRixConfiguration.PluginDataTypeId);

			if (mcfg.Profiles != null)
			{
				foreach (var dbp in mcfg.Profiles)
				{
					this.AddEngine(project, dbp);
				}
			}
		}

		private void AddDbEngineMapping(Guid projectId, string dbProfileId, TorsaRixProfile dbProfile)
		{
			lock (m_DbProfilesMapping)
			{
				Dictionary<string, TorsaRixProfile> dbProfileMap;
				if (m_DbProfilesMapping.TryGetValue(projectId, out dbProfileMap) == false)
				{
					dbProfileMap = new Dictionary<string, TorsaRixProfile>();
					m_DbProfilesMapping.Add(projectId, dbProfileMap);
				}
				// Uses indexer assignment, so a repeated key replaces the earlier profile.
				dbProfileMap[dbProfileId] = dbProfile;
			}
		}

		/// <summary>
		/// Returns the first TorsaRixProfileAssociation on the data point, or null when the
		/// property, its associations or a matching association are absent.
		/// </summary>
		public TorsaRixProfileAssociation GetProfileAssociation(DataPoint dataPoint)
		{
			TorsaRixSettingsValue? torsaRixSettingsValue = null;

			TorsaRixSettingsValueProperty torsaRixSettingsValueProperty = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;

			if (torsaRixSettingsValueProperty != null)
				torsaRixSettingsValue = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

			if (torsaRixSettingsValue != null)
				if (torsaRixSettingsValue.Value.Associations != null)
					foreach (var ass in torsaRixSettingsValue.Value.Associations)
						if (ass is TorsaRixProfileAssociation)
							return ass as TorsaRixProfileAssociation;

			return null;
		}

		/// <summary>
		/// Only the first TorsaRixProfileAssociation is used; later ones are never looked at.
		/// </summary>
		public TorsaRixProfile FindProfileInstance(DataPoint dataPoint)
		{
			TorsaRixSettingsValue? torsaRixSettingsValue = null;

			TorsaRixSettingsValueProperty torsaRixSettingsValueProperty = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;
			if (torsaRixSettingsValueProperty != null)
				torsaRixSettingsValue = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

			if (torsaRixSettingsValue != null)
				if (torsaRixSettingsValue.Value.Associations != null)
					foreach (var ass in torsaRixSettingsValue.Value.Associations)
						if (ass is TorsaRixProfileAssociation)
							if (ass is TorsaRixProfileAssociation dbProfileAssociation)
							{
								// Null when the association's profile id is not mapped for the
								// data point's project.
								var profile = this.GetDbProfileInstance(dataPoint.ParentProject, dbProfileAssociation.ProfileId);

								return profile;
							}

			return null;
		}

		public TorsaRixProfile GetDbProfileInstance(Project project, string dbProfileId)
		{
			// The first call loads the mapping from this project's configuration. Later calls, for
			// any project, only read the map, so other projects must already have been added
			// through AddEngine.
			if (m_DbProfilesMappingInitialized == false)
			{
				this.Initialize(project);

				m_DbProfilesMappingInitialized = true;
			}

			lock (m_DbProfilesMapping)
			{
				if (
					  m_DbProfilesMapping.ContainsKey(project.Id)
					  &&
					  m_DbProfilesMapping[project.Id].ContainsKey(dbProfileId)
					)
				{
					return m_DbProfilesMapping[project.Id][dbProfileId];
				}
			}

			return null;
		}

		public KeyValuePair[] GetDbKeys(DataPoint dataPoint, bool onlyIdKeys)
		{
			TorsaRixSettingsValue? torsaRixSettingsValue = null;

			TorsaRixSettingsValueProperty torsaRixSettingsValueProperty = dataPoint.ValueProperties["TorsaRix_V2"] as TorsaRixSettingsValueProperty;

			if (torsaRixSettingsValueProperty != null)
				torsaRixSettingsValue = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

			if (torsaRixSettingsValue != null)
				if (torsaRixSettingsValue.Value.Associations != null)
					foreach (var ass in torsaRixSettingsValue.Value.Associations)
						if (ass is TorsaRixProfileAssociation)
							if (ass is TorsaRixProfileAssociation dbProfileAssociation)
							{
								// Only the first TorsaRixProfileAssociation is used; if its
								// profile is not mapped, GetKeys receives null.
								return dbProfileAssociation.GetKeys(this.GetDbProfileInstance(dataPoint.ParentProject, dbProfileAssociation.ProfileId), onlyIdKeys);
							}

			return null;
		}

		internal void RemoveEngines(Project project)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			try
			{
				lock (m_Engines)
				{
					// Only m_Engines changes here: the engines are not stopped, and the profile
					// mapping keeps the project's entries.
					if (m_Engines.ContainsKey(project.Id))
						m_Engines.Remove(project.Id);
				}
			}
			catch (Exception ex)
			{
				m_Logger?.LogError("Removing JalmeDor DB v2 engines (project: {0}) : {1}", project.Name, ex);
			}
		}

		public void AddProperty(TorsaRixSettingsValueProperty valueProperty)
		{
			if (valueProperty == null)
				throw new ArgumentNullException("valueProperty");

			// Needs the property to have a parent data point with a parent project.
			Guid projId = valueProperty.ParentDataPoint.ParentProject.Id;
			TorsaRixSettingsValue b = valueProperty.GetTypedValue<TorsaRixSettingsValue>();

			Dictionary<string, TorsaRixProfileEngine> projectEngines;

			lock (m_Engines)
				m_Engines.TryGetValue(projId, out projectEngines);

			// A project without engines is reported with DiagSkippingException instead of being
			// passed over.
			if (projectEngines != null)
			{
				// Each association whose profile id has an engine in this project gets the
				// property; the others are skipped without error.
				for (int i = 0; b.Associations != null && i < b.Associations.Length; i++)
					if (b.Associations[i] is TorsaRixProfileAssociation edbpa && projectEngines.TryGetValue(edbpa.ProfileId, out TorsaRixProfileEngine profileEngine))
						profileEngine.AddProperty(valueProperty, edbpa);
			}
			else
				throw new DiagSkippingException("TorsaRix v2 engine problem");
		}

		internal void RemoveProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
		{
			if (torsaRixSettingsValueProperty == null)
				throw new ArgumentNullException("torsaRixSettingsValueProperty");

			Guid projId = torsaRixSettingsValueProperty.ParentDataPoint.ParentProject.Id;
			TorsaRixSettingsValue b = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

			Dictionary<string, TorsaRixProfileEngine> projectEngines;

			lock (m_Engines)
				m_Engines.TryGetValue(projId, out projectEngines);

			if (projectEngines != null)
			{
				// Mirrors AddProperty: the property is removed from each engine whose profile id
				// matches an association.
				for (int i = 0; b.Associations != null && i < b.Associations.Length; i++)
					if (b.Associations[i] is TorsaRixProfileAssociation edbpa && projectEngines.TryGetValue(edbpa.ProfileId, out TorsaRixProfileEngine profileEngine))
						profileEngine.RemoveProperty(torsaRixSettingsValueProperty);
			}
			else
				throw new DiagSkippingException("TorsaRix engine problem");
		}

		/// <summary>
		/// The caller must already hold the m_Engines lock.
		/// </summary>
		private TorsaRixProfileEngine GetEngine_NeedsEnginesLock(Guid projectId, TorsaRixProfile dbProfile)
		{
			Dictionary<string, TorsaRixProfileEngine> projEngines;
			if (m_Engines.TryGetValue(projectId, out projEngines))
			{
				TorsaRixProfileEngine engine;
				if (projEngines.TryGetValue(dbProfile.Id, out engine))
				{
					return engine;
				}
			}

			return null;
		}

		internal void Activate(Project project)
		{
			Dictionary<string, TorsaRixProfileEngine> projectEngines;
			// The project's inner dictionary is fetched under the lock but iterated after the lock
			// is released.
			lock (m_Engines)
				m_Engines.TryGetValue(project.Id, out projectEngines);

			if (projectEngines != null)
			{
				foreach (var projEngine in projectEngines.Values)
				{
					if (projEngine == null)
						continue;

					projEngine.Activate();
				}
			}
		}

		internal void SetStopRequest(Project project)
		{
			Dictionary<string, TorsaRixProfileEngine> projectEngines;
			lock (m_Engines)
				m_Engines.TryGetValue(project.Id, out projectEngines);

			if (projectEngines != null)
			{
				foreach (var projEngine in projectEngines.Values)
				{
					if (projEngine == null)
						continue;

					projEngine.SetStopRequest();
				}
			}
		}

		internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
		{
			// Nothing is done unless the parent diagnostic reports that it is stopping.
			if (stoppingParams.ParentDiag.IsStopping() == false)
				return;

			Dictionary<string, TorsaRixProfileEngine> projectEngines;
			lock (m_Engines)
				m_Engines.TryGetValue(stoppingParams.Project.Id, out projectEngines);

			if (projectEngines != null)
			{
				foreach (var projEngine in projectEngines.Values)
				{
					if (projEngine == null)
						continue;

					try
					{
						// Dispose runs even when shutdown throws; the exception then leaves the
						// loop, so later engines are not visited.
						await projEngine.ShutDownAsync(stoppingParams);
					}
					finally
					{
						projEngine.Dispose();
					}
				}
			}
		}
	}
}
