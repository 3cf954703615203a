/*
 * Serves download-style web endpoints. Most public methods pass a route name, the request stream,
 * the format and a callback to DoDownloadResponseAsync. The callback receives the decoded request,
 * a response writer and a raw result stream. It asks m_Kernel for the data, then either serializes
 * the result through the writer under a fixed namespace and root element, or writes bytes straight
 * into the result stream. History can also be written as line-based text by ExportHistoryAsTxt.
 * GetGeneralApiData and GetAppManifestForSelfHosting bypass that helper, time themselves and
 * report the elapsed time to m_Kernel.RateIt.
 */
using RALROVO.Core.Configuration;
using RALROVO.Core.License;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.RemoteAccess;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using RALROVO.Core.ServerMonitor;
using RALROVO.Core.Extensions;
using Microsoft.Extensions.Configuration;

namespace RALROVO.SCADA.Server
{
    public partial class ScadaAccess : IScadaAccess, IScadaDataTransferAccess
    {
        /// <summary>
        /// Writes one property's history as UTF-8 text. Five "# key=value" header lines come first,
        /// then two empty lines, then one line per history item.
        /// </summary>
        private void ExportHistoryAsTxt(DPValueProperty result, Stream resultStream)
        {
            var historyEnv = result.HistoryEnvironment;

            // leaveOpen is true, so disposing the writer flushes its 16 KB buffer but leaves
            // resultStream open for the caller that still owns it.
            using (var writer = new StreamWriter(resultStream, Encoding.UTF8, 16384, true))
            {
                var helperAttr = new XAttribute("tmp", historyEnv.ProjectId);
                writer.Write(@"# projId=");
                writer.WriteLine(helperAttr.Value);

                helperAttr.SetValue(historyEnv.DpId);
                writer.Write(@"# dpId=");
                writer.WriteLine(helperAttr.Value);

                // The property name is a string and is written as it is, without the attribute
                // conversion.
                writer.WriteLine(@"# propName=" + historyEnv.PropertyName);

                helperAttr.SetValue(historyEnv.Interval);
                writer.Write(@"# interval=");
                writer.WriteLine(helperAttr.Value);

                helperAttr.SetValue(historyEnv.NextValueOffset);
                writer.Write(@"# nextValOfs=");
                writer.WriteLine(helperAttr.Value);

                // The two empty lines end the header block. The item lines follow them.
                writer.WriteLine();
                writer.WriteLine();

                // Each item becomes "timestamp[;g=goodThrough][;i=interval];v=value". For an item
                // whose GoodThrough equals its TimeStamp and whose Interval is null, the line is
                // just "<timestamp>;v=12.5".
                foreach (var item in historyEnv.History)
                {
                    helperAttr.SetValue(item.TimeStamp);
                    writer.Write(helperAttr.Value);
                    // The g= field appears only when GoodThrough differs from TimeStamp, so a
                    // reader should treat a missing g as equal to the timestamp.
                    if (item.TimeStamp != item.GoodThrough)
                    {
                        helperAttr.SetValue(item.GoodThrough);
                        writer.Write(string.Format(CultureInfo.InvariantCulture, @";g={0}", helperAttr.Value));
                    }

                    if (item.Interval.HasValue)
                    {
                        helperAttr.SetValue(item.Interval.Value);
                        writer.Write(string.Format(CultureInfo.InvariantCulture, @";i={0}", helperAttr.Value));
                    }

                    helperAttr.SetValue(item.Value);
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, @";v={0}", helperAttr.Value));
                }
            }
        }

        /// <summary>
        /// Reads a range of one data point's history. The history is returned either as plain text
        /// or as a serialized getHistoryResult document.
        /// </summary>
        [Obsolete(@"GetHistory is deprecated, please use V2DownloadHistoryAsync instead.")]
        public async Task<Stream> DownloadHistoryAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetHistoryRequest>(
                @"api/get/history",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // Offset and Count are passed straight to the kernel, so paging is decided
                    // there and not in this method.
                    var result = await m_Kernel.GetHistory(
                        request.Credentials, request.ForceUrl, request.ProviderId, request.ProjectId,
                        request.DpId, request.From, request.To, request.Offset, request.Count, request.HistoryState);

                    // When CanUseTxt rejects the result and format, the method falls back to the
                    // serializer. The two SerializationParameters flags are set before
                    // WriteAbstractRoot, because the writer reads them during that call.
                    if (!CanUseTxt(result, format))
                    {
                        var parameters = new SerializationParameters();

                        parameters.SetData(@"SerOnlyValues", true);
                        parameters.SetData(@"SerWithoutName", true);
                        responseWriter.SerializationParameters = parameters;

                        responseWriter.WriteAbstractRoot(@"http://dev.vendor.example/scada/history", @"getHistoryResult", result);
                    }
                    else
                    {
                        ExportHistoryAsTxt(result, resultStream);
                        // This is the only handler in this class that returns a non-null string:
                        // "text/plain" for the text output. All other callbacks return null.
                        return @"text/plain";
                    }

                    return null;
                });
        }

        /// <summary>
        /// Deletes stored history for a data point over From..To, or for the whole variable when
        /// DeleteVariable says so. The kernel's outcome is serialized as a "result" root under the
        /// error-reporting namespace.
        /// </summary>
        public async Task<Stream> DownloadRemoveHistoryAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<DeleteHistoryRequest>(
                @"api/remove/history",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    var result = await m_Kernel.DeleteHistory(
                        request.Credentials, request.ProviderId,
                        request.ProjectId, request.DpId, request.DeleteVariable,
                        request.From, request.To);

                    responseWriter.WriteAbstractRoot(@"http://dev.vendor.example/scada/error-reporting", @"result", result);

                    return null;
                });
        }

        /// <summary>
        /// Runs the same kernel GetHistory query as DownloadHistoryAsync. It then writes a freshly
        /// constructed GetHistPStepResponse as getHistPStepResult.
        /// </summary>
        public async Task<Stream> DownloadHistPStepAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetHistPStepRequest>(
                @"api/get/hist-p-stepan",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    await m_Kernel.GetHistory(
                        request.Credentials, request.ForceUrl, request.ProviderId, request.ProjectId,
                        request.DpId, request.From, request.To, request.Offset, request.Count, request.HistoryState);

                    var result = new GetHistPStepResponse();
                    responseWriter.WriteRoot(@"http://dev.vendor.example/scada/datapoints", @"getHistPStepResult", result);

                    return null;
                });
        }

        /// <summary>
        /// Reads history for several data points, chosen by DataSpec relative to ReferenceTime. It
        /// uses the same serializer flags as the history endpoint.
        /// </summary>
        public async Task<Stream> DownloadHistorySpecificAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetHistorySpecificRequest>(
                @"api/get/history/specific",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // The DpIds array is copied into a new List<Guid> for the kernel. Constructing
                    // a List from a null collection throws ArgumentNullException, so this request
                    // requires DpIds.
                    var result = await m_Kernel.GetHistorySpecific(
                        request.Credentials, request.ForceUrl, request.ProviderId, request.ProjectId,
                        new List<Guid>(request.DpIds), request.ReferenceTime, request.DataSpec,
                        request.Offset, request.Count, request.HistoryState);

                    var parameters = new SerializationParameters();

                    parameters.SetData(@"SerOnlyValues", true);
                    parameters.SetData(@"SerWithoutName", true);
                    responseWriter.SerializationParameters = parameters;

                    responseWriter.WriteAbstractRoot(@"http://dev.vendor.example/scada/history", @"getHistorySpecificResult", result);

                    return null;
                });
        }

        /// <summary>
        /// Like DownloadHistorySpecificAsync, but the kernel applies request.Parameters to the
        /// history of the listed points before paging with Offset and Count.
        /// </summary>
        public async Task<Stream> DownloadHistoryTransformedAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetHistoryTransformedRequest>(
                @"api/get/history/transformed",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    var result = await m_Kernel.GetHistoryTransformed(
                        request.Credentials, request.ForceUrl, request.ProviderId, request.ProjectId,
                        new List<Guid>(request.DpIds), request.Parameters,
                        request.Offset, request.Count, request.HistoryState);

                    var parameters = new SerializationParameters();

                    parameters.SetData(@"SerOnlyValues", true);
                    parameters.SetData(@"SerWithoutName", true);
                    responseWriter.SerializationParameters = parameters;

                    responseWriter.WriteAbstractRoot(@"http://dev.vendor.example/scada/history", @"getHistoryTransformedResult", result);

                    return null;
                });
        }

        /// <summary>
        /// The kernel writes the chart straight into resultStream. The response writer is not used
        /// here, so no XML root element is produced.
        /// </summary>
        public async Task<Stream> DownloadChartAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetChartRequest>(
                @"api/get/chart",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    await m_Kernel.GetChart(
                        request.Credentials, request.ProjectId,
                        request.ChartId, resultStream);

                    return null;
                });
        }

        /// <summary>
        /// Returns alarm history for the given points and Path between From and To, paged by Offset
        /// and Count. It is written without serializer flags.
        /// </summary>
        public async Task<Stream> DownloadAlarmHistoryAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetAlarmHistoryRequest>(
                @"api/get/alarmHistory",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    var result = await m_Kernel.GetAlarmHistory(
                        request.Credentials, request.ProviderId,
                        request.ProjectId, request.DpIds, request.Path,
                        request.From, request.To, request.Offset, request.Count);

                    responseWriter.WriteRoot(@"http://dev.vendor.example/scada/alarms", @"getAlarmHistoryResult", result);

                    return null;
                });
        }

        /// <summary>
        /// Returns event history. When IncludeSystemEvents is set, the project list is normalized
        /// first so that it contains Guid.Empty exactly once.
        /// </summary>
        public async Task<Stream> DownloadEventHistoryAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetEventHistoryRequest>(
                @"api/get/eventHistory",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // With no project list and no system events there is nothing to query, so the
                    // request is rejected before the kernel is called.
                    if (request.ProjectIds == null &&
                        request.IncludeSystemEvents == false)
                    {
                        throw new ArgumentNullException(@"ProjectIds is null and IncludeSystemEvents is set to false");
                    }

                    if (request.IncludeSystemEvents)
                    {
                        // Examples: with ProjectIds null, the list becomes [Guid.Empty]. With [A,
                        // B], it becomes [A, B, Guid.Empty]. With [A, Guid.Empty], it stays
                        // unchanged, so the entry is never duplicated.
                        if (request.ProjectIds == null)
                        {
                            request.ProjectIds = new[] { Guid.Empty };
                        }
                        else if (Array.IndexOf(request.ProjectIds, Guid.Empty) < 0)
                        {
                            var helper = request.ProjectIds;
                            // Array.Resize allocates a new array and copies the old entries. That
                            // is why the result is assigned back to request.ProjectIds afterwards.
                            Array.Resize(ref helper, request.ProjectIds.Length + 1);
                            helper[helper.Length - 1] = Guid.Empty;
                            request.ProjectIds = helper;
                        }
                    }

                    // IncludeSystemEvents is still passed on, even though the project list already
                    // carries the Guid.Empty entry.
                    var result = await m_Kernel.GetEventHistory(
                        request.Credentials, request.ServerState,
                        request.ProjectIds, request.From, request.To,
                        request.Culture, request.Offset, request.Count,
                        request.EstimateRemainingCount, request.Categories, request.Domains,
                        request.Users, request.DetailsAll, request.DetailsAny,
                        request.IncludeSystemEvents);

                    responseWriter.WriteRoot(@"http://dev.vendor.example/scada/events", @"getEventHistoryResult", result);

                    return null;
                });
        }

        public async Task<Stream> DownloadProjectStatsAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetProjectStatsRequest>(
                @"api/get/projectStats",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // Gets statistics for the requested projects, paged by Offset and Count.
                    var result = await m_Kernel.GetProjectStats(request.Credentials, request.ProjectIds, request.Offset, request.Count);
                    // The request's ServerState is copied onto the result before serialization, so
                    // the response echoes the state the client sent.
                    result.ServerState = request.ServerState;

                    responseWriter.WriteRoot(@"http://dev.vendor.example/scada/proj-stats", @"getProjectStatsResult", result);

                    return null;
                });
        }

        /// <summary>
        /// Streams current values straight through the response writer instead of building a result
        /// object first.
        /// </summary>
        public async Task<Stream> DownloadValues(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetValuesRequest>(
                @"api/get/values",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // The timestamp is taken once, so both kernel paths receive the same "now" to
                    // compare against ChangeTimeLimit.
                    var timeNow = DateTime.UtcNow;
                    // A null DataPoints list means every value of ProjectId is sent. Otherwise
                    // only the listed points are sent, and ServerState is passed in place of the
                    // project ID.
                    if (request.DataPoints == null)
                    {
                        await m_Kernel.DownloadValues(
                            request.Credentials, request.ProjectId, timeNow, request.ChangeTimeLimit,
                            request.PropNamesToSerialize, request.Offset, request.Count, responseWriter);
                    }
                    else
                    {
                        await m_Kernel.DownloadValuesExplicitly(
                            request.Credentials, request.ServerState, timeNow, request.ChangeTimeLimit,
                            request.DataPoints, request.PropNamesToSerialize, request.Offset, request.Count, responseWriter);
                    }

                    return null;
                });
        }

        public async Task<Stream> DownloadAlarms(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetAlarmsRequest>(
                @"api/get/alarms",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // When From is absent, GetValueOrDefault passes default(DateTime), the minimum
                    // DateTime value. PendingOnly and paging are handed to the kernel, which
                    // writes directly to the response writer.
                    await m_Kernel.DownloadAlarms(
                        request.Credentials, request.ServerState, DateTime.UtcNow, request.ProjectIds,
                        request.Offset, request.Count, request.From.GetValueOrDefault(), request.PendingOnly, responseWriter);

                    return null;
                });
        }

        /// <summary>
        /// Public entry point that only forwards to DDPInternalHelper.
        /// </summary>
        public Task<Stream> DownloadDataPointsFilterBy(Stream requestStream, string format)
        {
            return DDPInternalHelper(requestStream, format);
        }

        /// <summary>
        /// Unlike the other endpoints, this one uses TreatRequest with its own deserializer. The
        /// deserializer reads a getDataPointsFilterByRequest root from the request namespace and
        /// wraps it with CreateDeserializerResult.
        /// </summary>
        private async Task<Stream> DDPInternalHelper(Stream requestStream, string format)
        {
            return await TreatRequest(
                @"api/get/dataPoints/filterBy",
                requestStream,
                format,
                str =>
                {
                    var serializer = new RalrovoXmlSerializer(str);

                    return CreateDeserializerResult(
                        serializer.ReadRoot<GetDataPointsFilterByRequest>(
                            @"http://dev.vendor.example/scada/request", @"getDataPointsFilterByRequest"));
                },
                async (request, responseWriter, resultStream) =>
                {
                    // The kernel filters data points by FilterItems. IncludeOnlyIfAnyFilterItem is
                    // passed to the kernel as given. The kernel writes the matches to the response
                    // writer, paged by Offset and Count.
                    await m_Kernel.DownloadFilteredDataPoints(
                        request.Credentials, request.IncludeOnlyIfAnyFilterItem, request.FilterItems, request.ServerState,
                        request.ProjectIds, request.Offset, request.Count, responseWriter);

                    return null;
                });
        }

        public async Task<Stream> DownloadUserStoreRecords(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<UserStoreGetRecords>(
                @"api/userStore/get/records",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    // Looks up generic user-store records by the given keys and values. The items
                    // are wrapped in UserStoreResult so they serialize under one root element.
                    var items = await m_Kernel.GetUserDataToGenericStore(
                        request.Credentials, request.Keys, request.Values);

                    var result = new UserStoreResult(items);
                    responseWriter.WriteRoot(@"http://dev.vendor.example/scada/user-store", @"getUserStoreRecordsResult", result);

                    return null;
                });
        }

        /// <summary>
        /// Dispatches a request to an executor pair that the kernel's REST registry finds for the
        /// current operation context. Item2, if set, supplies a flag for creating the result
        /// stream. Item1, if set, writes the response and returns the session credentials.
        /// </summary>
        public async Task<Stream> GetGeneralApiData()
        {
            var context = OperationContext.Current;

            var start = DateTime.UtcNow;

            try
            {
                m_Kernel.RestApiRegister_Typed.GetGetRestApiExecutors(context, out var executors);

                // If no executor is registered for the request, an ArgumentException is thrown.
                // The catch block below turns it into an error response.
                if (executors == null)
                {
                    throw new ArgumentException(@"Bad request");
                }

                var resultStream = WebServerUtilities.CreateWebRequestResultStream(
                    context,
                    executors?.Item2 == null ? false : executors.Item2(context));

                // The credentials stay at their default when there is no Item1. GetClientKey then
                // receives that default value.
                var sessionCredentials = default(Core.Access.Client.ServerCredentials);

                if (executors != null && executors.Item1 != null)
                {
                    sessionCredentials =
                        await executors.Item1(resultStream, context, m_Kernel);
                }

                // Finishing the result stream gives the complete response. Its length is used
                // below to rate the call.
                var fullResult = WebServerUtilities.FinishWebRequestResultStream(context, resultStream);

                var stopped = DateTime.UtcNow - start;
                // The request and response sizes are reported in kilobytes, together with the
                // elapsed milliseconds and the client key derived from the credentials.
                m_Kernel.RateIt(
                    GetMethodNameForStatictics(context),
                    WebServerUtilities.GetRequestContentLength(context) / 1024,
                    fullResult.Length / 1024d,
                    GetClientKey(sessionCredentials, context),
                    stopped.TotalMilliseconds, true);

                return fullResult;
            }
            catch (Exception e)
            {
                return RespondWithError(context, e, true);
            }
        }

        /// <summary>
        /// Serves a cache manifest. The file path comes from the app setting named by mkey, and
        /// relative paths are resolved against WebDataFileMappingRootPath.
        /// </summary>
        public Stream GetAppManifestForSelfHosting(string mkey)
        {
            string content;

            var context = WebOperationContext.Current;

            var start = DateTime.UtcNow;

            try
            {
                var dir = AppSettingsGetter.GetString(mkey, string.Empty);

                // When the reset cookie is present, ".clear" is appended to the path, so the file
                // "<path>.clear" is served instead of the normal manifest.
                var extraFile = ParseClearCookieAndGetAdditionalExtensionIfAppropriate(context.IncomingRequest.Headers);

                if (!Path.IsPathRooted(dir))
                {
                    dir = Path.Combine(WebDataFileMappingRootPath, dir);
                }

                dir = Path.GetFullPath(dir);

                content = File.ReadAllText(dir + extraFile);
                // The newest file timestamp in the manifest's directory replaces the "{version:#}"
                // placeholder, written as an XML UTC date. Changing any file there therefore
                // changes the manifest text.
                var time = RALROVO.Core.IO.File.FileMetadataHelpers.GetMaxFileTimestamp(Path.GetDirectoryName(dir));
                content = content.Replace(@"{version:#}", string.Format(CultureInfo.InvariantCulture, @"version:{0}", XmlConvert.ToString(time, XmlDateTimeSerializationMode.Utc)));

                context.OutgoingResponse.ContentType = @"text/cache-manifest";
                context.OutgoingResponse.Headers[HttpResponseHeader.CacheControl] = @"no-cache";
            }
            catch
            {
                content = null;
                context.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
            }

            var stopped = DateTime.UtcNow - start;

            MemoryStream result = null;

            if (content != null)
            {
                result = new MemoryStream(Encoding.UTF8.GetBytes(content));
            }

            // The call is rated under a fixed route template with zero request size. The response
            // size is zero when the body is null.
            m_Kernel.RateIt(
                @"api/get-manifest.ashx?mkey={mkey}", 0d, result == null ? 0d : result.Length / 1024d,
                string.Empty, stopped.TotalMilliseconds, false);

            return result;
        }

        /// <summary>
        /// Returns ".clear" when the raw Cookie header contains "ScadaResetAppcacheManifest=true",
        /// and otherwise an empty string. This is a substring match, not a parse of individual
        /// cookies.
        /// </summary>
        private static string ParseClearCookieAndGetAdditionalExtensionIfAppropriate(WebHeaderCollection headers)
        {
            string result = string.Empty;

            try
            {
                if (headers != null)
                {
                    var cookie = headers[@"Cookie"];

                    if (!string.IsNullOrEmpty(cookie) && cookie.Contains(@"ScadaResetAppcacheManifest=true"))
                    {
                        result = @".clear";
                    }
                }
            }
            catch
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Writes a project's diagnostic tree to resultStream. The caller must be a connected
        /// principal and must pass the project-data rights check.
        /// </summary>
        public async Task<Stream> DownloadDiagnosticDataAsync(Stream requestStream, string format)
        {
            return await DoDownloadResponseAsync<GetDiagnosticsDataRequest>(
                @"api/get/diagnosticData",
                requestStream,
                format,
                async (request, responseWriter, resultStream) =>
                {
                    var cpst = await m_Kernel.GetConnectedPrincipalStateAsync(request.Credentials);

                    if (cpst == null)
                    {
                        throw new UnauthorizedAccessException(@"Access denied.");
                    }

                    // The project call's delegate does nothing. Its effect lies in how
                    // SetUpProjectCall treats the EditProjectDataRightsCheck and the project ID.
                    m_Kernel.SetUpProjectCall(
                        new ProjectCallParams(
                            cpst,
                            ProjectPermissionItem.EditProjectDataRightsCheck, request.ProjectId, false,
                            DelegateCallOrigin.ProjectCall, dataContext => { }));

                    DiagBase diag = null;

                    // Exists and the indexer run under the same DiagBase.Lock, so the entry read
                    // cannot be removed between the check and the lookup by code that takes that
                    // lock. Serialization happens after the lock is released.
                    lock (DiagBase.Lock)
                    {
                        if (m_Kernel.DiagScada.Projects.Exists(request.ProjectId))
                        {
                            diag = m_Kernel.DiagScada.Projects[request.ProjectId];
                        }
                    }

                    if (diag != null)
                    {
                        // ProblemsOnly, MaxLevel and MaxLevelFromDatapoints are copied from the
                        // request to limit what ToResponse writes.
                        var serializationParams = new DiagSerializationParams();

                        serializationParams.ProblemsOnly = request.ProblemsOnly;
                        serializationParams.MaxLevel = request.MaxLevel;
                        serializationParams.MaxLevelFromDatapoints = request.MaxLevelFromDatapoints;

                        diag.ToResponse(resultStream, serializationParams);
                    }
                    else
                    {
                        // An unknown project ID ends the request with an exception instead of an
                        // empty response.
                        throw new Exception(string.Format(@"Project[{0}] not found.", request.ProjectId));
                    }

                    return await Task.FromResult((string)null);
                });
        }
    }
}
