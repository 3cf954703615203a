/*
 * Caches a project's schema data: its schema configuration, each schema page, the image names each
 * page uses, schema properties, and the storage last-change time of each data file. Read methods
 * check a SimpleCache keyed by project id or by the two Guids joined. On a miss they load from
 * serverEnvironment.Storage, stamp the loaded object with a DataVersion built from the file's
 * last-change ticks, and store it. A lock-guarded dictionary records, per principal, the version
 * of each schema page last handed to that user. Remove methods drop entries so that the next read
 * loads from storage again.
 */
using RALROVO.Core.Caching;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared.Base;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Modules.Schemas.Cache
{
    /// <summary>
    /// Holds no per-request state apart from the principal version map. Every cache is owned by
    /// this instance, so two instances do not share entries.
    /// </summary>
    class SchemasModuleCache
    {
        private readonly ILogger m_Logger;
        /// <summary>
        /// The bool is always stored as true. Wrapping the DateTime? in a Tuple lets a file with no
        /// last-change time be cached as a non-null entry, so GetItem's null still means only a
        /// miss.
        /// </summary>
        private readonly SimpleCache<string, Tuple<bool, DateTime?>> m_DataIdLastModifiedTimeCache = new SimpleCache<string, Tuple<bool, DateTime?>>(m_CacheCleaningPeriod_Global);
        private readonly SimpleCache<Guid, ProjectSchemas> m_ProjectSchemas = new SimpleCache<Guid, ProjectSchemas>(m_CacheCleaningPeriod_Global);
        private readonly SimpleCache<string, string[]> m_SchemaImages = new SimpleCache<string, string[]>(m_CacheCleaningPeriod_Global);
        private readonly SimpleCache<string, PageBase> m_SchemaPages = new SimpleCache<string, PageBase>(m_CacheCleaningPeriod_Global);
        /// <summary>
        /// Maps principal id to schema id to the (last change, data version) pair that principal
        /// was last given. Entries are never removed here, and every access goes through the lock
        /// below.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, Tuple<DateTime?, string>>> m_SchemaPageUsersDataVersion = new Dictionary<Guid, Dictionary<Guid, Tuple<DateTime?, string>>>();
        private readonly ReaderWriterLockSlim m_SchemaPageUsersDataVersionLock = new ReaderWriterLockSlim();
        private readonly SimpleCache<string, AllPropertiesInSchema> m_SchemaPropertiesCache = new SimpleCache<string, AllPropertiesInSchema>(m_CacheCleaningPeriod_SchemaProperties);
        /// <summary>
        /// The instance field initializers above read these static fields. This works because
        /// static initializers run before any instance is constructed.
        /// </summary>
        private static readonly TimeSpan m_CacheCleaningPeriod_Global = TimeSpan.FromHours(1);
        private static readonly TimeSpan m_CacheItemValidity_Global = TimeSpan.FromDays(1);
        private static readonly Boolean m_CacheSlidingExpiration_Global = true;
        /// <summary>
        /// Schema properties expire much faster than the other caches: the item is valid for 5
        /// minutes (sliding) and cleaning runs every 20 seconds, compared with 1 day and 1 hour for
        /// the rest.
        /// </summary>
        private static readonly TimeSpan m_CacheCleaningPeriod_SchemaProperties = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan m_CacheItemValidity_SchemaProperties = TimeSpan.FromMinutes(5);

        /// <summary>
        /// A null factory leaves m_Logger null, which is why every log call uses ?. and logging is
        /// then skipped.
        /// </summary>
        public SchemasModuleCache(ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory?.CreateLogger<SchemasModuleCache>();
        }

        public async Task<DateTime?> GetDataIdLastModifiedTimeAsync(IServerEnvironment serverEnvironment,
            ScadaDataId dataId)
        {
            string dataPath = dataId.GetFilePath(true);
            DateTime? result = null;

            // The cache key is the data file's path, so
            // RemoveDataIdLastModifiedTimeFromCache(string) must be passed the same
            // GetFilePath(true) form to hit the entry.
            Tuple<bool, DateTime?> cache = m_DataIdLastModifiedTimeCache.GetItem(dataPath);
            if (cache == null)
            {
                // Only a miss reaches storage. The result, including null, is cached for one day
                // with sliding expiration, so later changes to the file are not seen until the
                // entry is removed or expires.
                result = await serverEnvironment.Storage.LoadFileLastChangeAsync(dataId);
                this.m_DataIdLastModifiedTimeCache.SetItem(
                    dataPath, new Tuple<bool, DateTime?>(true, result), m_CacheItemValidity_Global,
                    m_CacheSlidingExpiration_Global);
            }
            else
            {
                result = cache.Item2;
            }

            return result;
        }

        public void RemoveDataIdLastModifiedTimeFromCache(string dataIdFilePath)
        {
            this.m_DataIdLastModifiedTimeCache.RemoveItem(dataIdFilePath);
        }

        public void RemoveDataIdLastModifiedTimeFromCache(ScadaDataId dataId)
        {
            this.m_DataIdLastModifiedTimeCache.RemoveItem(dataId.GetFilePath(true));
        }

        public void RemoveAllDataIdOfTheProject(Guid projectId)
        {

        }

        private ScadaDataId GetProjectSchemasDataId(Guid projectId)
        {
            return SchemasModule.CreateSchemaDataId(projectId, "schemas", "config");
        }

        public async Task<ProjectSchemas> GetProjectSchemasAsync(IServerEnvironment serverEnvironment, Guid projectId)
        {
            // A cached null counts as a miss, so a project whose configuration failed to
            // deserialize is loaded again on the next call.
            ProjectSchemas result = this.m_ProjectSchemas.GetItem(projectId);
            if (result == null)
            {
                ScadaDataId configDataId = GetProjectSchemasDataId(projectId);
                var loadFileResult = await serverEnvironment.Storage.LoadFileAsync(configDataId);
                // A configuration file that is missing is not an error; that case falls to the
                // else branch. A file that exists but holds no data throws before anything is
                // cached.
                if (loadFileResult.Exists)
                {
                    if (!loadFileResult.HasData)
                    {
                        throw new ArgumentException("Data from schemas.config are not correct.");
                    }

                    try
                    {
                        // Create needed parameters for serialization.
                        var valueGetter = serverEnvironment.CreateProjectGetter(projectId, (p) => p.Domain);
                        SerializationParameters serializationParameters = new SerializationParameters();
                        // Gives the deserializer access to the project's Domain through the getter
                        // stored under the key "PO-ImplDom".
                        serializationParameters.SetData("PO-ImplDom", valueGetter);

                        RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(
                            loadFileResult.File.FileStream, serializationParameters);
                        result = serializer.ReadRoot<ProjectSchemas>(
                            "http://dev.jalmedor.eu/scada/schemas", "schemaConfig");
                        // The deserializer can yield null; SetProject is then skipped and the null
                        // is logged below.
                        result?.SetProject(projectId);
                    }
                    catch (Exception exception)
                    {
                        m_Logger?.LogError("Exception in getting the schemas.config for project = {0}. Error: {1}",
                            projectId.ToString(), exception.ToString());
                    }
                    if (result == null)
                    {
                        m_Logger?.LogError("schemas.config for project = {0} not found or error on deserialize",
                            projectId.ToString());
                    }

                    // DataVersion is the last-change ticks as a string, for example ticks
                    // 638000000000000000 become "638000000000000000". It stays unset when either
                    // the time or the result is null.
                    var lastChange = await this.GetDataIdLastModifiedTimeAsync(serverEnvironment, configDataId);
                    if (lastChange != null && result != null)
                    {
                        result.DataVersion = lastChange.Value.Ticks.ToString();
                    }
                    m_ProjectSchemas.SetItem(
                        projectId, result, m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
                }
                else
                {
                    // A project without a schemas.config gets an empty ProjectSchemas bound to its
                    // id. This is cached, so storage is not asked again until the entry is removed
                    // or expires.
                    result = new ProjectSchemas();
                    result.SetProject(projectId);
                    m_ProjectSchemas.SetItem(
                            projectId, result, m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
                }
            }

            return result;
        }

        public async Task<DateTime?> GetProjectSchemasLastChangeAsync(IServerEnvironment serverEnvironment, Guid projectId)
        {
            return await GetDataIdLastModifiedTimeAsync(serverEnvironment, GetProjectSchemasDataId(projectId));
        }

        public void RemoveProjectSchemasFromCache(Guid projectId, bool removeCachedChildren)
        {
            // Does nothing when the project is not currently cached, because child keys are found
            // through the cached project's Schemas list.
            ProjectSchemas projectSchemas = this.m_ProjectSchemas.GetItem(projectId);
            if (projectSchemas != null)
            {
                // Child entries are removed per schema, using the same projectId + schemaId key
                // the getters build.
                if (removeCachedChildren)
                {
                    foreach (Schema schema in projectSchemas.Schemas)
                    {
                        RemoveSchemaImagesFromCache(projectId, schema.Id);
                        RemoveSchemaPageFromCache(projectId, schema.Id);
                        RemoveSchemaPropertiesFromCache(projectId, schema.Id);
                    }

                    RemoveAllDataIdOfTheProject(projectId);
                }

                this.m_ProjectSchemas.RemoveItem(projectId);
            }
        }

        public async Task<IEnumerable<string>> GetSchemaImagesAsync(IServerEnvironment serverEnvironment,
            Guid projectId, Guid schemaId)
        {
            // Key format "N" writes each Guid as 32 hex digits without hyphens, so the key is a
            // 64-character string. The same key is used for pages, images and properties.
            string key = projectId.ToString("N") + schemaId.ToString("N");
            string[] result = this.m_SchemaImages.GetItem(key);
            if (result == null)
            {
                // The HashSet removes duplicates, so an image used several times on a page appears
                // once in the cached array.
                var schemaImages = new HashSet<string>();
                var page = await GetSchemaPageAsync(serverEnvironment, projectId, schemaId);
                // When the page cannot be loaded, null is returned and nothing is cached, so the
                // next call tries again.
                if (page != null)
                {
                    foreach (var pageImage in page.GetImages())
                    {
                        schemaImages.Add(pageImage);
                    }

                    result = schemaImages.ToArray();
                    this.m_SchemaImages.SetItem(key, result, m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
                }
            }

            return result;
        }

        public void RemoveSchemaImagesFromCache(Guid projectId, Guid schemaId)
        {
            string key = projectId.ToString("N") + schemaId.ToString("N");
            if (this.m_SchemaImages.GetItem(key) != null)
            {
                this.m_SchemaImages.RemoveItem(key);
            }
        }

        public async Task<IEnumerable<Schema>> GetImageSchemasAsync(IServerEnvironment serverEnvironment,
            Guid projectId, IEnumerable<string> imageName)
        {
            var result = new List<Schema>();

            var project = await GetProjectSchemasAsync(serverEnvironment, projectId);
            if (project != null)
            {
                foreach (var schema in project.Schemas)
                {
                    var schemaImages = await this.GetSchemaImagesAsync(serverEnvironment, projectId, schema.Id);
                    // Returns every schema whose page uses at least one of the given names.
                    // Schemas whose page cannot be loaded yield null images and are skipped.
                    if (schemaImages != null && schemaImages.Any(x => imageName.Contains(x)))
                    {
                        result.Add(schema);
                    }
                }
            }

            return result;
        }

        public async Task<IEnumerable<Schema>> GetImageSchemas(IServerEnvironment serverEnvironment,
            Guid projectId, string imageName)
        {
            // Wraps the single name in a one-element array and delegates to GetImageSchemasAsync.
            return await this.GetImageSchemasAsync(serverEnvironment, projectId, new[] { imageName });
        }

        private ScadaDataId GetSchemaPageDataId(Guid projectId, Guid schemaId)
        {
            return SchemasModule.CreateSchemaDataId(projectId, schemaId.ToString(), "sch");
        }

        /// <summary>
        /// Loads the page file named after the schema id with extension "sch". Unlike
        /// GetProjectSchemasAsync, a missing file gives null and nothing is cached.
        /// </summary>
        public async Task<PageBase> GetSchemaPageAsync(IServerEnvironment serverEnvironment, Guid projectId, Guid schemaId)
        {
            string key = projectId.ToString("N") + schemaId.ToString("N");
            PageBase result = this.m_SchemaPages.GetItem(key);
            if (result == null)
            {
                ScadaDataId schemaPageDataId = GetSchemaPageDataId(projectId, schemaId);
                var loadFileResult = await serverEnvironment.Storage.LoadFileAsync(schemaPageDataId);
                if (loadFileResult.Exists)
                {
                    // An existing file without data throws. A deserialization failure is only
                    // logged and returns null.
                    if (!loadFileResult.HasData)
                    {
                        throw new ArgumentException($"Data from {schemaPageDataId.GetFilePath(true)} are not correct.");
                    }

                    try
                    {
                        result = PageBase.LoadPage(loadFileResult.File.FileStream, this.m_Logger);
                    }
                    catch (Exception exception)
                    {
                        m_Logger?.LogError("Exception in getting the schemaPage = {0}. Error: {1}",
                            schemaId.ToString(), exception.ToString());
                    }
                    if (result == null)
                    {
                        m_Logger?.LogError("SchemaPage = {0} not found or error on deserialize",
                            schemaId.ToString());
                    }
                    else
                    {
                        // Only a successfully loaded page is stamped with its ticks-based
                        // DataVersion and cached.
                        var lastChange = await this.GetDataIdLastModifiedTimeAsync(serverEnvironment, schemaPageDataId);
                        if (lastChange != null)
                        {
                            result.DataVersion = lastChange.Value.Ticks.ToString();
                        }
                        this.m_SchemaPages.SetItem(key, result, m_CacheItemValidity_Global, m_CacheSlidingExpiration_Global);
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// An image's last change in storage and its data version (the change time as ticks, which the
        /// version check compares).
        /// </summary>
        public async Task<Tuple<DateTime?, string>> GetImageLastChangeAndDataversionAsync(
            ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment, Guid projectId, string imageName)
        {
            DateTime? lastChange = await GetDataIdLastModifiedTimeAsync(serverEnvironment, SchemasModule.CreateImageDataId(projectId, imageName));
            return new Tuple<DateTime?, string>(lastChange, lastChange?.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? String.Empty);
        }

        /// <summary>
        /// Returns the storage last change and the page's DataVersion. For a known principal and
        /// schema, it may instead return the pair recorded earlier for that user.
        /// </summary>
        public async Task<Tuple<DateTime?, string>> GetSchemaPageLastChangeAndDataversion(
            ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment, Guid projectId, Guid schemaId)
        {
            var lastChange = await this.GetDataIdLastModifiedTimeAsync(
                serverEnvironment, GetSchemaPageDataId(projectId, schemaId));
            var page = await this.GetSchemaPageAsync(serverEnvironment, projectId, schemaId);
            Tuple<DateTime?, string> result =
                new Tuple<DateTime?, string>(lastChange, page?.DataVersion ?? String.Empty);

            // Without a principal the fresh pair is returned and nothing is recorded.
            if (principalState != null && principalState.Principal != null)
            {
                this.m_SchemaPageUsersDataVersionLock.EnterWriteLock();
                try
                {
                    if (!this.m_SchemaPageUsersDataVersion.ContainsKey(principalState.Principal.Id))
                    {
                        var newDictionaryForThePrincipal = new Dictionary<Guid, Tuple<DateTime?, string>>();
                        newDictionaryForThePrincipal.Add(schemaId, result);

                        this.m_SchemaPageUsersDataVersion.Add(
                            principalState.Principal.Id, newDictionaryForThePrincipal);
                    }
                    else
                    {
                        // The first request for a schema records the fresh pair. Later requests
                        // compare the fresh storage time with the recorded one.
                        if (this.m_SchemaPageUsersDataVersion[principalState.Principal.Id].ContainsKey(schemaId))
                        {
                            // This is a lifted comparison on DateTime?: it is false when either
                            // side is null, so the recorded pair is kept. For example, if the
                            // recorded time is 10:00 and storage reports 11:00, the pair is
                            // replaced; if storage reports 09:00, the recorded pair is returned.
                            if (lastChange > this.m_SchemaPageUsersDataVersion[principalState.Principal.Id][schemaId].Item1)
                            {
                                this.m_SchemaPageUsersDataVersion[principalState.Principal.Id][schemaId] = result;
                            }
                            else
                            {
                                result = this.m_SchemaPageUsersDataVersion[principalState.Principal.Id][schemaId];
                            }
                        }
                        else
                        {
                            this.m_SchemaPageUsersDataVersion[principalState.Principal.Id].Add(schemaId, result);
                        }
                    }
                }
                finally
                {
                    this.m_SchemaPageUsersDataVersionLock.ExitWriteLock();
                }
            }

            return result;
        }

        /// <summary>
        /// Marks the schema page as current for this user by recording the present UTC time as both
        /// the last change and the data version. A subsequent GetSchemaPageLastChangeAndDataversion
        /// then keeps returning this record until storage reports a later change.
        /// </summary>
        public async Task UpdateSchemaPageLastChangeAndDataversionForUserAsync(
            ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment, Guid projectId, Guid schemaId)
        {
            if (principalState != null && principalState.Principal != null)
            {
                bool containsThePrincipal = false;
                this.m_SchemaPageUsersDataVersionLock.EnterReadLock();
                try
                {
                    containsThePrincipal = this.m_SchemaPageUsersDataVersion.ContainsKey(
                        principalState.Principal.Id);
                }
                finally
                {
                    this.m_SchemaPageUsersDataVersionLock.ExitReadLock();
                }

                // The write below indexes the principal's dictionary directly. Calling the getter
                // first creates that dictionary when the principal is absent.
                if (!containsThePrincipal)
                {
                    await this.GetSchemaPageLastChangeAndDataversion(
                        principalState, serverEnvironment, projectId, schemaId);
                }

                // The record is updated only if the principal may view the schema. The rights are
                // derived from the project's schemas, schema groups and the principal's external
                // permissions.
                var projectSchemas = await this.GetProjectSchemasAsync(serverEnvironment, projectId);
                // The rights table is computed on each call for this caller's principal.
                var schemaPermission = principalState.Principal.TransformExternalPermissions
                    <Shared.Rights.SchemaPermission, Shared.Rights.SchemaPermissionItem>(
                    Shared.Rights.SchemaExternalPermissions.SchemaMapping);
                var schemaRightsTable = new Core.Access.Control.GenericEffectiveRightsTable(
                    Core.Access.Control.TaggableGroupPermissionCalculation<TaggableSchemaItem>.
                    CalculateRightsWithExternalDomainRights(principalState.Principal, projectSchemas.Schemas,
                    projectSchemas.SchemaGroups, true, false, schemaPermission,
                    serverEnvironment.CreateProjectGetter((p) => p.Domain)));
                var schema = projectSchemas.Schemas.FirstOrDefault(x => x.Id == schemaId);
                if (schema != null && schemaRightsTable.PermissionGranted(
                    schema, Shared.Rights.SchemaPermissionItem.ViewSchemaItem))
                {
                    DateTime now = DateTime.UtcNow;
                    this.m_SchemaPageUsersDataVersionLock.EnterWriteLock();
                    try
                    {
                        // The indexer setter either adds or replaces the schema's entry in the
                        // principal's dictionary.
                        this.m_SchemaPageUsersDataVersion[principalState.Principal.Id][schemaId] =
                            new Tuple<DateTime?, string>(now, now.Ticks.ToString());
                    }
                    finally
                    {
                        this.m_SchemaPageUsersDataVersionLock.ExitWriteLock();
                    }
                }
            }
        }

        public void RemoveSchemaPageFromCache(Guid projectId, Guid schemaId)
        {
            string key = projectId.ToString("N") + schemaId.ToString("N");
            if (this.m_SchemaPages.GetItem(key) != null)
            {
                this.m_SchemaPages.RemoveItem(key);
            }
        }

        /// <summary>
        /// Only reads the cache, with no storage fallback. It returns null on a miss or after the
        /// 5-minute sliding validity lapses.
        /// </summary>
        public AllPropertiesInSchema GetSchemaProperties(Guid projectId, Guid schemaId)
        {
            return this.m_SchemaPropertiesCache.GetItem(projectId.ToString("N") + schemaId.ToString("N"));
        }

        public void SetSchemaProperties(Guid projectId, Guid schemaId, AllPropertiesInSchema properties)
        {
            // Values are filled only by callers of this method. Passing null stores nothing
            // retrievable, because a null read means a miss.
            this.m_SchemaPropertiesCache.SetItem(
                projectId.ToString("N") + schemaId.ToString("N"), properties, m_CacheItemValidity_SchemaProperties,
                m_CacheSlidingExpiration_Global);
        }

        public void RemoveSchemaPropertiesFromCache(Guid projectId, Guid schemaId)
        {
            string key = projectId.ToString("N") + schemaId.ToString("N");
            if (this.m_SchemaPropertiesCache.GetItem(key) != null)
            {
                this.m_SchemaPropertiesCache.RemoveItem(key);
            }
        }
    }
}
