/*
 * Hosts an IDomain implementation with WCF over BasicHttpBinding on a loopback port, then logs in
 * through DomainServerClient. Only AuthenticateUser is implemented: it accepts the password pw,
 * always sets the same revision value and fills one group when asked. Every other operation
 * throws. The test checks the user, group and revision of a good login, and that a wrong password
 * gives null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
using RALROVO.JalmeDor.Domain.Client;
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using Xunit;

namespace RALROVO.Tests.ScadaGui
{
    // Run alone: started beside the Runtime tests, Mono's WCF host start-up made their in-process service's device fail to start.
    [CollectionDefinition("DomainClient", DisableParallelization = true)]
    public class DomainClientCollection { }

    /// <summary>
    /// Joins the collection defined above, whose DisableParallelization setting keeps these tests
    /// from overlapping with other collections.
    /// </summary>
    [Collection("DomainClient")]
    public class DomainClientTests
    {
        // A domain server on loopback answering the shared contract as 365's bridge does.
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        internal class Domain : RALROVO.JalmeDor.Domain.Shared.IDomain
        {
            /// <summary>
            /// Groups are filled only when fillGroups is true, whether or not the password matches.
            /// The user is null for any password except pw, and the user's name echoes the name
            /// passed in.
            /// </summary>
            public UserInfo AuthenticateUser(string name, string password, bool fillGroups, out List<GroupInfo> groups, out Guid revisionHash)
            {
                // A fixed revision value that the test compares after it has crossed the wire and
                // come back through the out parameter.
                revisionHash = new Guid("00000000-0000-0000-0000-000000000042");
                groups = fillGroups ? new List<GroupInfo> { new GroupInfo(AuthenticationEntityInfo.AlarmServerAdministratorsGroupId, "AlarmServerAdministrators", "", null) } : null;
                return password == "pw" ? new UserInfo(AuthenticationEntityInfo.AdministratorUserId, name, "") : null;
            }
            /// <summary>
            /// The remaining contract members only satisfy the interface and throw if called.
            /// </summary>
            public AuthenticateTokenResult AuthenticateToken(string tokenId, bool fillGroups, string[] tokenMetadataApps) { throw new NotImplementedException(); }
            public ManageTokenResult ManageToken(string name, string password, ManageTokenOperation operation, TokenInfo tokenInfo) { throw new NotImplementedException(); }
            public GetTokenInfoResult GetTokenInfo(string name, string password, string tokenId) { throw new NotImplementedException(); }
            public ChangePasswordResult ChangePassword(string name, string password, string newPassword) { throw new NotImplementedException(); }
            public UserInfo GetUserFromPartialInformation(string name, string password, UserInfo partialInformation, bool fillGroups, out List<GroupInfo> groups, out Guid revisionHash) { throw new NotImplementedException(); }
            public UserInfo GetUserById(string name, string password, Guid userId) { throw new NotImplementedException(); }
            public IList<UserInfo> GetAllUsers(string name, string password) { throw new NotImplementedException(); }
            public IList<GroupInfo> GetAllGroups(string name, string password, bool includeMembers) { throw new NotImplementedException(); }
            public Task<GetUserStoreDataResult> GetUserStoreData(ServerCredentials credentials, string[] keys, string[] values) { throw new NotImplementedException(); }
            public Task<SetUserStoreDataResult> SetUserStoreData(ServerCredentials credentials, SimpleKeyValuePair[] data) { throw new NotImplementedException(); }
            public RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication(string chipNumber) { throw new NotImplementedException(); }
        }

        [Fact]
        public void AlarmServerLoginAuthenticatesAtTheDomainServer()
        {
            // Port 0 lets the OS choose a free port, which is read back and released for the
            // service address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string uri = "http://127.0.0.1:" + port + "/domain";
            // InstanceContextMode.Single on Domain lets ServiceHost take this existing instance,
            // so every call goes to it.
            var host = new ServiceHost(new Domain());
            host.AddServiceEndpoint(typeof(RALROVO.JalmeDor.Domain.Shared.IDomain), new BasicHttpBinding(), uri);
            host.Open();
            try
            {
                // 253's ServerImplementation logs a user in this way
                var user = DomainServerClient.AuthenticateUser(uri, "admin", "pw", true, out GroupInfo[] groups, out Guid revision);
                // The administrator user id is checked against the same constant the service
                // returned, so the value must survive serialization.
                Assert.Equal(AuthenticationEntityInfo.AdministratorUserId, user.Id);
                Assert.Equal("admin", user.Name);
                // The client returns groups as an array; Assert.Single both checks that it holds
                // exactly one group and yields that group.
                Assert.Equal("AlarmServerAdministrators", Assert.Single(groups).Name);
                Assert.Equal(new Guid("00000000-0000-0000-0000-000000000042"), revision);
                // Reuses the out variables with fillGroups false and a wrong password, expecting a
                // null user.
                Assert.Null(DomainServerClient.AuthenticateUser(uri, "admin", "bad", false, out groups, out revision));
            }
            finally { host.Close(); }
        }
    }
}
