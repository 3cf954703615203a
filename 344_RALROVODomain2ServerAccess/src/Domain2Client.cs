/*
 * Sends administrative commands to a remote server as HTTP POST requests with JSON bodies and
 * turns the JSON replies into typed response objects. Each public API method names one endpoint
 * path and calls the two-type-parameter ExecuteRequestAsync. That method builds a serializer and a
 * deserializer for the request and response types and hands them to the lower-level
 * ExecuteRequestAsync, which does the POST through the shared HttpClient. Every call resolves its
 * path against the base URI fixed in the constructor. An optional debugWrite callback is threaded
 * through the whole chain so a caller can see how far a request got.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.RemoteData;
using Newtonsoft.Json.Linq;

using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;


namespace RALROVO.Domain2.ServerAccess
{
    /// <summary>
    /// Owns one HttpClient for its whole lifetime, so it must be disposed to release it. Its
    /// methods touch only that client and the base URI, which are set once in the constructor and
    /// never reassigned.
    /// </summary>
    public class Domain2Client : IDisposable
    {
        /// <summary>
        /// Shared by every request from this instance and disposed only in Dispose(bool) when
        /// disposing is true; any call after Dispose reaches a disposed HttpClient.
        /// </summary>
        HttpClient m_HttpClient;
        /// <summary>
        /// Always ends in exactly one slash because the constructor normalizes it; only the host
        /// and port are read directly, by CheckServerListens.
        /// </summary>
        Uri m_BaseUri;

        #region API
        /// <summary>
        /// Most API methods follow this shape: deserialize into the response type, then pass that
        /// object to the response type's constructor and return the new instance. All endpoints,
        /// including the "get" ones, are reached by POST with a JSON body.
        /// </summary>
        public async Task<GetUserDevicesResponse> GetUserDevicesAsync(GetUserDevicesRequest request)
        {
            return new GetUserDevicesResponse(await ExecuteRequestAsync<GetUserDevicesResponse, GetUserDevicesRequest>(request,
                "/admin/json/get/userDevices"));
        }

		public async Task<SetDeviceResponse> SetDeviceAsync(SetDeviceRequest request)
		{
			return new SetDeviceResponse(await ExecuteRequestAsync<SetDeviceResponse, SetDeviceRequest>(request, "/admin/json/set/device"));
		}

		public async Task<DeleteDeviceResponse> DeleteDeviceAsync(DeleteDeviceRequest request)
		{
			return new DeleteDeviceResponse(await ExecuteRequestAsync<DeleteDeviceResponse, DeleteDeviceRequest>(request, "/admin/json/delete/device"));
		}

        public async Task<PingResponse> PingAsync(PingRequest request)
        {
            // Unlike most methods, this returns the deserialized object itself rather than passing
            // it to a PingResponse constructor; AuthenticateAsync and AuthenticateImpersonAsync do
            // the same.
            return await ExecuteRequestAsync<PingResponse, PingRequest>(request, "/admin/json/ping");
        }

        public async Task<GetIsChangeResponse> GetUserBaseInfoAsync(GetIsChangeRequest request)
        {
            return new GetIsChangeResponse(await ExecuteRequestAsync<GetIsChangeResponse, GetIsChangeRequest>(request, "/admin/json/get/isChange"));
        }

        public async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest request)
        {
            return new GetGroupInfoResponse(await ExecuteRequestAsync<GetGroupInfoResponse, GetGroupInfoRequest>(request, "/admin/json/get/group"));
        }

        public async Task<SetGroupResponse> SetGroupAsync(SetGroupRequest request)
        {
            return new SetGroupResponse(await ExecuteRequestAsync<SetGroupResponse, SetGroupRequest>(request, "/admin/json/set/group"));
        }

        public async Task<DeleteGroupResponse> DeleteGroupAsync(DeleteGroupRequest request)
        {
            return new DeleteGroupResponse(await ExecuteRequestAsync<DeleteGroupResponse, DeleteGroupRequest>(request, "/admin/json/delete/group"));
        }

        public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest request)
        {
            return new GetGroupUsersAndGroupsResponse(await ExecuteRequestAsync<GetGroupUsersAndGroupsResponse, GetGroupUsersAndGroupsRequest>(request, "/admin/json/get/groupUsersAndGroups"));
        }
        public async Task<SetGroupUsersAndGroupsResponse> SetGroupUsersAndGroupsAsync(SetGroupUsersAndGroupsRequest request)
        {
            return new SetGroupUsersAndGroupsResponse(await ExecuteRequestAsync<SetGroupUsersAndGroupsResponse, SetGroupUsersAndGroupsRequest>(request, "/admin/json/set/groupUsersAndGroups"));
        }

        public async Task<AssignGroupToGroupResponse> AssignGroupToGroupAsync(AssignGroupToGroupRequest request)
        {
            return new AssignGroupToGroupResponse(await ExecuteRequestAsync<AssignGroupToGroupResponse, AssignGroupToGroupRequest>(request, "/admin/json/set/assignGroupToGroup"));
        }
        public async Task<MoveGroupToAnotherDomainResponse> MoveGroupToAnotherDomainAsync(MoveGroupToAnotherDomainRequest request)
        {
            return new MoveGroupToAnotherDomainResponse(await ExecuteRequestAsync<MoveGroupToAnotherDomainResponse, MoveGroupToAnotherDomainRequest>(request, "/admin/json/set/moveGroupToAnotherDomain"));
        }
        public async Task<RemoveGroupFromGroupResponse> RemoveGroupFromGroupAsync(RemoveGroupFromGroupRequest request)
        {
            return new RemoveGroupFromGroupResponse(await ExecuteRequestAsync<RemoveGroupFromGroupResponse, RemoveGroupFromGroupRequest>(request, "/admin/json/set/removeGroupFromGroup"));
        }
        public async Task<AddGroupPermissionResponse> AddGroupPermissionAsync(AddGroupPermissionRequest request)
        {
            return new AddGroupPermissionResponse(await ExecuteRequestAsync<AddGroupPermissionResponse, AddGroupPermissionRequest>(request, "/admin/json/set/addGroupPermission"));
        }
        public async Task<RemoveGroupPermissionResponse> RemoveGroupPermissionAsync(RemoveGroupPermissionRequest request)
        {
            return new RemoveGroupPermissionResponse(await ExecuteRequestAsync<RemoveGroupPermissionResponse, RemoveGroupPermissionRequest>(request, "/admin/json/set/removeGroupPermission"));
        }
        public async Task<ChangeGroupsPermissionResponse> ChangeGroupsPermissionAsync(ChangeGroupsPermissionRequest request)
        {
            return new ChangeGroupsPermissionResponse(await ExecuteRequestAsync<ChangeGroupsPermissionResponse, ChangeGroupsPermissionRequest>(request, "/admin/json/set/changeGroupsPermission"));
        }
        public async Task<GetUserBaseInfoResponse> GetUserBaseInfoAsync(GetUserBaseInfoRequest request)
        {
            return new GetUserBaseInfoResponse(await ExecuteRequestAsync<GetUserBaseInfoResponse, GetUserBaseInfoRequest>(request, "/admin/json/get/user"));
        }

        /// <summary>
        /// Same as the other wrappers, except that the optional callback receives " 1" before the
        /// request and " 1.2" after it, and is also passed down so the lower layers can report
        /// their own steps.
        /// </summary>
        public async Task<GetUserFullInfoResponse> GetUserFullInfoAsync(GetUserFullInfoRequest request, Action<string> debugWrite = null)
        {
            if (debugWrite != null)
                debugWrite(" 1");

            // Passing debugWrite here is what makes the "Client 2.x" and "Client R.x" markers
            // appear between " 1" and " 1.2".
            var rez = await ExecuteRequestAsync<GetUserFullInfoResponse, GetUserFullInfoRequest>(request, "/admin/json/get/userFull", debugWrite);
            
            if (debugWrite != null)
                debugWrite(" 1.2");
            return new GetUserFullInfoResponse(rez);
        }

		public async Task<SetUserResponse> SetUserAsync(SetUserRequest request)
		{
			return new SetUserResponse(await ExecuteRequestAsync<SetUserResponse, SetUserRequest>(request, "/admin/json/set/user"));
		}

		public async Task<DeleteUserResponse> DeleteUserAsync(DeleteUserRequest request)
		{
			return new DeleteUserResponse(await ExecuteRequestAsync<DeleteUserResponse, DeleteUserRequest>(request, "/admin/json/delete/user"));
		}

        public async Task<SetMetadataResponse> SetMetadataAsync(SetMetadataRequest request)
        {
            return new SetMetadataResponse(await ExecuteRequestAsync<SetMetadataResponse, SetMetadataRequest>(request, "/admin/json/set/metadata"));
        }
        public async Task<DeleteMetadataResponse> DeleteMetadataAsync(DeleteMetadataRequest request)
        {
            return new DeleteMetadataResponse(await ExecuteRequestAsync<DeleteMetadataResponse, DeleteMetadataRequest>(request, "/admin/json/delete/metadata"));
        }
        public async Task<MoveUserToAnotherDomainResponse> MoveUserToAnotherDomainAsync(MoveUserToAnotherDomainRequest request)
        {
            return new MoveUserToAnotherDomainResponse(await ExecuteRequestAsync<MoveUserToAnotherDomainResponse, MoveUserToAnotherDomainRequest>(request, "/admin/json/set/moveUserToAnotherDomain"));
        }
        public async Task<AssignUserToGroupResponse> AssignUserToGroupAsync(AssignUserToGroupRequest request)
        {
            return new AssignUserToGroupResponse(await ExecuteRequestAsync<AssignUserToGroupResponse, AssignUserToGroupRequest>(request, "/admin/json/set/assignUserToGroup"));
        }
        public async Task<RemoveUserFromGroupResponse> RemoveUserFromGroupAsync(RemoveUserFromGroupRequest request)
        {
            return new RemoveUserFromGroupResponse(await ExecuteRequestAsync<RemoveUserFromGroupResponse, RemoveUserFromGroupRequest>(request, "/admin/json/set/removeUserFromGroup"));
        }
        public async Task<AddUserPermissionResponse> AddUserPermissionAsync(AddUserPermissionRequest request)
        {
            return new AddUserPermissionResponse(await ExecuteRequestAsync<AddUserPermissionResponse, AddUserPermissionRequest>(request, "/admin/json/set/addUserPermission"));
        }
        public async Task<RemoveUserPermissionResponse> RemoveUserPermissionAsync(RemoveUserPermissionRequest request)
        {
            return new RemoveUserPermissionResponse(await ExecuteRequestAsync<RemoveUserPermissionResponse, RemoveUserPermissionRequest>(request, "/admin/json/set/removeUserPermission"));
        }
        public async Task<ChangeUsersPermissionResponse> ChangeUsersPermissionAsync(ChangeUsersPermissionRequest request)
        {
            return new ChangeUsersPermissionResponse(await ExecuteRequestAsync<ChangeUsersPermissionResponse, ChangeUsersPermissionRequest>(request, "/admin/json/set/changeUsersPermission"));
        }

		public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest request)
		{
			return new AddUserToDomainResponse(await ExecuteRequestAsync<AddUserToDomainResponse, AddUserToDomainRequest>(request, "/admin/json/set/addUserToDomain"));
		}

		public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest request)
		{
			return new ChangeUserDomainRoleResponse(await ExecuteRequestAsync<ChangeUserDomainRoleResponse, ChangeUserDomainRoleRequest>(request, "/admin/json/set/changeUserDomainRole"));
		}


        public async Task<RemoveUserFromDomainResponse> RemoveUserFromDomainAsync(RemoveUserFromDomainRequest request)
        {
            return new RemoveUserFromDomainResponse(await ExecuteRequestAsync<RemoveUserFromDomainResponse, RemoveUserFromDomainRequest>(request, "/admin/json/set/removeUserFromDomain"));
        }

        public async Task<GetDomainInfoResponse> GetDomainInfoAsync(GetDomainInfoRequest request)
        {
            return new GetDomainInfoResponse(await ExecuteRequestAsync<GetDomainInfoResponse, GetDomainInfoRequest>(request, "/admin/json/get/domain"));
        }

		public async Task<SetDomainResponse> SetDomainAsync(SetDomainRequest request)
		{
			return new SetDomainResponse(await ExecuteRequestAsync<SetDomainResponse, SetDomainRequest>(request, "/admin/json/set/domain"));
		}

        public async Task<RegisterDomain_phase1_Response> RegisterDomain_phase1_Async(RegisterDomain_phase1_Request request)
        {
            return new RegisterDomain_phase1_Response(await ExecuteRequestAsync<RegisterDomain_phase1_Response, RegisterDomain_phase1_Request>(request, "/admin/json/set/registerDomain_phase1"));
        }

        public async Task<RegisterDomain_phase2_Response> RegisterDomain_phase2_Async(RegisterDomain_phase2_Request request)
        {
            return new RegisterDomain_phase2_Response(await ExecuteRequestAsync<ResetPassword_phase2_Response, RegisterDomain_phase2_Request>(request, "/admin/json/set/registerDomain_phase2"));
        }
        public async Task<DeleteDomainResponse> DeleteDomainAsync(DeleteDomainRequest request)
        {
            return new DeleteDomainResponse(await ExecuteRequestAsync<DeleteDomainResponse, DeleteDomainRequest>(request, "/admin/json/delete/domain"));
        }  

		public async Task<SetContactInfoResponse> SetContactInfoAsync(SetContactInfoRequest request)
		{
			return new SetContactInfoResponse(await ExecuteRequestAsync<SetContactInfoResponse, SetContactInfoRequest>(request, "/admin/json/set/contact"));
		}

		public async Task<DeleteContactInfoResponse> DeleteContactInfoAsync(DeleteContactInfoRequest request)
		{
			return new DeleteContactInfoResponse(await ExecuteRequestAsync<DeleteContactInfoResponse, DeleteContactInfoRequest>(request, "/admin/json/delete/contact"));
		}


		public async Task<SetAddressInfoResponse> SetAddressInfoAsync(SetAddressInfoRequest request)
		{
			return new SetAddressInfoResponse(await ExecuteRequestAsync<SetAddressInfoResponse, SetAddressInfoRequest>(request, "/admin/json/set/address"));
		}

		public async Task<DeleteAddressInfoResponse> DeleteAddressInfoAsync(DeleteAddressInfoRequest request)
		{
			return new DeleteAddressInfoResponse(await ExecuteRequestAsync<DeleteAddressInfoResponse, DeleteAddressInfoRequest>(request, "/admin/json/delete/address"));
		}

        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(GetDomainDefaultSettingRequest request)
        {
            return new GetDomainDefaultSettingResponse(await ExecuteRequestAsync<GetDomainDefaultSettingResponse, GetDomainDefaultSettingRequest>(request, "/admin/json/get/domainDefaultSetting"));
        }

        public async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> GetDomainDefaultSettingBasedOnLinkCodeAsync(GetDomainDefaultSettingBasedOnLinkCodeRequest request)
        {
            return new GetDomainDefaultSettingBasedOnLinkCodeResponse(await ExecuteRequestAsync<GetDomainDefaultSettingBasedOnLinkCodeResponse, GetDomainDefaultSettingBasedOnLinkCodeRequest>(request, "/admin/json/get/domainDefaultSettingBasedOnLinkCode"));
        }
        public async Task<GetDefaultDomainNameResponse> GetDefaultDomainNameAsync(GetDefaultDomainNameRequest request)
        {
            return new GetDefaultDomainNameResponse(await ExecuteRequestAsync<GetDefaultDomainNameResponse, GetDefaultDomainNameRequest>(request, "/admin/json/get/defaultDomainName"));
        }

        public async Task<SetDomainDefaultSettingResponse> SetDomainDefaultSettingAsync(SetDomainDefaultSettingRequest request)
        {
            return new SetDomainDefaultSettingResponse(await ExecuteRequestAsync<SetDomainDefaultSettingResponse, SetDomainDefaultSettingRequest>(request, "/admin/json/set/domainDefaultSetting"));
        }

        public async Task<GetSystemLimitsResponse> GetSystemLimitsAsync(GetSystemLimitsRequest request)
        {
            return new GetSystemLimitsResponse(await ExecuteRequestAsync<GetSystemLimitsResponse, GetSystemLimitsRequest>(request, "/admin/json/get/systemLimits"));
        }
        public async Task<SetSystemLimitsResponse> SetSystemLimitsAsync(SetSystemLimitsRequest request)
        {
            return new SetSystemLimitsResponse(await ExecuteRequestAsync<SetSystemLimitsResponse, SetSystemLimitsRequest>(request, "/admin/json/set/systemLimits"));
        }  

        /// <summary>
        /// The object returned is the one the deserializer built from the reply, with no extra
        /// wrapping step.
        /// </summary>
        public async Task<AuthResponse> AuthenticateAsync(AuthRequest request)
        {
            return await ExecuteRequestAsync<AuthResponse, AuthRequest>(request, "/admin/json/get/authenticate");
        }

        public async Task<AuthImpersonResponse> AuthenticateImpersonAsync(AuthImpersonRequest request)
        {
            return await ExecuteRequestAsync<AuthImpersonResponse, AuthImpersonRequest>(request, "/admin/json/get/authenticateImperson");
        }

        public async Task<LogoutResponse> LogoutAsync(LogoutRequest request)
        {
            return new LogoutResponse(await ExecuteRequestAsync<LogoutResponse, LogoutRequest>(request, "/admin/json/get/logout"));
        }

        /// <summary>
        /// With a callback, a successful call reports markers in this order: "Client 1.1", "Client
        /// R.1", "Client 2.1", "Client 2.2", "Client R.2", "Client R.3", "Client R.4", "Client
        /// 2.3", "Client 2.4", "Client 1.2". Any extra output from the JSON converters appears
        /// between the 2.x markers.
        /// </summary>
        public async Task<GetTokenInfoResponse> GetTokenInfoAsync(GetTokenInfoRequest request, Action<string> debugWrite = null)
        {
            if (debugWrite != null)
                debugWrite("Client 1.1");
            // If the POST or the deserialization throws, the exception propagates and "Client 1.2"
            // is never written. The last marker a caller sees therefore shows which step failed.
            var rez = await ExecuteRequestAsync<GetTokenInfoResponse, GetTokenInfoRequest>(request, "/admin/json/get/tokenInfo", debugWrite);
            if (debugWrite != null)
                debugWrite("Client 1.2");
            return new GetTokenInfoResponse(rez);
        }    

        public async Task<ResetPassword_phase1_Response> ResetPassword_phase1_Async(ResetPassword_phase1_Request request)
        {
            return new ResetPassword_phase1_Response(await ExecuteRequestAsync<ResetPassword_phase1_Response, ResetPassword_phase1_Request>(request, "/admin/json/set/resetPassword_phase1"));
        }
        public async Task<ResetPassword_phase2_Response> ResetPassword_phase2_Async(ResetPassword_phase2_Request request)
        {
            return new ResetPassword_phase2_Response(await ExecuteRequestAsync<ResetPassword_phase2_Response, ResetPassword_phase2_Request>(request, "/admin/json/set/resetPassword_phase2"));
        }      

        #endregion 

        #region Privat

        /// <summary>
        /// Creates the HttpClient and fixes the base URI; nothing contacts the server until a
        /// request or CheckServerListens is made.
        /// </summary>
        public Domain2Client(Uri baseUri)
        {
            m_HttpClient = new HttpClient();
            // Keeps the Connection header from asking the server to close the connection, so later
            // POSTs can reuse it.
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;
            string url = baseUri.AbsoluteUri.TrimEnd('/') + '/';
            m_BaseUri = new Uri(url);
        }

        /// <summary>
        /// Probes the server with a plain TCP connect to the base URI's host and port, separate
        /// from the HttpClient. Uri.Port supplies the scheme's default port when none is written,
        /// for example 80 for http.
        /// </summary>
        public bool CheckServerListens()
        {
            // The socket is IPv4-only. Connect resolves a host name first, and the using block
            // closes the socket whether the probe succeeds or throws.
            using (var testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                try
                {
                    testSocket.Connect(m_BaseUri.Host, m_BaseUri.Port);
                    return true;
                }
                catch (SocketException ex)
                {
                    // A refused connection means the host answered but nothing is listening on
                    // that port, so this is treated as a normal "no".
                    if (ex.SocketErrorCode == SocketError.ConnectionRefused)
                        return false;

                    // Other socket errors, such as an unreachable host or a timeout, are rethrown
                    // rather than reported as false.
                    throw;
                }
        }

        /// <summary>
        /// Adapts a typed request and response to the stream-based overload below. The serializer
        /// writes the request as UTF-8 JSON into the stream. The deserializer reads the whole
        /// stream back as UTF-8 JSON and converts it to TResp. A non-null deserializer is always
        /// supplied, so the overload's default(TResp) branch is never taken from here.
        /// </summary>
        Task<TResp> ExecuteRequestAsync<TResp, TReq>(TReq request, string relativePath, Action<string> debugWrite = null) 
            where TResp : ResponseMessageBase, new()
            where TReq  : RequestMessageBase
        {
            return ExecuteRequestAsync<TResp>(
                stream =>
                {
                    if (debugWrite != null)
                        debugWrite("Client 2.1");


                    // The request is first turned by its ObjectToJsonConverter extension into an
                    // object that JsonConvert then writes as a JSON string. debugWrite is passed
                    // along so the converter can report too.
                    var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(request.ObjectToJsonConverter(debugWrite));
                 
                    // The bytes are written without a byte-order mark, so the POST body starts
                    // directly with the JSON text.
                    byte[] buffer = Encoding.UTF8.GetBytes(serialized);
                    stream.Write(buffer, 0, buffer.Length);
                    
                    if (debugWrite != null)
                        debugWrite("Client 2.2");
                },
                "application/json",
                relativePath,
                stream =>
                {
                    if (debugWrite != null)
                        debugWrite("Client 2.3");
                    // ToArray copies the full contents whatever the stream position is, so the
                    // whole response body is decoded here. The body is parsed as a JSON object; a
                    // top-level array or scalar would not fit JObject.
                    var serialized = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(stream.ToArray()));
                    // Building the typed result from the parsed object is left to the
                    // JsonToObjectConverter extension for TResp.
                    var rez = serialized.JsonToObjectConverter<TResp>(debugWrite);
                    
                    if (debugWrite != null)
                        debugWrite("Client 2.4");
                    return rez;
                },
                debugWrite);
        }

        /// <summary>
        /// Runs one POST. It lets requestSerializer fill a memory stream, sends those bytes with
        /// the given content type, then reuses the same stream for the reply body and hands it to
        /// deserialize. The HTTP status code is not examined, so whatever body comes back, even
        /// from an error status, is what deserialize receives.
        /// </summary>
        async Task<TResp> ExecuteRequestAsync<TResp>(Action<MemoryStream> requestSerializer, 
            string contentType, string relativePath, Func<MemoryStream, TResp> deserialize, Action<string> debugWrite = null) 
            where TResp : ResponseMessageBase
        {
            // 1024 is only the starting capacity; the stream grows if the request or reply is
            // larger.
            using (var ms = new MemoryStream(1024))
            {
                if (debugWrite != null)
                    debugWrite("Client R.1");
                // This must finish before ToArray below, because the content is built from
                // whatever the stream holds at that moment.
                requestSerializer(ms);

                // ToArray gives the content its own copy of the request bytes, which is what
                // allows the stream to be emptied and reused for the reply.
                using (var content = new ByteArrayContent(ms.ToArray()))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                    if (debugWrite != null)
                        debugWrite("Client R.2");
                    // The relative path is resolved against m_BaseUri for each call; disposing the
                    // response also releases its content stream.
                    using (var result = await m_HttpClient.PostAsync(
                        new Uri(m_BaseUri, relativePath), content))
                    {
                        // Truncates the stream so the reply is not appended after the request
                        // bytes. For example, a 40-byte request followed by a 100-byte reply would
                        // otherwise leave 140 bytes for the deserializer.
                        ms.SetLength(0);

                        if (debugWrite != null)
                            debugWrite("Client R.3");
                        // Reads the reply body fully into memory before any parsing starts.
                        await result.Content.CopyToAsync(ms);
                        // Rewinds to the start so a deserializer that reads the stream
                        // sequentially sees the reply from its first byte.
                        ms.Position = 0;

                        // A null deserializer means the reply is read and then ignored.
                        if (deserialize != null)
                        {
                            if (debugWrite != null)
                                debugWrite("Client R.4");
                            return deserialize(ms);
                        }
                        else
                        {
                            if (debugWrite != null)
                                debugWrite("Client R.5");
                            // Returns the default value of TResp; callers that wrap the result
                            // would then pass that value into the response constructor.
                            return default(TResp);
                        }
                    }
                }
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Public entry of the dispose pattern; it always takes the path that frees the HttpClient.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag separates an explicit Dispose call, which releases the HttpClient, from any
        /// call with false, which does nothing here.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this, any API call or request through this instance fails because the
                // shared HttpClient is disposed. CheckServerListens still works, since it uses its
                // own socket.
                m_HttpClient.Dispose();
            }
        }
        #endregion
    }
}
