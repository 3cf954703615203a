/*
 * Buffers value records for one project's data point properties and sends them in batches to a
 * database server through TorsaRixClient. Properties are registered into SaveGroups keyed by save
 * interval. When hysteresis is configured, they are also registered into hysteresis contexts,
 * whose change events enqueue records on the property's own thread. After Activate, one background
 * loop appends due records from every group and context to a shared queue each cycle. A second
 * loop moves queue overflow to an optional file buffer, sends file-buffered data before queued
 * data, and resends a failed batch until it is stored. SetStopRequest ends both loops, and
 * ShutDownAsync then waits for the sender loop to report that it stopped, aborting the client if
 * it does not.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using static RALROVO.Core.Multithreading.AsyncSleep;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;
using RALROVO.SCADA.Data.BasicDPProperties.DataBuffer;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;

/// <summary>
/// Dilcka pro jednotlive projekty, pomoci kterych projekty spolupracuji s JalmeDor DB.
/// (model objekty pro jednotlive projekty nemuzou byt field kvuli nacitani v XMLka)
/// </summary>
internal class ProjectTorsaRixEngine : IDisposable
{
    // *********************************GLOBALY*********************
    private static readonly ILogger? m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<ProjectTorsaRixEngine>();

    // Zde jsou reference SaveItemu, pouzivaji se pro seskupovani objektu podle intervalu ukladani
    private readonly Dictionary<TimeSpan, SaveGroup> m_SaveGroups;


    // ******************POMOCNE PROMENNE PRO ODESILANI VALUE  ZAZNAMU NA DATABAZSKY SERVER (pouzivaji se pouze v jednom threadu)
    private Queue<ValueRecord> m_RecordsToSave_ReqOwnLockBecauseOfHyst; // pouzivaji se 2 thready, proto je řízeno lockem
    /// <summary>
    /// Keyed by the property whose value is saved (SaveItemParameters.PropertyToSave). Entries are
    /// added just before the change handler is subscribed and removed just after it is
    /// unsubscribed; both the handler and FillNewValues read them.
    /// </summary>
    private readonly Dictionary<DPProperty, HysteresisContext> m_HysteresisContexts; // hystereze musi byt v samostatnem poli, protoze se jedna o eventy z alg serveru - mimo dalsi zpracovavani (z threadu alg serveru)
    /// <summary>
    /// Null when file overflow is disabled, when the path is empty, or when creating the buffer
    /// threw; every use checks for null, and the engine then keeps records only in memory.
    /// </summary>
    private readonly IDataBuffer<List<ValueRecord>>? m_FileBuffer;
    /// <summary>
    /// Guards m_CommunicationState_ReqStateLock; Activate, SetStopRequest, the change handler and
    /// ShutDownAsync take it around their reads and writes of the stop flags.
    /// </summary>
    private readonly object m_StateLock = new();

    /// <summary>
    /// Tells SaveDataAsync where the pending batch came from, so that only a batch handed out by
    /// the file buffer is acknowledged back to it after a successful save.
    /// </summary>
    private enum PendingDataOrigin
    {
        None,
        MemoryQueue,
        FileBuffer,
    }

    /// <summary>
    /// The batch being sent. It stays set after a failed or mismatched save, so the next
    /// SaveDataAsync call resends the same records instead of taking new ones; it is cleared only
    /// on success.
    /// </summary>
    volatile private ValueRecord[]? m_PendingDataToSave;
    volatile private PendingDataOrigin m_PendingDataOrigin;

    // *************POMOCNE PROMENNE PRO KOMUNIKACI SE SERVEREM**********
    private readonly TorsaRixClient m_TorsaRixAccess;

    /// <summary>
    /// Carries StopRequest, which ends the two background loops, and Stopped, which the sender loop
    /// sets on exit and ShutDownAsync polls.
    /// </summary>
    [Obsolete("Slouzi k ukonceni cekani.")]
    private TorsaRixCommunicationState m_CommunicationState_ReqStateLock;

    // ostatni
    private readonly ProjectTorsaRixConfiguration m_DbConfiguration;
    private readonly Project m_Project;

    /// <summary>
    /// Throws ArgumentNullException both for a null configuration and for an empty user name or
    /// password text. Corrected limits are written back into the passed configuration object.
    /// </summary>
    public ProjectTorsaRixEngine(Project project, ProjectTorsaRixConfiguration dbConfiguration)
    {
        if (dbConfiguration == null || string.IsNullOrEmpty(dbConfiguration.UserName) || string.IsNullOrEmpty(dbConfiguration.Password.Text))
        {
            throw new ArgumentNullException(nameof(dbConfiguration));
        }

        m_Project = project;
        m_DbConfiguration = dbConfiguration;

        // Small batch limits are replaced rather than clamped: a configured 50 or 40 becomes 500,
        // while 51 is kept.
        if (m_DbConfiguration.MaxValueRecordsInOneSave <= 50)
            m_DbConfiguration.MaxValueRecordsInOneSave = 500;

        // Likewise, a queue limit of 500 or less becomes 5000; FillFileBufferIfNeeded starts
        // spilling only once the queue holds more records than this.
        if (m_DbConfiguration.MaxValueRecordsQueueLength <= 500)
            m_DbConfiguration.MaxValueRecordsQueueLength = 5000;

        m_RecordsToSave_ReqOwnLockBecauseOfHyst = new Queue<ValueRecord>(500);
        m_HysteresisContexts = new Dictionary<DPProperty, HysteresisContext>();

        // new Uri throws UriFormatException for a malformed Url, so the engine is never built with
        // one.
        var uri = new Uri(dbConfiguration.Url);

        // The scheme only selects which named client endpoint configuration is used; both branches
        // pass the same address and later get the same timeouts and credentials.
        if (uri.Scheme == "https")
        {
            m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixHttpsAccess", uri);
        }
        else
        {
            m_TorsaRixAccess = new TorsaRixClient(false, "TorsaRixAccess", uri);
        }
        m_TorsaRixAccess.SendTimeout = m_DbConfiguration.CommunicationTimeout;
        m_TorsaRixAccess.ReceiveTimeout = m_DbConfiguration.CommunicationTimeout;
        m_TorsaRixAccess.Credentials = new RALROVO.Db.Server.Shared.Credentials(dbConfiguration.UserName, dbConfiguration.Password.Text);


        m_SaveGroups = new Dictionary<TimeSpan, SaveGroup>();

        m_PendingDataToSave = null;
        m_PendingDataOrigin = PendingDataOrigin.None;

        // buffrovani dat do file
        if (dbConfiguration.FileOverflowBuffersEnabled && dbConfiguration.PathForOverflowBuffers.Length > 0)
        {
            try
            {
                // Each project gets its own subfolder named by its Id: with base "data/buf/", Id 7
                // and '/' as separator, the path is "data/buf/7". Trimming the trailing separator
                // prevents a doubled one.
                m_FileBuffer = new FileDataBuffer<List<ValueRecord>>($@"{dbConfiguration.PathForOverflowBuffers.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}{project.Id}", dbConfiguration.OverflowBuffersMaxSize);
            }
            catch (Exception exc)
            {
                // A failure here is only logged; the engine still runs, just without file
                // overflow.
                m_Logger?.LogError("Adding JalmeDor DB buffer failed (project: {0}) : {1}", project.Name, exc);
            }
        }
    }

    /// <summary>
    /// Returns true when a batch was stored, false when there was nothing to send, and throws when
    /// the server stored a different count. The caller sleeps only after false or an exception, so
    /// a backlog is sent batch after batch without pauses.
    /// </summary>
    private async Task<bool> SaveDataAsync()
    {
        // Spilling runs on every call, even while an earlier batch is still pending, so the memory
        // queue keeps being trimmed while the server is unreachable.
        FillFileBufferIfNeeded();

        // File data is taken before the queue. Spilled records come from the front of the queue,
        // so they go out before the records still queued.
        if (m_PendingDataToSave == null)
        {
            if (!FillDataFromFileBuffer())
            {
                FillDataFromMemoryQueue();
            }
        }

        if (m_PendingDataToSave != null)
        {
            m_Logger?.LogTrace("Saving data to JalmeDor DB. P:{0}, origin:{1}", m_PendingDataToSave.Length, m_PendingDataOrigin);
            var saveResult = await m_TorsaRixAccess.SaveDataAsync(m_PendingDataToSave);
            // Success means the server reports exactly as many stored records as were sent. If 500
            // are sent and 498 reported, that counts as failure and the whole batch of 500 is kept
            // for resending.
            var success = saveResult == m_PendingDataToSave.Length;

            if (success)
            {
                if (m_PendingDataOrigin == PendingDataOrigin.FileBuffer && m_FileBuffer != null)
                {
                    // Acknowledges the chunk that GetData handed out; a memory batch needs no such
                    // step because its records were already dequeued.
                    m_FileBuffer.TreatGetDataResponse(success);
                }
                m_PendingDataToSave = null;
                m_PendingDataOrigin = PendingDataOrigin.None;
                return true;
            }
            else
            {
                // The exception is caught by CommunicateWithTorsaRixServer, which logs it and
                // waits before retrying.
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
    /// Moves records from the front of the memory queue to the file buffer, in chunks of up to
    /// MaxValueRecordsInOneSave, while the queue is longer than MaxValueRecordsQueueLength. With
    /// limits 5000 and 500 and 5300 queued, one chunk of 500 is written and 4800 remain; that is
    /// not above 5000, so the loop ends.
    /// </summary>
    private void FillFileBufferIfNeeded()
    {
        if (m_FileBuffer != null)
        {
            List<ValueRecord>? reqForFileList;
            do
            {
                reqForFileList = null;

                lock (m_RecordsToSave_ReqOwnLockBecauseOfHyst)
                {
                    if (m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count > m_DbConfiguration.MaxValueRecordsQueueLength)
                    {
                        var cntOfRecordsForSave = Math.Min(m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count, m_DbConfiguration.MaxValueRecordsInOneSave);
                        reqForFileList = new List<ValueRecord>(cntOfRecordsForSave);
                        // Records are copied rather than dequeued so that they stay queued if the
                        // file write fails. The only other Dequeue in this class, in
                        // FillDataFromMemoryQueue, runs later in the same SaveDataAsync call, so
                        // the later Dequeue calls remove these same front records.
                        var arrFromQueue = m_RecordsToSave_ReqOwnLockBecauseOfHyst.ToArray();

                        for (var i = 0; i < cntOfRecordsForSave; i++)
                        {
                            reqForFileList.Add(arrFromQueue[i]);
                        }
                    }
                }

                if (reqForFileList != null)
                {
                    // If SaveData fails, the records stay queued and the spill ends for this pass.
                    if (m_FileBuffer.SaveData(reqForFileList))
                    {
                        lock (m_RecordsToSave_ReqOwnLockBecauseOfHyst)
                        {
                            for (var i = 0; i < reqForFileList.Count; i++)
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
            } while (reqForFileList != null);
        }
    }

    /// <summary>
    /// Dequeues up to MaxValueRecordsInOneSave records into a new pending batch; 120 queued with a
    /// limit of 500 gives a batch of 120 and an empty queue. With an empty queue,
    /// m_PendingDataToSave stays null, which SaveDataAsync treats as nothing to send. The records
    /// leave the queue before the save, so after a failure they exist only in m_PendingDataToSave.
    /// </summary>
    private void FillDataFromMemoryQueue()
    {
        lock (m_RecordsToSave_ReqOwnLockBecauseOfHyst)
        {
            var reqForMemoryQueueCnt = m_RecordsToSave_ReqOwnLockBecauseOfHyst.Count;

            if (reqForMemoryQueueCnt > 0)
            {
                var cntOfRecordsForSave = Math.Min(m_DbConfiguration.MaxValueRecordsInOneSave, reqForMemoryQueueCnt);
                m_PendingDataToSave = new ValueRecord[cntOfRecordsForSave];
                for (var i = 0; i < cntOfRecordsForSave; i++)
                {
                    m_PendingDataToSave[i] = m_RecordsToSave_ReqOwnLockBecauseOfHyst.Dequeue();
                }
                m_PendingDataOrigin = PendingDataOrigin.MemoryQueue;
            }
        }
    }

    /// <summary>
    /// Returns true only when the buffer hands out a non-empty chunk. That chunk is acknowledged
    /// only after SaveDataAsync has stored it.
    /// </summary>
    private bool FillDataFromFileBuffer()
    {
        if (m_FileBuffer != null)
        {
            var reqForFromFileRecords = m_FileBuffer.GetData();
            if (reqForFromFileRecords != null && reqForFromFileRecords.Count > 0)
            {
                m_PendingDataToSave = reqForFromFileRecords.ToArray();
                m_PendingDataOrigin = PendingDataOrigin.FileBuffer;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A read-only configuration registers nothing: no save group and no hysteresis handler.
    /// Otherwise the property joins the SaveGroup for its settings interval, created on first use,
    /// so all properties with an equal interval share one group.
    /// </summary>
    internal void AddProperty_ThreadSave(TorsaRixSettingsValueProperty valueProperty)
    {
        if (m_DbConfiguration.ReadOnly)
        {
            return;
        }
        var rcwdbSettings = valueProperty.GetTypedValue<TorsaRixSettingsValue>();

        if (rcwdbSettings.Mode != HistoryMode.None)
        {
            if (!m_SaveGroups.TryGetValue(rcwdbSettings.Interval, out var sgItem))
            {
                sgItem = new SaveGroup(rcwdbSettings.Interval);
                m_SaveGroups.Add(rcwdbSettings.Interval, sgItem);
            }
            sgItem.AddProperty(valueProperty);
        }

        CreateHysteresisContextIfNeeded(valueProperty, rcwdbSettings);
    }

    /// <summary>
    /// Registers a context only when the mode has HysteresisActive, the context resolved a
    /// PropertyToSave, and either AnyChange is set or HysteresisWithReference is set with a
    /// resolved reference. Dictionary.Add throws ArgumentException if another context already uses
    /// the same PropertyToSave, and then neither the property link nor the handler is set.
    /// </summary>
    private void CreateHysteresisContextIfNeeded(TorsaRixSettingsValueProperty valueProperty, TorsaRixSettingsValue rcwdbSettings)
    {
        if ((rcwdbSettings.Mode & HistoryMode.HysteresisActive) > 0)
        {
            var hysteresisContext = new HysteresisContext(valueProperty);

            if (hysteresisContext.SaveItemParameters.PropertyToSave != null)
            {
                // vyhazov pripadu, kdy je zapinaci INT prazdnej - tzn neni dotazovana compare property
                if (((rcwdbSettings.Mode & HistoryMode.AnyChange) > 0) || ((rcwdbSettings.Mode & HistoryMode.HysteresisWithReference) > 0 && hysteresisContext.HystReference != null))
                {
                    m_HysteresisContexts.Add(hysteresisContext.SaveItemParameters.PropertyToSave, hysteresisContext);
                    valueProperty.HysteresisContext = hysteresisContext;
                    hysteresisContext.SaveItemParameters.PropertyToSave.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess += PropertyToSave_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
                }
            }
        }
    }

    /// <summary>
    /// Runs on whichever thread raises the property's change event, hence the separate queue lock.
    /// Once a stop has been requested, no further records are enqueued. A null record from the
    /// context means this change has nothing to save.
    /// </summary>
    private void PropertyToSave_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess(DPProperty property)
    {
        lock (m_StateLock)
        {
            if (m_CommunicationState_ReqStateLock.StopRequest)
            {
                return;
            }
        }

        if (m_HysteresisContexts.TryGetValue(property, out var hystContext))
        {
            var record = hystContext.GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess(m_DbConfiguration.UseSourcePropertyTimestamp);

            if (record != null)
            {
                lock (m_RecordsToSave_ReqOwnLockBecauseOfHyst)
                {
                    m_RecordsToSave_ReqOwnLockBecauseOfHyst.Enqueue(record);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the group by the interval in the property's current settings. The group stays in
    /// m_SaveGroups even when this property was its last one.
    /// </summary>
    internal void RemoveProperty_ThreadSave(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
    {
        var rcwdbSettings = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

        if (m_SaveGroups.TryGetValue(rcwdbSettings.Interval, out var sgItem))
        {
            sgItem.RemoveProperty(torsaRixSettingsValueProperty);
        }

        var hysteresisContext = torsaRixSettingsValueProperty.HysteresisContext;

        if (hysteresisContext != null)
        {
            // Unsubscribes the handler and removes the context from m_HysteresisContexts.
            hysteresisContext.SaveItemParameters.PropertyToSave!.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess -= PropertyToSave_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
            m_HysteresisContexts.Remove(hysteresisContext.SaveItemParameters.PropertyToSave!);
            torsaRixSettingsValueProperty.HysteresisContext = null;
        }
    }

    // v metode nepouzivat rozbité properties - platí pro výpočetní metody
    // nelze čist CompareProperty a to z důvodu že PropertyToSave muže být alarm
    /// <summary>
    /// Takes properties from SaveGroup and puts them into queue - saveitems that need to be saved
    /// </summary>
    private async Task FillDataToQueuesAsync()
    {
        // Each cycle fills the queue from the current UTC time and then sleeps. An exception in
        // one cycle is logged and the loop carries on until StopRequest is set.
        var sleeper = new Sleeper();

        while (!m_CommunicationState_ReqStateLock.StopRequest)
        {
            try
            {
                var now = DateTime.UtcNow;

                FillNewValues(now);

                await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
            }
            catch (Exception exc)
            {
                m_Logger?.LogError("Error in queue filling in RCWDB {0}. Project: {1},\r\nexc:{2}", m_DbConfiguration.Url, m_Project.Name, exc.ToString());
            }
        }
    }

    /// <summary>
    /// After a save that stored data, the loop goes again at once. After an empty pass it sleeps
    /// with argument 500; after an error it sleeps with 5 * 400 = 2000, four times as long. The
    /// finally block sets Stopped on every exit, including an unexpected exception, and that is
    /// what ShutDownAsync waits for.
    /// </summary>
    private async Task CommunicateWithTorsaRixServer()
    {
        try
        {
            var sleeper = new Sleeper();

            while (!m_CommunicationState_ReqStateLock.StopRequest)
            {

                var exceptionThrown = false;
                try
                {
                    var newDataSaved = await SaveDataAsync();

                    if (!newDataSaved)
                    {
                        await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 500);
                    }
                }
                catch (Exception exc)
                {
                    exceptionThrown = true;
                    // EndpointNotFoundException is logged as a short text, without stack trace or
                    // leading line break; any other exception is logged in full on a new line.
                    var excData = exc is EndpointNotFoundException ? "EndpointNotFound" as object : exc;
                    m_Logger?.LogError("Error comm with RCWDB {0}. Project: {1},{2}exc: {3}", m_DbConfiguration.Url, m_Project.Name, excData is string ? string.Empty : "\r\n", excData);
                }

                // pokus o komunikaci bude provaden az po urcitem case, kvuli zbytecne zatezy procesoru
                if (exceptionThrown)
                {
                    await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 5 * 400);
                }
            }
        }
        finally
        {
            m_CommunicationState_ReqStateLock.Stopped = true;
        }
    }

    /// <summary>
    /// For each group, FillValueQueue appends the group's records due at utcNow to the shared
    /// queue. Then each item of the group that has a hysteresis context may append its own pending
    /// record.
    /// </summary>
    private void FillNewValues(DateTime utcNow)
    {
        foreach (var saveGroup in m_SaveGroups.Values)
        {
            saveGroup.FillValueQueue(utcNow, m_RecordsToSave_ReqOwnLockBecauseOfHyst, m_DbConfiguration.UseSourcePropertyTimestamp);

            // naplneni queue pro hysterezni pripad
            // buzim to, abych se vyhnuli locku
            // rizi se to za pomoci podminek
            foreach (SaveItemParameters saveItemParameters in saveGroup)
            {
                if (m_HysteresisContexts.TryGetValue(saveItemParameters.PropertyToSave!, out var hstContext))
                    hstContext.GetPendingRecordToSave(m_RecordsToSave_ReqOwnLockBecauseOfHyst, m_DbConfiguration.UseSourcePropertyTimestamp);
            }
        }
    }


    #region odkaz na metody

    /// <summary>
    /// Both flags are reset under the lock before the loops start, so a Stopped left over from an
    /// earlier run cannot make ShutDownAsync return at once. Both loops are started
    /// fire-and-forget; their tasks are not kept.
    /// </summary>
    internal void Activate()
    {
        lock (m_StateLock)
        {
            // nastaveni pocatecnich hodnot      
            m_CommunicationState_ReqStateLock.StopRequest = false;
            m_CommunicationState_ReqStateLock.Stopped = false;
        }

        //spusteni komunikacniho threadu
        //bude podrzovat nepretrzite propojeni
        _ = Task.Run(async () => { await FillDataToQueuesAsync(); });
        _ = Task.Run(async () => { await CommunicateWithTorsaRixServer(); });
    }

    /// <summary>
    /// Only sets the flag, and the loops notice it at their next check. ShutDownAsync must follow
    /// to wait for them; calling ShutDownAsync without this runs into its limit and aborts the
    /// client.
    /// </summary>
    internal void SetStopRequest()
    {
        lock (m_StateLock)
        {
            m_CommunicationState_ReqStateLock.StopRequest = true;
        }
    }

    internal async Task ShutDownAsync(ProjectStoppingParams stoppingParams)
    {
        // maxWait-- == 0 becomes true on the 31st pass, so the client is aborted after 30 sleeps
        // with argument 300 if the sender loop has not reported Stopped.
        var maxWait = 30;
        var sleeper = new Sleeper();
        stoppingParams.ParentDiag.Stopwatch_Start();
        try
        {
            while (true)
            {
                lock (m_StateLock)
                {
                    if (m_CommunicationState_ReqStateLock.Stopped)
                    {
                        m_Logger?.LogInformation("JalmeDor DB Engine stopped: {0}", m_Project.Name);
                        return;
                    }
                }

                if (maxWait-- == 0)
                {
                    m_TorsaRixAccess.Abort();
                    m_Logger?.LogWarning("JalmeDor DB Engine aborted: {0}", m_Project.Name);
                    stoppingParams.ParentDiag.AddError("Waiting to TorsaRix stop was aborted.");
                    return;
                }

                m_Logger?.LogTrace("Waiting for JalmeDor DB engine stop. Project: {0}", m_Project.Name);
                await AsyncSleepHelper.TimeBase50ms.Sleep(sleeper, 300);
            }
        }
        finally
        {
            // Runs on both the normal and the abort return, so the diagnostic timing always covers
            // the whole wait.
            stoppingParams.ParentDiag.Stopwatch_Stop();
        }
    }



    #endregion

    /// <summary>
    /// Closes the client only. It neither requests a stop nor waits for the loops, so
    /// SetStopRequest and ShutDownAsync are meant to run first.
    /// </summary>
    public void Dispose()
    {
        m_TorsaRixAccess?.Close();
    }

}
