/*
 * Contract each internal authentication module implements: it is initialized from module and cache
 * configuration, authenticates AuthInfo against a default domain chosen by a
 * DefaultDomainBehaviour, manages the auth data stored for a user, and reads or prints that data.
 * Every operation takes an AuditMessageCtx, so audit and diagnostics from one call travel through
 * all the module methods it touches. Token-issuing calls receive the token generator from the
 * caller, while the once-only variant takes none and returns no token.
 */
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Shared.Api {
    /// <summary>
    /// Numeric values are given explicitly, so reordering members does not change what a stored or
    /// configured number means.
    /// </summary>
    public enum DefaultDomainBehaviour {
        UseDefaultDomainByConfig = 0,
        FindDomainByAuthInfo = 1,
        // Behaviours the auth modules (338, 349, 429) test for, which the setting Auth.FindDefaultDomainByLogin
        // never selects (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md)
        FailIfDomainNotIdentified = 2,
        NoDomainWillNotFlyAndCheckUsers = 3,
        YesDomainWillBeFoundSearchUsersForLogin = 4,
        VerifyHint = 5,
    }


    public interface I_DS_API_InternalAuthModule {
        void Initialize(AuthModulesConfig authModulesConfig, CacheConfig cacheConfig);

        Task<InternalAuthResult> AuthenticateAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx); // must be Task with explicit return type (InternalAuthResult) so caller waits
        Task<InternalAuthOnceResult> AuthenticateOnceAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, AuditMessageCtx auditMessageCtx); // must be Task with explicit return type (InternalAuthOnceResult) so caller waits
        /// <summary>
        /// The declared type is the base result, so an implementation can return an
        /// InternalAuthImpersonResult, and a caller needing ImpersonateUser must cast it.
        /// </summary>
        Task<InternalAuthResult> AuthenticateImpersonAsync(AuthInfo authInfo, UserInfoBase userToImpersonate, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx); // must be Task with explicit return type (InternalAuthResult) so caller waits
        Task BeforeTokenLogoutAsync(TokenInfo token, AuditMessageCtx auditMessageCtx);
        Task<bool> CheckTokenValidityAsync(TokenInfo token, AuditMessageCtx auditMessageCtx);

        Task CreateNewAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx);
        Task UpdateAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx);
        Task ResetAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx);

        AuthInfo.AuthInfoKeys_Type GetAuthType();
        AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag();
        /// <summary>
        /// The kvdata parameter is an untyped object, so each implementation decides which shapes
        /// of key-value data it accepts.
        /// </summary>
        void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo);
        void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo);
        string GetAuthDataAsStringWithoutPassword(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour);
    }
}
