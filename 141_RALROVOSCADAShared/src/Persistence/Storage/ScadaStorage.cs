/*
 * Wraps a persistent storage backend so that every file, project and lookup call runs through one
 * gate, ThreadSafeCallAsync. That gate runs calls one at a time when the backend is not
 * thread-safe, and it writes numbered begin and end trace lines when logging is turned on. Each
 * public method wraps its backend call in a closure and passes delegates that build the log text.
 * The deserialize and save helpers convert objects to and from XML streams around those calls.
 * Creating a structured storage client is a separate path that goes to the creator and skips the
 * gate.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.StatServer.Shared;
using RALROVO.StructuredStorage.Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using RALROVO.SCADA.Shared.Persistence.Storage.StructuredStorage;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
  public class ScadaStorage
  {
    private bool m_LogProjectStorageOperations;
    /// <summary>
    /// Sequence number used to pair begin and end trace lines of the same call; starts at 0.
    /// </summary>
    private volatile int m_CallNumber;
    private IPersistentStorage m_PersistentStorage;
    private IStructuredStorageCreator m_StructuredStorageCreator;
    /// <summary>
    /// Created with one slot, so at most one backend call runs at a time when the backend is not
    /// thread-safe.
    /// </summary>
    private SemaphoreSlim m_PersistentStorageSemaphoreSlim;
    public ScadaStorage(IPersistentStorage persistentStore, bool logProjectStorageOperations, IStructuredStorageCreator structuredStorageCreator)
    {
      // Only the persistent store is checked here; the structured storage creator is stored as
      // given.
      if (persistentStore == null)
        throw new ArgumentNullException("Storage system is not correctly set.");
      m_LogProjectStorageOperations = logProjectStorageOperations;
      m_PersistentStorage = persistentStore;
      m_PersistentStorageSemaphoreSlim = new SemaphoreSlim(1, 1);
      m_StructuredStorageCreator = structuredStorageCreator;
    }

    public void InitStatistics(StatServerClient statServerClient, string statServerName, ContextData[] statContextData)
    {
      m_PersistentStorage.InitStatistics(statServerClient, statServerName, statContextData);
    }

    /// <summary>
    /// All backend calls pass through here. fnc does the work, logBegin and logEnd only build trace
    /// text, and tracing happens only when logging is on and logBegin is given.
    /// </summary>
    private async Task<T> ThreadSafeCallAsync<T>(
      Func<Task<T>> fnc,
      Func<string> logBegin = null,
      Func<T, string> logEnd = null,
      CancellationToken cancellationToken = default (CancellationToken))
    {
      bool err = false;
      T result = default (T);
      int callNumber = m_CallNumber;
      m_CallNumber = callNumber + 1;
      if (m_LogProjectStorageOperations && logBegin != null)
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "PersistentStorage(call #{0} begin): {1}", callNumber, logBegin());
      try
      {
        // A thread-safe backend runs calls at once and skips the semaphore entirely.
        if (m_PersistentStorage.IsThreadSafe)
        {
          result = await fnc();
        }
        else
        {
          // With no token given, a one-hour timeout token is made so a stuck caller gets
          // OperationCanceledException instead of waiting forever for the semaphore.
          if (cancellationToken == new CancellationToken())
            cancellationToken = new CancellationTokenSource(TimeSpan.FromHours(1.0)).Token;
          await m_PersistentStorageSemaphoreSlim.WaitAsync(cancellationToken);
          try
          {
            result = await fnc();
          }
          finally
          {
            // Released in finally so a failing or cancelled backend call does not block every
            // later call.
            m_PersistentStorageSemaphoreSlim.Release();
          }
        }
      }
      catch
      {
        // Marks failure for the finally block and rethrows the original exception unchanged.
        err = true;
        throw;
      }
      finally
      {
        if (m_LogProjectStorageOperations && logBegin != null)
        {
          // Result text is added only on success with a logEnd; e.g. LoadProjects returning 3
          // projects as call 5 logs "PersistentStorage(call #5 end): ProjectsCount: 3", a failure
          // logs "call #5 failed" with no result.
          string resultText = (err || logEnd == null ? string.Empty : string.Format(": {0}", logEnd(result)));
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "PersistentStorage(call #{0} {1}){2}", callNumber, err ? "failed" : "end", resultText);
        }
      }
      return result;
    }

    public async Task<ProjectListMessage> LoadProjectsAsync(LoadProjectsOptions options = null)
    {
      Func<Task<ProjectListMessage>> fnc = (async () => await m_PersistentStorage.LoadProjectsAsync(options));
      // Logs "null" instead of a count when the backend returns no project list.
      return await ThreadSafeCallAsync(fnc, (() => "LoadProjects()"), (r => string.Format("ProjectsCount: {0}", r.Projects == null ? "null" : r.Projects.Count.ToString())));
    }

    public async Task SaveFileQueueAsync(ScadaDataId id, IRalrovoSerializable obj, string ns, string keyName, SaveFileOptions options = null)
    {
      if (obj == null)
        throw new ArgumentNullException("obj");
      // The object is serialized fully into memory before the gate is entered; the using block
      // wraps the await, so the stream stays open until the save finishes.
      using (MemoryStream ms = new MemoryStream())
      {
        new RalrovoXmlSerializer(ms).WriteRoot(ns, keyName, obj);
        // Rewound so the backend reads the XML from the start rather than from the end just
        // written.
        ms.Position = 0L;
        // No logEnd is given, so the end trace line carries no result text, and the save result is
        // discarded.
        await ThreadSafeCallAsync<SaveFileResult>((async () => await m_PersistentStorage.SaveFileAsync(id, ms, options)), (() => string.Format("SaveFileQueue('{0}')", id.ToStringLog())));
      }
    }

    public async Task<SaveFileResult> SaveFileAsync(ScadaDataId id, ScadaContentSave content, SaveFileOptions options = null)
    {
      Func<Task<SaveFileResult>> fnc = (async () => await m_PersistentStorage.SaveFileAsync(id, content.FileDataStream, options));
      return await ThreadSafeCallAsync(fnc, (() => string.Format("SaveFile('{0}')", id.ToStringLog())), (r => r.ToStringLog()));
    }

    public async Task<LoadFileResult> LoadFileToStreamAsync(ScadaDataId id, Stream outputStream)
    {
      return await LoadFileToStreamAsync(id, outputStream, false);
    }

    public async Task<LoadFileResult> LoadFileToStreamAsync(ScadaDataId id, Stream outputStream, bool throwFileNotFound)
    {
      Func<Task<LoadFileResult>> fnc = (async () =>
      {
        LoadFileResult flr = await m_PersistentStorage.LoadFileAsync(id);
        // A missing file is returned with Exists false unless throwFileNotFound asks for an
        // exception.
        if (!flr.Exists && throwFileNotFound)
          throw new FileNotFoundException(string.Format("File '{0}' not found.", id));
        if (flr.Exists && flr.File.FileStream != null)
          await flr.File.FileStream.CopyToAsync(outputStream);
        return flr;
      });
      return await ThreadSafeCallAsync(fnc, (() => string.Format("LoadFileToStream({0})", id.ToStringLog())), (r => r.ToStringLog()));
    }

    public async Task<DateTime?> LoadFileLastChangeAsync(ScadaDataId id)
    {
      Func<Task<DateTime?>> fnc = (async () =>
      {
        // Only metadata is requested, since just the last-change time is needed.
        LoadFileResult loadFileResult = await m_PersistentStorage.LoadFileAsync(id, new LoadFileOptions()
        {
          MetadataOnly = true
        });
        return loadFileResult.File.LastChange;
      });
      // The time is logged in round-trip XML form so its kind and offset are kept.
      return await ThreadSafeCallAsync(fnc, (() => string.Format("LoadFileLastChange({0})", id.ToStringLog())), (r => (r.HasValue ? XmlConvert.ToString(r.Value, XmlDateTimeSerializationMode.RoundtripKind) : "null")));
    }

    public async Task<bool> ExistsFileAsync(ScadaDataId id)
    {
      // Goes through LoadFileAsync, so the check is gated and traced like any other load.
      return (await LoadFileAsync(id, new LoadFileOptions()
      {
        MetadataOnly = true
      })).Exists;
    }

    public async Task<LoadFileResult> LoadFileAsync(ScadaDataId id, LoadFileOptions options = null)
    {
      Func<Task<LoadFileResult>> fnc = (async () => await m_PersistentStorage.LoadFileAsync(id, options));
      return await ThreadSafeCallAsync(fnc, (() => string.Format("LoadFile({0}{1})", id.ToStringLog(), options != null && options.MetadataOnly ? (object) ", MetadataOnly" : (object) string.Empty)), (r => r.ToStringLog()));
    }

    public async Task<T> LoadFileDeserializeAsync<T>(ScadaDataId id, string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable
    {
      Func<Task<LoadFileResult>> fnc = (async () => await m_PersistentStorage.LoadFileAsync(id));
      // The XML is read from the returned stream after the gate is left, so deserializing does not
      // hold the semaphore.
      return new RalrovoXmlSerializer((await ThreadSafeCallAsync(fnc, (() => string.Format("LoadFileDeserialize({0})", id.ToStringLog())), (r => r.ToStringLog()))).File.FileStream).ReadRoot<T>(ns, keyName, ctorParams);
    }

    public async Task<LoadFileResult> LoadFoundFileAsync(FileKeyAndVariation id, LoadFoundFileOptions options = null)
    {
      Func<Task<LoadFileResult>> fnc = (async () => await m_PersistentStorage.LoadFoundFileAsync(id, options));
      return await ThreadSafeCallAsync(fnc, (() => string.Format("LoadFoundFile({0})", id)), (r => r.ToStringLog()));
    }

    public async Task<T> LoadFoundFileDeserializeAsync<T>(FileKeyAndVariation id, string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable
    {
      Func<Task<LoadFileResult>> fnc = (async () => await m_PersistentStorage.LoadFoundFileAsync(id));
      // Same as LoadFileDeserializeAsync, but the file is found by key and variation, which is
      // logged with its ToString.
      return new RalrovoXmlSerializer((await ThreadSafeCallAsync(fnc, (() => string.Format("LoadFoundFileDeserialize({0})", id)), (r => r.ToStringLog()))).File.FileStream).ReadRoot<T>(ns, keyName, ctorParams);
    }

    public async Task<DeleteFilesResult> DeleteFilesAsync(ScadaDataId id, DeleteFilesOptions options = null)
    {
      Func<Task<DeleteFilesResult>> fnc = (async () => await m_PersistentStorage.DeleteFilesAsync(id, options));
      return await ThreadSafeCallAsync(fnc, (() => string.Format("DeleteFiles({0}, Recursive: {1})", id.ToStringLog(), options != null && options.Recursive)), (r => r.ToStringLog()));
    }

    public async Task<FindFilesResult> FindFilesAsync(ScadaDataId filter, FindFilesOptions options = null)
    {
      Func<Task<FindFilesResult>> fnc = (async () => await m_PersistentStorage.FindFilesAsync(filter, options));
      return await ThreadSafeCallAsync(fnc, (() => string.Format("FindFiles({0}, Recursive: {1}{2})", filter.ToStringLog(true), options != null && options.Recursive, options != null && options.FindAlsoDeletedFiles ? (object) ", FindAlsoDeletedFiles" : (object) string.Empty)), (r => r.ToStringLog()));
    }

    public async Task<string> GetProjectStorageId(Guid projectId)
    {
      // No log delegates are passed, so this call is never traced even with logging on.
      return await ThreadSafeCallAsync(async () => await m_PersistentStorage.GetProjectStorageId(projectId));
    }

    /// <summary>
    /// Runs outside the gate and call numbering; any failure, including a null schema, is rethrown
    /// wrapped with the schema name, or "&lt;null&gt;".
    /// </summary>
    public IStructuredStorageClientFacade InitStructuredStorage(SSSchemaDef schema, SSErrorHandling errorHandling)
    {
      try
      {
        IStructuredStorageClientFacade storageClientFacade = m_StructuredStorageCreator.InitStructuredStorage(schema, errorHandling);
        if (m_LogProjectStorageOperations)
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "StructuredStorage(initialized for schema '{0}')", schema.Name);
        return storageClientFacade;
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("Failed creating of StructureStorage client for schema '{0}'", schema == null ? (object) "<null>" : (object) schema.Name), ex);
      }
    }
  }
}
