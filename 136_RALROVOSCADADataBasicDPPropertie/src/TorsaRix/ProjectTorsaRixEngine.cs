/*
 * Keeps one save engine per project and moves data point values from the runtime into the TorsaRix
 * server. ProjectTorsaRixEngines maps project Ids to engines under a lock on its dictionary and
 * forwards add, remove, activate and stop calls. Each engine collects records into one in-memory
 * queue, both from periodic save groups and from hysteresis handlers that fire on property
 * changes. A second loop sends the records in batches and spills the queue to an optional file
 * buffer when it grows past the configured length. Activate starts both loops; SetStopRequest
 * should precede ShutDownAsync, which polls until the sending loop reports it has stopped, and
 * Dispose then closes the client.
 */
using RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.Db.ServerAccess;
using RALROVO.SCADA.Data.BasicDPProperties.DataBuffer;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    internal class ProjectTorsaRixEngines
    {
        /// <summary>
        /// Keyed by project Id, and every access locks this dictionary. Activate, SetStopRequest
        /// and WaitToStopAsync call the engine only after leaving the lock.
        /// </summary>
        private Dictionary<Guid, ProjectTorsaRixEngine> m_Engines; 

        public ProjectTorsaRixEngines()
        {
            m_Engines = new Dictionary<Guid, ProjectTorsaRixEngine>();
        }

        /// <summary>
        /// Creates an engine only if the project has none yet, so a second call with a new
        /// configuration keeps the old engine and its settings. Failures, such as the engine
        /// constructor rejecting missing credentials or a malformed URL, are traced but not
        /// rethrown. The project is then left without an engine, and AddProperty_ThreadSafe throws
        /// for its properties.
        /// </summary>
        public void AddEngine_ThreadSafe(Project project, ProjectTorsaRixConfiguration dbConfiguration)
        {
            if(project == null)
            {
                throw new ArgumentNullException("project");
            }
            try
            {
                lock(m_Engines)
                {
                    ProjectTorsaRixEngine engine;
                    if(!m_Engines.TryGetValue(project.Id, out engine))
                    {
                        engine = new ProjectTorsaRixEngine(project, dbConfiguration);
                        m_Engines.Add(project.Id, engine);
                    }
                }
            }
            catch(Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Adding JalmeDor DB engine (project: {0}) : {1}", project.Name, ex);
            }
        }

        /// <summary>
        /// Only drops the dictionary entry; the engine is neither stopped nor disposed here. After
        /// removal, WaitToStopAsync can no longer find the engine.
        /// </summary>
        internal void RemoveEngine_ThreadSafe(Project project)
        {
            if(project == null)
            {
                throw new ArgumentNullException("project");
            }
            try
            {
                lock(m_Engines)
                {
                    if(m_Engines.ContainsKey(project.Id))
                    {
                        m_Engines.Remove(project.Id);
                    }
                }
            }
            catch(Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Removing JalmeDor DB engine (project: {0}) : {1}", project.Name, ex);
            }
        }

        /// <summary>
        /// The engine is called while the dictionary lock is held, so registrations for all
        /// projects run one at a time. A missing engine, for example after a failed
        /// AddEngine_ThreadSafe, throws DiagSkippingException.
        /// </summary>
        public void AddProperty_ThreadSafe(TorsaRixSettingsValueProperty valueProperty)
        {
            Guid projId = valueProperty.ParentDataPoint.ParentProject.Id;
            lock(m_Engines)
            {
                ProjectTorsaRixEngine engine;
                if(m_Engines.TryGetValue(projId, out engine))
                {
                    engine.AddProperty_ThreadSave(valueProperty);
                }
                else
                {
                    throw new DiagSkippingException("TorsaRix engine problem");
                }
            }
        }

        internal void RemoveProperty_ThreadSafe(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
        {
            Guid projId = torsaRixSettingsValueProperty.ParentDataPoint.ParentProject.Id;
            lock(m_Engines)
            {
                ProjectTorsaRixEngine engine;
                if(m_Engines.TryGetValue(projId, out engine))
                {
                    engine.RemoveProperty_ThreadSave(torsaRixSettingsValueProperty);
                }
                else
                {
                    throw new DiagSkippingException("TorsaRix engine problem");
                }
            }
        }

        /// <summary>
        /// A project without an engine is silently ignored.
        /// </summary>
        internal void Activate(Project project)
        {
            ProjectTorsaRixEngine engine;
            lock(m_Engines)
            {
                m_Engines.TryGetValue(project.Id, out engine);
            }
            if(engine != null)
            {
                engine.Activate();
            }
        }

        internal void SetStopRequest(Project project)
        {
            ProjectTorsaRixEngine engine;
            lock(m_Engines)
            {
                m_Engines.TryGetValue(project.Id, out engine);
            }
            if(engine != null)
            {
                engine.SetStopRequest();
            }
        }

        /// <summary>
        /// Does nothing unless the parent diagnostics report that the project is stopping. The
        /// engine is disposed even if the shutdown wait throws, but it stays in the dictionary
        /// until RemoveEngine_ThreadSafe is called.
        /// </summary>
        internal async Task WaitToStopAsync(ProjectStoppingParams stoppingParams)
        {
            if(!stoppingParams.ParentDiag.IsStopping()) return;
            ProjectTorsaRixEngine engine;
            lock(m_Engines)
            {
                m_Engines.TryGetValue(stoppingParams.Project.Id, out engine);
            }
            if(engine != null)
            {
                try
                {
                    await engine.ShutDownAsync(stoppingParams);
                }
                finally
                {
                    engine.Dispose();
                }
            }
        }
    }

    internal class ProjectTorsaRixEngine : IDisposable
    {
        /// <summary>
        /// Guards m_CommunicationState_ReqStateLock, which is shared by Activate, SetStopRequest,
        /// the property-change handler and ShutDownAsync.
        /// </summary>
        private object m_StateLock = new object();

        //ReqOwnLockBecauseOfHyst - dve vlakna mohou
        private Queue<Db.Server.Shared.ValueRecord> m_RecordsToSave_ReqOwnLockBecauseOfHyst;
        /// <summary>
        /// Maps each watched property to its hysteresis context. AddProperty_ThreadSave fills it,
        /// and both the change handler and FillNewValues look contexts up in it.
        /// </summary>
        private Dictionary<DPProperty, HysteresisContext> m_HysteresisContexts;

        private enum PendingDataOrigin { None, MemoryQueue, FileBuffer }
        /// <summary>
        /// The batch currently being sent. It is cleared only after the server confirms every
        /// record, so after a failed send the same array is retried before anything new is taken
        /// from the queue or the file buffer.
        /// </summary>
        private volatile Db.Server.Shared.ValueRecord[] m_PendingDataToSave;
        /// <summary>
        /// Tells SaveDataAsync whether the batch must be confirmed to the file buffer after a
        /// successful send.
        /// </summary>
        private volatile PendingDataOrigin m_PendingDataOrigin;

        private TorsaRixClient m_TorsaRixAccess;

        [Obsolete("Slouzi k ukonceni cekani.")]
        private TorsaRixCommunicationState m_CommunicationState_ReqStateLock;

        /// <summary>
        /// One SaveGroup per distinct save interval; properties with the same Interval share a
        /// group.
        /// </summary>
        private Dictionary<TimeSpan, SaveGroup> m_SaveGroups;

        /// <summary>
        /// Null when overflow buffering is disabled, when the path is empty, or when the buffer
        /// could not be created. Every file-buffer step checks for null.
        /// </summary>
        private IDataBuffer<List<Db.Server.Shared.ValueRecord>> m_FileBuffer;
        private ProjectTorsaRixConfiguration m_DbConfiguration;
        private Project m_Project;

        /// <summary>
        /// Throws ArgumentNullException when the configuration, its user name or its password text
        /// is missing. It also writes back to the shared configuration object: a fresh
        /// configuration with limits 0 and 0 ends up with 500 records per save and a queue length
        /// of 5000.
        /// </summary>
        public ProjectTorsaRixEngine(Project project, ProjectTorsaRixConfiguration dbConfiguration)
        {
            if(dbConfiguration == null || String.IsNullOrEmpty(dbConfiguration.UserName) || String.IsNullOrEmpty(dbConfiguration.Password.Text))
            {
                throw new ArgumentNullException("dbConfiguration");
            }
            m_Project = project;
            m_DbConfiguration = dbConfiguration;
            if(m_DbConfiguration.MaxValueRecordsInOneSave <= 50) m_DbConfiguration.MaxValueRecordsInOneSave = 500;
            if(m_DbConfiguration.MaxValueRecordsQueueLength <= 500) m_DbConfiguration.MaxValueRecordsQueueLength = 5000;
            // Three parties use this queue: the filling loop, the change handler running on other
            // threads, and the sending loop. The accesses in this file therefore lock the queue
            // object itself. 500 is only the initial capacity; the length limit is
            // MaxValueRecordsQueueLength.
            m_RecordsToSave_ReqOwnLockBecauseOfHyst = new Queue<Db.Server.Shared.ValueRecord>(500);
            m_HysteresisContexts = new Dictionary<DPProperty, HysteresisContext>();

            Uri uri = new Uri(dbConfiguration.Url);
            // Only the URL scheme chooses between the two client endpoint names; the address
            // itself is passed as the Uri.
            if(uri.Scheme == "https")
            {
                m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixHttpsAccess", uri);
            }
            else
            {
                m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixAccess", uri);
            }

            // Sending and receiving use the same configured timeout, which is 30 s unless the
            // settings change it.
            m_TorsaRixAccess.SendTimeout = m_DbConfiguration.CommunicationTimeout;
            m_TorsaRixAccess.ReceiveTimeout = m_DbConfiguration.CommunicationTimeout;
            m_TorsaRixAccess.Credentials = new Db.Server.Shared.Credentials(dbConfiguration.UserName, dbConfiguration.Password.Text);

            m_SaveGroups = new Dictionary<TimeSpan, SaveGroup>();

            m_PendingDataToSave = null;
            m_PendingDataOrigin = PendingDataOrigin.None;

            if(dbConfiguration.FileOverflowBuffersEnabled && dbConfiguration.PathForOverflowBuffers.Length > 0)
            {
                try
                {
                    // The buffer lives in a subfolder named after the project Id. A trailing
                    // separator on the configured path is trimmed first, so a path written with or
                    // without one gives the same folder.
                    m_FileBuffer = new FileDataBuffer<List<Db.Server.Shared.ValueRecord>>(String.Format("{0}{1}{2}", dbConfiguration.PathForOverflowBuffers.TrimEnd(System.IO.Path.DirectorySeparatorChar), System.IO.Path.DirectorySeparatorChar, project.Id.ToString()),
                            dbConfiguration.OverflowBuffersMaxSize);
                }
                catch(Exception ex)
                {
                    // A failed buffer setup is only traced, and the engine keeps working without
                    // overflow spilling.
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Adding JalmeDor DB buffer failed (project: {0}) : {1}", project.Name, ex);
                }
            }
        }

        /// <summary>
        /// One step of the sending loop: it returns true when a batch was sent and false when
        /// nothing was waiting. First the queue is spilled to the file buffer. Then, if no batch is
        /// still pending from a failed send, the file buffer is preferred over the memory queue. A
        /// server count that differs from the batch length throws and leaves the batch pending for
        /// the next attempt.
        /// </summary>
        private async Task<bool> SaveDataAsync()
        {
            FillFileBufferIfNeeded();
            if(m_PendingDataToSave == null)
            {
                if(!FillDataFromFileBuffer())
                {
                    FillDataFromMemoryQueue();
                }
            }
            if(m_PendingDataToSave != null)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Saving data to JalmeDor DB. P:{0}, origin:{1}",
                        m_PendingDataToSave.Length, m_PendingDataOrigin);
                // The client returns how many records it stored. For a batch of 500, any result
                // other than 500 counts as a failure.
                bool dataSaved = await m_TorsaRixAccess.SaveDataAsync(m_PendingDataToSave) == m_PendingDataToSave.Length;
                if(dataSaved)
                {
                    if(m_PendingDataOrigin == PendingDataOrigin.FileBuffer && m_FileBuffer != null)
                    {
                        // Only batches taken from the file buffer are confirmed to it, and only
                        // after the send succeeded.
                        m_FileBuffer.TreatGetDataResponse(dataSaved);
                    }
                    m_PendingDataToSave = null;
                    m_PendingDataOrigin = PendingDataOrigin.None;
                    return true;
                }
                else
                {
                    throw new ArgumentException("Data have not been saved. Saved count mismatch.");
                }
            }
            else
            {
                m_PendingDataOrigin = PendingDataOrigin.None;
                return false;
            }
        }

        /// <summary>
        /// Spills the oldest records to the file buffer while the queue holds more than
        /// MaxValueRecordsQueueLength, writing one block of up to MaxValueRecordsInOneSave per
        /// pass. With limits 5000 and 500 and 6200 queued records, three blocks are written and
        /// 4700 records remain. The loop stops as soon as the queue is within the limit or a file
        /// write fails.
        /// </summary>
        private void FillFileBufferIfNeeded()
        {
            if(m_FileBuffer != null)
            {
                List<Db.Server.Shared.ValueRecord> fileBufferData;
                do
                {
                    fileBufferData = null;
                    lock(m_RecordsToSave_ReqOwnLockBecauseOfHyst)
                    {
                        if(m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count > m_DbConfiguration.MaxValueRecordsQueueLength)
                        {
                            int take = Math.Min(m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count, m_DbConfiguration.MaxValueRecordsInOneSave);
                            fileBufferData = new List<Db.Server.Shared.ValueRecord>(take);
                            // Records are copied under the lock but dequeued only after the file
                            // write succeeds; if SaveData fails the spill ends for this pass and the
                            // records stay queued.
                            Db.Server.Shared.ValueRecord[] queuedRecords = m_RecordsToSave_ReqOwnLockBecauseOfHyst.ToArray();
                            for(int i = 0; i < take; i++)
                            {
                                fileBufferData.Add(queuedRecords[i]);
                            }
                        }
                    }
                    if(fileBufferData != null && m_FileBuffer.SaveData(fileBufferData)) //thread-safe
                    {
                        // Dequeuing the block's size removes exactly the copied records. All
                        // dequeues in this file happen on the sending loop, and records added in
                        // the meantime go to the tail.
                        lock(m_RecordsToSave_ReqOwnLockBecauseOfHyst)
                        {
                            for(int i = 0; i < fileBufferData.Count; i++)
                            {
                                m_RecordsToSave_ReqOwnLockBecauseOfHyst.Dequeue();
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                while(fileBufferData != null);
            }
        }

        /// <summary>
        /// Unlike the file path, records are dequeued at once, so until the send succeeds they
        /// exist only in m_PendingDataToSave. With 120 queued records and a limit of 500, all 120
        /// form the batch; with 1200, the first 500 do. An empty queue leaves the pending batch
        /// null.
        /// </summary>
        private void FillDataFromMemoryQueue()
        {
            lock(m_RecordsToSave_ReqOwnLockBecauseOfHyst)
            {
                if(m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count > 0)
                {
                    int take = Math.Min(m_DbConfiguration.MaxValueRecordsInOneSave, m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count);

                    m_PendingDataToSave = new RALROVO.Db.Server.Shared.ValueRecord[take];
                    for(int i = 0; i < take; i++)
                    {
                        m_PendingDataToSave[i] = m_RecordsToSave_ReqOwnLockBecauseOfHyst.Dequeue();
                    }
                    m_PendingDataOrigin = PendingDataOrigin.MemoryQueue;
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-empty block, which then becomes the pending batch.
        /// SaveDataAsync confirms the block to the buffer after a successful send.
        /// </summary>
        private bool FillDataFromFileBuffer()
        {
            if(m_FileBuffer != null)
            {
                List<Db.Server.Shared.ValueRecord> buffer = m_FileBuffer.GetData();

                if(buffer != null && buffer.Count > 0)
                {
                    m_PendingDataToSave = buffer.ToArray();
                    m_PendingDataOrigin = PendingDataOrigin.FileBuffer;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Vola se z Run-time threadu
        /// </summary>
        internal void AddProperty_ThreadSave(TorsaRixSettingsValueProperty valueProperty)
        {
            // In a read-only configuration the property joins no save group and gets no hysteresis
            // context, so nothing is ever queued for it.
            if(m_DbConfiguration.ReadOnly)
            {
                return;
            }
            TorsaRixSettingsValue rcwdbSettings = valueProperty.GetTypedValue<TorsaRixSettingsValue>();
            // Any mode other than SaveOff places the property in the save group for its Interval,
            // creating the group on first use. The hysteresis setup below is decided independently
            // of this.
            if(rcwdbSettings.Mode != RCWDB_Mode.SaveOff)
            {//import DataPointu nebo read-only ini soubory => muze se porad zadat false
                SaveGroup saveGroup;
                if(!m_SaveGroups.TryGetValue(rcwdbSettings.Interval, out saveGroup))
                {
                    saveGroup = new SaveGroup(rcwdbSettings.Interval);
                    m_SaveGroups.Add(rcwdbSettings.Interval, saveGroup);
                }
                saveGroup.AddProperty(valueProperty);
            }
            CreateHysteresisContextIfNeeded(valueProperty, rcwdbSettings);
        }

        /// <summary>
        /// A context is kept only when a property to save exists and either SaveOn is set, or
        /// SaveOnCrossZero or SaveOnFixLvl is set together with a hysteresis reference. Because
        /// &amp;&amp; binds tighter than ||, SaveOn does not need the reference. Dictionary.Add
        /// throws if a context already exists for the same property.
        /// </summary>
        private void CreateHysteresisContextIfNeeded(TorsaRixSettingsValueProperty valueProperty, TorsaRixSettingsValue rcwdbSettings)
        {
            if((rcwdbSettings.Mode & (RCWDB_Mode.SaveOn | RCWDB_Mode.SaveOnCrossZero | RCWDB_Mode.SaveOnFixLvl)) > 0) //HystMode.DetectChange
            {
                HysteresisContext hystContext = new HysteresisContext(valueProperty);
                if(hystContext.SaveItemParameters.PropertyToSave != null)
                {
                    if((rcwdbSettings.Mode & RCWDB_Mode.SaveOn) > 0 || (rcwdbSettings.Mode & (RCWDB_Mode.SaveOnCrossZero | RCWDB_Mode.SaveOnFixLvl)) > 0 && hystContext.HystReference != null)
                    {
                        m_HysteresisContexts.Add(hystContext.SaveItemParameters.PropertyToSave, hystContext);
                        valueProperty.HysteresisContext = hystContext; // kvuli uvolneni prop
                        // From here on, each change of the watched property enqueues a record
                        // through the handler below, until RemoveProperty_ThreadSave unsubscribes.
                        hystContext.SaveItemParameters.PropertyToSave.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess += PropertyToSave_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
                    }
                }
            }
        }

        /// <summary>
        /// handler volaný pod zámkem na DPProperty
        /// provádí se ukládání property s DPMarkerem
        /// </summary>
        private void PropertyToSave_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess(DPProperty property)
        {
            // Once a stop is requested, changes are dropped instead of queued.
            lock(m_StateLock)
            {
                if(m_CommunicationState_ReqStateLock.StopRequest)
                {
                    return;
                }
            }
            HysteresisContext hystContext;
            if(m_HysteresisContexts.TryGetValue(property, out hystContext))
            {
                // The context decides whether this change produces a record; null means there is
                // nothing to save.
                Db.Server.Shared.ValueRecord record = hystContext.GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess();
                if(record != null)
                {
                    // The caller still holds the property lock, so the queue lock is taken only
                    // for the enqueue.
                    lock(m_RecordsToSave_ReqOwnLockBecauseOfHyst)
                    {
                        m_RecordsToSave_ReqOwnLockBecauseOfHyst.Enqueue(record);
                    }
                }
            }
        }


        /// <summary>
        /// The save group is found by the property's current Interval, and the hysteresis context
        /// through the link stored on the property.
        /// </summary>
        internal void RemoveProperty_ThreadSave(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
        {
            TimeSpan interval = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>().Interval;
            SaveGroup saveGroup;
            if(m_SaveGroups.TryGetValue(interval, out saveGroup))
            {
                saveGroup.RemoveProperty(torsaRixSettingsValueProperty);
            }
            HysteresisContext hystContext = torsaRixSettingsValueProperty.HysteresisContext; // kvuli uvolneni prop
            if(hystContext != null)
            {
                // The context is removed from m_HysteresisContexts together with the event
                // subscription and property link.
                hystContext.SaveItemParameters.PropertyToSave.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess -= PropertyToSave_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
                m_HysteresisContexts.Remove(hystContext.SaveItemParameters.PropertyToSave);
                torsaRixSettingsValueProperty.HysteresisContext = null;
            }
        }

        /// <summary>
        /// Producer loop: about every 500 ms it takes one UTC timestamp and collects new records
        /// from all save groups. Errors are traced, and the loop keeps running until a stop is
        /// requested.
        /// </summary>
        private async Task FillDataToQueuesAsync()
        {
            Sleeper sleeper = new Sleeper();
            while(!m_CommunicationState_ReqStateLock.StopRequest)
            {
                try
                {
                    FillNewValues(DateTime.UtcNow);
                    await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
                }
                catch(Exception exc)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error in queue filling in RCWDB {0}. Project: {1},\r\nexc:{2}",
                                m_DbConfiguration.Url, m_Project.Name, exc.ToString());
                }
            }
        }

        /// <summary>
        /// Consumer loop. After a successful send it loops at once, so a backlog drains without
        /// pauses; with nothing to send it waits 500 ms, and after an error it waits 2000 ms. The
        /// finally block marks the engine stopped however the loop ends, and ShutDownAsync waits
        /// for that flag.
        /// </summary>
        private async Task CommunicateWithTorsaRixServer()
        {
            try
            {
                Sleeper sleeper = new Sleeper();

                while(!m_CommunicationState_ReqStateLock.StopRequest)
                {
                    bool exceptionThrown = false;
                    try
                    {
                        if(await SaveDataAsync())
                        {
                            continue;
                        }
                        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
                    }
                    catch(Exception exc)
                    {
                        exceptionThrown = true;
                        // An unreachable endpoint is logged as a short text instead of the full
                        // exception, and the format string omits the line break in that case.
                        object expOrText = exc is System.ServiceModel.EndpointNotFoundException ? "EndpointNotFound" : (object)exc;
                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error comm with RCWDB {0}. Project: {1},{2}exc: {3}",
                            m_DbConfiguration.Url, m_Project.Name, (expOrText is string ? String.Empty : "\r\n"), expOrText);
                    }
                    if(exceptionThrown)
                    {
                        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 2000);
                    }
                }
            }
            finally
            {
                m_CommunicationState_ReqStateLock.Stopped = true;
            }
        }

        /// <summary>
        /// Fills new records to save
        /// </summary>
        /// <param name="utcNow">For same filling in one iteration</param>
        private void FillNewValues(DateTime utcNow)
        {
            // All groups share one timestamp per pass. After a group fills its periodic records,
            // each of its items that has a hysteresis context may add a pending record to the same
            // queue.
            foreach(SaveGroup saveGroup in m_SaveGroups.Values)
            {
                saveGroup.FillValueQueue(utcNow, m_RecordsToSave_ReqOwnLockBecauseOfHyst);

                foreach(SaveItemParameters saveItemParameters in saveGroup)
                {
                    HysteresisContext hysteresysContext;
                    if(m_HysteresisContexts.TryGetValue(saveItemParameters.PropertyToSave, out hysteresysContext))
                    {
                        hysteresysContext.GetPendingRecordToSave(m_RecordsToSave_ReqOwnLockBecauseOfHyst);
                    }
                }
            }
        }

        /// <summary>
        /// Clears both flags under the state lock, then starts the filling loop and the sending
        /// loop as background tasks without awaiting them.
        /// </summary>
        internal void Activate()
        {
            lock(m_StateLock)
            {
                m_CommunicationState_ReqStateLock.StopRequest = false;
                m_CommunicationState_ReqStateLock.Stopped = false;
            }
            Task maintenance = Task.Run(async () => await FillDataToQueuesAsync());
            Task execution = Task.Run(async () => await CommunicateWithTorsaRixServer());
        }

        /// <summary>
        /// The loops see the flag on their next iteration; the sending loop then sets Stopped on
        /// exit.
        /// </summary>
        internal void SetStopRequest()
        {
            lock(m_StateLock)
            {
                m_CommunicationState_ReqStateLock.StopRequest = true;
            }
        }

        /// <summary>
        /// Polls the Stopped flag and aborts the client if it never becomes set. The counter is
        /// tested before it is decremented, so the wait ends after 31 checks and 30 sleeps of 300
        /// ms, about 9 s. The parent diagnostics stopwatch measures the wait and is stopped on
        /// every exit path.
        /// </summary>
        internal async Task ShutDownAsync(ProjectStoppingParams stoppingParams)
        {
            int maxWait = 30;
            Sleeper sleeper = new Sleeper();
            stoppingParams.ParentDiag.Stopwatch_Start();
            try
            {
                while(true)
                {
                    lock(m_StateLock)
                    {
                        if(m_CommunicationState_ReqStateLock.Stopped)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "JalmeDor DB Engine stopped: {0}", m_Project.Name);
                            return;
                        }
                    }
                    if(maxWait-- == 0)
                    {
                        // The diagnostics receive an error, so the forced stop is visible there.
                        m_TorsaRixAccess.Abort();

                        ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "JalmeDor DB Engine aborted: {0}", m_Project.Name);
                        stoppingParams.ParentDiag.AddError("Waiting to TorsaRix stop was aborted.");
                        return;
                    }
                    ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Waiting for JalmeDor DB engine stop. Project: {0}", m_Project.Name);
                    await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, 300);
                }
            }
            finally
            {
                stoppingParams.ParentDiag.Stopwatch_Stop();
            }
        }

        /// <summary>
        /// Closes the client. WaitToStopAsync calls this after ShutDownAsync, whether the wait
        /// ended normally or threw.
        /// </summary>
        public void Dispose()
        {
            if(m_TorsaRixAccess != null)
            {
                m_TorsaRixAccess.Close();
            }
        }
    }
}
