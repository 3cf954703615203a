/*
 * Keeps a pool of DomainClient proxies for each server URI and routes every static call through
 * it. Each method pops an idle client for the URI, or builds a new one over BasicHttpBinding,
 * makes the call, and pushes the client back in a finally block, so the pool only ever holds
 * clients that are not in use. A client that has faulted is aborted instead of pooled. The shared
 * dictionary is guarded by a lock, and DomainStackWrapper does the same pop and push through a
 * using block.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security;
using System.Security.Authentication;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.Domain.Client
{
    /// <summary>
    /// Static client-proxy for accessing user management at domain-server.
    /// </summary>
    public static class DomainServerClient
    {
        /// <summary>
        /// Maps the exact URI string to a stack of idle clients. A stack is added the first time
        /// its URI is popped and is never removed, so every URI that has been used keeps an entry.
        /// </summary>
        private static Dictionary<string, Stack<DomainClient>> m_UsedDomains;

        static DomainServerClient()
        {
            m_UsedDomains = new Dictionary<string, Stack<DomainClient>>();
        }

        /// <summary>
        /// The out values come straight from the pooled client. If PopDomainAccess throws, domain
        /// stays null and nothing goes back into the pool.
        /// </summary>
        public static UserInfo AuthenticateUser(string uri,
            string name, string password, bool fillGroups,
            out GroupInfo[] groups, out Guid revisionHash)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return domain.AuthenticateUser(name, password, fillGroups,
                    out groups, out revisionHash);
            }
            finally
            {
                // domain is still null only when PopDomainAccess threw, for example when a new
                // client could not be built, so there is nothing to return.
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        /// <summary>
        /// Because of the await, the finally block runs only after the remote call has finished.
        /// The client therefore returns to the pool only once it is idle, never while a call is
        /// still in flight.
        /// </summary>
        public static async Task<AuthenticateUserResponse> AuthenticateUserAsync(string uri,
            string name, string password, bool fillGroups)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return await domain.AuthenticateUserAsync(new AuthenticateUserRequest(name, password, fillGroups));
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        public static async Task<RegisterTokenForRfidAuthenticationResult> RegisterTokenForRfidAuthenticationAsync(string uri, string chipNumber)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return await domain.RegisterTokenForRfidAuthenticationAsync(chipNumber);
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        public static async Task<AuthenticateTokenResult> AuthenticateTokenAsync(string uri,
            string tokenId, bool fillGroups, string[] tokenMetadataApps)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return await domain.AuthenticateTokenAsync(tokenId, fillGroups, tokenMetadataApps);
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        public static async Task<ManageTokenResult> ManageTokenAsync(string uri,
            string name, string password,
            ManageTokenOperation operation, TokenInfo tokenInfo)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return await domain.ManageTokenAsync(name, password,
                    operation, tokenInfo);
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        public static async Task<GetTokenInfoResult> GetTokenInfoAsync(string uri,
            string name, string password, string tokenId)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return await domain.GetTokenInfoAsync(name, password, tokenId);
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        public static async Task<ChangePasswordResult> ChangePasswordAsync(string uri,
            string name, string password, string newPassword)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return await domain.ChangePasswordAsync(name, password, newPassword);
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        public static UserInfo GetUserFromPartialInformation(string uri,
            string name, string password, UserInfo partialInformation, bool fillGroups,
            out GroupInfo[] groups, out Guid revisionHash)
        {
            DomainClient domain = null;
            try
            {
                domain = PopDomainAccess(uri);
                return domain.GetUserFromPartialInformation(name, password,
                    partialInformation, fillGroups,
                    out groups, out revisionHash);
            }
            finally
            {
                if (domain != null)
                {
                    PushDomainAccess(uri, domain);
                }
            }
        }

        /// <summary>
        /// The client is popped before the arguments are checked, so a thrown ArgumentNullException
        /// still returns it through Dispose. Only the case where keys and values are both null is
        /// rejected, and one of them alone may be null.
        /// </summary>
        public static async Task<GetUserStoreDataResult> GetUserStoreDataAsync(string uri, ServerCredentials credentials, string[] keys, string[] values)
        {
            using (var wrapper = DomainStackWrapper.Get(uri))
            {
                if (keys == null && values == null)
                {
                    throw new ArgumentNullException("keys or values");
                }

                return await wrapper.Client.GetUserStoreDataAsync(credentials, keys, values);
            }
        }

        public static async Task<SetUserStoreDataResult> SetUserStoreDataAsync(string uri, ServerCredentials credentials, SimpleKeyValuePair[] data)
        {
            using (var wrapper = DomainStackWrapper.Get(uri))
            {
                if (data == null)
                {
                    throw new ArgumentNullException("data");
                }

                return await wrapper.Client.SetUserStoreDataAsync(credentials, data);
            }
        }

        /// <summary>
        /// The lock covers only the dictionary and stack access, so a new client is built outside
        /// it without blocking other callers. For example, two calls on an empty stack each build a
        /// client, and both are pushed afterwards, so the stack then holds 2.
        /// </summary>
        private static DomainClient PopDomainAccess(string uri)
        {
            lock (m_UsedDomains)
            {
                if (!m_UsedDomains.TryGetValue(uri, out Stack<DomainClient> stack))
                {
                    stack = new Stack<DomainClient>();
                    m_UsedDomains.Add(uri, stack);
                }
                if (stack.Count > 0)
                {
                    return stack.Pop();
                }
            }

            // A URI that starts with "https" gets transport security, and any other URI gets a
            // BasicHttpBinding with no security.
            var httpBinding = new BasicHttpBinding(uri.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            return new DomainClient(httpBinding, new EndpointAddress(uri));
        }

        private static void PushDomainAccess(string uri, DomainClient domain)
        {
            // A faulted channel cannot be reused, so it is aborted and dropped. The next pop for
            // this URI then builds a fresh client.
            if (domain.State == CommunicationState.Faulted)
            {
                domain.Abort();
                return;
            }
            lock (m_UsedDomains)
            {
                // The stack already exists because PopDomainAccess created it for this URI, so
                // every client that passes the fault check is pushed here.
                if (m_UsedDomains.TryGetValue(uri, out Stack<DomainClient> stack))
                {
                    stack.Push(domain);
                }
            }
        }

        /// <summary>
        /// As a struct, the wrapper pairs a pop with its push through using, with no heap
        /// allocation. Get either returns a wrapper that holds a client or throws from
        /// PopDomainAccess.
        /// </summary>
        private struct DomainStackWrapper : IDisposable
        {
            private DomainClient m_Client;
            private string m_Uri;

            public DomainClient Client { get { return m_Client; } }

            internal static DomainStackWrapper Get(string uri)
            {
                return new DomainStackWrapper(uri);
            }

            private DomainStackWrapper(string uri)
            {
                m_Client = DomainServerClient.PopDomainAccess(uri);
                m_Uri = uri;
            }

            public void Dispose()
            {
                // m_Client is null only in a default-constructed wrapper, since the private
                // constructor always stores the client that was popped.
                if (m_Client != null)
                {
                    DomainServerClient.PushDomainAccess(m_Uri, m_Client);
                }
            }
        }
    }
}
