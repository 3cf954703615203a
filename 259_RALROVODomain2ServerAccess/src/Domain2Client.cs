/*
 * Sends administrative requests to a server as JSON over HTTP POST and turns the JSON replies back
 * into typed response objects. Each public async method names one route and passes its request to
 * the two-type-parameter ExecuteRequestAsync. That method wraps the request in serialize and
 * deserialize lambdas and calls the stream-based ExecuteRequestAsync, which does the POST through
 * the single HttpClient the instance owns. The core method also times each call and, when the
 * constructor was given a statistics callback, reports ten counters for it. CheckServerListens
 * probes the same host and port with a plain TCP connect, and Dispose releases the HttpClient, so
 * no request method works after it.
 */
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.RemoteData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.ServerAccess
{
    /// <summary>
    /// Holds one HttpClient and one normalized base address for its whole lifetime. Every request
    /// from an instance goes through them, so one instance serves many calls and is disposed once
    /// at the end.
    /// </summary>
    public class Domain2Client : IDisposable
    {
        /// <summary>
        /// Created by either constructor and released only through Dispose(true).
        /// </summary>
        HttpClient m_HttpClient = null;
        /// <summary>
        /// Always ends in exactly one slash, as both constructors build it; every route is resolved
        /// against it when a request is posted.
        /// </summary>
        Uri m_BaseUri = null;
        /// <summary>
        /// Optional sink for per-request counters; when it is null, no statistics are built at all.
        /// </summary>
        Action<List<DS2ClientStatsMessageData>> m_SendApiCallStatistics = null;

        /// <summary>
        /// Keeps HttpClient's default timeout; the overload below sets its own.
        /// </summary>
        public Domain2Client(Uri baseUri, Action<List<DS2ClientStatsMessageData>> sendApiCallStatistics = null)
        {
            m_HttpClient = new HttpClient();
            // False means no 'Connection: close' header is sent, so the server may keep the
            // connection open and later requests can reuse it.
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;

            string url = baseUri.AbsoluteUri.TrimEnd('/') + "/";
            m_BaseUri = new Uri(url);

            m_SendApiCallStatistics = sendApiCallStatistics;
        }

        /// <summary>
        /// Same as the other constructor but also sets HttpClient.Timeout. A request that takes
        /// longer fails with an exception instead of returning a result, and no statistics are sent
        /// for it.
        /// </summary>
        public Domain2Client(Uri baseUri, TimeSpan timeout, Action<List<DS2ClientStatsMessageData>> sendApiCallStatistics = null)
        {
            m_HttpClient = new HttpClient();
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;
            m_HttpClient.Timeout = timeout;

            string url = baseUri.AbsoluteUri.TrimEnd('/') + "/";
            m_BaseUri = new Uri(url);

            m_SendApiCallStatistics = sendApiCallStatistics;
        }

        /// <summary>
        /// Checks reachability with a bare TCP connect to the base host and port, without sending
        /// any HTTP. It returns true when the connect succeeds and false only when the connection
        /// is refused. Any other socket error, such as a timeout or a host name that cannot be
        /// resolved, is rethrown to the caller.
        /// </summary>
        public bool CheckServerListens()
        {
            // InterNetwork makes this an IPv4 socket; the using block closes it after either
            // outcome.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    // Blocks the calling thread until the connect succeeds or fails; no data is
                    // written before the socket is closed.
                    socket.Connect(m_BaseUri.Host, m_BaseUri.Port);
                    return true;
                }
                catch (SocketException e)
                {
                    // Refused means the host answered but nothing listens on the port, and this is
                    // the only error mapped to false.
                    if (e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        return false;
                    }

                    throw e;
                }
            }
        }

        /// <summary>
        /// Turns a typed request into the stream-based overload's lambdas. ObjectToJsonConverter
        /// turns the request into a JSON object, which is serialized and written as UTF-8 bytes.
        /// The reply bytes are decoded as UTF-8, parsed into a JObject and converted to TResp by
        /// JsonToObjectConverter. The new() constraint requires TResp to have a public
        /// parameterless constructor. When debugWrite is given, it receives the markers 'Client
        /// 2.1' to '2.4' around these steps.
        /// </summary>
        private Task<TResp> ExecuteRequestAsync<TResp, TReq>(TReq request, string relativePath, Action<string> debugWrite = null)
            where TResp : ResponseMessageBase, new()
            where TReq : RequestMessageBase
        {
            return ExecuteRequestAsync<TResp>(
                ms =>
                {
                    if (debugWrite != null)
                        debugWrite("Client 2.1");

                    // SerializeObject gets the converter's output, not the request itself, so the
                    // converter decides the shape of the body.
                    var json = JsonConvert.SerializeObject(request.ObjectToJsonConverter(debugWrite));
                    byte[] data = Encoding.UTF8.GetBytes(json);
                    // Writes from position 0, because the core method hands in a fresh, empty
                    // stream.
                    ms.Write(data, 0, data.Length);

                    if (debugWrite != null)
                        debugWrite("Client 2.2");
                },
                "application/json", relativePath,
                ms =>
                {
                    if (debugWrite != null)
                        debugWrite("Client 2.3");

                    // ToArray copies the whole stream no matter where Position is, so this reads
                    // the complete reply body.
                    string content = Encoding.UTF8.GetString(ms.ToArray());
                    // The text is first parsed into a JObject, and JsonToObjectConverter then
                    // builds TResp from that object.
                    var resp = JsonConvert.DeserializeObject<JObject>(content).JsonToObjectConverter<TResp>(debugWrite);

                    if (debugWrite != null)
                        debugWrite("Client 2.4");
                    return resp;
                },
                debugWrite);               
        }

        /// <summary>
        /// Does one POST. requestSerializer fills a memory stream, and its bytes become the body
        /// with the given content type. The reply body is copied into the same stream and passed to
        /// deserialize. Byte counts and elapsed time are kept for the statistics block that runs
        /// after the HTTP work. Exceptions from serialization, the network or deserialization
        /// propagate, so a failed call returns no result and sends no statistics.
        /// </summary>
        private async Task<TResp> ExecuteRequestAsync<TResp>(
            Action<MemoryStream> requestSerializer,
            string contentType, 
            string relativePath,
            Func<MemoryStream, TResp> deserialize, 
            Action<string> debugWrite = null) where TResp: ResponseMessageBase
        {            
            // Taken before serialization, so the reported time covers building the body, the round
            // trip and parsing the reply, not just network time.
            var startedAt = DateTime.UtcNow;

            long transmittedBytes = 0;
            TResp result;
            long receivedBytes = 0;
            // A single stream starting at 1024 bytes serves both directions; it grows as needed,
            // so larger bodies still fit.
            using (MemoryStream ms = new MemoryStream(1024))
            {
                if (debugWrite != null)
                    debugWrite("Client R.1");

                requestSerializer(ms);

                // ToArray returns a new array, so the stream can be cleared and reused for the
                // reply while the content keeps the request bytes.
                byte[] rawData = ms.ToArray();
                // Counts only body bytes; headers are not part of the transmitted figure.
                transmittedBytes = rawData.Length;

                using (ByteArrayContent content = new ByteArrayContent(rawData))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                    if (debugWrite != null)
                        debugWrite("Client R.2");

                    // The status code is not checked in this method; the body is passed to
                    // deserialize whatever the status is.
                    using (HttpResponseMessage message = await m_HttpClient.PostAsync(new Uri(m_BaseUri, relativePath), content))
                    {
                        // Empties the stream and resets its position. Without this, the reply
                        // would be written after the request bytes, and ToArray in the JSON lambda
                        // would return both together.
                        ms.SetLength(0);

                        if (debugWrite != null)
                            debugWrite("Client R.3");

                        await message.Content.CopyToAsync(ms);
                        // Reply size in bytes; for example, 2500 bytes is later reported as 2.5
                        // kB.
                        receivedBytes = ms.Length;

                        // Rewinds so a deserializer that reads the stream in order starts at the
                        // first reply byte; the JSON lambda uses ToArray and does not depend on
                        // this.
                        ms.Position = 0;
                        // The only caller shown always supplies a deserializer. With null, the
                        // method still posts and records statistics but returns null.
                        if (deserialize != null)
                        {
                            if (debugWrite != null)
                                debugWrite("Client R.4");
                            result = deserialize(ms);                            
                        }
                        else
                        {
                            if (debugWrite != null)
                                debugWrite("Client R.5");
                            result = null;                            
                        }                        
                    }
                }
            }

            // Runs only after a completed round trip and only when the constructor received a
            // callback.
            if (m_SendApiCallStatistics != null)
            {
                try
                {
                    var finishedAt = DateTime.UtcNow;
                    // Milliseconds including fractions; for example, a call taking a quarter
                    // second gives 250.0.
                    double responseTime = (finishedAt - startedAt).TotalMilliseconds;

                    // The first five entries are totals across all routes. The next five are the
                    // same counters keyed by route, with relativePath appended to the name, for
                    // example 'clientDS2/maxRequestTime_/admin/json/ping'. Each request adds a
                    // count of 1 plus its time and sizes. Sizes are divided by 1000, not 1024.
                    List<DS2ClientStatsMessageData> statisticsData = new List<DS2ClientStatsMessageData>()
                    {
                        new DS2ClientStatsMessageData("clientDS2/requestsPerMinute", 1, DS2ClientStatsMessageOperation.RATE, null),
                        new DS2ClientStatsMessageData("clientDS2/averageRequestTime", responseTime, DS2ClientStatsMessageOperation.RATE_AVERAGE, "ms"),
                        new DS2ClientStatsMessageData("clientDS2/maxRequestTime", responseTime, DS2ClientStatsMessageOperation.RATE_MAX, "ms"),
                        new DS2ClientStatsMessageData("clientDS2/kilobytesReceivedPerMinute", receivedBytes / 1000d, DS2ClientStatsMessageOperation.RATE, "kB"),
                        new DS2ClientStatsMessageData("clientDS2/kilobytesTransmittedPerMinute", transmittedBytes / 1000d, DS2ClientStatsMessageOperation.RATE, "kB"),

                        new DS2ClientStatsMessageData("clientDS2/requestsPerMinute_" + relativePath, 1, DS2ClientStatsMessageOperation.RATE, "req"),
                        new DS2ClientStatsMessageData("clientDS2/averageRequestTime_" + relativePath, responseTime, DS2ClientStatsMessageOperation.RATE_AVERAGE, "ms"),
                        new DS2ClientStatsMessageData("clientDS2/maxRequestTime_" + relativePath, responseTime, DS2ClientStatsMessageOperation.RATE_MAX, "ms"),
                        new DS2ClientStatsMessageData("clientDS2/kilobytesReceivedPerMinute_" + relativePath, receivedBytes / 1000d, DS2ClientStatsMessageOperation.RATE, "kB"),
                        new DS2ClientStatsMessageData("clientDS2/kilobytesTransmittedPerMinute_" + relativePath, transmittedBytes / 1000d, DS2ClientStatsMessageOperation.RATE, "kB")
                    };

                    // Any exception from building the list or from the callback is swallowed
                    // below, so reporting can never turn a successful request into a failed one.
                    m_SendApiCallStatistics(statisticsData);
                }
                catch
                {
                    // No problem if it fails
                }
            }

            return result;
        }

        /// <summary>
        /// After this the HttpClient is disposed, so any later request fails.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Passing false releases nothing; the HttpClient is the only resource released here.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_HttpClient.Dispose();
            }
        }



        /// <summary>
        /// Returns the parsed response as it is. Most methods below instead pass it to a
        /// constructor of their own response type.
        /// </summary>
        public async Task<AuthResponse> AuthenticateAsync(AuthRequest request)
        {
            var resp = await ExecuteRequestAsync<AuthResponse, AuthRequest>(request, "/admin/json/get/authenticate");
            return resp;
        }

        /// <summary>
        /// Posts to a separate route from plain authentication and, like it, returns the parsed
        /// response without wrapping.
        /// </summary>
        public async Task<AuthImpersonResponse> AuthenticateImpersonAsync(AuthImpersonRequest request)
        {
            var resp = await ExecuteRequestAsync<AuthImpersonResponse, AuthImpersonRequest>(request, "/admin/json/get/authenticateImperson");
            return resp;
        }

        /// <summary>
        /// The parsed result goes into LogoutResponse's constructor. Nearly every method below
        /// follows the same pattern.
        /// </summary>
        public async Task<LogoutResponse> LogoutAsync(LogoutRequest request)
        {
            var resp = await ExecuteRequestAsync<LogoutResponse, LogoutRequest>(request, "/admin/json/get/logout");
            return new LogoutResponse(resp);
        }

        /// <summary>
        /// Passes debugWrite on to the inner calls, so a caller sees 'Client 1.1', 'Client R.1',
        /// 'Client 2.1', 'Client 2.2', 'Client R.2', 'Client R.3', 'Client R.4', 'Client 2.3',
        /// 'Client 2.4' and finally 'Client 1.2'.
        /// </summary>
        public async Task<GetTokenInfoResponse> GetTokenInfoAsync(GetTokenInfoRequest request, Action<string> debugWrite = null)
        {
            if (debugWrite != null)
                debugWrite("Client 1.1");

            var resp = await ExecuteRequestAsync<GetTokenInfoResponse, GetTokenInfoRequest>(request, "/admin/json/get/tokenInfo", debugWrite);           

            if (debugWrite != null)
                debugWrite("Client 1.2");

            return new GetTokenInfoResponse(resp);
        }

        /// <summary>
        /// Passes debugWrite only to the inner calls, so just the 'Client R.x' and 'Client 2.x'
        /// markers appear, with none from this method itself.
        /// </summary>
        public async Task<GetBatchTokenInfoResponse> GetBatchTokenInfoAsync(GetBatchTokenInfoRequest request, Action<string> debugWrite = null)
        {
            var resp = await ExecuteRequestAsync<GetBatchTokenInfoResponse, GetBatchTokenInfoRequest>(request, "/admin/json/get/batchTokenInfo", debugWrite);
            return new GetBatchTokenInfoResponse(resp);
        }




        /// <summary>
        /// Phase 1 and phase 2 of a password reset are separate POSTs. The client keeps no state
        /// between calls, so anything linking the two phases has to travel in the requests.
        /// </summary>
        public async Task<ResetPassword_phase1_Response> ResetPassword_phase1_Async(ResetPassword_phase1_Request request)
        {
            var resp = await ExecuteRequestAsync<ResetPassword_phase1_Response, ResetPassword_phase1_Request>(request, "/admin/json/set/resetPassword_phase1");
            return new ResetPassword_phase1_Response(resp);
        }

        public async Task<ResetPassword_phase2_Response> ResetPassword_phase2_Async(ResetPassword_phase2_Request request)
        { 
            var resp = await ExecuteRequestAsync<ResetPassword_phase2_Response, ResetPassword_phase2_Request>(request, "/admin/json/set/resetPassword_phase2");
            return new ResetPassword_phase2_Response(resp);
        }





        /// <summary>
        /// Routes follow '/admin/json/' plus get, set or delete and a resource name. Each route
        /// string also becomes the suffix of its per-route statistics names.
        /// </summary>
        public async Task<GetUserDevicesResponse> GetUserDevicesAsync(GetUserDevicesRequest request)
        {
            var resp = await ExecuteRequestAsync<GetUserDevicesResponse, GetUserDevicesRequest>(request, "/admin/json/get/userDevices");
            return new GetUserDevicesResponse(resp);
        }

        /// <summary>
        /// Both set and delete of a device use the 'device' resource name under different verbs, so
        /// they are counted under separate statistics names.
        /// </summary>
        public async Task<SetDeviceResponse> SetDeviceAsync(SetDeviceRequest request)
        {
            var resp = await ExecuteRequestAsync<SetDeviceResponse, SetDeviceRequest>(request, "/admin/json/set/device");
            return new SetDeviceResponse(resp);
        }

        public async Task<DeleteDeviceResponse> DeleteDeviceAsync(DeleteDeviceRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteDeviceResponse, DeleteDeviceRequest>(request, "/admin/json/delete/device");
            return new DeleteDeviceResponse(resp);
        }



        /// <summary>
        /// Read and write of a domain share the resource name 'domain' under the get and set
        /// prefixes.
        /// </summary>
        public async Task<GetDomainInfoResponse> GetDomainInfoAsync(GetDomainInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<GetDomainInfoResponse, GetDomainInfoRequest>(request, "/admin/json/get/domain");
            return new GetDomainInfoResponse(resp);
        }

        public async Task<SetDomainResponse> SetDomainAsync(SetDomainRequest request)
        {
            var resp = await ExecuteRequestAsync<SetDomainResponse, SetDomainRequest>(request, "/admin/json/set/domain");
            return new SetDomainResponse(resp);
        }

        /// <summary>
        /// Each of these external-listing methods forwards debugWrite without writing markers of
        /// its own. The Ver2 method below has its own route and request and response types.
        /// </summary>
        public async Task<GetDomainExternalUsersResponse> GetDomainExternalUsersAsync(GetDomainExternalUsersRequest request, Action<string> debugWrite = null)
        {
            var resp = await ExecuteRequestAsync<GetDomainExternalUsersResponse, GetDomainExternalUsersRequest>(request, "/admin/json/get/domainExternalUsers", debugWrite);
            return new GetDomainExternalUsersResponse(resp);
        }

        public async Task<GetDomainExternalUsersVer2Response> GetDomainExternalUsersVer2Async(GetDomainExternalUsersVer2Request request, Action<string> debugWrite = null)
        {
            var resp = await ExecuteRequestAsync<GetDomainExternalUsersVer2Response, GetDomainExternalUsersVer2Request>(request, "/admin/json/get/domainExternalUsersVer2", debugWrite);
            return new GetDomainExternalUsersVer2Response(resp);
        }

        public async Task<GetDomainExternalGroupsResponse> GetDomainExternalGroupsAsync(GetDomainExternalGroupsRequest request, Action<string> debugWrite = null)
        {
            var resp = await ExecuteRequestAsync<GetDomainExternalGroupsResponse, GetDomainExternalGroupsRequest>(request, "/admin/json/get/domainExternalGroups", debugWrite);
            return new GetDomainExternalGroupsResponse(resp);
        }



        /// <summary>
        /// Like the password reset, domain registration is split into two separate POSTs with no
        /// client-side state between them.
        /// </summary>
        public async Task<RegisterDomain_phase1_Response> RegisterDomain_phase1_Async(RegisterDomain_phase1_Request request)
        {
            var resp = await ExecuteRequestAsync<RegisterDomain_phase1_Response, RegisterDomain_phase1_Request>(request, "/admin/json/set/registerDomain_phase1");
            return new RegisterDomain_phase1_Response(resp);
        }

       
        public async Task<RegisterDomain_phase2_Response> RegisterDomain_phase2_Async(RegisterDomain_phase2_Request request)
        {
            var resp = await ExecuteRequestAsync<ResetPassword_phase2_Response, RegisterDomain_phase2_Request>(request, "/admin/json/set/registerDomain_phase2");
            return new RegisterDomain_phase2_Response(resp);
        }



        /// <summary>
        /// Uses the delete prefix; the call returns only what the server reports in the response.
        /// </summary>
        public async Task<DeleteDomainResponse> DeleteDomainAsync(DeleteDomainRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteDomainResponse, DeleteDomainRequest>(request, "/admin/json/delete/domain");
            return new DeleteDomainResponse(resp);
        }






        /// <summary>
        /// Contact and address info each have a set and a delete route, each with its own request
        /// and response types.
        /// </summary>
        public async Task<SetContactInfoResponse> SetContactInfoAsync(SetContactInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<SetContactInfoResponse, SetContactInfoRequest>(request, "/admin/json/set/contact");
            return new SetContactInfoResponse(resp);
        }

        public async Task<DeleteContactInfoResponse> DeleteContactInfoAsync(DeleteContactInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteContactInfoResponse, DeleteContactInfoRequest>(request, "/admin/json/delete/contact");
            return new DeleteContactInfoResponse(resp);
        }


        public async Task<SetAddressInfoResponse> SetAddressInfoAsync(SetAddressInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<SetAddressInfoResponse, SetAddressInfoRequest>(request, "/admin/json/set/address");
            return new SetAddressInfoResponse(resp);
        }

        public async Task<DeleteAddressInfoResponse> DeleteAddressInfoAsync(DeleteAddressInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteAddressInfoResponse, DeleteAddressInfoRequest>(request, "/admin/json/delete/address");
            return new DeleteAddressInfoResponse(resp);
        }








        /// <summary>
        /// The LinkCode variant below posts to a separate route with a separate request type.
        /// </summary>
        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(GetDomainDefaultSettingRequest request)
        {
            var resp = await ExecuteRequestAsync<GetDomainDefaultSettingResponse, GetDomainDefaultSettingRequest>(request, "/admin/json/get/domainDefaultSetting");
            return new GetDomainDefaultSettingResponse(resp);
        }



        public async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> GetDomainDefaultSettingBasedOnLinkCodeAsync(GetDomainDefaultSettingBasedOnLinkCodeRequest request)
        {
            var resp = await ExecuteRequestAsync<GetDomainDefaultSettingBasedOnLinkCodeResponse, GetDomainDefaultSettingBasedOnLinkCodeRequest>(request, "/admin/json/get/domainDefaultSettingBasedOnLinkCode");
            return new GetDomainDefaultSettingBasedOnLinkCodeResponse(resp);
        }


        public async Task<SetDomainDefaultSettingResponse> SetDomainDefaultSettingAsync(SetDomainDefaultSettingRequest request)
        {
            var resp = await ExecuteRequestAsync<SetDomainDefaultSettingResponse, SetDomainDefaultSettingRequest>(request, "/admin/json/set/domainDefaultSetting");
            return new SetDomainDefaultSettingResponse(resp);
        }


        /// <summary>
        /// Read-only route under the get prefix that returns the default domain name.
        /// </summary>
        public async Task<GetDefaultDomainNameResponse> GetDefaultDomainNameAsync(GetDefaultDomainNameRequest request)
        {
            var resp = await ExecuteRequestAsync<GetDefaultDomainNameResponse, GetDefaultDomainNameRequest>(request, "/admin/json/get/defaultDomainName");
            return new GetDefaultDomainNameResponse(resp);
        }



        /// <summary>
        /// Reading and writing system limits use the same resource name under the get and set
        /// prefixes.
        /// </summary>
        public async Task<GetSystemLimitsResponse> GetSystemLimitsAsync(GetSystemLimitsRequest request)
        {
            var resp = await ExecuteRequestAsync<GetSystemLimitsResponse, GetSystemLimitsRequest>(request, "/admin/json/get/systemLimits");
            return new GetSystemLimitsResponse(resp);
        }


        public async Task<SetSystemLimitsResponse> SetSystemLimitsAsync(SetSystemLimitsRequest request)
        {
            var resp = await ExecuteRequestAsync<SetSystemLimitsResponse, SetSystemLimitsRequest>(request, "/admin/json/set/systemLimits");
            return new SetSystemLimitsResponse(resp);
        }




        /// <summary>
        /// Group create-or-update and delete routes mirror the user routes further down.
        /// </summary>
        public async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<GetGroupInfoResponse, GetGroupInfoRequest>(request, "/admin/json/get/group");
            return new GetGroupInfoResponse(resp);
        }

        public async Task<SetGroupResponse> SetGroupAsync(SetGroupRequest request)
        {
            var resp = await ExecuteRequestAsync<SetGroupResponse, SetGroupRequest>(request, "/admin/json/set/group");
            return new SetGroupResponse(resp);
        }

        public async Task<DeleteGroupResponse> DeleteGroupAsync(DeleteGroupRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteGroupResponse, DeleteGroupRequest>(request, "/admin/json/delete/group");
            return new DeleteGroupResponse(resp);
        }



        /// <summary>
        /// Membership is read and written as a whole through the groupUsersAndGroups routes; the
        /// assign and remove methods below post single changes.
        /// </summary>
        public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest request)
        {
            var resp = await ExecuteRequestAsync<GetGroupUsersAndGroupsResponse, GetGroupUsersAndGroupsRequest>(request, "/admin/json/get/groupUsersAndGroups");
            return new GetGroupUsersAndGroupsResponse(resp);
        }

        public async Task<SetGroupUsersAndGroupsResponse> SetGroupUsersAndGroupsAsync(SetGroupUsersAndGroupsRequest request)
        {
            var resp = await ExecuteRequestAsync<SetGroupUsersAndGroupsResponse, SetGroupUsersAndGroupsRequest>(request, "/admin/json/set/groupUsersAndGroups");
            return new SetGroupUsersAndGroupsResponse(resp);
        }

        public async Task<AssignGroupToGroupResponse> AssignGroupToGroupAsync(AssignGroupToGroupRequest request)
        {
            var resp = await ExecuteRequestAsync<AssignGroupToGroupResponse, AssignGroupToGroupRequest>(request, "/admin/json/set/assignGroupToGroup");
            return new AssignGroupToGroupResponse(resp);
        }

        public async Task<MoveGroupToAnotherDomainResponse> MoveGroupToAnotherDomainAsync(MoveGroupToAnotherDomainRequest request)
        {
            var resp = await ExecuteRequestAsync<MoveGroupToAnotherDomainResponse, MoveGroupToAnotherDomainRequest>(request, "/admin/json/set/moveGroupToAnotherDomain");
            return new MoveGroupToAnotherDomainResponse(resp);
        }

        public async Task<RemoveGroupFromGroupResponse> RemoveGroupFromGroupAsync(RemoveGroupFromGroupRequest request)
        {
            var resp = await ExecuteRequestAsync<RemoveGroupFromGroupResponse, RemoveGroupFromGroupRequest>(request, "/admin/json/set/removeGroupFromGroup");
            return new RemoveGroupFromGroupResponse(resp);
        }


        /// <summary>
        /// Group permission methods post to the set prefix, including removal, instead of the
        /// delete prefix.
        /// </summary>
        public async Task<AddGroupPermissionResponse> AddGroupPermissionAsync(AddGroupPermissionRequest request)
        {
            var resp = await ExecuteRequestAsync<AddGroupPermissionResponse, AddGroupPermissionRequest>(request, "/admin/json/set/addGroupPermission");
            return new AddGroupPermissionResponse(resp);
        }

        public async Task<RemoveGroupPermissionResponse> RemoveGroupPermissionAsync(RemoveGroupPermissionRequest request)
        {
            var resp = await ExecuteRequestAsync<RemoveGroupPermissionResponse, RemoveGroupPermissionRequest>(request, "/admin/json/set/removeGroupPermission");
            return new RemoveGroupPermissionResponse(resp);
        }

        public async Task<ChangeGroupsPermissionResponse> ChangeGroupsPermissionAsync(ChangeGroupsPermissionRequest request)
        {
            var resp = await ExecuteRequestAsync<ChangeGroupsPermissionResponse, ChangeGroupsPermissionRequest>(request, "/admin/json/set/changeGroupsPermission");
            return new ChangeGroupsPermissionResponse(resp);
        }




        /// <summary>
        /// Returns the parsed response directly, like the authenticate methods. This is a full HTTP
        /// round trip, unlike CheckServerListens, which only opens a TCP connection.
        /// </summary>
        public async Task<PingResponse> PingAsync(PingRequest request)
        {
            var resp = await ExecuteRequestAsync<PingResponse,PingRequest>(request, "/admin/json/ping");
            return resp;
        }

        /// <summary>
        /// Single POST to the isChange route; the response type carries whatever the server
        /// reports.
        /// </summary>
        public async Task<GetIsChangeResponse> GetIsChangeAsync(GetIsChangeRequest request)
        {
            var resp = await ExecuteRequestAsync<GetIsChangeResponse, GetIsChangeRequest>(request, "/admin/json/get/isChange");
            return new GetIsChangeResponse(resp);
        }






        public async Task<GetUserBaseInfoResponse> GetUserBaseInfoAsync(GetUserBaseInfoRequest request)
        {
            var resp = await ExecuteRequestAsync<GetUserBaseInfoResponse, GetUserBaseInfoRequest>(request, "/admin/json/get/user");
            return new GetUserBaseInfoResponse(resp);
        }

        /// <summary>
        /// Writes ' 1' before and ' 1.2' after the inner 'Client R.x' and 'Client 2.x' markers,
        /// without the 'Client' prefix that GetTokenInfoAsync uses.
        /// </summary>
        public async Task<GetUserFullInfoResponse> GetUserFullInfoAsync(GetUserFullInfoRequest request, Action<string> debugWrite = null)
        {
            if (debugWrite != null)
                debugWrite(" 1");

            var resp = await ExecuteRequestAsync<GetUserFullInfoResponse, GetUserFullInfoRequest>(request, "/admin/json/get/userFull", debugWrite);            

            if (debugWrite != null)
                debugWrite(" 1.2");

            return new GetUserFullInfoResponse(resp);
        }


        /// <summary>
        /// Shares the route name 'user' with GetUserBaseInfoAsync under the set prefix, while full
        /// info uses 'userFull'.
        /// </summary>
        public async Task<SetUserResponse> SetUserAsync(SetUserRequest request)
        {
            var resp = await ExecuteRequestAsync<SetUserResponse, SetUserRequest>(request, "/admin/json/set/user");
            return new SetUserResponse(resp);
        }


        public async Task<DeleteUserResponse> DeleteUserAsync(DeleteUserRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteUserResponse, DeleteUserRequest>(request, "/admin/json/delete/user");
            return new DeleteUserResponse(resp);
        }





        /// <summary>
        /// Metadata has only set and delete routes here; no get method is defined for it.
        /// </summary>
        public async Task<SetMetadataResponse> SetMetadataAsync(SetMetadataRequest request)
        {
            var resp = await ExecuteRequestAsync<SetMetadataResponse, SetMetadataRequest>(request, "/admin/json/set/metadata");
            return new SetMetadataResponse(resp);
        }

        public async Task<DeleteMetadataResponse> DeleteMetadataAsync(DeleteMetadataRequest request)
        {
            var resp = await ExecuteRequestAsync<DeleteMetadataResponse, DeleteMetadataRequest>(request, "/admin/json/delete/metadata");
            return new DeleteMetadataResponse(resp);
        }






        /// <summary>
        /// Group and user moves between domains use parallel routes, 'moveGroupToAnotherDomain' and
        /// 'moveUserToAnotherDomain'.
        /// </summary>
        public async Task<MoveUserToAnotherDomainResponse> MoveUserToAnotherDomainAsync(MoveUserToAnotherDomainRequest request)
        {
            var resp = await ExecuteRequestAsync<MoveUserToAnotherDomainResponse, MoveUserToAnotherDomainRequest>(request, "/admin/json/set/moveUserToAnotherDomain");
            return new MoveUserToAnotherDomainResponse(resp);
        }


        public async Task<AssignUserToGroupResponse> AssignUserToGroupAsync(AssignUserToGroupRequest request)
        {
            var resp = await ExecuteRequestAsync<AssignUserToGroupResponse, AssignUserToGroupRequest>(request, "/admin/json/set/assignUserToGroup");
            return new AssignUserToGroupResponse(resp);
        }

        public async Task<RemoveUserFromGroupResponse> RemoveUserFromGroupAsync(RemoveUserFromGroupRequest request)
        {
            var resp = await ExecuteRequestAsync<RemoveUserFromGroupResponse, RemoveUserFromGroupRequest>(request, "/admin/json/set/removeUserFromGroup");
            return new RemoveUserFromGroupResponse(resp);
        }



        /// <summary>
        /// User permission routes mirror the group ones above and also use the set prefix for
        /// removal.
        /// </summary>
        public async Task<AddUserPermissionResponse> AddUserPermissionAsync(AddUserPermissionRequest request)
        {
            var resp = await ExecuteRequestAsync<AddUserPermissionResponse, AddUserPermissionRequest>(request, "/admin/json/set/addUserPermission");
            return new AddUserPermissionResponse(resp);
        }

        public async Task<RemoveUserPermissionResponse> RemoveUserPermissionAsync(RemoveUserPermissionRequest request)
        {
            var resp = await ExecuteRequestAsync<RemoveUserPermissionResponse, RemoveUserPermissionRequest>(request, "/admin/json/set/removeUserPermission");
            return new RemoveUserPermissionResponse(resp);
        }

        public async Task<ChangeUsersPermissionResponse> ChangeUsersPermissionAsync(ChangeUsersPermissionRequest request)
        {
            var resp = await ExecuteRequestAsync<ChangeUsersPermissionResponse, ChangeUsersPermissionRequest>(request, "/admin/json/set/changeUsersPermission");
            return new ChangeUsersPermissionResponse(resp);
        }



        /// <summary>
        /// Adding to, changing the role in and removing from a domain all use the set prefix, each
        /// with its own route name.
        /// </summary>
        public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest request)
        {
            var resp = await ExecuteRequestAsync<AddUserToDomainResponse, AddUserToDomainRequest>(request, "/admin/json/set/addUserToDomain");
            return new AddUserToDomainResponse(resp);
        }

        public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest request)
        {
            var resp = await ExecuteRequestAsync<ChangeUserDomainRoleResponse, ChangeUserDomainRoleRequest>(request, "/admin/json/set/changeUserDomainRole");
            return new ChangeUserDomainRoleResponse(resp);
        }

        public async Task<RemoveUserFromDomainResponse> RemoveUserFromDomainAsync(RemoveUserFromDomainRequest request)
        {
            var resp = await ExecuteRequestAsync<RemoveUserFromDomainResponse, RemoveUserFromDomainRequest>(request, "/admin/json/set/removeUserFromDomain");
            return new RemoveUserFromDomainResponse(resp);
        }
    }
}
