/*
 * Wraps an IPersistentStorage backend so that its project, file, search and storage-id calls all
 * pass through one helper, which lets only one call in at a time when the backend reports it is
 * not thread safe and can trace each call's start and end under a running call number. Save and
 * load methods that take or return objects convert them to or from XML streams with
 * RalrovoXmlSerializer, outside the locked call. Structured storage clients are created through an
 * injected creator, without the lock, and its failures are wrapped. The semaphore, call counter
 * and logging flag are shared by all calls on one instance.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.License;
using RALROVO.StructuredStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public class ScadaStorage
    {

        private bool m_LogProjectStorageOperations;
        /// <summary>
        /// Running counter that numbers calls, so each call's begin and end trace lines can be
        /// paired.
        /// </summary>
        private volatile int m_CallNumber;

        /// <summary>
        /// Static, so one instance is shared by every ScadaStorage object and any subclass.
        /// </summary>
        protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        private IPersistentStorage m_PersistentStorage;
        private StructuredStorage.IStructuredStorageCreator m_StructuredStorageCreator;
        /// <summary>
        /// Count of one admits a single caller at a time. It is used only when the backend reports
        /// it is not thread safe.
        /// </summary>
        private readonly SemaphoreSlim m_PersistentStorageSemaphoreSlim;

        private readonly Microsoft.Extensions.Logging.ILogger m_Logger;

        public ScadaStorage(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, IPersistentStorage persistentStore, bool logProjectStorageOperations, StructuredStorage.IStructuredStorageCreator structuredStorageCreator)
        {
            // Only the backend is required. A null logger factory or structured storage creator is
            // accepted here.
            if (persistentStore == null)
            {
                throw new ArgumentNullException("Storage system is not correctly set.");
            }

            // With a null factory the logger stays null, and every log call below uses ?., so
            // logging is silently off.
            m_Logger = loggerFactory?.CreateLogger<ScadaStorage>();

            m_LogProjectStorageOperations = logProjectStorageOperations;

            m_PersistentStorage = persistentStore;
            m_PersistentStorageSemaphoreSlim = new SemaphoreSlim(1, 1);

            m_StructuredStorageCreator = structuredStorageCreator;
        }

        /// <summary>
        /// Runs fnc, locking first when the backend needs it, and writes begin and end traces only
        /// when logging is enabled and logBegin is given.
        /// </summary>
        private async Task<T> ThreadSafeCallAsync<T>(Func<Task<T>> fnc, Func<string> logBegin = null, Func<T, string> logEnd = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            T result;

            bool lFailed = false;
            T lValue = default(T);
            // The number is taken before the call, so a begin line and its end or failed line
            // share it.
            int callNumber = m_CallNumber++;

            if (m_LogProjectStorageOperations && (logBegin != null))
            {
                // logBegin is evaluated only here, so its message string is never built when
                // tracing is off.
                m_Logger?.LogTrace("PersistentStorage(call #{0} begin): {1}", callNumber, logBegin());
            }

            try
            {
                // Thread-safe backends are called directly, and the cancellation token is then
                // unused.
                if (m_PersistentStorage.IsThreadSafe)
                {
                    lValue = await fnc();
                }
                else
                {
                    //// set timeout to 1 hour when invalid cancellationToken
                    var effectiveCancellationToken = cancellationToken == default(CancellationToken)
                            ? new CancellationTokenSource(TimeSpan.FromHours(1)).Token
                            : cancellationToken;
                    // A default token is replaced by one that cancels after one hour, so a caller
                    // waiting on a busy semaphore gives up with OperationCanceledException instead
                    // of waiting forever. The token bounds only the wait, not fnc itself.
                    cancellationToken = effectiveCancellationToken;

                    await m_PersistentStorageSemaphoreSlim.WaitAsync(cancellationToken);
                    try
                    {
                        lValue = await fnc();
                    }
                    finally
                    {
                        // Released in finally, so a throwing fnc does not keep the semaphore held
                        // and block every later call.
                        m_PersistentStorageSemaphoreSlim.Release();
                    }
                }

                result = lValue;
            }
            catch
            {
                // The flag makes the trace say "failed" and skip logEnd, because lValue is still
                // default(T).
                lFailed = true;
                throw;
            }
            finally
            {
                if (m_LogProjectStorageOperations && (logBegin != null))
                {
                    // Example: a successful call #7 whose logEnd returns "ProjectsCount: 3" logs
                    // "PersistentStorage(call #7 end): ProjectsCount: 3". If it fails, it logs
                    // "PersistentStorage(call #7 failed)".
                    string value = lFailed || (logEnd == null) ? string.Empty : string.Format(": {0}", logEnd(lValue));

                    m_Logger?.LogTrace("PersistentStorage(call #{0} {1}){2}", callNumber, lFailed ? "failed" : "end", value);
                }
            }

            return result;
        }

        public async Task<ProjectListMessage> LoadProjectsAsync(LoadProjectsOptions options = default(LoadProjectsOptions))
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.LoadProjectsAsync(options);
                },
                () => "LoadProjects()",
                (r) => $"ProjectsCount: {(r.Projects == null ? "null" : r.Projects.Count.ToString())}");
        }

        public async Task SaveFileQueueAsync(ScadaDataId id, IRalrovoSerializable obj, string @ns, string keyName, SaveFileOptions options = default(SaveFileOptions))
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            using (var ms = new MemoryStream())
            {
                // Serializes obj under the given namespace and key into memory before the locked
                // call, so the serializing time is not spent holding the semaphore.
                new RalrovoXmlSerializer(ms, null).WriteRoot(@ns, keyName, obj);
                // Rewinds the stream so the backend reads the XML from its start.
                ms.Position = 0;

                // The stream is disposed once this await completes, so the backend must finish
                // reading it before returning. The save result is discarded.
                await ThreadSafeCallAsync(
                    async () =>
                    {
                        return await m_PersistentStorage.SaveFileAsync(id, ms, options);
                    },
                    () => $"SaveFileQueue('{id.ToStringLog(false)}')");
            }
        }

        public async Task<SaveFileResult> SaveFileAsync(ScadaDataId id, ScadaContentSave content, SaveFileOptions options = default(SaveFileOptions))
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    // The caller's stream is passed as it is, so its position and disposal stay
                    // the caller's responsibility.
                    return await m_PersistentStorage.SaveFileAsync(id, content.FileDataStream, options);
                },
                () => $"SaveFile('{id.ToStringLog(false)}')",
                (r) => r.ToStringLog());
        }

        public async Task<LoadFileResult> LoadFileToStreamAsync(ScadaDataId id, Stream outputStream)
        {
            // A missing file does not throw here. The result simply has Exists false.
            return await LoadFileToStreamAsync(id, outputStream, false);
        }

        public async Task<LoadFileResult> LoadFileToStreamAsync(ScadaDataId id, Stream outputStream, bool throwFileNotFound)
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    LoadFileResult result = await m_PersistentStorage.LoadFileAsync(id, default(LoadFileOptions));

                    if (!result.Exists && throwFileNotFound)
                    {
                        // Thrown inside the helper, so the call is traced as failed and the
                        // semaphore is still released.
                        throw new FileNotFoundException($"File '{id}' not found.");
                    }

                    // Copies only when the file exists and has content. outputStream is left
                    // positioned after the copied bytes.
                    if (result.Exists && (result.File.FileStream != null))
                    {
                        await result.File.FileStream.CopyToAsync(outputStream);
                    }

                    return result;
                },
                () => $"LoadFileToStream({id.ToStringLog(false)})",
                (r) => r.ToStringLog());
        }
        
        public async Task<DateTime?> LoadFileLastChangeAsync(ScadaDataId id)
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    // Requests metadata only, so no file content is read just to get the change
                    // time.
                    return (await m_PersistentStorage.LoadFileAsync(id, new LoadFileOptions() { MetadataOnly = true })).File.LastChange;
                },
                () => $"LoadFileLastChange({id.ToStringLog(false)})",
                (r) => r.HasValue ? XmlConvert.ToString(r.Value, XmlDateTimeSerializationMode.RoundtripKind) : "null");
        }

        public async Task<bool> FileExists(ScadaDataId id)
        {
            // Goes through LoadFileAsync, so the check is traced as LoadFile(..., MetadataOnly).
            var res = await LoadFileAsync(id, new LoadFileOptions() {MetadataOnly = true});
            return res.Exists;
        }
        
        public async Task<LoadFileResult> LoadFileAsync(ScadaDataId id, LoadFileOptions options = default(LoadFileOptions))
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.LoadFileAsync(id, options);
                },
                () => $"LoadFile({id.ToStringLog(false)}{(options.MetadataOnly ? ", MetadataOnly" : string.Empty)})",
                (r) => r.ToStringLog());
        }

        /// <summary>
        /// Deserialization runs after the helper returns, so it happens outside the semaphore. A
        /// missing file yields default(T), which is null for reference types.
        /// </summary>
        public async Task<T> LoadFileDeserializeAsync<T>(Func<string> getImplicitDomain, ScadaDataId id, string @ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            LoadFileResult lFileData = await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.LoadFileAsync(id, default(LoadFileOptions));
                },
                () => $"LoadFileDeserialize({id.ToStringLog(false)})",
                (r) => r.ToStringLog());

            if (!lFileData.Exists)
            {
                return default(T);
            }

            var ps = new SerializationParameters();
            // The delegate itself is stored under "PO-ImplDom", for the serializer to call during
            // reading.
            ps.SetData("PO-ImplDom", getImplicitDomain);

            return new RalrovoXmlSerializer(
                lFileData.File.FileStream, ps)
                .ReadRoot<T>(ns, keyName, ctorParams);
        }

        public async Task<LoadFileResult> LoadFoundFileAsync(SCADA.ProjectStorage.Shared.FileKeyAndVariation id, LoadFoundFileOptions options = default(LoadFoundFileOptions))
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.LoadFoundFileAsync(id, options);
                },
                () => $"LoadFoundFile({id})",
                (r) => r.ToStringLog());
        }

        public async Task<T> LoadFoundFileDeserializeAsync<T>(SCADA.ProjectStorage.Shared.FileKeyAndVariation id, string @ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable
        {
            LoadFileResult lFileData = await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.LoadFoundFileAsync(id, default(LoadFoundFileOptions));
                },
                () => $"LoadFoundFileDeserialize({id})",
                (r) => r.ToStringLog());

            if (!lFileData.Exists)
            {
                return default(T);
            }

            // Same flow as LoadFileDeserializeAsync, but with no serialization parameters, so no
            // implicit domain is supplied.
            return new RalrovoXmlSerializer(
                lFileData.File.FileStream, null)
                .ReadRoot<T>(ns, keyName, ctorParams);
        }

        public async Task<DeleteFilesResult> DeleteFilesAsync(ScadaDataId id, DeleteFilesOptions options = default(DeleteFilesOptions))
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.DeleteFilesAsync(id, options);
                },
                () => $"DeleteFiles({id.ToStringLog(false)}, Recursive: {options.Recursive})",
                (r) => r.ToStringLog());
        }

        public async Task<FindFilesResult> FindFilesAsync(ScadaDataId filter, FindFilesOptions options = default(FindFilesOptions))
        {
            return await ThreadSafeCallAsync(
                async () =>
                {
                    return await m_PersistentStorage.FindFilesAsync(filter, options);
                },
                () => $"FindFiles({filter.ToStringLog(true)}, Recursive: {options.Recursive}{(options.FindAlsoDeletedFiles ? ", FindAlsoDeletedFiles" : string.Empty)})",
                (r) => r.ToStringLog());
        }

        public async Task<string> GetProjectStorageId(Guid projectId)
        {
            // No log delegates are passed, so this call is never traced, even when logging is
            // enabled.
            return await ThreadSafeCallAsync(async () => { return await m_PersistentStorage.GetProjectStorageId(projectId); });
        }

        /// <summary>
        /// Does not go through the helper, so this call takes no semaphore and gets no call number.
        /// </summary>
        public IStructuredStorageClientFacade InitStructuredStorage(SSSchemaDef schema, SSErrorHandling errorHandling)
        {
            try
            {
                IStructuredStorageClientFacade client = m_StructuredStorageCreator.InitStructuredStorage(schema, errorHandling);

                if (m_LogProjectStorageOperations)
                {
                    m_Logger?.LogInformation("StructuredStorage(initialized for schema '{0}')", schema.Name);
                }

                return client;
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with the schema name, or "<null>" for a null schema. The
                // original exception is kept as the inner exception.
                throw new Exception(string.Format("Failed creating of StructureStorage client for schema '{0}'", schema == null ? "<null>" : schema.Name), ex);
            }
        }
    }

}
