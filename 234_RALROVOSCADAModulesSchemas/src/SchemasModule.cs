/*
 * Serves schema pages, schema images and the data tied to them for SCADA projects through REST
 * endpoints registered in ModuleLoaded, and reports per-project schema versions to clients. Each
 * handler follows the same path. It reads the request from JSON, query parameters or a multipart
 * form, resolves the principal from the credentials, and sets up the project call with a view or
 * edit rights check. It then reads through the static m_Cache and writes XML to the result stream.
 * Write handlers save to serverEnvironment.Storage and then drop the affected cache entries:
 * schema page, schema properties and last-modified times. Image changes also refresh the last
 * change and data version of every schema that references the image, so version queries and
 * conditional downloads pick up the change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml;
using RALROVO.Core;
using RALROVO.Core.Access;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Collections.Groups;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Ntp.Validators;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.NetCore.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SCADA.Modules.Schemas.Shared.Rights;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.UserManagement;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Modules.Schemas.Cache;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Modules.Schemas
{
    public class SchemasModule : SystemModule
    {
        /// <summary>
        /// Event categories passed to EventRecord.New. Removals log under Category_CleanSchema,
        /// downloads under Category_SCHEMA (internal, so other types in the assembly can share it),
        /// and uploads under Category_SetSchema.
        /// </summary>
        private const string Category_CleanSchema = "CLEAN_SCHEMA";
        internal const string Category_SCHEMA = "GET_SCHEMA";
        /// <summary>
        /// Null when ScadaServerTraceSource.LoggerFactory is null, which is why every use goes
        /// through m_Logger?.
        /// </summary>
        private readonly ILogger m_Logger;
        private const string Category_SetSchema = "SET_SCHEMA";
        /// <summary>
        /// Field names read from the multipart form by CreateSetSchemaPostAsyncApiResponse. Image
        /// fields are numbered by appending an index to SetSchemaFormSchemaImage: a
        /// schemaImageCount of 2 expects fields schemaImage0 and schemaImage1.
        /// </summary>
        private const string SetSchemaFormToken = "token";
        private const string SetSchemaFormProjectId = "projectId";
        private const string SetSchemaFormSchemaName = "schemaName";
        private const string SetSchemaFormSchemaFile = "schemaFile";
        private const string SetSchemaFormSchemaImageCount = "schemaImageCount";
        private const string SetSchemaFormSchemaImage = "schemaImage";

        /// <summary>
        /// Static, so every SchemasModule instance and the static InvalidateCache work on one cache
        /// of project schemas, schema pages, schema properties and last-modified times.
        /// </summary>
        static SchemasModuleCache m_Cache = new SchemasModuleCache(ScadaServerTraceSource.LoggerFactory);

        public SchemasModule()
        {
            m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<SchemasModule>();
        }

        public override Guid GetModuleId()
        {
            return SchemasLibrary.m_LibraryGuid;
        }

        /// <summary>
        /// The filter picks the output. "GetProjects" adds a ProjectSchemaInfo, or
        /// ProjectSchemaInfo(0, 0) when the project has no schemas config. "GetProjectDataByParts"
        /// adds a ProjectSchemas built for this user when the client's version differs from the
        /// cached one, or a version-only ProjectSchemas when it matches. Any other filter adds
        /// nothing. With a matching version and "GetProjects", nothing is added either. Every
        /// exception is caught and logged, so a failure leaves the list without schema data instead
        /// of breaking the caller.
        /// </summary>
        public override void AddModuleDataIntroduction(string filter, List<IRalrovoSerializable> moduleDataIntroductions, GetProjectByPartsRequest.DataVersionItem[] versionItems, IServerEnvironment serverEnvironment, DataOperationContext dataOperationContext, ScadaConnectedPrincipalState principalState)
        {
            try
            {
                // The override is synchronous, so the cache task is blocked on with .Result. A
                // failure there arrives as an AggregateException and is handled by the catch
                // below.
                ProjectSchemas schemas = m_Cache.GetProjectSchemasAsync(serverEnvironment, dataOperationContext.ProjectId).Result;
                if (schemas == null)
                {
                    if (filter == "GetProjects")
                    {
                        moduleDataIntroductions.Add(new ProjectSchemaInfo(0, 0));
                    }
                    else
                    {
                        // Only reached for filters other than "GetProjects". The catch below turns
                        // it into a log entry, so nothing is added for this project.
                        throw new ArgumentNullException("Invalid schema config file.");
                    }
                }
                else
                {
                    string cachedSchemasVersion = schemas.DataVersion;
                    // The client's last known version for ProjectSchemasSerializationGuid is
                    // compared with the cached DataVersion. Any mismatch costs a full rights
                    // calculation for this principal.
                    if (GetProjectByPartsRequest.RetrieveDataVersion(versionItems, ProjectSchemas.ProjectSchemasSerializationGuid) != cachedSchemasVersion)
                    {
                        // External permissions are mapped to schema permissions through
                        // SchemaMapping and then combined with the group rights of every schema.
                        // The result is this principal's effective permission table keyed by item.
                        Permissions domainPermissions = principalState.Principal.TransformExternalPermissions<SchemaPermission, SchemaPermissionItem>(SchemaExternalPermissions.SchemaMapping);
   
                        IDictionary<object, Permissions> effectivePermissionTable = TaggableGroupPermissionCalculation<TaggableSchemaItem>.CalculateRightsWithExternalDomainRights(principalState.Principal, schemas.Schemas, schemas.SchemaGroups, true, false, domainPermissions, serverEnvironment.CreateProjectGetter<string>(p => p.Domain));
                        GenericEffectiveRightsTable rightsTable = new GenericEffectiveRightsTable(effectivePermissionTable);
                        // The cached ProjectSchemas is shared by all users, so this user's rights
                        // table goes on a ProjectSchemas of its own over the cached schemas and groups.
                        ProjectSchemas userSchemas = new ProjectSchemas(rightsTable) { DataVersion = cachedSchemasVersion, SlideShow = schemas.SlideShow };
                        // The cached ProjectSchemas is left untouched. The copy gets the project
                        // id, the cached version and slide show, and the same schema and group
                        // objects under this user's rights table.
                        userSchemas.SetProject(dataOperationContext.ProjectId);
                        foreach (Schema schema in schemas.Schemas) userSchemas.AddSchema(schema);
                        userSchemas.SchemaGroups.AddRange(schemas.SchemaGroups);

                        switch (filter)
                        {
                            case "GetProjectDataByParts":
                                moduleDataIntroductions.Add(userSchemas);
                                break;
                            case "GetProjects":
                                // Example: a config with 5 schemas and 3 entries in the effective
                                // table gives ProjectSchemaInfo(5, 3). A null Schemas list counts
                                // as 0.
                                moduleDataIntroductions.Add(new ProjectSchemaInfo(schemas.Schemas?.Count() ?? 0, effectivePermissionTable.Count));
                                break;
                        }
                    }
                    else
                    {
                        if (filter == "GetProjectDataByParts")
                        {
                            // A ProjectSchemas built from the version string alone tells the
                            // client that its copy is still current.
                            moduleDataIntroductions.Add(new ProjectSchemas(cachedSchemasVersion));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the project name and not rethrown, matching the caller-friendly
                // contract above.
                m_Logger?.LogError("Schemas module of the project {0} cannot provide its data: {1}", dataOperationContext.ProjectName, ex.ToString());
            }
        }

        /// <summary>
        /// Item types this module answers in GetNewVersionItemsAsync.
        /// </summary>
        public override string[] GetUniqueItemTypesForNewVersionInfo()
        {
            return new[] { "schemas", "schemaData" };
        }

        /// <summary>
        /// Project-level requests ("schemas") are grouped by project id. For each project with a
        /// config, the current schemas version is reported. When every requested version matches,
        /// the method also reports the data version of each referenced image and schema page. A
        /// separate pass reports schema rights hashes per requested project id for this principal.
        /// All entries go through AddChange, which caps the list size.
        /// </summary>
        public override async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> GetNewVersionItemsAsync(IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems, int count, IServerEnvironment serverEnvironment, ScadaConnectedPrincipalState principalState)
        {
            List<GetNewVersionInfoResponseV3Item> result = new List<GetNewVersionInfoResponseV3Item>();
            // Checks the size before adding, so it accepts while result.Count is not above count.
            // With count 2, the third item is still added and the fourth is refused.
            bool AddChange(GetNewVersionInfoResponseV3Item change)
            {
                if (result.Count > count)
                {
                    return false;
                }
                result.Add(change);
                return true;
            }

            // A request without ItemId is grouped under Guid.Empty and looked up as a project with
            // that id.
            foreach (IGrouping<Guid,GetNewVersionInfoRequestV3Item> request in newVersionRequestItems.Where(x => x.ItemType == "schemas").GroupBy(x => x.ItemId.GetValueOrDefault(Guid.Empty)))
            {
                Guid projectId = request.Key;
                ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, projectId);
                // A project without a schemas config yields no entries at all.
                if (projectSchemas == null)
                {
                    continue;
                }

                // If any request for this project carries a stale version, only the project-level
                // version is returned. The client must refetch the schemas anyway, so per-image
                // and per-page entries are not needed.
                bool invalidate = request.Any(x => x.Version != projectSchemas.DataVersion);
                if (invalidate)
                {
                    if (!AddChange(new GetNewVersionInfoResponseV3Item(projectId, "schemas", projectSchemas.DataVersion)))
                    {
                        // A refused entry ends the loop over projects. The later loops can still
                        // run, but AddChange refuses them too because the list only grows.
                        break;
                    }
                    continue;
                }

                // if not invalid, try to find all changed schemas and images
                if (!AddChange(new GetNewVersionInfoResponseV3Item(projectId, "schemas", projectSchemas.DataVersion)))
                {
                    break;
                }

                // Image entries are keyed by m_SchemaImageGuid and the image name, carrying the
                // data version the cache holds for this principal. A refusal breaks only this
                // inner loop.
                foreach (string schemaImageName in projectSchemas.GetReferencedImages())
                {
                    (DateTime? lastModified, string dataVersion) = await m_Cache.GetImageLastChangeAndDataversionAsync(principalState, serverEnvironment, projectId, schemaImageName);
                    if (!AddChange(new GetNewVersionInfoResponseV3Item(projectId, SchemasLibrary.m_SchemaImageGuid, schemaImageName, dataVersion)))
                    {
                        break;
                    }
                }

                // Page entries are keyed by m_SchemaGuid and the schema id, carrying each page's
                // cached data version for this principal.
                foreach (Guid schemaId in projectSchemas.GetReferencedSchemas())
                {
                    (DateTime? lastModified, string dataVersion) = await m_Cache.GetSchemaPageLastChangeAndDataversion(principalState, serverEnvironment, projectId, schemaId);
                    if (!AddChange(new GetNewVersionInfoResponseV3Item(projectId, SchemasLibrary.m_SchemaGuid, schemaId, dataVersion)))
                    {
                        break;
                    }
                }
            }

            // Grouping on the nullable ItemId keeps a null id as its own group, and it is passed
            // on unchanged to the rights hash lookup.
            foreach (IGrouping<Guid?, GetNewVersionInfoRequestV3Item> request in newVersionRequestItems.Where(x => x.ItemType == UserRightsChangesCache.SCHEMA_DATA_TYPE).GroupBy(x => x.ItemId ) )
            {
                Guid? projectId = request.Key;
                // The rights hash is computed for this principal and project. A null or empty hash
                // adds no entry, and the result of AddChange is ignored here.
                string newDataVersion = UserRightsChangesCache.GetInstance.GetSchemaRightsChangesHashForPrincipal(serverEnvironment, principalState, projectId)?.HexData;
                if (!string.IsNullOrEmpty(newDataVersion))
                {
                    AddChange(new GetNewVersionInfoResponseV3Item(projectId, UserRightsChangesCache.SCHEMA_DATA_TYPE, ".", newDataVersion));
                }

            }

            return result;
        }

        /// <summary>
        /// Collects the ids of projects the principal may view and recomputes the schema rights
        /// hash for each. Each project's ProjectSchemas comes from the cache, blocked on
        /// synchronously inside the callback.
        /// </summary>
        public override void RecountUserRightsChangesHash(ScadaConnectedPrincipalState principalState, IServerEnvironment serverEnvironment)
        {
            IEnumerable<Guid> projectIds = serverEnvironment.GetDataCallContexts(principalState, ProjectPermissionItem.ViewProjectRightsCheck, null).Select(i => i.ProjectId);
            UserRightsChangesCache.GetInstance.RecountUserRightsChangesHash_SchemasOnly(serverEnvironment, principalState, projectIds, projectId => m_Cache.GetProjectSchemasAsync(serverEnvironment, projectId).Result);
        }

        /// <summary>
        /// Read routes carry the view-project rights check in their handlers, and the set and
        /// remove routes carry the edit-project-data check. The schema and image GET routes take
        /// the token from the Authorization header instead of a JSON body. The v3 values route
        /// wraps its handler in TreatRequestV3.
        /// </summary>
        public override void ModuleLoaded(IServerEnvironment serverEnvironment)
        {
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "get", "schema" }, CreateGetSchemaPostAsyncApiResponse, true);
            serverEnvironment.RestApiRegister.RegisterGetRestAsyncApi(new[] { "get", "schema" }, CreateGetSchemaGetAsyncApiResponse, webOpContext => true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "get", "schema", "values" }, CreateGetSchemaValuesPostAsyncApiResponse, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "get", "schema", "datapoints" }, CreateGetSchemaDataPointsPostAsyncApiResponse, true);
            serverEnvironment.RestApiRegister.RegisterGetRestAsyncApi(new[] { "get", "schema", "image" }, CreateGetSchemaImageGetAsyncApiResponse, webOpContext => false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "get", "dataOccurrences" }, CreateGetSchemasDataOccurrencesPostAsyncApiResponse, true);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "set", "schema" }, CreateSetSchemaPostAsyncApiResponse, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "remove", "schema" }, CreateRemoveSchemaPostAsyncApiResponse, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "remove", "allSchemas" }, CreateRemoveAllSchemasPostAsyncApiResponse, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "remove", "image" }, CreateRemoveImagePostAsyncApiResponse, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "remove", "allImages" }, CreateRemoveAllImagesPostAsyncApiResponse, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "remove", "images" }, CreateRemoveImagesPostAsyncApiResponse, false);
            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "get", "projectAllImages" }, CreateGetProjectAllImagesPostAsyncApiResponse, true);

            serverEnvironment.RestApiRegister.RegisterPostRestAsyncApi(new[] { "v3", "get", "schema", "values" }, CreateGetSchemaValuesPostAsyncApiResponseV3, true);
        }

        /// <summary>
        /// Logs the download, then asks the cache for the page's last-modified time and data
        /// version. When TryProcessCachedResource finds the client's copy still current, no body is
        /// written. Otherwise the page is loaded, stamped with the data version and written as XML.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemaPostAsyncApiResponse (Stream requestStream, Stream resultStream,
            OperationContext context,
            IServerEnvironment serverEnvironment)
        {
            GetSchemaRequest request = DeserializeJson<GetSchemaRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            // Registers the call with the view-project rights check. The delegate body is empty,
            // so the schema is read below rather than inside it.
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                dataContext =>
                {

                }));
            ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, request.ProjectId);
            // The name is used only for the event text. An id that is not in the config gives a
            // null name here.
            string actualSchemaName = projectSchemas.Schemas.FirstOrDefault(shem => shem.Id == request.SchemaId)?.Name;

            serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_SCHEMA,
                "Downloading schema. Id: \"{0}\", Name: \"{1}\"", request.SchemaId, actualSchemaName));

            Tuple<DateTime?, string> resourceLastModifiedTimeAndDataversion = await m_Cache.GetSchemaPageLastChangeAndDataversion(principalState, serverEnvironment, request.ProjectId, request.SchemaId);
                
            // Item1, the last-modified time, drives the conditional response. Item2 is the version
            // stamped on the page, the same value GetNewVersionItemsAsync reports for this schema.
            if (!WebServerUtilities.TryProcessCachedResource(context, resourceLastModifiedTimeAndDataversion.Item1))
            {
                Shared.Base.PageBase page = await m_Cache.GetSchemaPageAsync(serverEnvironment, request.ProjectId, request.SchemaId);
                if (page == null)
                {
                    throw new ArgumentNullException("Invalid schema specification.");
                }
                page.DataVersion = resourceLastModifiedTimeAndDataversion.Item2;
                page.WriteTo(resultStream);
                WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");
            }

            return request.Credentials;
        }

        /// <summary>
        /// GET variant of the schema download. XmlConvert.ToGuid on query parameter p throws
        /// FormatException for a value that is not a GUID. The token comes from the request's
        /// Authorization header.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemaGetAsyncApiResponse(Stream responseStream,
            OperationContext context,
            IServerEnvironment serverEnvironment)
        {
            Guid projId = XmlConvert.ToGuid(WebServerUtilities.GetQueryParameter(context, "p"));
            string schemaId = WebServerUtilities.GetQueryParameter(context, "s");

            string authToken = ClientAuth.GetAuthorizationToken(context);
            ServerCredentials credentials = new ServerCredentials(authToken);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projId, false, DelegateCallOrigin.ApiEndpoint,
                dataContext =>
                {

                }));

            // Only a schema id that parses as a GUID is looked up. Anything else just logs the
            // attempt and returns with an empty body.
            if(Guid.TryParse(schemaId, out Guid schemaGuid))
            {
                ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, projId);
                string actualSchemaName = projectSchemas.Schemas.FirstOrDefault(shem => shem.Id == schemaGuid)?.Name;

                serverEnvironment.EventSystemRegister.AddNewEvent(projId, () => EventRecord.New(principalState.Principal.Identity, Category_SCHEMA,
                    "Downloading schema. Id: \"{0}\", Name: \"{1}\"", schemaId, actualSchemaName));

                Tuple<DateTime?, string> resourceLastModifiedTimeAndDataversion = await m_Cache.GetSchemaPageLastChangeAndDataversion(principalState, serverEnvironment, projId, schemaGuid);
                
                if (!WebServerUtilities.TryProcessCachedResource(context, resourceLastModifiedTimeAndDataversion.Item1))
                {
                    Shared.Base.PageBase page = await m_Cache.GetSchemaPageAsync(serverEnvironment, projId, schemaGuid);
                    if (page == null)
                    {
                        throw new ArgumentNullException("Invalid schema specification.");
                    }
                    page.DataVersion = resourceLastModifiedTimeAndDataversion.Item2;
                    page.WriteTo(responseStream);
                    WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");
                }
            }
            else
            {
                serverEnvironment.EventSystemRegister.AddNewEvent(projId, () => EventRecord.New(principalState.Principal.Identity, Category_SCHEMA,
                    "Downloading schema. Id: \"{0}\"", schemaId));
            }

            return credentials;
        }

        /// <summary>
        /// Serves one image. The r parameter is the file name with extension, and CreateImageDataId
        /// splits it into storage name and type. When the client's copy is current nothing is sent.
        /// Otherwise the file is streamed straight into the response, with a MIME type derived from
        /// the name, or a 404 status is set when storage has no such file.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemaImageGetAsyncApiResponse(Stream responseStream,
            OperationContext context,
            IServerEnvironment serverEnvironment)
        {
            Guid projId = XmlConvert.ToGuid(WebServerUtilities.GetQueryParameter(context, "p"));
            string resource = WebServerUtilities.GetQueryParameter(context, "r");

            string authToken = ClientAuth.GetAuthorizationToken(context);
            ServerCredentials credentials = new ServerCredentials(authToken);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projId, false, DelegateCallOrigin.ApiEndpoint,
                dataContext =>
                {

                }));

            ScadaDataId dataId = CreateImageDataId(projId, resource);
            DateTime? resourceLastModifiedTime = await m_Cache.GetDataIdLastModifiedTimeAsync(serverEnvironment, dataId);
            if (!WebServerUtilities.TryProcessCachedResource(context, resourceLastModifiedTime))
            {
                if ((await serverEnvironment.Storage.LoadFileToStreamAsync(dataId, responseStream)).Exists)
                {
                    WebServerUtilities.SetWebResponseMime(context, WebServerUtilities.GetContentTypeByFileName(resource));
                }
                else
                {
                    WebServerUtilities.SetWebResponseStatusCode(context, HttpStatusCode.NotFound);
                }
            }
            return credentials;
        }

        /// <summary>
        /// Lists the names of all stored images of the project that System.Drawing can read as
        /// images. Every file is loaded and checked, so the cost grows with the total image size.
        /// </summary>
        private async Task<ServerCredentials> CreateGetProjectAllImagesPostAsyncApiResponse(Stream requestStream,
            Stream resultStream,
            OperationContext context,
            IServerEnvironment serverEnvironment)
        {
            GetProjectAllImagesRequest request = DeserializeJson<GetProjectAllImagesRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                dataContext =>
                {

                }));

            GetProjectAllImagesResult imagesResult = new GetProjectAllImagesResult();
            // With no resource name, both name and type are null, and the id serves as the search
            // key for every image of the project.
            ScadaDataId dataId = CreateImageDataId(request.ProjectId, null);

            FindFilesResult findFilesResult = await serverEnvironment.Storage.FindFilesAsync(dataId);

            if (findFilesResult.FoundFiles.Count > 0)
            {
                foreach (FileKeyAndVariation image in findFilesResult.FoundFiles)
                {
                    ScadaDataId imageDataId = ScadaDataId.FromFileKeyAndVariation(image);
                    LoadFileResult data = await serverEnvironment.Storage.LoadFileAsync(imageDataId);

                    if (data.HasData)
                    {
                        try
                        {
                            string resourceName = imageDataId.GetFileName(false);
                            // Each unreadable file throws from CheckFileContent. The empty catch
                            // below drops it from the list instead of failing the request.
                            CheckFileContent(resourceName, (Stream)data.File.FileStream, Encoding.UTF8, true, false);
                            imagesResult.Add(resourceName);
                        }
                        catch
                        {
                            // if image is not correct, it will not be added to result list
                        }
                    }
                }
            }
            // The result is written as XML root "root" without a byte order mark.
            new RalrovoXmlSerializer(resultStream) { OmitBOM = true, SerializationParameters = new SerializationParameters() }.WriteRoot(
                "http://dev.example/scada/schemas", "root", imagesResult);

            WebServerUtilities.SetWebResponseStatusCode(context, HttpStatusCode.OK);
            WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");
            return request.Credentials;
        }

        /// <summary>
        /// Invalidates the cached ProjectSchemas object and its children (SchemaPages etc.) for the given project.
        /// </summary>
        /// <param name="projectId">Id of the project where to start invalidating</param>
        public static void InvalidateCache(Guid projectId)
        {
            // Static so callers without a module instance can use it. This works because m_Cache
            // is static.
            m_Cache.RemoveProjectSchemasFromCache(projectId, true);
        }

        /// <summary>
        /// Data occurrences are kept in one stored file per project. When that file is absent, it
        /// is generated from every schema page, saved and reloaded. The stored document is then
        /// read and written back with the requested datapoint ids as serialization parameters,
        /// under the datapoints namespace.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemasDataOccurrencesPostAsyncApiResponse(Stream requestStream, Stream resultStream,
            OperationContext context, IServerEnvironment serverEnvironment)
        {
            GetDataOccurrencesRequest request = DeserializeJson<GetDataOccurrencesRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_SCHEMA,
                "Downloading schema data occurrences. Datapoint Ids: \"{0}\"", request.DpIds == null ? string.Empty : string.Join(", ", request.DpIds)));

            // Storage id of the project's occurrences file: name "data_occurrences", type "xml",
            // under "schemas".
            ScadaDataId dataId = ScadaDataId.FromSimpleParents(request.ProjectId, "xml", "data_occurrences", "schemas");
            LoadFileResult dataOccurrencesFile = await serverEnvironment.Storage.LoadFileAsync(dataId);
            
            if (!dataOccurrencesFile.HasData)
            {
                // if data occurrences file doesn't exist, it will be generated
                try
                {
                    serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_SCHEMA,
                        "Generating schema data occurrences. Datapoint Ids: \"{0}\"", request.DpIds == null ? string.Empty : string.Join(", ", request.DpIds)));

                    ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, request.ProjectId);
                    if (projectSchemas == null)
                    {
                        throw new ArgumentNullException("Invalid schema config file.");
                    }
                    DataOccurrencesRoot dataOccurrencesRoot = new DataOccurrencesRoot();
                    // The rights table for this principal is assigned to the cached ProjectSchemas
                    // itself, unlike AddModuleDataIntroduction, which builds a per-user copy.
                    Permissions domainPermissions = principalState.Principal.TransformExternalPermissions<SchemaPermission, SchemaPermissionItem>(SchemaExternalPermissions.SchemaMapping);
                    GenericEffectiveRightsTable rightsTable = new GenericEffectiveRightsTable(TaggableGroupPermissionCalculation<TaggableSchemaItem>.CalculateRightsWithExternalDomainRights(principalState.Principal, projectSchemas.Schemas, projectSchemas.SchemaGroups, true, false, domainPermissions, serverEnvironment.CreateProjectGetter<string>(p => p.Domain)));
                    projectSchemas.SchemaRightsTable = rightsTable;

                    foreach (Schema schema in projectSchemas.Schemas)
                    {
                        // Pages are processed one after another into the same root. A missing page
                        // throws and aborts generation, while a page that fails while filling is
                        // skipped.
                        await CreateSchemaDataOccurrencesListAsync(request.ProjectId, schema, serverEnvironment, dataOccurrencesRoot);
                    }

                    // Saved and then reloaded, so this request reads the same stored form that
                    // later requests will read.
                    await serverEnvironment.Storage.SaveFileQueueAsync(dataId, dataOccurrencesRoot, "http://dev.example/scada/schemas", "schemaDataOccurrences");
                    dataOccurrencesFile = await serverEnvironment.Storage.LoadFileAsync(dataId);
                    if (!dataOccurrencesFile.HasData)
                    {
                        throw new ArgumentNullException("Data is not correct.");
                    }
                }
                catch (Exception)
                {
                    // Any failure during generation, including a missing config, becomes this
                    // ArgumentNullException, and the original exception is not attached.
                    throw new ArgumentNullException("Exception when generating data occurrences.");
                }
            }

            WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");

            RalrovoXmlSerializer dataOccurrencesSerializer = new RalrovoXmlSerializer(dataOccurrencesFile.File.FileStream);
            dataOccurrencesSerializer.OmitBOM = true;

            DataOccurrencesRoot dataOccWithRights = dataOccurrencesSerializer.ReadRoot<DataOccurrencesRoot>("http://dev.example/scada/schemas", "schemaDataOccurrences");
            RalrovoXmlSerializer writer = new RalrovoXmlSerializer(resultStream);
            SerializationParameters parameters = new SerializationParameters();
            writer.SerializationParameters = parameters;
            int i = 0;

            // Example: DpIds [a, b] sets dpCount=2, dp0=a and dp1=b. A null list sets dpCount=0
            // and no dp entries.
            parameters.SetData("dpCount", request.DpIds != null ? request.DpIds.Count : 0);
            if (request.DpIds != null)
            {
                foreach (Guid dp in request.DpIds)
                {
                    parameters.SetData(string.Format("dp{0}", i++), dp);
                }
            }
            // Read under the schemas namespace and written under the datapoints namespace with the
            // parameters set above.
            writer.WriteRoot("http://dev.example/scada/datapoints", "schemaDataOccurrences", dataOccWithRights);

            return request.Credentials;
        }

        /// <summary>
        /// Adds one schema's occurrences, labelled with the schema name, to the shared root. A
        /// missing page throws, and the caller treats that as a failed generation. A throwing
        /// FillDataOccurrences is swallowed, leaving that page out.
        /// </summary>
        private async Task CreateSchemaDataOccurrencesListAsync(Guid projectId, Schema schema, IServerEnvironment serverEnvironment, DataOccurrencesRoot dataOccurrencesRoot)
        {
            Shared.Base.PageBase page = await m_Cache.GetSchemaPageAsync(serverEnvironment, projectId, schema.Id);
            if (page == null)
            {
                throw new ArgumentNullException("Data is not correct.");
            }
            try
            {
                page.FillDataOccurrences(dataOccurrencesRoot, schema.Name);
            }
            catch
            {
                // if some page is not correct, it will not be used in schema data occurrences list
            }
        }

        /// <summary>
        /// Returns current datapoint values for one schema page. The page's datapoint property
        /// references are built once, with the page's data version, and cached by project and page
        /// id. Later requests reuse them until a set or remove handler drops them. Values are read
        /// with the current UTC time, the request's change time limit, offset and count.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemaValuesPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            GetSchemaValuesRequest request = DeserializeJson<GetSchemaValuesRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            Shared.Base.PageBase schemaPage = await m_Cache.GetSchemaPageAsync(serverEnvironment, request.ProjectId, request.SchemaId);
            if (schemaPage == null)
            {
                throw new ArgumentNullException("Data is not correct.");
            }

            // Keyed by the page's own Id. The remove and set handlers drop entries by schema id,
            // and the two match because pages are stored under their Id.
            AllPropertiesInSchema allProperties = m_Cache.GetSchemaProperties(request.ProjectId, schemaPage.Id);
            if (allProperties == null)
            {
                (DateTime? lastModified, string dataVersion) = await m_Cache.GetSchemaPageLastChangeAndDataversion(principalState, serverEnvironment, request.ProjectId, request.SchemaId);
                allProperties = FindAllPropertiesAndOptimizeTables(serverEnvironment, schemaPage, dataVersion);
                m_Cache.SetSchemaProperties(request.ProjectId, schemaPage.Id, allProperties);
            }

            // The version captured when the properties were built is passed along, not a freshly
            // read one.
            GetSchemaValuesResult result = await allProperties.RetrieveValuesFromProjectsAsync(serverEnvironment, request.Credentials, allProperties.DataVersion, DateTime.UtcNow, request.ChangeTimeLimit, request.Offset, request.Count);
            SerializeValues(new RalrovoXmlSerializer(resultStream) { OmitBOM = true }, result, "schemaValues");
            WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");
            return request.Credentials;
        }

        /// <summary>
        /// V3 form of the values request. The format query parameter and the lambda's ResponseV3 go
        /// through TreatRequestV3. A null request or body returns an InputError result instead of
        /// throwing.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemaValuesPostAsyncApiResponseV3(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            return await TreatRequestUtilities.TreatRequestV3<GetSchemaValuesResponseV3, GetSchemaValuesRequestV3>(context, string.Empty, requestStream, responseStream,
                WebServerUtilities.GetQueryParameter(context, "format"),
                async (req) =>
                {
                    if (req == null || req.Request == null)
                    {
                        return new ResponseV3<GetSchemaValuesResponseV3>(new ResultV3(V3BaseResultCode.InputError, "Request or data is empty"));
                    }

                    ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3));
                    serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, req.Request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

                    Shared.Base.PageBase schemaPage = await m_Cache.GetSchemaPageAsync(serverEnvironment, req.Request.ProjectId, req.Request.SchemaId);
                    if (schemaPage == null)
                    {
                        throw new ArgumentNullException("Data is not correct.");
                    }

                    AllPropertiesInSchema allProperties = m_Cache.GetSchemaProperties(req.Request.ProjectId, schemaPage.Id);
                    if (allProperties == null)
                    {
                        (DateTime? lastModified, string dataVersion) = await m_Cache.GetSchemaPageLastChangeAndDataversion(principalState, serverEnvironment, req.Request.ProjectId, req.Request.SchemaId);
                        allProperties = FindAllPropertiesAndOptimizeTables(serverEnvironment, schemaPage, dataVersion);
                        m_Cache.SetSchemaProperties(req.Request.ProjectId, schemaPage.Id, allProperties);
                    }

                    // The page size comes from DataSpecification.Limits.Count rather than a
                    // request field.
                    GetSchemaValuesResponseV3 response = await allProperties.RetrieveValuesFromProjectsAsyncV3(serverEnvironment, CredentialsUtilities.ConvertV3Credentils(req.CredentialsV3), allProperties.DataVersion, DateTime.UtcNow, req.Request.ChangeTimeLimit, req.Request.Offset, req.DataSpecification.Limits.Count);
                    ResponseV3<GetSchemaValuesResponseV3> result = new ResponseV3<GetSchemaValuesResponseV3>(new ResultV3(V3BaseResultCode.Ok), response);
                    if (result.Segmentation == null)
                        result.Segmentation = new RequestResponseSegmentation();
 
                    // The next offset is handed back as segmentation state for the client's
                    // following call. Example: NextOffset 200 gives RequestState "200" and an
                    // empty ServerState.
                    result.Segmentation.RequestState = result.Data.NextOffset.ToString();
                    result.Segmentation.ServerState = String.Empty;

                    return result;
                }, serverEnvironment.TreatRequestLoggingConfig, m_Logger, true);
        }

        /// <summary>
        /// Collects every datapoint property reference on the page into a new
        /// AllPropertiesInSchema, tagged with the page version, and calls Optimize(true) before the
        /// result is cached.
        /// </summary>
        private AllPropertiesInSchema FindAllPropertiesAndOptimizeTables(IServerEnvironment serverEnvironment, Shared.Base.PageBase page, string pageDataVersion)
        {
            AllPropertiesInSchema allProperties = new AllPropertiesInSchema(pageDataVersion);
            page.GetDpPropertyReferences(allProperties);
            allProperties.Optimize(true);
            return allProperties;
        }

        /// <summary>
        /// Replaces the writer's serialization parameters with a set carrying
        /// SerWithoutServerProps=true, then writes the values under the given root name in the
        /// datapoints namespace.
        /// </summary>
        private static void SerializeValues(IWriter responseWriter, IRalrovoSerializable vals, String rootName)
        {
            SerializationParameters sp = new SerializationParameters();
            responseWriter.SerializationParameters = sp;
            sp.SetData("SerWithoutServerProps", true);
            responseWriter.WriteRoot("http://dev.example/scada/datapoints", rootName, vals);
        }

        /// <summary>
        /// Lists the datapoints the schema page uses, trimmed by the request's offset and count. A
        /// missing page throws. Any exception while collecting or serializing is swallowed, leaving
        /// the body empty, and the XML MIME type is still set.
        /// </summary>
        private async Task<ServerCredentials> CreateGetSchemaDataPointsPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            GetSchemaDataPointsRequest request = DeserializeJson<GetSchemaDataPointsRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            Shared.Base.PageBase schemaPage = await m_Cache.GetSchemaPageAsync(serverEnvironment, request.ProjectId, request.SchemaId);
            if (schemaPage == null)
            {
                throw new ArgumentNullException("Data is not correct.");
            }
            try
            {
                GetUsedProjectsDataPointsResult usedProjectsDataPointsResult = new GetUsedProjectsDataPointsResult(request.Credentials, serverEnvironment, request.Offset, request.Count);
                schemaPage.GetUsedDataPoints(usedProjectsDataPointsResult);
                usedProjectsDataPointsResult.StripToOffsetAndCount();

                SerializeValues(new RalrovoXmlSerializer(resultStream) { OmitBOM = true }, usedProjectsDataPointsResult, "schemaDataPoints");
            }
            catch (Exception)
            {
                // if page has no used datapoints - result will be empty
            }

            WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");
            return request.Credentials;
        }

        /// <summary>
        /// Writes the schemas config under name "schemas", type "config". Serializing into memory
        /// first means a serialization failure throws ArgumentException before storage is touched.
        /// After the save, the cached last-modified time of the config is dropped so the next
        /// conditional read sees the new time.
        /// </summary>
        private async Task SaveProjectSchemas(IRalrovoIdentity identity, IServerEnvironment serverEnvironment, ProjectSchemas projectSchemas, Guid projectId)
        {
            ScadaDataId configDataId = CreateSchemaDataId(projectId, "schemas", "config");

            using (MemoryStream ms = new MemoryStream())
            {
                RalrovoXmlSerializer writer = new RalrovoXmlSerializer((Stream)ms);
                try
                {
                    writer.WriteRoot("http://dev.example/scada/schemas", "schemaConfig", projectSchemas);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("System can't save schemas.config file.", e);
                }
                await serverEnvironment.Storage.SaveFileAsync(configDataId, new ScadaContentSave(ms), new SaveFileOptions { Author = identity?.Fullname });
            }

            m_Cache.RemoveDataIdLastModifiedTimeFromCache(configDataId);
        }

        /// <summary>
        /// Requires edit rights. Removes the schema from the config, re-applies default rights on
        /// the first group, saves the config, and then deletes the stored page and its cached page
        /// and properties. SchemaGroups.First() throws InvalidOperationException when the config
        /// has no group.
        /// </summary>
        private async Task<ServerCredentials> CreateRemoveSchemaPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            RemoveSchemaRequest request = DeserializeJson<RemoveSchemaRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            // we don't want to remove whole 'page', we want to remove used image names from the list, page contents stay there
            ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, request.ProjectId);
            Schema schemaToRemove = projectSchemas.Schemas.FirstOrDefault(x => x.Id == request.SchemaId);
            projectSchemas.RemoveSchema(request.SchemaId);
            DefaultRights.EnsureDefaultRights<TaggableSchemaItem>(projectSchemas.SchemaGroups.First(), request.ProjectId, null, null, null);
            await SaveProjectSchemas(principalState.Principal.Identity, serverEnvironment, projectSchemas, request.ProjectId);

            serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_CleanSchema,
                "Removing schema from schemas.config and from storage. Schema Id: \"{0}\"", request.SchemaId));

            // Same name and type scheme as the set handler, so the delete finds the stored page.
            ScadaDataId schemaPageDataId = CreateSchemaDataId(request.ProjectId, request.SchemaId.ToString(), RalrovoXmlSerializer.c_FileNameExtension);
            await serverEnvironment.Storage.DeleteFilesAsync(schemaPageDataId);

            m_Cache.RemoveSchemaPageFromCache(request.ProjectId, request.SchemaId);
            m_Cache.RemoveSchemaPropertiesFromCache(request.ProjectId, request.SchemaId);
            // Awaiting Task.FromResult simply yields the credentials.
            return await Task.FromResult(request.Credentials);
        }

        /// <summary>
        /// Requires edit rights. InconsistentSchemaRightsRemover decides which schema ids go and
        /// updates the rights table. The config is saved before any page file is deleted. For each
        /// returned id, the page file is deleted with the caller as author and its cached page and
        /// properties are dropped.
        /// </summary>
        private async Task<ServerCredentials> CreateRemoveAllSchemasPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            RemoveAllSchemasRequest request = DeserializeJson<RemoveAllSchemasRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, request.ProjectId);
            string author = principalState.Principal.Identity?.Fullname;
            serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_CleanSchema,
                "Removing all schemas from schemas.config and from storage."));

            InconsistentSchemaRightsRemover inconsistentSchemaRightsRemover = new InconsistentSchemaRightsRemover(projectSchemas);
            List<Guid> schemasToRemove = inconsistentSchemaRightsRemover.ResolveAndUpdateSchemaRightsTable(request.ProjectId);
            
            await SaveProjectSchemas(principalState.Principal.Identity, serverEnvironment, projectSchemas, request.ProjectId);

            DeleteFilesOptions deleteFilesOptions = new DeleteFilesOptions { Author = author };
            foreach (Guid schemaId in schemasToRemove)
            {
                ScadaDataId schemaPageDataId = CreateSchemaDataId(request.ProjectId, schemaId.ToString(), RalrovoXmlSerializer.c_FileNameExtension);
                await serverEnvironment.Storage.DeleteFilesAsync(schemaPageDataId, deleteFilesOptions);

                m_Cache.RemoveSchemaPageFromCache(request.ProjectId, schemaId);
                m_Cache.RemoveSchemaPropertiesFromCache(request.ProjectId, schemaId);
            }
            return await Task.FromResult(request.Credentials);
        }

        /// <summary>
        /// Deletes one image. Only when storage reports at least one deleted file does it log, drop
        /// the cached last-modified time and refresh the schemas that reference the image. Asking
        /// to delete an image that does not exist changes nothing.
        /// </summary>
        private async Task<ServerCredentials> CreateRemoveImagePostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            RemoveImageRequest request = DeserializeJson<RemoveImageRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            string author = principalState.Principal?.Identity?.Fullname;
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            ScadaDataId imageDataId = CreateImageDataId(request.ProjectId, request.FileName);

            if ((await serverEnvironment.Storage.DeleteFilesAsync(imageDataId, new DeleteFilesOptions { Author = author })).FoundAndDeletedCount > 0)
            {
                // The cached last-modified time of an image is keyed by this file path string,
                // while config and page entries are dropped by ScadaDataId.
                string imageStr = imageDataId.GetFilePath(true, false);
                serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_CleanSchema,
                    "Image removed from storage. Image: \"{0}\", StorageFile: \"{1}\"", request.FileName, imageStr));
                m_Cache.RemoveDataIdLastModifiedTimeFromCache(imageStr);

                // find projects that contain this image - we need to update PageLastChange values for every schema from these projects
                // PageLastChange is used for caching and DataVersion optimization
                foreach (Schema schema in await m_Cache.GetImageSchemas(serverEnvironment, request.ProjectId, request.FileName))
                {
                    await m_Cache.UpdateSchemaPageLastChangeAndDataversionForUserAsync(principalState, serverEnvironment, request.ProjectId, schema.Id);
                }
            }
            return await Task.FromResult(request.Credentials);
        }

        /// <summary>
        /// Deletes every stored image of the project one file at a time, dropping each cached
        /// last-modified time. It then refreshes the last change and data version of every schema
        /// referencing any deleted name. With no stored images it does nothing, not even log an
        /// event.
        /// </summary>
        private async Task<ServerCredentials> CreateRemoveAllImagesPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            RemoveAllImagesRequest request = DeserializeJson<RemoveAllImagesRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            string author = principalState.Principal?.Identity?.Fullname;
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            ScadaDataId imageDataId = CreateImageDataId(request.ProjectId, null);
            FindFilesResult findFilesResult = await serverEnvironment.Storage.FindFilesAsync(imageDataId);

            if (findFilesResult.FoundFiles.Count > 0)
            {
                serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_CleanSchema,
                    "Removing all images from storage."));

                List<string> imageNames = new List<string>();
                DeleteFilesOptions deleteFilesOptions = new DeleteFilesOptions { Author = author };

                foreach (FileKeyAndVariation image in findFilesResult.FoundFiles)
                {
                    ScadaDataId imageDataIdResult = ScadaDataId.FromFileKeyAndVariation(image);
                    await serverEnvironment.Storage.DeleteFilesAsync(imageDataIdResult, deleteFilesOptions );

                    string resourceName = imageDataIdResult.GetFileName(false);
                    m_Cache.RemoveDataIdLastModifiedTimeFromCache(resourceName);
                    imageNames.Add(resourceName);
                }

                // find projects that contain this image - we need to update PageLastChange values for every schema from these projects
                // PageLastChange is used for caching and DataVersion optimization
                IEnumerable<Schema> schemas = await m_Cache.GetImageSchemasAsync(serverEnvironment, request.ProjectId, imageNames);
                    
                foreach (Schema schema in schemas)
                {
                    await m_Cache.UpdateSchemaPageLastChangeAndDataversionForUserAsync(principalState, serverEnvironment, request.ProjectId, schema.Id);
                }
            }
            return await Task.FromResult(request.Credentials);
        }

        /// <summary>
        /// Keeps only images referenced by some schema page. It gathers the image names from every
        /// page of the config and deletes each stored image whose name is not among them. Each
        /// request rereads every page.
        /// </summary>
        private async Task<ServerCredentials> CreateRemoveImagesPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            CleanImagesRequest request = DeserializeJson<CleanImagesRequest>(requestStream);
            ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(request.Credentials);
            string author = principalState.Principal.Identity?.Fullname;
            serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, request.ProjectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

            // first we need to get all images that are used as schema images
            ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, request.ProjectId);
            DeleteFilesOptions deleteFilesOptions = new DeleteFilesOptions { Author = author };
            HashSet<string> imageNames = new HashSet<string>();

            foreach (Schema schema in projectSchemas.Schemas)
            {
                Shared.Base.PageBase schemaPage = await m_Cache.GetSchemaPageAsync(serverEnvironment, request.ProjectId, schema.Id);

                IEnumerable<string> schemaImageNames = await schemaPage.RetrieveSchemaImageNamesAsync(serverEnvironment, request.Credentials);
                foreach (string schemaImageName in schemaImageNames)
                {
                    imageNames.Add(schemaImageName);
                }
            }

            // second thing to do is to get list of all image files in storage and remove files that are not used as schema images
            ScadaDataId imageDataId = CreateImageDataId(request.ProjectId, null);
            FindFilesResult findFilesResult = await serverEnvironment.Storage.FindFilesAsync(imageDataId);

            if (findFilesResult.FoundFiles.Count > 0)
            {
                serverEnvironment.EventSystemRegister.AddNewEvent(request.ProjectId, () => EventRecord.New(principalState.Principal.Identity, Category_CleanSchema,
                    "Removing all images without reference to any schema from storage."));

                foreach (FileKeyAndVariation image in findFilesResult.FoundFiles)
                {
                    ScadaDataId imageDataIdResult = ScadaDataId.FromFileKeyAndVariation(image);
                    string resourceName = imageDataIdResult.GetFileName(false);

                    // Names are compared ignoring case, so a stored image named "Pump" survives
                    // when a page refers to "pump".
                    if (!imageNames.Any(x => string.Equals(x, resourceName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // this file is not used as schema image
                        await serverEnvironment.Storage.DeleteFilesAsync(imageDataIdResult, deleteFilesOptions);
  
                        m_Cache.RemoveDataIdLastModifiedTimeFromCache(resourceName);
                        imageNames.Add(resourceName);
                    }
                }
            }
            return await Task.FromResult(request.Credentials);
        }

        /// <summary>
        /// Runs synchronously. Returns null when projectSchemas is null or the indexer yields null,
        /// and any exception from the indexer is logged and rethrown.
        /// </summary>
        private string GetSchemaNameAsync(ProjectSchemas projectSchemas, Guid schemaId)
        {
            try
            {
                return projectSchemas?[schemaId]?.Name;
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("Getting name of schema Error: {0}", ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// dataName becomes the storage name and dataType the file type under parent "schemas".
        /// Example: (p, "schemas", "config") addresses the schemas config of project p.
        /// </summary>
        internal static ScadaDataId CreateSchemaDataId(Guid projectId, String dataName, string dataType)
        {
            return ScadaDataId.FromSimpleParents(projectId, dataType, dataName, "schemas");
        }

        /// <summary>
        /// Splits at the last dot and drops one leading slash. Example: "/icons/pump.png" gives
        /// name "icons/pump" and type "png", and "readme" gives name "readme" with type "". A null
        /// or empty argument leaves both null, which FindFilesAsync uses to address all images of
        /// the project.
        /// </summary>
        internal static ScadaDataId CreateImageDataId(Guid projectId, string resourceNameWithType = null)
        {
            string resourceName;
            string resourceType;
            if (String.IsNullOrEmpty(resourceNameWithType))
            {
                resourceName = null;
                resourceType = null;
            }
            else
            {
                int dotIndex = resourceNameWithType.LastIndexOf('.');
                resourceName = dotIndex < 0 ? resourceNameWithType : resourceNameWithType.Substring(0, dotIndex);
                resourceType = dotIndex < 0 ? string.Empty : resourceNameWithType.Substring(dotIndex + 1);
                if (resourceName.StartsWith("/"))
                {
                    resourceName = resourceName.Remove(0, 1);
                }
            }
            return ScadaDataId.FromSimpleParents(projectId, resourceType, resourceName, "schemas", "img");
        }

        /// <summary>
        /// Takes name and type already split and passes them through unchanged, with no slash
        /// handling.
        /// </summary>
        internal static ScadaDataId CreateImageDataId(Guid projectId, string resourceName, string resourceType)
        {
            return ScadaDataId.FromSimpleParents(projectId, resourceType, resourceName, "schemas", "img");
        }

        #region Images

        /// <summary>
        /// Uploads a schema page, its optional name and its images in one multipart form. The token
        /// comes from the Authorization header or else from the form. A projectId and a parsable
        /// schemaFile are required. Images are checked or purified before anything is saved. The
        /// config is inserted into or renamed first, then the page file is saved and its cache
        /// entries dropped. Images are saved afterwards, and every schema referencing them gets a
        /// fresh last change and version. Every exception is logged and rethrown.
        /// </summary>
        private async Task<ServerCredentials> CreateSetSchemaPostAsyncApiResponse(Stream requestStream, Stream resultStream, OperationContext context, IServerEnvironment serverEnvironment)
        {
            try
            {
                Encoding encoding;
                int contentLength = WebServerUtilities.GetRequestContentLength(context);
                string contentType = WebServerUtilities.GetHeader(context, HttpRequestHeader.ContentType);

                // A missing content type or a zero length is rejected before the multipart parser
                // reads the stream.
                if (String.IsNullOrEmpty(contentType) || contentLength == 0)
                {
                    throw new ArgumentException("ContentType or ContentLength is emty");
                }

                HttpMultipartFormData[] formDataFilds = HttpMultipartFormParser.Parse(requestStream, contentLength, contentType, out encoding);

                string token = ClientAuth.GetAuthorizationToken(context);
                if (String.IsNullOrEmpty(token))
                {
                    // Used only when the header has no token. It takes the first form field named
                    // "token", in any case, that has content.
                    token = formDataFilds?.Where(x => x.Name.Equals(SetSchemaFormToken, StringComparison.InvariantCultureIgnoreCase) && x.Content != null).Select(x => encoding.GetString(x.Content)).FirstOrDefault();
                }
                if (String.IsNullOrEmpty(token))
                {
                    throw new ArgumentException("token not found");
                }
                
                Guid projectId;
                if (!HttpMultipartFormParser.TryParseToGuid(formDataFilds, SetSchemaFormProjectId, encoding, out projectId))
                {
                    throw new ArgumentException("projectId not found");
                }
                string schemaName = null;
                if (HttpMultipartFormParser.TryGetHttpMultipartFormData(formDataFilds, SetSchemaFormSchemaName, out HttpMultipartFormData fieldSchemaName))
                {
                    schemaName = encoding.GetString(fieldSchemaName.Content);
                }

                ServerCredentials credentials = new ServerCredentials(token);
                ScadaConnectedPrincipalState principalState = await serverEnvironment.GetConnectedPrincipalStateAsync(credentials);
                string author = principalState.Principal.Identity?.Fullname;
                serverEnvironment.SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, projectId, false, DelegateCallOrigin.ApiEndpoint,
                    dataContext =>
                    {

                    }));

                ProjectSchemas projectSchemas = await m_Cache.GetProjectSchemasAsync(serverEnvironment, projectId);
                if (projectSchemas == null)
                {
                    throw new ArgumentException("ProjectSchemas not found. Project: " + projectId.ToString());
                }

                Guid schemaId = Guid.Empty;
                Tuple<string, byte[], bool, Guid> schema = null;

                if (HttpMultipartFormParser.TryGetHttpMultipartFormData(formDataFilds, SetSchemaFormSchemaFile, out HttpMultipartFormData fieldSchemaFile))
                {
                    if (fieldSchemaFile.Content?.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(fieldSchemaFile.Content.Length))
                        {
                            try
                            {
                                ms.Write(fieldSchemaFile.Content, 0, fieldSchemaFile.Content.Length);
                                ms.Position = 0;
                                // The upload is parsed as a page and then written back into the
                                // same emptied stream. A page without an Id gets a new GUID, and
                                // the stored bytes are the re-serialized page carrying that Id,
                                // not the raw upload.
                                Shared.Base.PageBase newSchema = Shared.Base.PageBase.LoadPage(ms, m_Logger);
                                if (newSchema == null)
                                {
                                    throw new Exception("Invalid schema format");
                                }
                                ms.Position = 0;
                                ms.SetLength(0);
                                if (newSchema.Id == Guid.Empty)
                                {
                                    newSchema.Id = Guid.NewGuid();
                                }
                                newSchema.WriteTo(ms);
                                schemaId = newSchema.Id;
                                fieldSchemaFile.Content = ms.ToArray();
                            }
                            catch(Exception ex)
                            {
                                throw new ArgumentException("File can't be parsed to Page: " + fieldSchemaFile.Filename, ex);
                            }
                        }

                        // New when the id is not in the config yet. Tuple items are: id string
                        // used as file name, page bytes, is-new flag, and id.
                        bool newPage = projectSchemas.Schemas.FirstOrDefault(i => i.Id == schemaId) == null;
                        schema = new Tuple<string, byte[], bool, Guid>(schemaId.ToString(), fieldSchemaFile.Content, newPage, schemaId);
                    }
                }

                // schemaId is set only after a non-empty schemaFile parses, so a form without one
                // is rejected here.
                if(schemaId == Guid.Empty)
                {
                    throw new ArgumentException("schemaFile can't be empty for new schema");
                }

                Dictionary<string, byte[]> imagesForSave = new Dictionary<string, byte[]>();

                // The image count field is optional. When present it must parse as an integer, and
                // every index from 0 to count-1 must have a form field, or the request fails
                // before anything is saved.
                if (HttpMultipartFormParser.TryGetHttpMultipartFormData(formDataFilds, SetSchemaFormSchemaImageCount, out HttpMultipartFormData fieldSchemaImageCount))
                {
                    int imageCount;
                    if (!Int32.TryParse(encoding.GetString(fieldSchemaImageCount.Content), out imageCount))
                    {
                        throw new ArgumentException("schemaImageCount couldn't be parsed");
                    }

                    if (imageCount > 0)
                    {
                        for (int i = 0; i < imageCount; i++)
                        {
                            if (HttpMultipartFormParser.TryGetHttpMultipartFormData(formDataFilds, SetSchemaFormSchemaImage + i.ToString(), out HttpMultipartFormData fieldSchemaImage))
                            {
                                // SVG files are stored as the purified bytes. Other files must
                                // load through Image.FromStream. Two fields with the same file
                                // name make Dictionary.Add throw ArgumentException.
                                if (fieldSchemaImage.Filename.EndsWith(".svg", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    fieldSchemaImage.Content = PurifySvgImage(fieldSchemaImage.Filename, fieldSchemaImage.Content);
                                }
                                else
                                {
                                    CheckFileContent(fieldSchemaImage.Filename, fieldSchemaImage.Content, encoding, true, false);
                                }
                                imagesForSave.Add(fieldSchemaImage.Filename, fieldSchemaImage.Content);
                            }
                            else
                            {
                                throw new ArgumentException("schemaImage not found");
                            }
                        }
                    }
                }

                SetSchemaResult result = new SetSchemaResult();

                if (schema != null)
                {
                    // The page is stored under schemas with type "sch". The remove handlers build
                    // their id with RalrovoXmlSerializer.c_FileNameExtension, so both must name
                    // the same type for deletes to find the file.
                    ScadaDataId schemaDataId = CreateSchemaDataId(projectId, schema.Item1, "sch");

                    // Item3 chooses between inserting a new config entry and renaming an existing
                    // one.
                    if (schema.Item3)
                    {
                        // new schema
                        if (String.IsNullOrWhiteSpace(schemaName))
                        {
                            // A new schema without a usable name is stored as "<undefined>".
                            schemaName = "<undefined>";
                        }
                        serverEnvironment.EventSystemRegister.AddNewEvent(projectId, () => EventRecord.New(principalState.Principal.Identity, Category_SetSchema,
                            "Saving new schema to schemas.config. Schema Id: \"{0}\", Schema name: \"{1}\"", schema.Item1, schemaName));

                        await InsertNewSchemaToSchemasConfigAsync(principalState, projectSchemas, serverEnvironment, projectId, schema.Item4, schemaName);
                    }
                    else
                    {
                        // existing schema
                        string oldSchemaName = GetSchemaNameAsync(projectSchemas, schema.Item4);

                        if (String.IsNullOrWhiteSpace(schemaName))
                        {
                            schemaName = oldSchemaName;
                        }
                        if (!String.IsNullOrEmpty(schemaName))
                        {
                            serverEnvironment.EventSystemRegister.AddNewEvent(projectId, () => EventRecord.New(principalState.Principal.Identity, Category_SetSchema,
                                "Updating schema name to schemas.config. Schema Id: \"{0}\", From: \"{1}\", To: \"{2}\"", schema.Item1, oldSchemaName, schemaName));

                            await UpdateSchemaNameToSchemasConfigAsync(principalState.Principal.Identity, serverEnvironment, projectSchemas, projectId, schema.Item4, schemaName);
                        }
                    }

                    serverEnvironment.EventSystemRegister.AddNewEvent(projectId, () => EventRecord.New(principalState.Principal.Identity, Category_SetSchema,
                        "Saving schema file. Schema Id: \"{0}\"", schema.Item1));
                    // The page is saved after the config was updated, so a failed save leaves the
                    // config already naming the schema.
                    await serverEnvironment.Storage.SaveFileAsync(schemaDataId, new ScadaContentSave(schema.Item2), new SaveFileOptions { Author = author });

                    // first try to invalidate cached schema page (if was already requested)
                    // cached data will be created again when first required
                    m_Cache.RemoveSchemaPageFromCache(projectId, schema.Item4);
                    m_Cache.RemoveSchemaPropertiesFromCache(projectId, schema.Item4);

                m_Cache.RemoveDataIdLastModifiedTimeFromCache(schemaDataId);
                    schemaDataId = default;
                }
                else if(!String.IsNullOrEmpty(schemaName))
                {
                    await UpdateSchemaNameToSchemasConfigAsync(principalState.Principal.Identity, serverEnvironment, projectSchemas, projectId, schemaId, schemaName);
                }

                List<string> existImageList = new List<string>();

                // Each image is saved under the name and type split from its file name, and its
                // cached last-modified time is dropped by file path.
                foreach (var image in imagesForSave)
                {
                    ScadaDataId imageDataId = CreateImageDataId(projectId, image.Key);
                    serverEnvironment.EventSystemRegister.AddNewEvent(projectId, () => EventRecord.New(principalState.Principal.Identity, Category_SetSchema,
                        "Saving image file. Image name: \"{0}\"", image.Key));
                    await serverEnvironment.Storage.SaveFileAsync(imageDataId, new ScadaContentSave(image.Value), new SaveFileOptions { Author = author });

                    m_Cache.RemoveDataIdLastModifiedTimeFromCache(imageDataId.GetFilePath(true, false));
                    existImageList.Add(image.Key);
                }
                
                // find projects that contain this image - we need to update PageLastChange values for every schema from these projects
                // PageLastChange is used for caching and DataVersion optimization
                IEnumerable<Schema> schemas = await m_Cache.GetImageSchemasAsync(serverEnvironment, projectId, existImageList);

                foreach (Schema s in schemas)
                {
                    await m_Cache.UpdateSchemaPageLastChangeAndDataversionForUserAsync(principalState, serverEnvironment, projectId, s.Id);
                }

                // The SetSchemaResult is written exactly as created above, under root
                // "existFiles".
                new RalrovoXmlSerializer(resultStream) { OmitBOM = true, SerializationParameters = new SerializationParameters() }.WriteRoot(
                    "http://dev.example/scada/schemas", "existFiles", result);

                WebServerUtilities.SetWebResponseStatusCode(context, HttpStatusCode.OK);
                WebServerUtilities.SetWebResponseMime(context, "text/xml; charset=utf-8");
                return await Task.FromResult(credentials);
            }
            catch (Exception e)
            {
                m_Logger?.LogError("SET schema Error: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs the checks the flags ask for, first as an image through System.Drawing and then as
        /// XML through XmlDocument.Load. The first failure becomes an ArgumentException naming the
        /// file. Both read from the stream's current position.
        /// </summary>
        private void CheckFileContent(String fileName, Stream fileContent, Encoding encoding, bool isImage, bool isXml)
        {
            if (isImage)
            {
                try
                {
                    Image image = Image.FromStream(fileContent);
                }
                catch
                {
                    throw new ArgumentException("File can't be read as image: " + fileName);
                }
            }
            if (isXml)
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(fileContent);
                }
                catch
                {
                    throw new ArgumentException("File can't be read as XML: " + fileName);
                }
            }
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream for the stream overload.
        /// </summary>
        private void CheckFileContent(String fileName, byte[] fileContent, Encoding encoding, bool isImage, bool isXml)
        {
            using (MemoryStream ms = new MemoryStream(fileContent))
            {
                CheckFileContent(fileName, ms, encoding, isImage, isXml);
            }
        }

        /// <summary>
        /// Created on first use and reused for every later SVG. Reading and assigning it happens
        /// under lock(this).
        /// </summary>
        private SvgPurifier m_SvgPurifier_ReqLockByModule;

        /// <summary>
        /// Loads the SVG into the shared purifier and throws ArgumentException with the purifier's
        /// message if it cannot. It then purifies with namespace reset, comment and CDATA removal,
        /// and blacklist removal of elements and attributes, with whitelist removal off. The saved
        /// result is returned as new bytes.
        /// </summary>
        private byte[] PurifySvgImage(String fileName, byte[] content)
        {
            SvgPurifier purifier = null;

            lock (this)
            {
                if (m_SvgPurifier_ReqLockByModule == null)
                {
                    m_SvgPurifier_ReqLockByModule = new SvgPurifier();
                }
                purifier = m_SvgPurifier_ReqLockByModule;
            }

            using (MemoryStream ms = new MemoryStream(content))
            {
                if (!purifier.Load(ms, out String message))
                {
                    throw new ArgumentException("Can't load SVG image '" + fileName + "'. " + message);
                }
            }

            purifier.Purify(new SvgPurifyOptions
            {
                ResetNamespaces = true,
                RemoveComments = true,
                RemoveCData = true,

                RemoveElementsByBlackList = true,
                RemoveAttributesByBlackList = true,
                RemoveElementsByWhiteList = false,
                RemoveAttributesByWhiteList = false,
            });

            using (MemoryStream ms = new MemoryStream())
            {
                purifier.Save(ms);
                content = ms.ToArray();
            }

            return content;
        }

        /// <summary>
        /// Adds a schema to the config. It enforces the quota and unique ids, and creates the group
        /// "schema_group" when none exists. Default rights are ensured: View for read, and View,
        /// Edit and Delete for write, with a factory wrapping the new schema. The rights table is
        /// recomputed for this principal, the rights hash recounted, and the config saved. Errors
        /// are logged and rethrown.
        /// </summary>
        private async Task InsertNewSchemaToSchemasConfigAsync(ScadaConnectedPrincipalState principalState, ProjectSchemas projectSchemas, IServerEnvironment serverEnvironment, Guid projectId, Guid schemaId, string schemaName)
        {
            try
            {
                // Example: with 99 schemas the insert proceeds to 100, and with 100 it throws.
                if (projectSchemas.Schemas.Count() >= 100)
                {
                    throw new InvalidOperationException(string.Format("Schemas count exceeded maximum quota of {0} schemas", 100));
                }

                if (projectSchemas.Schemas.FirstOrDefault(x => x.Id == schemaId) != null)
                {
                    throw new ArgumentException("Schema already exists. Schema: " + schemaId.ToString());
                }

                Schema schemaToSave = new Schema(schemaId, schemaName);
                projectSchemas.AddSchema(schemaToSave);

                if (projectSchemas.SchemaGroups.Count == 0)
                {
                    projectSchemas.SchemaGroups.Add(new TaggableGroup<TaggableSchemaItem>("schema_group"));
                }

                DefaultRights.EnsureDefaultRights<TaggableSchemaItem>(projectSchemas.SchemaGroups.First(), projectId, CreateDefaultReadPermissionsItems(),
                    CreateDefaultWritePermissionItems(), () => new TaggableSchemaItem(schemaToSave));

                Permissions domainPermissions = principalState.Principal.TransformExternalPermissions<SchemaPermission, SchemaPermissionItem>(SchemaExternalPermissions.SchemaMapping);
                GenericEffectiveRightsTable rightsTable = new GenericEffectiveRightsTable(TaggableGroupPermissionCalculation<TaggableSchemaItem>.CalculateRightsWithExternalDomainRights(principalState.Principal, projectSchemas.Schemas, projectSchemas.SchemaGroups, true, false, domainPermissions, serverEnvironment.CreateProjectGetter<string>(p => p.Domain)));
                projectSchemas.SchemaRightsTable = rightsTable;

                RecountUserRightsChangesHash(principalState, serverEnvironment);

                await SaveProjectSchemas(principalState.Principal.Identity, serverEnvironment, projectSchemas, projectId);
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("Insert new schema Error: {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Default write permissions: View, Edit and Delete on schemas.
        /// </summary>
        private static Permissions CreateDefaultWritePermissionItems()
        {
            Permissions write = new Permissions();

            write.Add(new SchemaPermissionItem(SchemaPermission.View, true));
            write.Add(new SchemaPermissionItem(SchemaPermission.Edit, true));
            write.Add(new SchemaPermissionItem(SchemaPermission.Delete, true));

            return write;
        }

        /// <summary>
        /// Default read permission: View only.
        /// </summary>
        private static Permissions CreateDefaultReadPermissionsItems()
        {
            Permissions read = new Permissions();

            read.Add(new SchemaPermissionItem(SchemaPermission.View, true));

            return read;
        }

        /// <summary>
        /// Renames the schema in the config and throws when RenameSchema reports the id missing. It
        /// then re-applies default rights on the first group without an item factory and saves the
        /// config. Finally it calls EnforceChangeSchemasRightsChangesHash for the project.
        /// </summary>
        private async Task UpdateSchemaNameToSchemasConfigAsync(IRalrovoIdentity identity, IServerEnvironment serverEnvironment, ProjectSchemas projectSchemas, Guid projectId, Guid schemaId, string schemaName)
        {
            try
            {
                if (!projectSchemas.RenameSchema(schemaId, schemaName))
                {
                    throw new ArgumentException("Schema not found in project. Schema: " + schemaId.ToString());
                }

                DefaultRights.EnsureDefaultRights<TaggableSchemaItem>(projectSchemas.SchemaGroups.First(), projectId, CreateDefaultReadPermissionsItems(),
                    CreateDefaultWritePermissionItems(), null);

                await SaveProjectSchemas(identity, serverEnvironment, projectSchemas, projectId);

                UserRightsChangesCache.GetInstance.EnforceChangeSchemasRightsChangesHash(projectId);
            }
            catch (Exception ex)
            {
                m_Logger?.LogError("Update schema name Error: {0}", ex.ToString());
                throw;
            }
        }
        #endregion
    }
}
