/*
 * Declares the authentication module the service delegates to. Unlike the stream-based HTTP
 * contract, it works on typed objects. The sign-in methods receive the configured default domain
 * and its behaviour, and those that return an InternalAuthResult also take a Func<string> so the
 * caller supplies token generation. Every async member receives an AuditMessageCtx for auditing.
 */
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Shared.Api
{
    public interface I_DS_API_InternalAuthModule
    {
        //authentication
        Task<InternalAuthResult> AuthenticateAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx);
        /// <summary>
        /// The once variant takes no token generator and returns its own result type, unlike the
        /// other two sign-in methods.
        /// </summary>
        Task<InternalAuthOnceResult> AuthenticateOnceAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, AuditMessageCtx auditMessageCtx);
        Task<InternalAuthResult> AuthenticateImpersonAsync(AuthInfo authInfo, UserInfoBase userToImpersonate, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx);

        Task BeforeTokenLogoutAsync(TokenInfo token, AuditMessageCtx auditMessageCtx);
        Task<bool> CheckTokenValidityAsync(TokenInfo token, AuditMessageCtx auditMessageCtx);

        /// <summary>
        /// The create, update and reset methods share one shape and also take a transaction name
        /// along with the audit context.
        /// </summary>
        Task CreateNewAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx);
        Task UpdateAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx);
        Task ResetAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx);
        AuthInfo.AuthInfoKeys_Type GetAuthType();
        AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag();
        /// <summary>
        /// The key-value data arrives as a plain object, so each implementation must know the
        /// concrete type it is given.
        /// </summary>
        void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo);
        void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo);
        string GetAuthDataAsStringWithoutPassword(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour);
    }
}
