/*
 * Implements the remote operations of the scada access service as thin handlers. Each one parses
 * the request through a shared helper, resolves the caller's principal from the credentials
 * through the kernel, runs the work in KernelData, the project runtime or the domain client, and
 * writes any result under a fixed root name and namespace. Legacy operations go through
 * DoDownloadResponseAsync or DoUploadRequestAsync, V2 operations through TreatRequest with a
 * GlobalResponse tuple, and V3 operations through TreatRequestV3, which also rates every call in
 * the kernel's statistics. Authentication is nearly always the first awaited step, so invalid
 * credentials fail before project data is touched. Project state commands share a fixed 120-second
 * deadline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core2.Rest.Messages;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Server.Favorites;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Statistics;
using static RALROVO.DomainWrapper.Client.DomainWrapperClient;

namespace RALROVO.SCADA.Server
{
    /// <summary>
    /// The operations of IScadaAccess and IScadaDataTransferAccess that the other parts of
    /// ScadaAccess do not hold. Each is the glue its neighbours show: the request as 014's
    /// ScadaClient sends it (JSON, or XML where the client writes XML), the caller's principal,
    /// the project call with its rights check, the call into the kernel, the result written under
    /// the root name the client reads.
    /// </summary>
    public partial class ScadaAccess
    {
        /// <summary>
        /// The time the project commands (start, stop, reloads) are given to finish.
        /// </summary>
        private static readonly TimeSpan ProjectCommandTimeLimit = TimeSpan.FromSeconds(120);

        /// <summary>
        /// A new logger is created from the kernel's factory on every read, and the value is null
        /// while the kernel has no factory.
        /// </summary>
        private ILogger Logger
        {
            get { return m_Kernel.LoggerFactory?.CreateLogger<ScadaAccess>(); }
        }

        #region IScadaAccess

        public async Task<Guid> GetKernelId(ServerCredentials credentials)
        {
            // The principal lookup throws for bad credentials, so only authenticated callers
            // receive the id.
            await m_Kernel.GetConnectedPrincipalStateAsync(credentials);
            return m_Kernel.KernelId;
        }

        /// <summary>
        /// The newest generation of the REST API the server serves (api/v3).
        /// </summary>
        public int GetServerVersion()
        {
            return 3;
        }

        #endregion

        #region Web client, plug-in APIs

        public Task<Stream> GetWebData()
        {
            var root = WebDataFileMappingRootPath;
            // Files are looked up under the web folder of the mapping root, and the root itself is
            // also passed to the helper.
            return Task.FromResult(WebServerUtilities.GetFileStream(OperationContext.Current, Path.Combine(root, "web"), root));
        }

        /// <summary>
        /// Serves the POST REST APIs the plug-ins registered, as GetGeneralApiData serves the GET
        /// ones.
        /// </summary>
        public async Task<Stream> PostGeneralApiData(Stream data)
        {
            // The context is captured before any await, because OperationContext.Current belongs
            // to the calling thread and may be unavailable once an await resumes.
            var context = OperationContext.Current;
            var start = DateTime.UtcNow;
            try
            {
                Tuple<Shared.Plugins.Modules.PostRestSyncApiExecutorDelegate, bool> syncExecutor;
                Tuple<Shared.Plugins.Modules.PostRestAsyncApiExecutorDelegate, bool> asyncExecutor;
                // Looks up the executors registered for the current request. When both are found
                // the async one is used, and the chosen tuple's bool is passed when the result
                // stream is created.
                m_Kernel.RestApiRegister_Typed.GetPostRestApiExecutors(context, out syncExecutor, out asyncExecutor);
                if (syncExecutor == null && asyncExecutor == null)
                    throw new ArgumentException(@"Bad request");
                // When asyncExecutor is null, syncExecutor is non-null here, because the check
                // above throws when both are missing.
                var resultStream = WebServerUtilities.CreateWebRequestResultStream(context, asyncExecutor?.Item2 ?? syncExecutor.Item2);
                // Either executor returns the credentials it resolved, and these become the client
                // key for rating.
                ServerCredentials sessionCredentials = asyncExecutor != null
                    ? await asyncExecutor.Item1(data, resultStream, context, m_Kernel)
                    : syncExecutor.Item1(data, resultStream, context, m_Kernel);
                var fullResult = WebServerUtilities.FinishWebRequestResultStream(context, resultStream);
                // The request size comes from the content length and the response size from the
                // finished stream. A 3072-byte response, for example, counts as 3 kB.
                m_Kernel.RateIt(GetMethodNameForStatictics(context), WebServerUtilities.GetRequestContentLength(context) / 1024, fullResult.Length / 1024d,
                    GetClientKey(sessionCredentials, context), (DateTime.UtcNow - start).TotalMilliseconds, true);
                return fullResult;
            }
            catch (Exception e)
            {
                // Every failure, including the bad-request case above, becomes an error response
                // rather than a thrown exception, and failed calls are not rated.
                return RespondWithError(context, e, true);
            }
        }

        #endregion

        #region Credentials

        /// <summary>
        /// Throws when a domain answer is not OK, with its text: the old operations answer a failed
        /// login as an error.
        /// </summary>
        private static T DataOrThrow<T>(GlobalResponse<T> response)
        {
            // A null response, a missing result or any nonzero code counts as failure. The message
            // prefers Desc, then CodeTxt, then a fixed text, so code 3 with Desc null throws with
            // CodeTxt.
            if (response?.Result == null || response.Result.Code != 0)
                throw new InvalidCredentialException(response?.Result?.Desc ?? response?.Result?.CodeTxt ?? "Authentication failed.");
            return response.Data;
        }

        public Task<Stream> DownloadCheckCredentialsAsync(Stream request, string format)
        {
            return DoDownloadResponseAsync<CheckCredentialsRequest>(@"api/checkCredentials", request, format, async (req, writer, resultStream) =>
            {
                // Wraps the request in a GlobalRequest, reuses the V2 CheckCredentials handler and
                // takes only the response part of its tuple.
                var result = DataOrThrow((await CheckCredentials(new GlobalRequest<CheckCredentialsRequest> { Data = req })).Item1);
                // Only the login and the token are copied into the legacy answer.
                writer.WriteRoot(@"http://dev.vendor.example/auth", @"checkCredentialsResult", new AuthenticationResponse(result.Login, result.Token));
                return null;
            });
        }

        public Task<Stream> DownloadCheckCredentialsImpersonAsync(Stream request, string format)
        {
            return DoDownloadResponseAsync<CheckCredentialsImpersonRequest>(@"api/checkCredentialsImperson", request, format, async (req, writer, resultStream) =>
            {
                // The answer reports the impersonated user and the new token alongside the
                // impersonating caller's domain and name.
                var result = DataOrThrow(await m_Kernel.DomainWrapperClient.Ds2AuthenticateImperson(ConvertCredentials(req.Credentials), req.UserToImpersonate));
                writer.WriteRoot(@"http://dev.vendor.example/auth", @"checkCredentialsResult",
                    new AuthenticationResponse(req.Credentials.Domain, req.UserToImpersonate, result.Token, req.Credentials.Domain, req.Credentials.Name));
                return null;
            });
        }

        public Task<Stream> DownloadLogoutAsync(Stream request, string format)
        {
            return DoDownloadResponseAsync<LogoutRequest>(@"api/logout", request, format, async (req, writer, resultStream) =>
            {
                // Logout and invalidateCredentials both end in the same kernel Logout call, so the
                // two operations behave identically.
                await m_Kernel.Logout(req.Credentials);
                return null;
            });
        }

        public Task<Stream> DownloadInvalidateCredentialsAsync(Stream request, string format)
        {
            return DoDownloadResponseAsync<InvalidateCredentialsRequest>(@"api/invalidateCredentials", request, format, async (req, writer, resultStream) =>
            {
                await m_Kernel.Logout(req.Credentials);
                return null;
            });
        }

        public Task<Stream> DownloadChangePasswordAsync(Stream request, string format)
        {
            return DoDownloadResponseAsync<ChangePasswordRequest>(@"api/changePassword", request, format, async (req, writer, resultStream) =>
            {
                // Nothing is written on success; on failure DataOrThrow throws with the domain's
                // text.
                DataOrThrow((await Ds2ChangePassword(new GlobalRequest<ChangePasswordRequest> { Data = req })).Item1);
                return null;
            });
        }

        #endregion

        #region Projects

        public Task<Stream> DownloadProjectList(Stream request, string format)
        {
            return DoDownloadResponseAsync<GetProjectListRequest>(@"api/get/projectList", request, format, async (req, writer, resultStream) =>
            {
                // The kernel checks the credentials inside GetProjectList itself.
                writer.WriteRoot(@"http://dev.vendor.example/scada/projects", @"getProjectListResult", await m_Kernel.GetProjectList(req.Credentials));
                return null;
            });
        }

        public Task<Stream> DownloadServerStats(Stream request, string format)
        {
            return DoDownloadResponseAsync<GetServerStatsRequest>(@"api/get/serverStats", request, format, async (req, writer, resultStream) =>
            {
                writer.WriteRoot(@"http://dev.vendor.example/scada/srv-stats", @"getServerStatsResult", await m_Kernel.GetServerStats(req.Credentials));
                return null;
            });
        }

        public Task<Stream> DownloadProjects(Stream request, string format)
        {
            return DoDownloadResponseAsync<GetProjectsRequest>(@"api/get/projects", request, format, async (req, writer, resultStream) =>
            {
                // KernelData writes straight into the writer, so the root name is handed to it
                // instead of being written here.
                m_Kernel.Data.WriteProjects(await m_Kernel.GetConnectedPrincipalStateAsync(req.Credentials), writer, @"getProjectsResult");
                return null;
            });
        }

        public Task<Stream> DownloadProjectByParts(Stream request, string format)
        {
            return DoDownloadResponseAsync<GetProjectByPartsRequest>(@"api/get/projectByParts", request, format, async (req, writer, resultStream) =>
            {
                // Returns one requested part of the project, paged by Offset and Count and
                // narrowed by the tree id and the data point ids.
                var result = m_Kernel.Data.GetProjectDataByParts(await m_Kernel.GetConnectedPrincipalStateAsync(req.Credentials), req.ProjectId, req.DataVersionItems,
                    req.Part, req.Offset, req.Count, req.TreeId, req.DpIds);
                writer.WriteRoot(@"http://dev.vendor.example/scada/datapoints", @"getProjectByPartsResult", result);
                return null;
            });
        }

        public Task<Stream> DownloadProjectData(Stream request, string format)
        {
            return DoDownloadResponseAsync<GetProjectDataRequest>(@"api/admin/get/projectData", request, format, async (req, writer, resultStream) =>
            {
                m_Kernel.Data.WriteProjectData(await m_Kernel.GetConnectedPrincipalStateAsync(req.Credentials), req.ProjectId, req.DpIds, writer, @"getProjectDataResult");
                return null;
            });
        }

        public Task<Stream> UploadProjectData(Stream request, string format)
        {
            return DoUploadRequestAsync<SetProjectDataRequest>(@"api/admin/set/projectData", request, format, @"http://dev.vendor.example/scada/datapoints", @"setProjectDataRequest",
                async (req, credentials) =>
                {
                    // A null ProjectDataPList is sent as an empty list, and the two delete flags
                    // are packed into DeleteDataxOptions before the call.
                    m_Kernel.Data.UploadProjectData(await m_Kernel.GetConnectedPrincipalStateAsync(credentials), req.ProjectId, req.ProjectData,
                        req.ProjectDataPList ?? new List<ProjectDataP>(), new DeleteDataxOptions { deleteDataX = req.DeleteDataX, deleteDataXAlarms = req.DeleteDataXAlarms },
                        req.DeleteDataP, req.ForceStart, req.StoreDataOnly);
                    return null;
                });
        }

        /// <summary>
        /// The project commands of api/admin/set/projectState, each as the kernel runs it.
        /// </summary>
        public Task<Stream> UploadSetProjectState(Stream data, string format)
        {
            return DoDownloadResponseAsync<SetProjectStateRequest>(@"api/admin/set/projectState", data, format, async (req, writer, resultStream) =>
            {
                // Authentication comes before the command is examined, so a caller with bad
                // credentials fails there even when the command is unknown.
                var principalState = await m_Kernel.GetConnectedPrincipalStateAsync(req.Credentials);
                // The deadline is fixed once per request. ReloadDataAndStart runs both of its
                // steps against it, so a reload that takes 100 s leaves the start about 20 s.
                var timeLimit = DateTime.UtcNow + ProjectCommandTimeLimit;
                switch (req.Command)
                {
                    case ProjectStateCommand.Stop:
                        m_Kernel.Data.StopProject(principalState, req.ProjectId, req.GetDeleteDataxOptions(), timeLimit);
                        break;
                    case ProjectStateCommand.ReloadDataAndStart:
                        // Reload runs before start, and an exception from the reload means the
                        // start is never attempted.
                        m_Kernel.Data.ReloadProjectData(principalState, req.ProjectId, false, req.GetDeleteDataxOptions(), timeLimit);
                        m_Kernel.Data.StartProject(principalState, req.ProjectId, RunCommand.LocalStart, timeLimit);
                        break;
                    case ProjectStateCommand.ReloadProperties:
                        m_Kernel.Data.ReloadProjectProperties(principalState, req.ProjectId, timeLimit);
                        break;
                    case ProjectStateCommand.ReloadData:
                        m_Kernel.Data.ReloadProjectData(principalState, req.ProjectId, false, req.GetDeleteDataxOptions(), timeLimit);
                        break;
                    case ProjectStateCommand.Start:
                        m_Kernel.Data.StartProject(principalState, req.ProjectId, RunCommand.LocalStart, timeLimit);
                        break;
                    case ProjectStateCommand.Unload:
                        m_Kernel.Data.UnloadProject(principalState, req.ProjectId, timeLimit);
                        break;
                    default:
                        throw new ArgumentException("Unknown project command: " + req.Command);
                }
                return null;
            });
        }

        #endregion

        #region Runtime operations

        public Task<Stream> UploadExecuteActions(Stream data, string format)
        {
            return DoUploadRequestAsync<ExecuteActionsRequest>(@"api/set/executeActions", data, format, @"http://dev.vendor.example/scada/action-defs", @"executeActionsRequest",
                async (req, credentials) =>
                {
                    // Needs only view rights on the project. The runtime checks the actions
                    // against the data-point rights table and the principal.
                    await m_Kernel.CallProjectRuntimeAsync(credentials, req.ActionDefinitions.ProjectId, ProjectPermissionItem.ViewProjectRightsCheck,
                        (runtime, context, principalState) => runtime.ExecuteActions_ReqProjectDataReadLock(context.ProjectStatus, req.ActionDefinitions, context.DpRightsTable, principalState.Principal));
                    return null;
                });
        }

        public Task<Stream> UploadSetPropertiesDirectly(Stream data, string format)
        {
            return DoUploadRequestAsync<SetValuesRequest>(@"api/set/values", data, format, @"http://dev.vendor.example/scada/datapoints", @"setValuesRequest",
                async (req, credentials) =>
                {
                    // The true returned by the callback is discarded here. The runtime filters the
                    // values through the data-point rights table.
                    await m_Kernel.CallProjectRuntimeAsync(credentials, req.Values.ProjectId, ProjectPermissionItem.ViewProjectRightsCheck, (runtime, context, principalState) =>
                    {
                        runtime.SetPropertiesDirectly_ReqProjectDataReadLock(req.Values, context.DpRightsTable);
                        return true;
                    });
                    return null;
                });
        }

        public Task<Stream> UploadExecuteAlarmOperations(Stream data, string format)
        {
            return DoUploadRequestAsync<ExecuteAlarmOperationsRequest>(@"api/set/executeAlarmOps", data, format, AlarmOperations.AlarmOperationsXmlNamespace, @"executeAlarmOpsRequest",
                async (req, credentials) =>
                {
                    // The kernel resolves the principal and applies the alarm operations itself,
                    // based on the raw credentials.
                    await m_Kernel.UploadAlarmOperations(credentials, req.AlarmOperations);
                    return null;
                });
        }

        public Task<Stream> UploadSetProjectPriorityRefresh(Stream data, string format)
        {
            return DoDownloadResponseAsync<SetProjectPriorityRefresh>(@"api/set/projectPriorityRefresh", data, format, async (req, writer, resultStream) =>
            {
                await m_Kernel.CallProjectRuntimeAsync(req.Credentials, req.ProjectId, ProjectPermissionItem.ViewProjectRightsCheck, (runtime, context, principalState) =>
                {
                    runtime.SetProjectPriorityRefresh_ReqProjectDataReadLock(req.DpIds, context.DpRightsTable);
                    return true;
                });
                return null;
            });
        }

        public Task<Stream> UploadOnlineChanges(Stream request, string format)
        {
            return DoDownloadResponseAsync<SetOnlineChangesRequest>(@"api/set/onlineChanges", request, format, async (req, writer, resultStream) =>
            {
                await m_Kernel.SetOnlineChanges(req.Credentials, req.ProjectId, req.Requests);
                return null;
            });
        }

        #endregion

        #region History and charts

        /// <summary>
        /// The history upload: the request's project, data point and provider are read from the
        /// XML, then the whole body goes to the provider, which reads its values.
        /// </summary>
        private Task<Stream> UploadHistoryRequestAsync<TReq>(string text, Stream request, string format, string name, Func<TReq, Tuple<Guid, Guid, Guid>> ids, bool replace)
            where TReq : IRalrovoSerializable
        {
            // One buffer is shared by both lambdas: the deserializer fills it, and the serializer
            // later hands the same rewound buffer to the provider, so the body can be read twice.
            var buffer = new MemoryStream();
            return TreatRequest<TReq>(text, request, format, stream =>
            {
                // The whole body is copied first, because the incoming request stream is read only
                // once.
                stream.CopyTo(buffer);
                buffer.Position = 0;
                var result = CreateDeserializerResult(new RalrovoXmlSerializer(buffer).ReadRoot<TReq>(@"http://dev.jalmedor.eu/scada/history", name));
                // Rewound after parsing, so SetHistory reads the body from its start.
                buffer.Position = 0;
                return result;
            }, async (req, writer, resultStream) =>
            {
                // The tuple is ordered project, data point, provider, while SetHistory takes the
                // provider first, so Item3 comes first in the call.
                var id = ids(req);
                // The raw buffer and format go to the provider rather than the parsed request, and
                // the replace flag selects between adding and replacing history.
                await m_Kernel.SetHistory(((IServerCredentialsEnvelope)req).Credentials, id.Item3, id.Item1, id.Item2, buffer, format, replace);
                return null;
            });
        }

        public Task<Stream> UploadHistoryAsync(Stream request, string format)
        {
            return UploadHistoryRequestAsync<SetHistoryRequest>(@"api/set/history", request, format, @"setHistoryRequest",
                req => Tuple.Create(req.ProjectId, req.DataPointId, req.ProviderId), false);
        }

        public Task<Stream> UploadReplaceHistoryAsync(Stream request, string format)
        {
            return UploadHistoryRequestAsync<ReplaceHistoryRequest>(@"api/replace/history", request, format, @"replaceHistoryRequest",
                req => Tuple.Create(req.ProjectId, req.DataPointId, req.ProviderId), true);
        }

        /// <summary>
        /// The chart upload (multipart form: token, project id, chart file), through
        /// SetChartCallContext.
        /// </summary>
        public Task<Stream> UploadChartAsync(Stream request, string format)
        {
            var context = OperationContext.Current;
            // The call context carries the service, the operation context, the content length and
            // the content type, so the multipart parser and the serializer can work from it.
            var chartContext = new SetChartCallContext
            {
                owner = this,
                context = context,
                contentLength = WebServerUtilities.GetRequestContentLength(context),
                contentType = WebServerUtilities.GetHeader(context, System.Net.HttpRequestHeader.ContentType)
            };
            return TreatRequest<HttpMultipartFormData[]>(@"api/set/chart", request, format, chartContext.Deserialize, chartContext.SerializeAsync);
        }

        public Task<Stream> RemoveChartAsync(Stream request, string format)
        {
            // Set by the deserializer step and read by the serializer step, so the second lambda
            // depends on the first having run.
            ScadaConnectedPrincipalState principalState = null;
            return TreatRequest<RemoveChartRequest>(@"api/remove/chart", request, format, stream =>
            {
                var result = CreateDeserializerResult(m_SerializationCache.Deserialize<RemoveChartRequest>(stream));
                // The deserializer delegate is synchronous, so authentication is awaited by
                // blocking on Result, and bad credentials surface here.
                principalState = m_Kernel.GetConnectedPrincipalStateAsync(result.Credentials).Result;
                // The empty operation means only the edit-data rights check on the project
                // matters, and it runs before any chart is touched.
                m_Kernel.SetUpProjectCall(new Shared.Plugins.ProjectCallParams(principalState, ProjectPermissionItem.EditProjectDataRightsCheck, result.Request.ProjectId, false,
                    Shared.Plugins.DelegateCallOrigin.UserAction, dataContext => { }));
                return result;
            }, async (req, writer, resultStream) =>
            {
                // The removal event is recorded even when the chart does not exist. The chart list
                // is saved only when RemoveChart reports a removal, but the chart file is deleted
                // and the cache cleared in every case.
                var projectCharts = await GetProjectCharts(m_Kernel, req.ProjectId);
                m_Kernel.EventSystemRegister.AddNewEvent(req.ProjectId, () => Shared.Events.EventRecord.New(principalState.Principal.Identity, Category_CleanChart, "Removing chart \"{0}\"", req.ChartId));
                if (projectCharts != null && projectCharts.RemoveChart(req.ChartId))
                    await SaveProjectCharts(principalState.Principal.Identity, m_Kernel, projectCharts, req.ProjectId);
                // XmlConvert formats the chart id for the storage id in a culture-independent way,
                // and the author recorded with the delete is the identity's full name.
                await m_Kernel.Storage.DeleteFilesAsync(Data.KernelData.CreateChartDataId(req.ProjectId, System.Xml.XmlConvert.ToString(req.ChartId), "chart"),
                    new Shared.Persistence.Storage.DeleteFilesOptions { Author = principalState.Principal.Identity?.Fullname });
                m_Kernel.GetProjectsDataCache.RemoveProjectChartsFromCache(req.ProjectId, true);
                RecountUserRightsChangesHash(principalState, m_Kernel);
                return null;
            });
        }

        public Task<Stream> RemoveAllChartsAsync(Stream request, string format)
        {
            return RemoveAllCharts_Transfer(request, format);
        }

        #endregion

        #region User store, statistics

        public Task<Stream> UploadUserStoreSetRecords(Stream data, string format)
        {
            return DoDownloadResponseAsync<UserStoreSetRecords>(@"api/userStore/set/records", data, format, async (req, writer, resultStream) =>
            {
                // A missing Records array is stored as an empty one.
                await m_Kernel.SetUserDataToGenericStore(req.Credentials, req.Records ?? new UserStoreKvp[0]);
                return null;
            });
        }

        /// <summary>
        /// The client's statistic records, for an authenticated caller, sent on to the statistics
        /// service as 414's MessageConverter groups them.
        /// </summary>
        public Task<Stream> UploadStatisticRecords(Stream data, string format)
        {
            return DoDownloadResponseAsync<SetStatisticRecordsRequest>(@"api/set/statisticRecords", data, format, async (req, writer, resultStream) =>
            {
                // Authentication only gates the call; the principal itself is not used afterwards.
                await m_Kernel.GetConnectedPrincipalStateAsync(req.Credentials);
                // One client request can turn into several server messages, each sent separately.
                foreach (var message in MessageConverter.TransformClientMessageToServerMessage(req, m_Kernel.StatisticsService))
                    m_Kernel.StatisticsService.SendMessage(message, false);
                return null;
            });
        }

        #endregion

        #region V2

        public Task<Stream> V2AuthenticateAsync(Stream request, string format)
        {
            // CheckCredentials is the same handler that the legacy checkCredentials operation
            // wraps, here returned together with its credentials tuple.
            return TreatRequest<CheckCredentialsRequest, Ds2AuthenticateResult>(@"api/v2/get/authenticate", request, format, true, CheckCredentials);
        }

        public Task<Stream> V2AuthenticateImpersonAsync(Stream request, string format)
        {
            return TreatRequest<CheckCredentialsImpersonRequest, Ds2AuthenticateResult>(@"api/v2/get/authenticateImperson", request, format, true, async req =>
            {
                GlobalResponse<Ds2AuthenticateResult> result = null;
                // A null request, null data or an empty user name fills result with an input error
                // and returns default credentials without calling the domain.
                if (GlobalResultPredefined.CheckInputs<GlobalRequest<CheckCredentialsImpersonRequest>, Ds2AuthenticateResult>(
                    r => r == null,
                    r => r.Data == null,
                    r => string.IsNullOrEmpty(r.Data.UserToImpersonate),
                    req, "Input data can not be empty", ref result))
                {
                    return new Tuple<GlobalResponse<Ds2AuthenticateResult>, ServerCredentials>(result, default(ServerCredentials));
                }
                result = await m_Kernel.DomainWrapperClient.Ds2AuthenticateImperson(ConvertCredentials(req.Data.Credentials), req.Data.UserToImpersonate);
                // Only a non-empty token becomes the credentials returned with the response;
                // otherwise default credentials go back.
                return new Tuple<GlobalResponse<Ds2AuthenticateResult>, ServerCredentials>(result,
                    result.Data != null && !string.IsNullOrEmpty(result.Data.Token) ? new ServerCredentials(result.Data.Token) : default(ServerCredentials));
            });
        }

        public Task<Stream> V2ChangePasswordAsync(Stream request, string format)
        {
            return TreatRequest<ChangePasswordRequest, EmptyData>(@"api/v2/get/changePassword", request, format, true, Ds2ChangePassword);
        }

        public Task<Stream> V2GetAuthInfoAsync(Stream request, string format)
        {
            return TreatRequest<GetAuthInfoRequestV2, Ds2AuthInfoResult>(@"api/v2/get/authInfo", request, format, true, Ds2GetAuthInfo);
        }

        public Task<Stream> V2GetDomainAuthPolicyAsync(Stream request, string format)
        {
            return TreatRequest<GetDomainAuthPolicyRequestV2, Ds2DomainAuthPolicyResult>(@"api/v2/get/domainAuthPolicy", request, format, true, Ds2GetDomainAuthPolicy);
        }

        /// <summary>
        /// Validates the request data as ExecuteRequest does, for the V2 requests that carry no
        /// project id of their own.
        /// </summary>
        private async Task<Tuple<GlobalResponse<TResp>, ServerCredentials>> ProcessValidatedRequest<TReq, TResp>(GlobalRequest<TReq> request, Func<Task<TResp>> func)
            where TReq : RequestBase
        {
            // Missing Data gets a fixed message; otherwise Data is validated. Any message ends the
            // call with an input-error tuple, and func is never called.
            SimpleValidator validator = request?.Data == null ? SimpleValidator.Init("Missing data structure.") : SimpleValidator.Validate("Data", request.Data);
            if (validator.AnyMessage)
                return CreateResponseTuple_InputError<TResp>(validator.BuildMessage(), request?.Data?.Credentials);
            // func runs only after validation passes, and its result is wrapped as an OK response
            // with the request's credentials.
            return CreateResponseTuple_OK(await func(), request.Data.Credentials);
        }

        public Task<Stream> V2DownloadHistoryAsync(Stream request, string format)
        {
            return TreatRequest<GetHistoryRequestV2, GetHistoryResponseV2>(@"api/v2/get/history", request, format, true, async req =>
            {
                // Same validation as ProcessValidatedRequest, written inline because the history
                // call already returns a complete GlobalResponse.
                SimpleValidator validator = req?.Data == null ? SimpleValidator.Init("Missing data structure.") : SimpleValidator.Validate("Data", req.Data);
                if (validator.AnyMessage)
                    return CreateResponseTuple_InputError<GetHistoryResponseV2>(validator.BuildMessage(), req?.Data?.Credentials);
                var data = req.Data;
                var principalState = await m_Kernel.GetConnectedPrincipalStateAsync(data.Credentials);
                // The kernel's GlobalResponse is returned as it is, not wrapped again as an OK
                // response.
                return new Tuple<GlobalResponse<GetHistoryResponseV2>, ServerCredentials>(
                    await m_Kernel.Data.GetHistoryDpsAsync(principalState, data.ProjectId, data.ProvidersDps, data.From, data.To, data.Offset, data.VariableOffset, data.Count, data.HistoryState),
                    data.Credentials);
            });
        }

        public Task<Stream> V2DownloadProjectStatsAsync(Stream request, string format)
        {
            // ProcessRequest_OffsetAndCount handles the paging inputs, and the server state from
            // the request is copied into the result after the kernel returns it.
            return TreatRequest<GetProjectStatsRequest, ProjectStats>(@"api/v2/get/projectStats", request, format, true, req =>
                ProcessRequest_OffsetAndCount(req, async () =>
                {
                    var stats = await m_Kernel.GetProjectStats(req.Data.Credentials, req.Data.ProjectIds, req.Data.Offset, req.Data.Count);
                    stats.ServerState = req.Data.ServerState;
                    return stats;
                }));
        }

        /// <summary>
        /// A V2 project command: the kernel runs it for the caller's principal.
        /// </summary>
        private Task<Stream> V2ProjectCommandAsync<TReq>(string text, Stream request, string format, Action<ScadaConnectedPrincipalState, TReq, DateTime> command)
            where TReq : RequestWithProjectId
        {
            // Every V2 project command is wrapped by ExecuteRequest and answers with EmptyData
            // once the command returns.
            return TreatRequest<TReq, EmptyData>(text, request, format, true, req => ExecuteRequest(req, async () =>
            {
                // The principal is resolved first and the deadline is computed afterwards, so
                // authentication time does not eat into the 120 s.
                command(await m_Kernel.GetConnectedPrincipalStateAsync(req.Data.Credentials), req.Data, DateTime.UtcNow + ProjectCommandTimeLimit);
                return new EmptyData();
            }));
        }

        public Task<Stream> V2StopProjectAsync(Stream request, string format)
        {
            return V2ProjectCommandAsync<StopProjectRequestV2>(@"api/v2/admin/stopproject", request, format,
                (principalState, data, timeLimit) => m_Kernel.Data.StopProject(principalState, data.ProjectId, data.GetDeleteDataxOptions(), timeLimit));
        }

        public Task<Stream> V2ReloadProjectPropertiesAsync(Stream request, string format)
        {
            return V2ProjectCommandAsync<ReloadProjectPropertiesRequestV2>(@"api/v2/admin/reloadprojectproperties", request, format,
                (principalState, data, timeLimit) => m_Kernel.Data.ReloadProjectProperties(principalState, data.ProjectId, timeLimit));
        }

        public Task<Stream> V2ReloadProjectDataAsync(Stream request, string format)
        {
            return V2ProjectCommandAsync<ReloadProjectDataRequestV2>(@"api/v2/admin/reloadprojectdata", request, format,
                (principalState, data, timeLimit) => m_Kernel.Data.ReloadProjectData(principalState, data.ProjectId, false, data.GetDeleteDataxOptions(), timeLimit));
        }

        public Task<Stream> V2StartProjectAsync(Stream request, string format)
        {
            return V2ProjectCommandAsync<StartProjectRequestV2>(@"api/v2/admin/startproject", request, format,
                (principalState, data, timeLimit) => m_Kernel.Data.StartProject(principalState, data.ProjectId, RunCommand.LocalStart, timeLimit));
        }

        public Task<Stream> V2UnloadProjectAsync(Stream request, string format)
        {
            return V2ProjectCommandAsync<UnloadProjectRequestV2>(@"api/v2/admin/unloadproject", request, format,
                (principalState, data, timeLimit) => m_Kernel.Data.UnloadProject(principalState, data.ProjectId, timeLimit));
        }

        public Task<Stream> V2DownloadUserStoreRecords(Stream request, string format)
        {
            // Once validation passes, the domain's key-value pairs are wrapped in a
            // UserStoreResult.
            return TreatRequest<UserStoreGetRecordsV2, UserStoreResult>(@"api/v2/userStore/get/records", request, format, true, req =>
                ProcessValidatedRequest(req, async () => new UserStoreResult(await m_Kernel.GetUserDataToGenericStore(req.Data.Credentials, req.Data.Keys, req.Data.Values))));
        }

        #endregion

        #region V3

        /// <summary>
        /// A V3 operation: JSON request and response through 414's TreatRequestV3, rated like the
        /// others.
        /// </summary>
        private Task<Stream> TreatRequestV3<TResp, TReq>(string text, Stream requestStream, string format, Func<RequestV3<TReq>, Task<ResponseV3<TResp>>> responseCreator,
            bool credentialsRequired = true) where TResp : BaseResponseDataV3, new() where TReq : BaseRequestDataV3, new()
        {
            // The context is captured before the helper runs, because the rating callback reads
            // the request length from it later.
            var context = OperationContext.Current;
            // The callback receives the response length, the resolved credentials and the
            // duration. Request kB comes from the content length, so 2048 bytes gives 2.
            return TreatRequestUtilities.TreatRequestV3<TResp, TReq>(context, text, requestStream, format, responseCreator,
                (length, credentials, duration) => m_Kernel.RateIt(text, WebServerUtilities.GetRequestContentLength(context) / 1024, length / 1024d,
                    GetClientKey(credentials, context), duration.TotalMilliseconds, true),
                m_Kernel.TreatRequestLoggingConfig, Logger, credentialsRequired);
        }

        private Task<ScadaConnectedPrincipalState> GetPrincipalStateV3<TReq>(RequestV3<TReq> request) where TReq : BaseRequestDataV3
        {
            // The V3 credentials are converted to server credentials and authenticated the same
            // way as in the other operations.
            return m_Kernel.GetConnectedPrincipalStateAsync(TreatRequestUtilities.ConvertV3Credentials(request));
        }

        /// <summary>
        /// Answers that the server is alive and ready, with its time; no credentials needed.
        /// </summary>
        public Task<Stream> V3PingAsync(Stream request, string format)
        {
            var context = OperationContext.Current;
            var start = DateTime.UtcNow;
            // Ping builds its response itself and skips TreatRequestV3, so it needs no credentials
            // and cannot fail on authentication.
            var resultStream = WebServerUtilities.CreateWebRequestResultStream(context);
            RALROVO.Core2.Rest.NewtonsoftHelper.SerializeToStream(new ResponseV3<PingOutputV3>(new ResultV3(), new PingOutputV3 { CurrentTimeUTC = DateTime.UtcNow, IsReady = true }), resultStream);
            WebServerUtilities.SetWebResponseMime(context, "application/json");
            var finished = WebServerUtilities.FinishWebRequestResultStream(context, resultStream);
            // Rated with default credentials and clientKeyPresent false, so pings are never
            // counted as sessions.
            m_Kernel.RateIt(@"api/v3/ping", WebServerUtilities.GetRequestContentLength(context) / 1024, finished.Length / 1024d, GetClientKey(default(ServerCredentials), context),
                (DateTime.UtcNow - start).TotalMilliseconds, false);
            return Task.FromResult(finished);
        }

        /// <summary>
        /// The history of each series (its provider, project and data point) over the common or its
        /// own time range, as the V3 client reads it.
        /// </summary>
        public Task<Stream> V3DownloadHistoryAsync(Stream request, string format)
        {
            return TreatRequestV3<GetHistoryResponseV3, GetHistoryRequestV3>(@"api/v3/get/history", request, format, async req =>
            {
                var credentials = TreatRequestUtilities.ConvertV3Credentials(req);
                // Values per series default to 1000 and are capped at 1000: a limit of 5000 reads
                // 1000, and a limit of 200 reads 200.
                var count = Math.Min(req.DataSpecification?.Limits?.Count ?? 1000, 1000);
                var response = new GetHistoryResponseV3();
                // A null series list yields an empty response.
                foreach (var series in req.Request.Series ?? new List<HistoryRecord>())
                {
                    // A series' own time range takes precedence over the common parameters.
                    var range = series.SeriesHistoryParameters ?? req.Request.CommonSeriesParameters;
                    var parameters = series.Provider?.Parameters;
                    // The first series missing its range, project or data point throws and aborts
                    // the whole request, including the series already read.
                    if (range == null || parameters?.ProjectId == null || parameters.DataPointId == null)
                        throw new ArgumentException("Series without a time range, project or data point: " + series.ClientReference);
                    // A missing provider id becomes Guid.Empty. Each series is read from offset 0,
                    // and the series are awaited one at a time, in request order.
                    var history = await m_Kernel.GetHistory(credentials, null, series.Provider.Id ?? Guid.Empty, parameters.ProjectId.Value, parameters.DataPointId.Value,
                        range.From, range.To, 0, count, null);
                    response.HistoriesData.Add(new GetHistoryResponseV3.HistoryData { ClientReference = series.ClientReference, Provider = series.Provider, OriginalHistoryValue = history });
                }
                return new ResponseV3<GetHistoryResponseV3>(new ResultV3(), response);
            });
        }

        public Task<Stream> V3GetLicenceInfo(Stream request, string format)
        {
            return TreatRequestV3<GetLicenceInfoResponseV3, BaseRequestDataV3>(@"api/v3/get/licenceInfo", request, format, async req =>
            {
                // Authentication is the only requirement; the licence values are read afterwards.
                await GetPrincipalStateV3(req);
                return new ResponseV3<GetLicenceInfoResponseV3>(new ResultV3(), new GetLicenceInfoResponseV3 { Values = m_Kernel.GetLicenceInfoValues() });
            });
        }

        public Task<Stream> V3GetNewVersionInfoInfo(Stream request, string format)
        {
            // Authentication runs inside the argument list, before the version lookup starts.
            return TreatRequestV3<GetNewVersionInfoResponseV3, GetNewVersionInfoRequestV3>(@"api/v3/get/newVersionInfo", request, format, async req =>
                await m_Kernel.Data.GetDataVersionOfProjectsForRightAsync(req, await GetPrincipalStateV3(req)));
        }

        public Task<Stream> V3DownloadGetFavoritesAsync(Stream requestStream, string format)
        {
            return TreatRequestV3<GetFavoritesResponseV3, GetFavoritesRequestV3>(@"api/v3/get/favorites", requestStream, format, async req =>
            {
                var principalState = await GetPrincipalStateV3(req);
                // The caller's identity scopes the favorites, and the application-finish token
                // lets shutdown cancel the lookup.
                var output = await m_Kernel.FavoritesService.GetFavoritesAsync(req.Request.EntityType, new GetFavoritesInput
                {
                    Identity = principalState.Principal.Identity,
                    Filter = req.Request.Filter,
                    CancellationToken = m_Kernel.ApplicationFinishCancellationToken
                });
                return new ResponseV3<GetFavoritesResponseV3>(new ResultV3(), new GetFavoritesResponseV3 { Items = output.Items });
            });
        }

        public Task<Stream> V3UploadModifyFavoritesAsync(Stream requestStream, string format)
        {
            return TreatRequestV3<ModifyFavoritesResponseV3, ModifyFavoritesRequestV3>(@"api/v3/modify/favorites", requestStream, format, async req =>
            {
                var principalState = await GetPrincipalStateV3(req);
                // Set and unset items go in one call, and the output counters are copied field by
                // field into the response.
                var output = await m_Kernel.FavoritesService.ModifyFavoritesAsync(req.Request.EntityType, new ModifyFavoritesInput
                {
                    Identity = principalState.Principal.Identity,
                    ItemsToSet = req.Request.Set,
                    ItemsToUnset = req.Request.Unset,
                    CancellationToken = m_Kernel.ApplicationFinishCancellationToken
                });
                return new ResponseV3<ModifyFavoritesResponseV3>(new ResultV3(), new ModifyFavoritesResponseV3
                {
                    AddedCount = output.AddedCount,
                    RemovedCount = output.RemovedCount,
                    NotAddedDuplicatesCount = output.NotAddedDuplicatesCount,
                    NotAddedAmbiguousCount = output.NotAddedAmbiguousCount,
                    NotAddedInsufficientRightsCount = output.NotAddedInsufficientRightsCount,
                    NotRemovedNotExistsCount = output.NotRemovedNotExistsCount,
                    NotRemovedAmbiguousCount = output.NotRemovedAmbiguousCount,
                    NotRemovedInsufficientRightsCount = output.NotRemovedInsufficientRightsCount
                });
            });
        }

        #endregion
    }
}
