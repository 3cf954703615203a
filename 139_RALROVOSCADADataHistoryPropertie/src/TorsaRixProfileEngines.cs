/*
 * Keeps one TorsaRixProfileEngine per project and DB profile, keyed by project id and then profile
 * id, and forwards project lifecycle calls to them. Initialize and AddEngine create engines from
 * the project's configured profiles and record each profile in a separate mapping used by the
 * lookup methods. AddProperty and RemoveProperty route a data point's settings to the engines
 * named by its associations. Activate, SetStopRequest and WaitToStopAsync form the start and stop
 * sequence: the stop request reaches every engine first, then each is awaited and disposed. The
 * lookup helpers read the data point's "TorsaRix_V2" property and use its first TorsaRix
 * association.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2 {

  internal class TorsaRixProfileEngines {

    /// <summary>
    /// Guarded by locking the dictionary itself; the inner dictionary for each project maps profile
    /// id to engine.
    /// </summary>
    Dictionary<Guid, Dictionary<string, TorsaRixProfileEngine>> m_Engines;
    /// <summary>
    /// Profiles by project and profile id, written when an engine is created; lookups read it under
    /// its own lock.
    /// </summary>
    Dictionary<Guid, Dictionary<string, TorsaRixProfile>> m_DbProfilesMapping;
    /// <summary>
    /// One flag for all projects: only the first project passed to GetDbProfileInstance triggers
    /// Initialize from there.
    /// </summary>
    bool m_DbProfilesMappingInitialized;

    public TorsaRixProfileEngines() {
      m_Engines = new Dictionary<Guid, Dictionary<string, TorsaRixProfileEngine>>();
      m_DbProfilesMapping = new Dictionary<Guid, Dictionary<string, TorsaRixProfile>>();
    }

    /// <summary>
    /// Repeated calls for the same project and profile id keep the existing engine and leave its
    /// mapping unchanged; failures, including in the engine constructor, are logged and swallowed.
    /// </summary>
    public void AddEngine(Project project, TorsaRixProfile dbProfile) {
      if (project == null) {
        throw new ArgumentNullException("project");
      }
      if (dbProfile == null) {
        throw new ArgumentNullException("dbProfile");
      }
      try {
        lock (m_Engines) {
          Dictionary<string, TorsaRixProfileEngine> dbEngines;
          if (!m_Engines.TryGetValue(project.Id, out dbEngines)) {
            dbEngines = new Dictionary<string, TorsaRixProfileEngine>();
            m_Engines.Add(project.Id, dbEngines);
          }

          TorsaRixProfileEngine dbEngine;
          if (!dbEngines.TryGetValue(dbProfile.Id, out dbEngine)) {
            dbEngine = new TorsaRixProfileEngine(project, dbProfile);
            dbEngines.Add(dbProfile.Id, dbEngine);
            // The mapping is written only when a new engine is created, so engines added here and
            // mapping entries share the same keys.
            AddDbEngineMapping(project.Id, dbProfile.Id, dbProfile);
          }
        }
      } catch (Exception exc) {
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
          "Adding JalmeDor DB v2 engine (project: {0} dbProfile: {1}) : {2}", project.Name, dbProfile.Name, exc);
      }
    }

    /// <summary>
    /// Calls AddEngine for every profile in the project's plugin configuration; a null profile list
    /// adds nothing.
    /// </summary>
    internal void Initialize(Project project) {
      ProjectTorsaRixConfiguration torsaRixProfileSetting =
        project.DataPointsCollection.PluginData.GetData<ProjectTorsaRixConfiguration>(
          ProjectTorsaRixConfiguration.PluginDataTypeId);
      if (torsaRixProfileSetting.Profiles != null) {
        foreach (TorsaRixProfile rcwProfile in torsaRixProfileSetting.Profiles) {
          AddEngine(project, rcwProfile);
        }
      }
    }

    private void AddDbEngineMapping(Guid projectId, string dbProfileId, TorsaRixProfile dbProfile) {
      lock (m_DbProfilesMapping) {
        Dictionary<string, TorsaRixProfile> projDbMapping;
        if (!m_DbProfilesMapping.TryGetValue(projectId, out projDbMapping)) {
          projDbMapping = new Dictionary<string, TorsaRixProfile>();
          m_DbProfilesMapping.Add(projectId, projDbMapping);
        }
        // Indexer assignment rather than Add, so a repeated profile id overwrites the earlier
        // entry instead of throwing.
        projDbMapping[dbProfileId] = dbProfile;
      }
    }

    public TorsaRixProfileAssociation GetProfileAssociation(DataPoint dataPoint) {
      TorsaRixSettingsValue? valProp = null;
      // The indexer is assumed to return a property registered under the key "JalmeDor Db_V2" as
      // given. A property of another type becomes null through the cast, and null is returned.
      TorsaRixSettingsValueProperty props = dataPoint.ValueProperties["TorsaRix_V2"] as
        TorsaRixSettingsValueProperty;
      if (props != null) {
        valProp = props.GetTypedValue<TorsaRixSettingsValue>();
      }
      // valProp is non-null exactly when the property was found with the expected type.
      if (valProp != null) {
        if (valProp.Value.Associations != null) {
          // Only the first TorsaRix association is used. Any later ones are ignored.
          foreach (ProfileAssociation association in valProp.Value.Associations) {
            if (association is TorsaRixProfileAssociation) {
              return association as TorsaRixProfileAssociation;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Resolves the data point's first TorsaRix association to its profile; returns null when the
    /// property, the associations or the mapped profile are missing.
    /// </summary>
    public TorsaRixProfile FindProfileInstance(DataPoint dataPoint) {
      TorsaRixSettingsValue? valProp = null;
      TorsaRixSettingsValueProperty props = dataPoint.ValueProperties["TorsaRix_V2"] as
        TorsaRixSettingsValueProperty;
      if (props != null) {
        valProp = props.GetTypedValue<TorsaRixSettingsValue>();
      }
      if (valProp != null) {
        if (valProp.Value.Associations != null) {
          foreach (ProfileAssociation association in valProp.Value.Associations) {
            if (association is TorsaRixProfileAssociation) {
              TorsaRixProfileAssociation associationRcw = association as TorsaRixProfileAssociation;
              if (associationRcw != null) {
                return GetDbProfileInstance(dataPoint.ParentProject, associationRcw.ProfileId);
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// The first call runs Initialize for the given project, which also creates its engines.
    /// Returns null if either the project or the profile id is unknown.
    /// </summary>
    public TorsaRixProfile GetDbProfileInstance(Project project, string dbProfileId) {
      if (!m_DbProfilesMappingInitialized) {
        Initialize(project);
        m_DbProfilesMappingInitialized = true;
      }
      lock (m_DbProfilesMapping) {
        if (m_DbProfilesMapping.ContainsKey(project.Id) && m_DbProfilesMapping[project.Id].ContainsKey(dbProfileId)) {
          return m_DbProfilesMapping[project.Id][dbProfileId];
        } else {
          return null;
        }
      }
    }

    /// <summary>
    /// Like FindProfileInstance, but passes the resolved profile, which may be null, to the
    /// association's GetKeys together with onlyIdKeys.
    /// </summary>
    public KeyValuePair[] GetDbKeys(DataPoint dataPoint, bool onlyIdKeys) {
      TorsaRixSettingsValue? valProp = null;
      TorsaRixSettingsValueProperty props = dataPoint.ValueProperties["TorsaRix_V2"] as
        TorsaRixSettingsValueProperty;
      if (props != null) {
        valProp = props.GetTypedValue<TorsaRixSettingsValue>();
      }
      if (valProp != null) {
        if (valProp.Value.Associations != null) {
          foreach (ProfileAssociation association in valProp.Value.Associations) {
            if (association is TorsaRixProfileAssociation) {
              TorsaRixProfileAssociation associationRcw = association as TorsaRixProfileAssociation;
              if (associationRcw != null) {
                return associationRcw.GetKeys(GetDbProfileInstance(dataPoint.ParentProject, associationRcw.ProfileId),
                  onlyIdKeys);
              }
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Drops the project's engines from m_Engines only; they are not stopped or disposed here, and
    /// the profile mapping is kept.
    /// </summary>
    internal void RemoveEngines(Project project) {
      if (project == null) {
        throw new ArgumentNullException("project");
      }

      try {
        lock (m_Engines) {
          if (m_Engines.ContainsKey(project.Id)) {
            m_Engines.Remove(project.Id);
          }
        }
      } catch (Exception exc) {
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
          "Removing JalmeDor DB v2 engines (project: {0}) : {1}", project.Name, exc);
      }
    }

    /// <summary>
    /// Forwards the property to each engine whose profile id matches one of its TorsaRix
    /// associations; other association types and unknown profile ids are skipped. Holding m_Engines
    /// serializes this with engine creation and removal.
    /// </summary>
    public void AddProperty(TorsaRixSettingsValueProperty valueProperty) {
      if (valueProperty == null) {
        throw new ArgumentNullException("valueProperty");
      }

      Guid projId = valueProperty.ParentDataPoint.ParentProject.Id;
      TorsaRixSettingsValue settings = valueProperty.GetTypedValue<TorsaRixSettingsValue>();
      lock (m_Engines) {
        Dictionary<string, TorsaRixProfileEngine> dbEngines;
        if (m_Engines.TryGetValue(projId, out dbEngines)) {
          for (int a = 0; settings.Associations != null && a < settings.Associations.Length; a++) {
            TorsaRixProfileEngine dbEngine;
            TorsaRixProfileAssociation dbAssoc = settings.Associations[a] as TorsaRixProfileAssociation;
            if (dbAssoc != null && dbEngines.TryGetValue(dbAssoc.ProfileId, out dbEngine)) {
              dbEngine.AddProperty(valueProperty, dbAssoc);
            }
          }
        } else {
          throw new DiagSkippingException("TorsaRix v2 engine problem");
        }
      }
    }

    /// <summary>
    /// Mirrors AddProperty; the engine then walks all associations of the settings again itself.
    /// </summary>
    internal void RemoveProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty) {
      if (torsaRixSettingsValueProperty == null) {
        throw new ArgumentNullException("torsaRixSettingsValueProperty");
      }
      Guid projId = torsaRixSettingsValueProperty.ParentDataPoint.ParentProject.Id;
      TorsaRixSettingsValue settings = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

      lock (m_Engines) {
        Dictionary<string, TorsaRixProfileEngine> dbEngines;
        if (m_Engines.TryGetValue(projId, out dbEngines)) {
          for (int assocIdx = 0; settings.Associations != null && assocIdx < settings.Associations.Length; assocIdx++) {
            TorsaRixProfileEngine profile;
            TorsaRixProfileAssociation dbAssoc = settings.Associations[assocIdx] as TorsaRixProfileAssociation;
            if (dbAssoc != null && dbEngines.TryGetValue(dbAssoc.ProfileId, out profile)) {
              profile.RemoveProperty(torsaRixSettingsValueProperty);
            }
          }
        } else {
          throw new DiagSkippingException("TorsaRix engine problem");
        }
      }
    }

    /// <summary>
    /// Reads m_Engines without locking it; returns null when the project or the profile is unknown.
    /// </summary>
    private TorsaRixProfileEngine GetEngine_NeedsEnginesLock(Guid projectId, TorsaRixProfile dbProfile) {
      Dictionary<string, TorsaRixProfileEngine> dbEngines;
      TorsaRixProfileEngine torsaRixEngine;
      if (m_Engines.TryGetValue(projectId, out dbEngines) && dbEngines.TryGetValue(dbProfile.Id, out torsaRixEngine)) {
        return torsaRixEngine;
      } else {
        return null;
      }
    }

    internal void Activate(Project project) {
      lock (m_Engines) {
        Dictionary<string, TorsaRixProfileEngine> dbEngines;
        if (m_Engines.TryGetValue(project.Id, out dbEngines)) {
          foreach (TorsaRixProfileEngine engine in dbEngines.Values) {
            if (engine != null) {
              engine.Activate();
            }
          }
        }
      }
    }

    /// <summary>
    /// Only raises the stop flags; waiting happens in WaitToStopAsync, so all engines of the
    /// project start stopping together instead of one after another.
    /// </summary>
    internal void SetStopRequest(Project project) {
      lock (m_Engines) {
        Dictionary<string, TorsaRixProfileEngine> dbEngines;
        if (m_Engines.TryGetValue(project.Id, out dbEngines)) {
          foreach (TorsaRixProfileEngine engine in dbEngines.Values) {
            if (engine != null) {
              engine.SetStopRequest();
            }
          }
        }
      }
    }

    /// <summary>
    /// Does nothing unless the diagnostics report that the project is stopping.
    /// </summary>
    internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams) {
      if (!stoppingParams.ParentDiag.IsStopping()) {
        return;
      }

      Dictionary<string, TorsaRixProfileEngine> dbEngines;
      // The inner dictionary is fetched under the lock but iterated after it is released, since
      // await cannot appear inside a lock.
      lock (m_Engines) {
        m_Engines.TryGetValue(stoppingParams.Project.Id, out dbEngines);
      }

      if (dbEngines != null) {
        foreach (TorsaRixProfileEngine profileEngine in dbEngines.Values) {
          if (profileEngine != null) {
            try {
              // Engines are shut down one after another; the finally disposes each engine even
              // when its shutdown throws, though that exception then ends the loop for the
              // remaining engines.
              await profileEngine.ShutDownAsync(stoppingParams);
            } finally {
              profileEngine.Dispose();
            }
          }
        }
      }
    }

  } // class ends
} // namespace ends
