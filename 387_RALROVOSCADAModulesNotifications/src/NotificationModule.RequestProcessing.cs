/*
 * Serves the notification module's web operations. A shared handler reads a JSON envelope from the
 * request stream, chooses a credential path by the request's base type, runs the operation
 * delegate, and writes a JSON or XML envelope back with a matching MIME type. The wrapped
 * operations do two things: they apply alarm state changes through the notification accessor, and
 * they resolve wildcard path filters to alarm data points across a project's data trees. Path
 * filters are turned into regular-expression text before they are applied to a tree built from
 * every paged part of the project. Each data point's alarm status is read under that data point's
 * own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteData;
using RALROVO.SCADA.Modules.Notifications.Shared.RemoteSupport;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Notifications;

using SetRequestToChangeAlarmStateRequest = RALROVO.SCADA.Modules.Notifications.Shared.RemoteData.SetRequestToChangeAlarmStateRequest;

namespace RALROVO.SCADA.Modules.Notifications {


    public partial class NotificationModule : SystemModule, IAlarmHistoryProvider, IDisposable {
        #region REALIZATION

        /// <summary>
        /// Handles one web call end to end. It reads the JSON request, checks credentials, runs the
        /// operation and always writes a reply to streamResponse. It returns the caller's
        /// credentials even when the reply is an error, and ServerCredentials.Empty if the request
        /// type is rejected.
        /// </summary>
        /// <summary>The request handler under the name and argument order the module's operations call it.</summary>
        private Task<ServerCredentials> TreatRequest<TReq, TResp>(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment,
            Func<TReq, OperationContext, Task<TResp>> methodToProccess) where TReq : class where TResp : class, new()
        {
            return SetOperationCtx(context, requestStream, methodToProccess, responseStream, serverEnvironment);
        }

        /// <summary>
        /// Builds the reply in the local response in stages: once a stage sets it, the later stages
        /// are skipped. If response is still null at the end, it becomes an internal error before
        /// serialization.
        /// </summary>
        private async Task<ServerCredentials> SetOperationCtx<TReq, TResp>(OperationContext context, Stream streamRequest, Func<TReq, OperationContext, Task<TResp>> methodToProccess, Stream streamResponse, IServerEnvironment serverEnvironment) where TReq : class where TResp : class, new() {
            string format = WebServerUtilities.GetQueryParameter(context, "format");
            // Only the exact, case-sensitive value "xml" selects XML; a missing, empty or
            // different format gives JSON.
            bool isXml = !string.IsNullOrEmpty(format) && format == "xml";
            GlobalResponse<TResp> response = null;
            bool isRequestBased = false;
            ServerCredentials serverCredentials = ServerCredentials.Empty;

            // Request types derived from RequestBase carry their own credentials and skip the
            // rights check. Types derived from NotificationsRequestBase_BackEnd go through the
            // rights cache. Any other type gets an error at once, and serverCredentials stays
            // Empty.
            if (typeof(RequestBase).IsAssignableFrom(typeof(TReq))) {
                isRequestBased = true;
            }
            else if (!typeof(NotificationsRequestBase_BackEnd).IsAssignableFrom(typeof(TReq))) {
                response = GlobalResultPredefined.Error<TResp>(
                    new Exception(String.Empty)
                );
            }

            if (response == null) {
                serverCredentials = default(ServerCredentials);

                // With format=xml the operation never runs: the reply is this error, which is then
                // written as XML further down.
                if (isXml) {
                    response = GlobalResultPredefined.Error<TResp>(
                        new Exception("XML full-blood output is not supported because net.core does not support RALROVO.Core.XmlSerializer now")
                    );
                }
                else {
                    try {
                        string requestString = new StreamReader(streamRequest).ReadToEnd();

                        // The whole body is read as text and must be a GlobalRequest wrapper whose
                        // Data holds the typed request. A null wrapper or null Data throws, and
                        // the catch below turns that into an error reply.
                        GlobalRequest<TReq> globalRequest = NotificationsJson.DeserializeCustomObject<GlobalRequest<TReq>>(requestString);

                        if (globalRequest == null || globalRequest.Data == null) {
                            throw new Exception("Input data not found");
                        }

                        if (isRequestBased) {
                            var requestBased = globalRequest.Data as RequestBase;
                            // Credentials are taken before the operation runs, so they are
                            // returned even if the operation throws.
                            serverCredentials = requestBased.Credentials;
                            TResp result = await methodToProccess(globalRequest.Data, context);

                            response = GlobalResultPredefined.OkWithData<TResp>(result);
                        }
                        else {
                            var castedRequest = globalRequest.Data as NotificationsRequestBase_BackEnd;
                            // The token, login and domain are copied before the rights check, so
                            // the caller's identity is returned even when the check fails.
                            serverCredentials.Token = castedRequest.Token;
                            serverCredentials.Name = castedRequest.Login;
                            serverCredentials.Domain = castedRequest.Domain;

                            var checkCredentialsResult = await m_ModulesNotificationsRightsCache.CheckCredentials(serverEnvironment, castedRequest);

                            // A null check result is only traced. The response stays null, and the
                            // fallback after this block turns it into the internal error reply.
                            if (checkCredentialsResult.Result == null) {
                                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "ModulesNotifications: checkCredentialsResult result is NULL");
                            }
                            else if (checkCredentialsResult.Result.Code != 0) {
                                // A nonzero code sends the check's own result back with no data,
                                // and the operation is not run.
                                response = new GlobalResponse<TResp>(checkCredentialsResult.Result, null);
                            }
                            else {
                                TResp result = await methodToProccess(globalRequest.Data, context);

                                response = GlobalResultPredefined.OkWithData<TResp>(result);
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Exceptions from reading, parsing, the rights check or the operation
                        // become error replies instead of propagating to the caller.
                        response = GlobalResultPredefined.Error<TResp>(ex);
                    }
                }
            }

            if (response == null) {
                response = GlobalResultPredefined.Error<TResp>(
                    new Exception("Internal ERROR: response is EMPTY")
                );
            }

            string responseMimeType;

            if (isXml == false) {
                responseMimeType = @"application/json; charset=utf-8";

                string serializedData = NotificationsJson.SerializeCustomObject(response);

                // Encoding.GetBytes adds no byte-order mark, so the body starts directly with the
                // JSON text.
                var data = System.Text.Encoding.UTF8.GetBytes(serializedData);
                streamResponse.Write(data, 0, data.Length);
            }
            else {
                responseMimeType = @"text/xml; charset=utf-8";

                IWriter xmlSerializer = new RalrovoXmlSerializer(streamResponse, null) {
                    Indent = false,
                    OmitBOM = true,
                };
                // The XML output has no indentation and no byte-order mark, and its root element
                // is the envelope's default name.
                xmlSerializer.WriteRoot("http://ns.vendor.example/core/globalRequestResponse", response.DefaultName, response);
            }

            RALROVO.Core.RemoteAccess.WebServerUtilities.SetWebResponseMime(context, responseMimeType);

            return serverCredentials;
        }
        /// <summary>
        /// Applies a batch of alarm state changes for one project. It uses an impersonated token
        /// obtained for the request's fully qualified name and reports, per data point, whether
        /// each change succeeded.
        /// </summary>
        public async Task<SetRequestToChangeAlarmStateResponse> SetRequestToChangeAlarmState(SetRequestToChangeAlarmStateRequest req, OperationContext woc, IServerEnvironment serverEnvironment) {
            string authToken_Impersonated = await GetImpersonToken(serverEnvironment, req, req.FullyQualifiedName);
            AlarmOperations alarmOperations = new AlarmOperations(req.ProjectId);

            foreach (var item in req.Requests) {
                // Each item's AlarmOperation value is cast directly to the AlarmOperation enum, so
                // the contract's numbering must match that enum.
                alarmOperations.Operations.Add(new AlarmOperationItem(item.DataPointId, (AlarmOperation)item.AlarmOperation));
            }

            var resultOfAlarmsOperations = await serverEnvironment.NotificationAccessor.UploadAlarmOperations(new RALROVO.Core.Access.Client.ServerCredentials(authToken_Impersonated), alarmOperations);

            if (resultOfAlarmsOperations == null) {
                // A null upload result throws; when run through the request handler, this becomes
                // an error reply.
                throw new Exception($"m_Kernel.{nameof(INotificationAccessor.UploadAlarmOperations)} return null result, project = {alarmOperations.ProjectId}");
            }

            var response = new SetRequestToChangeAlarmStateResponse();

            // Builds one response item per data point id in the upload result. LastError is null
            // when no exception was recorded for that point.
            foreach (KeyValuePair<Guid, Tuple<bool, Exception>> resultItem in resultOfAlarmsOperations) {
                response.Results.Add(new SetRequestToChangeAlarmStateResponseItem() {
                    DataPointId = resultItem.Key,
                    Success = resultItem.Value.Item1,
                    LastError = resultItem.Value.Item2?.Message,
                });
            }

            return response;
        }
        /// <summary>
        /// Collects the data points matched by any of the request's path sets, using a tree built
        /// from all data-tree parts of the project. It returns each match with its name, project
        /// name, group path and current alarm status, plus the data version of the first page read.
        /// </summary>
        public async Task<ResolveProjectPathsToAlarmDpsResponse> DoResolveProjectPathsToAlarmDps(ResolveProjectPathsToAlarmDpsRequest req, OperationContext woc, IServerEnvironment serverEnvironment) {
            List<TreeAndDataPointDescriptor> allTreeAndDpsContainer = new List<TreeAndDataPointDescriptor>();
            string latestVersion = null;
            int offset = 0;
            // Pages through the project's data-tree parts: it starts at offset 0 and follows
            // NextOffset until that value is negative. The data version is taken from the first
            // page only.
            while (offset >= 0) {
                ProjectByPartsResult resultItem = serverEnvironment.NotificationAccessor.GetProjectDataByParts(req.ProjectId, null, GetProjectByPartsRequest.PartType.DataTrees, offset, int.MaxValue, req.TreeId, null);

                allTreeAndDpsContainer.AddRange(resultItem.TreeAndDpDescriptors);

                if (offset == 0) {
                    latestVersion = resultItem.DataVersion;
                }

                offset = resultItem.NextOffset;
            }

            DpsTree dpsTree = new DpsTree(allTreeAndDpsContainer, true);
            var dpsThatMeetCheck = new Dictionary<Guid, DataPoint>();

            if (req.Paths.Count == 0) {
                // An empty path list gets one default entry, so the filter loop runs once. This
                // changes the caller's request object.
                req.Paths.Add(new ResolveProjectPathsToAlarmDpsRequestPaths());
            }

            Func<string, string> prepareStringToRegexpNormalize = delegate (string source) {
                // Swaps the escaped sequences \*, \? and \/ for fixed marker strings, so the
                // wildcard conversion and the path split leave them alone.
                return source.Replace(@"\*", @"599e816e-97c8-4098-979a-0af0ffd1e1e4")
                            .Replace(@"\?", @"0e8ab4b4-add5-4323-9eb8-6dd937e5395e")
                            .Replace(@"\/", @"eb9af83b-0e71-403c-af6e-0fe3d7b79209");
            };

            Func<string, string> normalizePreparedStringToRegexp = delegate (string source) {
                // Dots are escaped first, so the dots added by the wildcard replacements stay
                // unescaped. For example, "Pump*.A?" becomes "Pump*\.A?", then "Pump.*\.A?", then
                // "Pump.*\.A.".
                return source.Replace(".", @"\.")
                             .Replace("*", ".*")
                             .Replace("?", ".");
            };

            Func<string, string> returnStringAfterRegexpNormalize = delegate (string source) {
                // Puts the escaped sequences back in place of their markers, so a regular
                // expression matches them as literal characters.
                return source.Replace(@"599e816e-97c8-4098-979a-0af0ffd1e1e4", @"\*")
                             .Replace(@"0e8ab4b4-add5-4323-9eb8-6dd937e5395e", @"\?")
                             .Replace(@"eb9af83b-0e71-403c-af6e-0fe3d7b79209", @"\/");
            };

            Func<string, string> normalizeRequestedStringToRegexp = delegate (string source) {
                // Runs all three steps in order. For example, "a\*b*" becomes "a\*b.*", which
                // matches a literal asterisk and then anything.
                return returnStringAfterRegexpNormalize(normalizePreparedStringToRegexp(prepareStringToRegexpNormalize(source)));
            };

            foreach (ResolveProjectPathsToAlarmDpsRequestPaths dpPathsItem in req.Paths) {

                List<string[]> groupPathParsed_Positive = new List<string[]>();
                List<string[]> groupPathParsed_Negative = new List<string[]>();
                List<string> groupName_Positive = new List<string>();
                List<string> groupName_Negative = new List<string>();
                List<string> dpName_Positive = new List<string>();
                List<string> dpName_Negative = new List<string>();

                foreach (ResolveProjectPathsToAlarmDpsRequestItem i in dpPathsItem.Items.Where(delegate (ResolveProjectPathsToAlarmDpsRequestItem i) {
                    return i.PathType == NotificationsPathType.GroupPath;
                })) {
                    string[] parsedGroupPath = prepareStringToRegexpNormalize(i.Path).Split(new string[] { @"/" }, StringSplitOptions.None);

                    for (int j = 0; j < parsedGroupPath.Length; j++) {
                        parsedGroupPath[j] = normalizePreparedStringToRegexp(parsedGroupPath[j]);
                        parsedGroupPath[j] = returnStringAfterRegexpNormalize(parsedGroupPath[j]);
                    }

                    // Negated items go to the exclusion lists and the others to the inclusion
                    // lists; how the two combine is decided by the tree's criteria check.
                    if (i.IsNegation) {
                        groupPathParsed_Negative.Add(parsedGroupPath);
                    }
                    else {
                        groupPathParsed_Positive.Add(parsedGroupPath);
                    }
                }

                foreach (ResolveProjectPathsToAlarmDpsRequestItem i in dpPathsItem.Items.Where(delegate (ResolveProjectPathsToAlarmDpsRequestItem i) {
                    return i.PathType == NotificationsPathType.GroupSimpleName;
                })) {

                    if (i.IsNegation) {
                        groupName_Negative.Add(normalizeRequestedStringToRegexp(i.Path));
                    }
                    else {
                        groupName_Positive.Add(normalizeRequestedStringToRegexp(i.Path));
                    }
                }

                foreach (ResolveProjectPathsToAlarmDpsRequestItem i in dpPathsItem.Items.Where(delegate (ResolveProjectPathsToAlarmDpsRequestItem i) {
                    return i.PathType == NotificationsPathType.DataPointName;
                })) {
                    if (i.IsNegation) {
                        dpName_Negative.Add(normalizeRequestedStringToRegexp(i.Path));
                    }
                    else {
                        dpName_Positive.Add(normalizeRequestedStringToRegexp(i.Path));
                    }
                }


                // Each path set becomes one criteria object, and the data points it matches are
                // added to the shared result.
                DpsTreeFilterCriteria filterCriteria = new DpsTreeFilterCriteria() {
                    AddRootDp = req.AddRootDps,
                    GroupPathParsed_Positive = groupPathParsed_Positive,
                    GroupPathParsed_Negative = groupPathParsed_Negative,
                    GroupName_Positive = groupName_Positive,
                    GroupName_Negative = groupName_Negative,
                    DpName_Positive = dpName_Positive,
                    DpName_Negative = dpName_Negative,
                };

                foreach (var dpsThatMeetCheckItem in dpsTree.GetDpsThatMeetCriteria(filterCriteria)) {
                    // Indexing by data point id merges the results of all path sets, so a point
                    // matched by several sets appears only once.
                    dpsThatMeetCheck[dpsThatMeetCheckItem.Key] = dpsThatMeetCheckItem.Value;
                }
            }

            // The list capacity is the number of distinct matched points.
            List<ResolveProjectPathsToAlarmDpsResponseItem> responseItems = new List<ResolveProjectPathsToAlarmDpsResponseItem>(dpsThatMeetCheck.Count);

            foreach (DataPoint dp in dpsThatMeetCheck.Values) {
                // This is null for points without an alarm, and that null is passed through to the
                // response item.
                NotificationsAlarmStatus alarmStatus = CreateNotificationsAlarmStatus(dp);

                responseItems.Add(new ResolveProjectPathsToAlarmDpsResponseItem() {
                    DpId = dp.Id,
                    DpName = dp.Name,
                    ProjectName = dp.ParentProject.Name,
                    DpGroupName = dpsTree.GetPathOfDp(dp),
                    CurrentAlarmStatus = alarmStatus,
                });
            }

            var response = new ResolveProjectPathsToAlarmDpsResponse() {
                ProjectDataVersion = latestVersion,
                Items = responseItems,
            };

            return response;
        }

        /// <summary>
        /// The data point's current alarm status as the notification contracts carry it; null for a
        /// data point without an alarm.
        /// </summary>
        private static NotificationsAlarmStatus CreateNotificationsAlarmStatus(DataPoint dp) {
            // Stays null when the data point has no alarm.
            NotificationsAlarmStatus alarmStatus = null;

            if (dp.Alarm != null) {
                AlarmStatus status;

                // The status is read while holding the data point's lock; the copy into the
                // contract object below runs after the lock is released.
                lock (dp.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints) {
                    status = dp.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock;
                }

                alarmStatus = new NotificationsAlarmStatus() {
                    AcknowledgedTime = status.AcknowledgedTime,
                    Importance = status.Importance,
                    LogLine = status.LogLine,
                    MemoryAppearedTime = status.MemoryAppearedTime,
                    OccurredTime = status.OccurredTime,
                    State = (NotificationsAlarmState)status.State,
                    User = status.User,
                    IncidentId = status.IncidentId,
                    LastChangeTime = status.LastChangeTime,
                };
            }

            return alarmStatus;
        }


        #endregion
    }
}
