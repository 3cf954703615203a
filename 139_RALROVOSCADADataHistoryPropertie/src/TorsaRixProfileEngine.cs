/*
 * Buffers history values for one project and DB profile and sends them to a database server in
 * batches. Activate starts two background loops that share m_RecordsToSave. FillDataToQueuesAsync
 * asks every save group to append records to that queue every 500 ms.
 * CommunicateWithTorsaRixServer keeps calling SaveDataAsync, which moves the surplus beyond
 * MaxValueRecordsQueueLength to the file buffer and then sends one batch, taking file-buffered
 * data before the memory queue. A batch stays pending until the server confirms every record, so a
 * failed send is retried with the same records after the client is rebuilt. SetStopRequest ends
 * both loops, and ShutDownAsync then polls the Stopped flag, aborting the client if the budget
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack.DataBuffer;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2 {

  /// <summary>
  /// Per project and DB profile: one loop samples the save groups into a memory queue, another
  /// sends batches to the JalmeDor DB server. When the queue grows past its limit and a file buffer
  /// exists, the surplus goes to disk.
  /// </summary>
  internal class TorsaRixProfileEngine : IDisposable {

    /// <summary>
    /// Guards the communication state in Activate, SetStopRequest and ShutDownAsync.
    /// </summary>
    object m_StateLock = new object();
    /// <summary>
    /// StopRequest tells both background loops to exit; Stopped is set when the communication loop
    /// has left and is what ShutDownAsync waits for.
    /// </summary>
    TorsaRixCommunicationState m_CommunicationState_ReqStateLock;

    /// <summary>
    /// Save groups keyed by trigger condition id, so properties whose associations share a
    /// condition id end up in one group; filled by AddProperty and read every pass by
    /// FillNewValues.
    /// </summary>
    Dictionary<string, ITriggeredSaveGroup> m_SaveGroups;

    /// <summary>
    /// The batch currently being sent; it is cleared only after the server confirms every record,
    /// so after an exception the same array is sent again on the next pass instead of being
    /// refetched.
    /// </summary>
    volatile ValueRecord[] m_PendingDataToSave;
    /// <summary>
    /// Tells SaveDataAsync whether a confirmed batch came from the file buffer, which must then be
    /// acknowledged with TreatGetDataResponse(true).
    /// </summary>
    volatile PendingDataOrigin m_PendingDataOrigin;

    enum PendingDataOrigin {
      None,
      MemoryQueue,
      FileBuffer,
    }

    /// <summary>
    /// Null when overflow buffering is disabled, the path is empty or construction failed; every
    /// use checks for null, so the engine then keeps all records in memory.
    /// </summary>
    IDataBuffer<List<ValueRecord>> m_FileBuffer;

    TorsaRixProfile m_DbProfile;

    Project m_Project;

    /// <summary>
    /// Filled through the save groups by the fill loop and emptied by the send loop, which locks
    /// the queue object whenever it reads or dequeues.
    /// </summary>
    Queue<ValueRecord> m_RecordsToSave;

    TorsaRixClient m_TorsaRixAccess;

    public TorsaRixProfileEngine(Project project, TorsaRixProfile dbProfile) {
      m_Project = project;
      m_DbProfile = dbProfile;
      // Values of 50 or less, including zero, are replaced, e.g. a profile set to 20 gets 500
      // records per batch; the profile object itself is changed, so the new value is seen wherever
      // that profile is used.
      if (m_DbProfile.MaxValueRecordsInOneSave <= 50) {
        m_DbProfile.MaxValueRecordsInOneSave = 500;
      }
      // Likewise a queue limit of 500 or less becomes 5000, so spilling to disk starts only when
      // more than 5000 records wait in memory.
      if (m_DbProfile.MaxValueRecordsQueueLength <= 500) {
        m_DbProfile.MaxValueRecordsQueueLength = 5000;
      }
      // Builds the client before any loop runs; ResetDbClient logs and swallows its own errors, so
      // a bad URL leaves m_TorsaRixAccess null here instead of failing the constructor.
      ResetDbClient();
      m_PendingDataToSave = null;
      m_PendingDataOrigin = PendingDataOrigin.None;
      if (dbProfile.FileOverflowBuffersEnabled && dbProfile.PathForOverflowBuffers.Length > 0) {
        try {
          // The buffer path is the overflow folder plus project id and profile id joined by an
          // underscore, e.g. folder "C:\Buf\" gives "C:\Buf\<projectId>_<profileId>"; trimming the
          // trailing separator first avoids a doubled one.
          m_FileBuffer = new FileDataBuffer<List<ValueRecord>>(
            string.Format("{0}{1}{2}_{3}", dbProfile.PathForOverflowBuffers.TrimEnd(Path.DirectorySeparatorChar),
              Path.DirectorySeparatorChar, project.Id, dbProfile.Id),
            dbProfile.OverflowBuffersMaxSize);
        } catch (Exception exc) {
          // A failing file buffer is logged but not fatal; the engine then runs memory-only.
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
            "Adding JalmeDor DB v2 buffer failed (project: {0}) : {1}", project.Name, exc);
        }
      }
      m_SaveGroups = new Dictionary<string, ITriggeredSaveGroup>();
      m_RecordsToSave = new Queue<ValueRecord>();
    }

    /// <summary>
    /// Closes and disposes the client but does not stop the loops; the caller in
    /// TorsaRixProfileEngines runs ShutDownAsync before this.
    /// </summary>
    public void Dispose() {
      if (m_TorsaRixAccess != null) {
        m_TorsaRixAccess.Close();
        m_TorsaRixAccess.Dispose();
      }
    }

    internal void AddProperty(TorsaRixSettingsValueProperty valueProperty, ProfileAssociation profileAssociation) {
      // Read-only profiles register nothing, so no save group ever samples the property for this
      // engine.
      if (m_DbProfile.ReadOnly) {
        return;
      }

      if (profileAssociation == null) {
        throw new ApplicationException(
          string.Format("RcwDbV2: null DB profile association for: {0} [{1}]", valueProperty.ParentDataPoint.Name,
            valueProperty.ParentDataPoint.Id));
      }

      valueProperty.GetTypedValue<TorsaRixSettingsValue>();

      // A property with no trigger conditions is left without any save group.
      if (profileAssociation.Triggers != null && profileAssociation.Triggers.Conditions != null) {
        for (int c = 0; c < profileAssociation.Triggers.Conditions.Length; c++) {
          ITriggeredSaveGroup saveGroup;
          // Groups are shared by condition id: the first property with a given condition creates
          // the group, later ones join it.
          if (!m_SaveGroups.TryGetValue(profileAssociation.Triggers.Conditions[c].GetId(), out saveGroup)) {

            if (profileAssociation.Triggers.Conditions[c] is SamplingTriggerCondition) {
              saveGroup = new TriggeredSamplingSaveGroup(
                profileAssociation.Triggers.Conditions[c] as SamplingTriggerCondition);
            }
            if (profileAssociation.Triggers.Conditions[c] is OnChangeTriggerCondition) {
              saveGroup = new TriggeredOnChangeSaveGroup(
                profileAssociation.Triggers.Conditions[c] as OnChangeTriggerCondition, m_DbProfile);
            }

            // A condition that is neither sampling nor on-change gets no group and throws below.
            if (saveGroup != null) {
              m_SaveGroups.Add(profileAssociation.Triggers.Conditions[c].GetId(), saveGroup);
            }
          }

          // An association that is not a TorsaRixProfileAssociation also throws, even when a group
          // exists; groups created earlier in this loop stay registered.
          if (saveGroup != null && profileAssociation is TorsaRixProfileAssociation) {
            saveGroup.AddProperty(valueProperty, profileAssociation as TorsaRixProfileAssociation,
              profileAssociation.Triggers.Conditions[c]);
          } else {
            throw new ApplicationException(string.Format("TorsaRixV2: bad parameters for datapoint://{0}/{1}",
              valueProperty.ParentDataPoint.ParentProject.Id, valueProperty.ParentDataPoint.Id));
          }
        }
      }
    }

    /// <summary>
    /// Walks every association of the property's current settings and detaches it from each
    /// matching group; groups themselves stay in m_SaveGroups even when emptied.
    /// </summary>
    internal void RemoveProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty) {
      TorsaRixSettingsValue dbSettings = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

      for (int a = 0; a < dbSettings.Associations.Length; a++) {
        if (dbSettings.Associations[a].Triggers != null && dbSettings.Associations[a].Triggers.Conditions != null) {
          for (int c = 0; c < dbSettings.Associations[a].Triggers.Conditions.Length; c++) {
            ITriggeredSaveGroup saveGroup;
            if (m_SaveGroups.TryGetValue(dbSettings.Associations[a].Triggers.Conditions[c].GetId(), out saveGroup)) {
              saveGroup.RemoveProperty(torsaRixSettingsValueProperty,
                dbSettings.Associations[a] as TorsaRixProfileAssociation);
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears both flags under the lock before starting the loops, so an engine started again does
    /// not see the previous stop.
    /// </summary>
    internal void Activate() {
      lock (m_StateLock) {
        m_CommunicationState_ReqStateLock.StopRequest = false;
        m_CommunicationState_ReqStateLock.Stopped = false;
      }
      // The returned tasks are not kept; the end of the communication loop is reported only
      // through Stopped.
      Task.Run(async () => {
        await FillDataToQueuesAsync();
      });
      Task.Run(async () => {
        await CommunicateWithTorsaRixServer();
      });
    }

    /// <summary>
    /// Only raises the flag; the loops see it at their next check, after the current sleep or send
    /// completes.
    /// </summary>
    internal void SetStopRequest() {
      lock (m_StateLock) {
        m_CommunicationState_ReqStateLock.StopRequest = true;
      }
    }

    internal async Task ShutDownAsync(ProjectStoppingParams stoppingParams) {
      // Poll budget: after 100 unsuccessful checks the client is aborted instead of waiting
      // further.
      int maxWait = 100;
      Sleeper sleeper = new Sleeper();
      stoppingParams.ParentDiag.Stopwatch_Start();
      try {
        while (true) {

          lock (m_StateLock) {
            if (m_CommunicationState_ReqStateLock.Stopped) {
              ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0,
                "TorsaRixV2 Engine stopped: {0}", m_Project.Name);
              return;
            }
          }
          // Post-decrement means the check is true on the 101st pass, when maxWait is 0 before
          // decrementing, so 100 sleeps happen before the abort.
          if (maxWait-- == 0) {
            m_TorsaRixAccess.Abort();

            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
              "TorsaRixV2 Engine aborted: {0}", m_Project.Name);
            stoppingParams.ParentDiag.AddError("Waiting to TorsaRixV2 stop was aborted.");
            return;
          }

          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0,
            "Waiting for TorsaRixV2 engine stop. Project: {0}", m_Project.Name);
          await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, 300);
        }
      } finally {
        // The stopwatch is stopped on every exit path, including abort and exceptions.
        stoppingParams.ParentDiag.Stopwatch_Stop();
      }
    }

    async Task FillDataToQueuesAsync() {
      Sleeper sleeper = new Sleeper();
      // The flag is checked once per pass, so stopping can take up to one sleep interval.
      while (!m_CommunicationState_ReqStateLock.StopRequest) {
        try {
          // One timestamp per pass is handed to all groups; an exception skips the remaining
          // groups for this pass only, and the loop goes on.
          FillNewValues(DateTime.UtcNow);
        } catch (Exception exc) {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
            "Error in queue filling in RCWDBv2 {0}. Project: {1},\r\nexc:{2}", m_DbProfile.Url, m_Project.Name,
            exc.ToString());
        }
        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
      }
    }

    async Task CommunicateWithTorsaRixServer() {
      try {
        Sleeper sleeper = new Sleeper();
        // Runs until StopRequest; the finally below sets Stopped however the loop ends.
        while (!m_CommunicationState_ReqStateLock.StopRequest) {

          bool exceptionThrown = false;
          try {

            // After a sent batch the loop goes straight to the next one without sleeping, so a
            // backlog drains quickly; it sleeps only when nothing was pending.
            if (await SaveDataAsync()) {
              continue;
            }

            await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
          } catch (Exception exc) {
            exceptionThrown = true;
            // EndpointNotFoundException is logged as a short text without stack trace, and the
            // string check below then drops the line break; other exceptions are logged in full.
            object excMessage = (exc is EndpointNotFoundException) ? "EndpointNotFound" : (object)exc;
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
              "Error comm with RCWDBv2 {0}. Project: {1},{2}exc: {3}", m_DbProfile.Url, m_Project.Name,
              (excMessage is string) ? string.Empty : "\r\n", excMessage);

            // The client is rebuilt after any failure while m_PendingDataToSave is kept, so the
            // same batch is retried with the new client after the 2000 sleep.
            ResetDbClient();
          }

          if (exceptionThrown) {
            await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 2000);
          }
        }
      } finally {
        // Signals ShutDownAsync that the loop has exited.
        m_CommunicationState_ReqStateLock.Stopped = true;
      }
    }

    /// <summary>
    /// Tears down the old client in three steps, each in its own try, so a failure in Abort does
    /// not skip Close or Dispose.
    /// </summary>
    private void ResetDbClient() {
      try {
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0,
          "TorsaRixV2 Engine: reseting DB client: {0}", m_Project.Name);
        if (m_TorsaRixAccess != null) {
          try {
            m_TorsaRixAccess.Abort();
          } catch (Exception e1) {
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0,
              "TorsaRixV2 Engine: Abort failed reseting DB client: {0}\n{1}", m_Project.Name, e1.ToString());
          }
          try {
            m_TorsaRixAccess.Close();
          } catch (Exception e2) {
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0,
              "TorsaRixV2 Engine: Close failed reseting DB client: {0}\n{1}", m_Project.Name, e2.ToString());
          }
          try {
            m_TorsaRixAccess.Dispose();
          } catch (Exception e3) {
            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0,
              "TorsaRixV2 Engine: Close failed reseting DB client: {0}\n{1}", m_Project.Name, e3.ToString());
          }
        }

        // The scheme picks the client configuration name: https gets the secure one, any other
        // scheme the plain one; the profile timeout is applied to both send and receive.
        var uri = new Uri(m_DbProfile.Url);
        if (uri.Scheme == "https") {
          m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixHttpsAccess", uri);
        } else {
          m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixAccess", uri);
        }
        m_TorsaRixAccess.SendTimeout = m_DbProfile.CommunicationTimeout;
        m_TorsaRixAccess.ReceiveTimeout = m_DbProfile.CommunicationTimeout;
        m_TorsaRixAccess.Credentials = new Credentials(m_DbProfile.UserName, m_DbProfile.Password.Text);
      } catch (Exception exc) {
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0,
          "Error reseting comm with RCWDBv2 {0}. Project: {1}\nexc: {2}", m_DbProfile.Url, m_Project.Name,
          exc.ToString());
      }
    }

    /// <summary>
    /// Each group decides from utcNow and its trigger whether to append records to the shared
    /// queue.
    /// </summary>
    void FillNewValues(DateTime utcNow) {
      foreach (var saveGroup in m_SaveGroups.Values) {
        saveGroup.FillValuesToSave(utcNow, m_RecordsToSave, m_DbProfile);
      }
    }

    /// <summary>
    /// Returns true when a batch was sent and false when nothing was pending. Overflow is moved to
    /// disk first, then a leftover batch is reused, otherwise the file buffer is tried before the
    /// memory queue; spilled records come from the queue front, so they go out before the newer
    /// records still in memory.
    /// </summary>
    async Task<bool> SaveDataAsync() {
      FillFileBufferIfNeeded();

      // A batch left by a failed send skips both fills, so it is resent unchanged.
      if (m_PendingDataToSave == null && !FillDataFromFileBuffer()) {
        FillDataFromMemoryQueue();
      }

      if (m_PendingDataToSave != null) {
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0,
          "RcwDbV2: {2}: Saving data to JalmeDor DB. P:{0}, origin:{1}", m_PendingDataToSave.Length,
          m_PendingDataOrigin, m_DbProfile.Name);
        // Success requires the server's count to equal the batch length; any other count throws,
        // which keeps the batch pending for a retry.
        if (await m_TorsaRixAccess.SaveDataAsync(m_PendingDataToSave) == m_PendingDataToSave.Length) {

          if (m_PendingDataOrigin == PendingDataOrigin.FileBuffer && m_FileBuffer != null) {
            // The file buffer is acknowledged only after the server accepted its data; a failed
            // send leaves it unacknowledged.
            m_FileBuffer.TreatGetDataResponse(true);
          }

          m_PendingDataToSave = null;
          m_PendingDataOrigin = PendingDataOrigin.None;
          return true;
        } else {
          throw new ArgumentException("RcwDbV2: Data have not been saved. Saved count mismatch.");
        }
      } else {
        m_PendingDataOrigin = PendingDataOrigin.None;
        return false;
      }
    }

    /// <summary>
    /// Spills the oldest records to disk in chunks while the queue is over its limit. With limit
    /// 5000 and chunk 500, a queue of 6200 spills three chunks (to 5700, 5200, then 4700) and stops
    /// at 4700.
    /// </summary>
    void FillFileBufferIfNeeded() {
      if (m_FileBuffer == null) {
        return;
      }

      List<ValueRecord> valueRecords;
      do {
        valueRecords = null;
        lock (m_RecordsToSave) {
          if (m_RecordsToSave.Count > m_DbProfile.MaxValueRecordsQueueLength) {
            // The copy is taken under the lock but written to disk outside it, so appending to the
            // queue is not held up by disk I/O.
            int cnt = Math.Min(m_RecordsToSave.Count, m_DbProfile.MaxValueRecordsInOneSave);
            valueRecords = new List<ValueRecord>(cnt);
            ValueRecord[] values = m_RecordsToSave.ToArray();
            for (int a = 0; a < cnt; a++) {
              valueRecords.Add(values[a]);
            }
          }
        }
        // If the disk write fails, the records stay in the queue. The loop then ends and the next
        // pass tries again.
        if (valueRecords != null && m_FileBuffer.SaveData(valueRecords)) {
          // Removes from the front as many records as were written, matching the copy taken from
          // the front above.
          lock (m_RecordsToSave) {
            for (int a = 0; a < valueRecords.Count; a++) {
              m_RecordsToSave.Dequeue();
            }
          }
        } else {
          valueRecords = null;
        }
      } while (valueRecords != null);
    } // method ends

    /// <summary>
    /// Moves up to MaxValueRecordsInOneSave records from the front into the pending batch, e.g. 120
    /// queued with a limit of 500 makes a batch of 120; an empty queue leaves the batch null, so
    /// SaveDataAsync returns false.
    /// </summary>
    void FillDataFromMemoryQueue() {
      lock (m_RecordsToSave) {
        if (m_RecordsToSave.Count > 0) {
          int cnt = Math.Min(m_DbProfile.MaxValueRecordsInOneSave, m_RecordsToSave.Count);
          m_PendingDataToSave = new ValueRecord[cnt];
          for (int a = 0; a < cnt; a++) {
            m_PendingDataToSave[a] = m_RecordsToSave.Dequeue();
          }
          m_PendingDataOrigin = PendingDataOrigin.MemoryQueue;
        }
      }
    }

    /// <summary>
    /// Returns true only when the file buffer handed over a non-empty list; that data is
    /// acknowledged with TreatGetDataResponse(true) only after a successful send.
    /// </summary>
    bool FillDataFromFileBuffer() {
      if (m_FileBuffer != null) {
        var valueRecords = m_FileBuffer.GetData();
        if (valueRecords != null && valueRecords.Count > 0) {
          m_PendingDataToSave = valueRecords.ToArray();
          m_PendingDataOrigin = PendingDataOrigin.FileBuffer;
          return true;
        }
      }

      return false;
    }
  }
}
