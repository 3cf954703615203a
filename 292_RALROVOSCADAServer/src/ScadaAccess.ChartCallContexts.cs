/*
 * Serves chart REST calls by pairing a generic request pipeline with per-call context objects that
 * carry state from reading a request to doing its work. TreatRequest checks the parameters, calls
 * a context's Deserialize, then its work method, and writes the reply as JSON or XML. Each
 * Deserialize parses the body, resolves the caller's principal and sets up a project call with the
 * edit-project-data rights check. It stores the principal (and, for uploads, the project id and
 * chart) in the context's fields. The work method reads those fields, so Deserialize must run
 * first on the same context instance.
 */
using System;
using System.CodeDom;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using RALROVO.Core;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Plugins;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Server.History;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server
{
    public partial class ScadaAccess : RALROVO.SCADA.Server.RemoteAccess.IScadaAccess, RALROVO.SCADA.Server.RemoteAccess.IScadaDataTransferAccess
    {
        /// <summary>
        /// The closure of RemoveAllCharts_Transfer: its request reader (which looks up the caller's
        /// principal and checks the edit-data rights on the project) and the removal itself.
        /// </summary>
        private sealed partial class RemoveAllChartsCallContext
        {
            /// <summary>
            /// The ScadaAccess instance whose kernel serves the principal lookup, the project call
            /// and the removal.
            /// </summary>
            public ScadaAccess owner;
            /// <summary>
            /// Null until Deserialize sets it; RemoveAllChartsAsync passes it on to the removal.
            /// </summary>
            public ScadaConnectedPrincipalState principalState;

            public ScadaAccess.DeserializerResult<RALROVO.SCADA.Shared.RemoteAccess.RemoveAllChartsRequest> Deserialize(System.IO.Stream stream)
            {
                DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(RALROVO.SCADA.Shared.RemoteAccess.RemoveAllChartsRequest));
                // ReadObject returns object, so the cast gives the typed request, which is wrapped
                // together with the credentials that the principal lookup uses.
                ScadaAccess.DeserializerResult<RALROVO.SCADA.Shared.RemoteAccess.RemoveAllChartsRequest> result = owner.CreateDeserializerResult<RALROVO.SCADA.Shared.RemoteAccess.RemoveAllChartsRequest>((RALROVO.SCADA.Shared.RemoteAccess.RemoveAllChartsRequest)dataContractJsonSerializer.ReadObject(stream));
                // Deserialize runs as a synchronous delegate inside TreatRequest, so the
                // asynchronous lookup is waited on with Result.
                this.principalState = owner.m_Kernel.GetConnectedPrincipalStateAsync(result.Credentials).Result;
                // The request is read as a RequestWithProjectId to get the project whose edit-data
                // rights are checked; the callback does nothing, so only the setup and the check
                // matter here.
                owner.m_Kernel.SetUpProjectCall(new ProjectCallParams(this.principalState
                    , new CheckProjectRightsCallback(ProjectPermissionItem.EditProjectDataRightsCheck)
                    , ((RequestWithProjectId)result.Request).ProjectId
                    , false
                    , DelegateCallOrigin.UserAction, delegate(DataOperationContext dataContext)
                        {
                        }));
                return result;
            }

            /// <summary>
            /// Removes the charts for the principal the reader found; no error text means success.
            /// </summary>
            internal async Task<string> RemoveAllChartsAsync(RALROVO.SCADA.Shared.RemoteAccess.RemoveAllChartsRequest request, IWriter responseWriter, Stream resultStream)
            {
                // TreatRequest uses any non-null string returned here as the response content type
                // in place of the format-based one.
                return await owner.RemoveAllCharts(request, this.principalState);
            }
        }

        /// <summary>
        /// Closure of the chart upload: Deserialize parses the multipart form, authenticates,
        /// checks rights and normalizes the uploaded chart; SerializeAsync stores it and updates
        /// the charts config. contentLength, contentType and context are read but not set here, so
        /// they must be filled before Deserialize runs.
        /// </summary>
        private sealed class SetChartCallContext
        {
            public ScadaAccess owner;
            public int contentLength;
            public string contentType;
            /// <summary>
            /// Set by the multipart parser; used to decode the cookie token and the project id from
            /// form parts.
            /// </summary>
            public Encoding encoding;
            public OperationContext context;
            public Guid projectId;
            public ScadaConnectedPrincipalState principalState;
            public HttpMultipartFormData chartFileFormData;
            /// <summary>
            /// Item1 is the chart id as text (the storage key), Item2 the normalized file bytes,
            /// Item3 the id, Item4 the name. It stays at its default (null, null, Guid.Empty, null)
            /// when no chart file was sent.
            /// </summary>
            public ValueTuple<string, byte[], Guid, string> chartTuple;

            internal ScadaAccess.DeserializerResult<HttpMultipartFormData[]> Deserialize(Stream requestStream)
            {
                // The whole request body is split into form parts here, and the parser also
                // reports their text encoding.
                ScadaAccess.DeserializerResult<HttpMultipartFormData[]> result = this.owner.CreateDeserializerResult<HttpMultipartFormData[]>(HttpMultipartFormParser.Parse(requestStream, this.contentLength, this.contentType, out this.encoding));
                // A token from the request headers wins; only when it is missing or empty does the
                // first form part named AuthorizationCookie supply it.
                string token = ClientAuth.GetAuthorizationToken(this.context);
                if (string.IsNullOrEmpty(token))
                    token = result.Request.Where<HttpMultipartFormData>(pd => pd.Name == "AuthorizationCookie").Select<HttpMultipartFormData, string>(x => this.encoding.GetString(x.Content)).FirstOrDefault<string>();
                HttpMultipartFormData[] data = result.Request;
                if (string.IsNullOrEmpty(token))
                    throw new ArgumentException("token not found");
                // A missing or unparsable project id field rejects the call before any principal
                // lookup.
                if (!HttpMultipartFormParser.TryParseToGuid(data, ScadaAccess.SetChartFormProjectId, this.encoding, out this.projectId))
                    throw new ArgumentException("projectId not found");
                ServerCredentials clientCredentials = new ServerCredentials(token);
                // Stored on the result so TreatRequest can derive the client key for rating from
                // it.
                result.Credentials = clientCredentials;
                this.principalState = this.owner.m_Kernel.GetConnectedPrincipalStateAsync(clientCredentials).Result;
                // Checks edit-project-data rights on the project from the form; the empty callback
                // means nothing else runs in this setup.
                this.owner.m_Kernel.SetUpProjectCall(new ProjectCallParams(this.principalState, new CheckProjectRightsCallback(ProjectPermissionItem.EditProjectDataRightsCheck), this.projectId, false, DelegateCallOrigin.UserAction, (ProjectCallDelegate)(requestContext => {
                    return;
                })));
                // The chart file is optional: an absent field or a zero-byte part skips parsing
                // and leaves chartTuple at its default.
                if (HttpMultipartFormParser.TryGetHttpMultipartFormData(data, ScadaAccess.SetChartFormChartFile, out this.chartFileFormData) && ((IEnumerable<byte>)this.chartFileFormData.Content).Any<byte>())
                {
                    ChartTemplate chartTemplate;

                    using (MemoryStream memoryStream = new MemoryStream(this.chartFileFormData.Content.Length))
                    {
                        // The bytes are copied into a stream and rewound so the XML reader starts
                        // at the beginning.
                        memoryStream.Write(this.chartFileFormData.Content, 0, this.chartFileFormData.Content.Length);
                        memoryStream.Position = 0L;
                        RalrovoXmlSerializer ralrovoXmlSerializer = new RalrovoXmlSerializer((Stream)memoryStream, (SerializationParameters)null);
                        try
                        {
                            // Reads the chart template root element; a null result is turned into
                            // an exception so it reaches the same catch as a parse error.
                            chartTemplate = ralrovoXmlSerializer.ReadRoot<ChartTemplate>("http://dev.vendor.example/scada/charts", "chartTemplate", (object[])Array.Empty<object>());
                            if (chartTemplate == null)
                                throw new Exception("chart not parsed");
                            // The same stream is rewound and emptied so it can hold the rewritten
                            // template.
                            memoryStream.Position = 0L;
                            memoryStream.SetLength(0L);
                            // An empty id gets a fresh Guid and a blank name gets a placeholder,
                            // so every accepted chart has a key and a non-empty name.
                            if (chartTemplate.Id == Guid.Empty)
                                chartTemplate.Id = Guid.NewGuid();
                            if (string.IsNullOrWhiteSpace(chartTemplate.Name))
                                chartTemplate.Name = "<undefined>";
                            ralrovoXmlSerializer = new RalrovoXmlSerializer((Stream)memoryStream, (SerializationParameters)null);
                            // The normalized template is written back and replaces the uploaded
                            // bytes, so the stored file carries the same id and name as the charts
                            // config.
                            ralrovoXmlSerializer.WriteRoot("http://dev.vendor.example/scada/charts", "chartTemplate", (RALROVO.Core.Persistence.Serialization.IRalrovoSerializable)chartTemplate);
                            this.chartFileFormData.Content = memoryStream.ToArray();
                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading or rewriting becomes an ArgumentException
                            // naming the uploaded file, which TreatRequest answers with an error
                            // response.
                            throw new ArgumentException("File can't be parsed to chartTemplate: " + this.chartFileFormData.Filename, ex);
                        }
                    }

                    // The id is used twice, as text for the storage key and as a Guid for matching
                    // config entries.
                    this.chartTuple = new ValueTuple<string, byte[], Guid, string>(chartTemplate.Id.ToString(), this.chartFileFormData.Content, chartTemplate.Id, chartTemplate.Name);
                }

                return result;
            }

            internal async Task<string> SerializeAsync(HttpMultipartFormData[] request, IWriter responseWriter, Stream resultStream)
            {
                ProjectCharts projectCharts;
                // If the charts config can't be loaded, or comes back null, an empty ProjectCharts
                // is used, so the uploaded chart is then treated as new.
                try
                {
                    projectCharts = await this.owner.GetProjectCharts(this.owner.m_Kernel, this.projectId);
                }
                catch
                {
                    projectCharts = null;
                }
                if (projectCharts == null)
                    projectCharts = new ProjectCharts();

                SetChartResult setChartResult = new SetChartResult();
                // Any non-default element means a chart was parsed; because Deserialize always
                // gives a parsed chart a non-empty id, the default tuple (no file sent) is the
                // only case that skips this block.
                if (this.chartTuple.Item1 != null || this.chartTuple.Item2 != null || this.chartTuple.Item3 != Guid.Empty || this.chartTuple.Item4 != null)
                {
                    // A chart is new when no config entry has the same Guid.
                    bool isNewChart = projectCharts.Charts.FirstOrDefault<Chart>(this.IsSelectedChart) == null;
                    setChartResult.CreatedOrUpdatedChartId = this.chartTuple.Item3;
                    ScadaDataId chartDataId = KernelData.CreateChartDataId(this.projectId, this.chartTuple.Item1, "chart");
                    // A new chart is logged and then added to the charts config under its id and
                    // name.
                    if (isNewChart)
                    {
                        this.owner.m_Kernel.EventSystemRegister.AddNewEvent(this.projectId, this.CreateNewChartEvent);
                        await this.owner.InsertNewChartToChartsConfig(this.principalState, this.owner.m_Kernel, projectCharts, this.projectId, this.chartTuple.Item3, this.chartTuple.Item4);
                    }
                    else if (!string.IsNullOrEmpty(this.chartTuple.Item4))
                    {
                        // The old name is read before the update so the event can record both the
                        // From and the To values.
                        string oldChartName = await this.owner.GetChartNameAsync(this.owner.m_Kernel, this.projectId, this.chartTuple.Item3);
                        this.owner.m_Kernel.EventSystemRegister.AddNewEvent(this.projectId, () => EventRecord.New(((ConnectedPrincipalState)this.principalState).Principal.Identity
                            , ScadaAccess.Category_SetChart
                            , "Updating chart name in charts.config. Chart Id: \"{0}\", From: \"{1}\", To: \"{2}\""
                            , new object[3]
                            {
                                (object)this.chartTuple.Item3,
                                (object)oldChartName,
                                (object)this.chartTuple.Item4
                            }));
                        await this.owner.UpdateChartNameToChartsConfig(((ConnectedPrincipalState)this.principalState).Principal.Identity, this.owner.m_Kernel, projectCharts, this.projectId, this.chartTuple.Item3, this.chartTuple.Item4);
                    }

                    // The file is saved for new and existing charts alike, with the caller's full
                    // name as author when the identity has one.
                    this.owner.m_Kernel.EventSystemRegister.AddNewEvent(this.projectId, this.CreateSaveChartFileEvent);
                    string author = ((ConnectedPrincipalState)this.principalState).Principal.Identity?.Fullname;
                    await this.owner.m_Kernel.Storage.SaveFileAsync(chartDataId, new ScadaContentSave(this.chartTuple.Item2), new SaveFileOptions() { Author = author });
                    // Dropping the cached project charts makes the next read reload the config
                    // changed above.
                    this.owner.m_Kernel.GetProjectsDataCache.RemoveProjectChartsFromCache(this.projectId, true);
                }

                // A result is written even when no chart was sent; its chart id then keeps its
                // default value.
                responseWriter.WriteRoot("http://dev.vendor.example/scada/charts", "setChartResult", (RALROVO.Core.Persistence.Serialization.IRalrovoSerializable)setChartResult);
                // Returning null keeps the content type that TreatRequest chose from the format.
                return await Task.FromResult<string>((string)null);
            }

            /// <summary>
            /// Matches config entries by the uploaded chart's Guid; used by FirstOrDefault to tell
            /// a new chart from an existing one.
            /// </summary>
            internal bool IsSelectedChart(Chart i)
            {
                return i.Id == this.chartTuple.Item3;
            }

            /// <summary>
            /// Passed to AddNewEvent as a delegate; it reads chartTuple and principalState at the
            /// moment it is called.
            /// </summary>
            internal EventRecord CreateNewChartEvent()
            {
                return EventRecord.New(((ConnectedPrincipalState)this.principalState).Principal.Identity
                    , ScadaAccess.Category_SetChart
                    , "Saving new chart to charts.config. Chart Id: \"{0}\", Chart name: \"{1}\""
                    , new object[2]
                    {
                        (object) this.chartTuple.Item3,
                        (object) this.chartTuple.Item4
                    });
            }

            /// <summary>
            /// Same pattern for the file save event, recording only the chart id.
            /// </summary>
            internal EventRecord CreateSaveChartFileEvent()
            {
                return EventRecord.New(((ConnectedPrincipalState)this.principalState).Principal.Identity
                    , ScadaAccess.Category_SetChart
                    , "Saving chart file. Chart Id: \"{0}\""
                    , new object[1]
                    {
                        (object) this.chartTuple.Item3
                    });
            }
        }

        /// <summary>
        /// Serves one REST operation: reads the request with deserializeEngine, writes the response
        /// with serializeEngine in the requested format (JSON or XML), rates the call and logs its
        /// duration. A failure inside answers with an error response instead of a fault.
        /// </summary>
        private async Task<Stream> TreatRequest<T>(string text, Stream requestStream, string format,
            Func<Stream, ScadaAccess.DeserializerResult<T>> deserializeEngine, Func<T, IWriter, Stream, Task<string>> serializeEngine)
        {
            DataTransmissionFormat dataTransmissionFormat;
            // The flag, the start time and the operation context are captured once, before the
            // request is read.
            bool xmlErrors = false;
            string contentType = null;
            DateTime start = DateTime.UtcNow;
            OperationContext context = OperationContext.Current;
            Stream stream;
            try
            {
                // Validates the request stream and format and yields the transmission format used
                // below.
                RestUtils.CheckReqParams(requestStream, format, out dataTransmissionFormat);
                // The context's Deserialize runs here, before xmlErrors can be set, so a failure
                // while reading an XML request is answered with xmlErrors still false.
                ScadaAccess.DeserializerResult<T> deserialized = deserializeEngine(requestStream);
                Stream resultStream = WebServerUtilities.CreateWebRequestResultStream(context);
                IWriter responseWriter;
                // Only JSON is matched; any other format yields an XML response.
                if (dataTransmissionFormat == DataTransmissionFormat.Json)
                {
                    contentType = "application/json; charset=utf-8";
                    responseWriter = (IWriter)new global::RALROVO.Core.Persistence.Json.RalrovoJsonSerializer(resultStream, (SerializationParameters)null)
                    {
                        OmitBOM = true
                    };
                }
                else
                {
                    contentType = "text/xml; charset=utf-8";
                    xmlErrors = true;
                    responseWriter = (IWriter)new RalrovoXmlSerializer(resultStream, (SerializationParameters)null)
                    {
                        Indent = false,
                        OmitBOM = true
                    };
                }
                // The work method writes into responseWriter; a non-null return replaces the
                // content type.
                string result = await serializeEngine(deserialized.Request, responseWriter, resultStream);
                if (result != null)
                    contentType = result;
                WebServerUtilities.SetWebResponseMime(context, contentType);
                Stream finishedStream = WebServerUtilities.FinishWebRequestResultStream(context, resultStream);
                TimeSpan timeSpan = DateTime.UtcNow - start;
                // Request size uses integer division, so 1500 bytes rates as 1 KB and 900 as 0,
                // while the response uses floating division, so 1536 bytes rates as 1.5 KB.
                m_Kernel.RateIt(text, (float)(WebServerUtilities.GetRequestContentLength(context) / 1024L), (double)finishedStream.Length / 1024.0, ScadaAccess.GetClientKey(deserialized.Credentials, context), timeSpan.TotalMilliseconds, true);
                stream = finishedStream;
            }
            catch (Exception ex)
            {
                // The API name and the exception's messages are traced before the error response
                // is built.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "API {0} failed. {1}", new object[2]
                {
                    (object) text,
                    (object) ex.GetMessages(false)
                });
                // Failures inside the request are turned into an error response stream, so the
                // task still completes normally.
                stream = ScadaAccess.RespondWithError(context, ex, xmlErrors);
            }
            finally
            {
                // The duration is logged once, when the request has been answered.
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Duration of {0}: {1}s", new object[2]
                {
                    (object) text,
                    (object) (DateTime.UtcNow - start).TotalSeconds
                });
            }
            return stream;
        }
    }
}
