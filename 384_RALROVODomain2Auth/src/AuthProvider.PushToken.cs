using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Auth
{
    /// <summary>
    /// Written from its caller (410's GetTokenInfo, which hands in the push token of the caller's mobile
    /// device): the latest token and vendor per user, held in the process as the auth tokens are.
    /// </summary>
    public partial class AuthProvider
    {
        private readonly ConcurrentDictionary<Guid, Tuple<string, string>> m_UserMobileDevicePushTokens = new ConcurrentDictionary<Guid, Tuple<string, string>>();

        public Task UpdateUserMobileDevicePushTokenVendorAsync(Guid user, string pushToken, string pushTokenVendor, AuditMessageCtx auditMessageCtx)
        {
            m_UserMobileDevicePushTokens[user] = Tuple.Create(pushToken, pushTokenVendor);
            return Task.CompletedTask;
        }
    }
}
