/*
 * Service-account login check that compares a username and password read once from the
 * executable's appSettings with submitted credentials, and on a match builds an in-memory user
 * with a fixed set of permissions. A single lazily created instance holds those two values, and
 * every authentication call reads them. Callers are expected to run FillAuthDataFromKVData first,
 * so that AuthInfo.AuthData holds the AuthData type that AuthenticateOnceAsync and
 * GetAuthDataAsStringWithoutPassword cast to. Most other interface members either fault their
 * returned task or throw.
 */
using System;
using System.Configuration;

using System.Threading.Tasks;

using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Audit;

using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;


namespace RALROVO.Domain2.Auth.UsrPwd.ServiceAccount
{
    public class AuthServiceAccount : Domain2.Shared.Api.I_DS_API_InternalAuthModule
    {

        /// <summary>
        /// Login name put on the built user; it does not have to match the configured username that
        /// callers log in with.
        /// </summary>
        public const string ServiceAccount_Login = "ServiceAccount";
        public const string ServiceAccount_FullyQualifiedName = "Ds2Config{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}\\ServiceAccount";
        /// <summary>
        /// The same braced GUID text appears inside ServiceAccount_FullyQualifiedName; it is parsed
        /// into the owner domain and permission domain of each built user.
        /// </summary>
        public const string ServiceAccount_Guid = "{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}";

        /// <summary>
        /// Set only inside GetInstance under m_constructorLock; it stays null if the constructor
        /// throws.
        /// </summary>
        private static AuthServiceAccount m_Instance = null;
        private static object m_constructorLock = new object();

        private string m_ServiceAccountUsername;
        private string m_ServiceAccountPassword;



        /// <summary>
        /// A missing key leaves the matching field as an empty string, and AuthenticateOnceAsync
        /// then rejects every login. Any failure while opening or reading the config is wrapped in
        /// a DomainException.
        /// </summary>
        private AuthServiceAccount()
        {
            try
            {
                System.Configuration.Configuration localMachineConfig =
                    ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

                this.m_ServiceAccountUsername = localMachineConfig.AppSettings.Settings["Auth.ServiceAccount.Username"] != null ? localMachineConfig.AppSettings.Settings["Auth.ServiceAccount.Username"].Value : string.Empty;
                this.m_ServiceAccountPassword = localMachineConfig.AppSettings.Settings["Auth.ServiceAccount.Password"] != null ? localMachineConfig.AppSettings.Settings["Auth.ServiceAccount.Password"].Value : string.Empty;
            }
            catch (Exception ex)
            {
                throw new Domain2.Shared.Exception.DomainException(DomainExceptionType.UnknownError, "Error during Auth.UsrPwd.ServiceAccount init!", ex);
            }
        }


        /// <summary>
        /// Construction happens at most once per successful init, because the null check and
        /// assignment share the lock. If the constructor throws, the exception propagates and the
        /// next call tries again.
        /// </summary>
        public static Domain2.Shared.Api.I_DS_API_InternalAuthModule GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new AuthServiceAccount();
                }
            }

            return m_Instance;
        }

        public async Task<InternalAuthResult> AuthenticateAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx)
        {
            // Awaiting FromResult yields the exception object itself, which is then thrown, so the
            // returned task faults with NotImplementedException.
            throw await System.Threading.Tasks.Task.FromResult(new NotImplementedException());
        }

        public async Task<InternalAuthOnceResult> AuthenticateOnceAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, AuditMessageCtx auditMessageCtx)
        {
            // A null or non-AuthData value gives null here and leads to the exception below.
            AuthData auth_data = authInfo.AuthData as AuthData;

            if (auth_data == null)
            {
                throw new Domain2.Shared.Exception.DomainException(Domain2.Shared.Exception.DomainExceptionType.UnknownError, "Auth.UsrPwd.ServiceAccount: AuthData is null or bad IKVData type");
            }

            // Provedienie kontroly pre prihlasenie do systemu cez lokalny pouzivaetelsky ucet
            if (!string.IsNullOrEmpty(this.m_ServiceAccountUsername) && !string.IsNullOrEmpty(this.m_ServiceAccountPassword)
                && auth_data.Login == this.m_ServiceAccountUsername && FixedTimeEquals(auth_data.Password, this.m_ServiceAccountPassword))
            {
                // A fresh GUID is made on each successful call, so two logins produce users with
                // different Guid values.
                Guid serviceAccountGuid = Guid.NewGuid();

                UserInfoBase user = new UserInfoBase() { Guid = serviceAccountGuid };
                user.UserInfoBaseData = new UserInfoBaseData()
                                        {
                                            Guid = serviceAccountGuid,
                                            ValidTo = DateTime.MaxValue,
                                            State = UserInfoBaseData.UserInfoBaseDataKeys_State.Unlocked,
                                            Login = ServiceAccount_Login,
                                            FullyQualifiedName = ServiceAccount_FullyQualifiedName
                                        };
                user.UserInfoDetail = new UserInfoDetail() { Guid = serviceAccountGuid, ValidFrom = DateTime.MinValue };
                user.DomainInfoRole = new DomainInfoRole() { Role = DomainInfoRole.DomainInfoRoleKeys_Role.Basic, DomainInfo = new DomainInfoDetail() { ValidFrom = DateTime.MinValue, ValidTo = DateTime.MaxValue, State = DomainInfoDetail.DomainInfoDetailKeys_State.Unlocked} };
                // Parsed on each call from the constant; every permission below and the owner
                // context use this one domain.
                Guid serviceAccountParentDomainGuid = new Guid(ServiceAccount_Guid);
                // Exactly four permissions are granted, each Enabled and scoped to the domain
                // above; no lookup of stored permissions takes place.
                user.PermissionInfo_Effective = new System.Collections.Generic.List<PermissionInfo>();
                user.PermissionInfo_Effective.Add(new PermissionInfo() { Permission = PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.Domain_ComModelDesign_Edit), State = PermissionInfo.PermissionInfoKeys_State.Enabled, Domain = serviceAccountParentDomainGuid });
                user.PermissionInfo_Effective.Add(new PermissionInfo() { Permission = PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.System_Config_Edit), State = PermissionInfo.PermissionInfoKeys_State.Enabled, Domain = serviceAccountParentDomainGuid });
                user.PermissionInfo_Effective.Add(new PermissionInfo() { Permission = PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.Domain_ConfigurationOfUsers_Edit), State = PermissionInfo.PermissionInfoKeys_State.Enabled, Domain = serviceAccountParentDomainGuid });
                user.PermissionInfo_Effective.Add(new PermissionInfo() { Permission = PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.Domain_View), State = PermissionInfo.PermissionInfoKeys_State.Enabled, Domain = serviceAccountParentDomainGuid });
                
                
                user.OwnerContext_Domain = serviceAccountParentDomainGuid;

                // The user is assembled synchronously, so the result is wrapped in an already
                // completed task.
                return await System.Threading.Tasks.Task.FromResult(InternalAuthOnceResult.CreateSuccessResult(user, false));
            }
            else
            {
                // Thrown for a wrong login, a wrong password, or when either configured value is
                // empty.
                throw new Domain2.Shared.Exception.DomainException(1000u, "Auth.UsrPwd.ServiceAccount: Bad password");
            }
        }

        /// <summary>
        /// Both strings null gives true, and exactly one null gives false. Otherwise every compared
        /// character pair is folded into diff with OR instead of returning at the first mismatch,
        /// and the length XOR makes unequal lengths fail. Example: "ab" against "abc" gives a
        /// length XOR of 2 ^ 3 = 1, so the result is false even though the first two characters
        /// match.
        /// </summary>
        private static bool FixedTimeEquals(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }

            return diff == 0;
        }

        public async Task<InternalAuthResult> AuthenticateImpersonAsync(AuthInfo authInfo, UserInfoBase userToImpersonate, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx)
        {
            // Yielding first makes the exception below surface through the returned task rather
            // than during the call.
            await System.Threading.Tasks.Task.Yield();

            throw new Domain2.Shared.Exception.DomainException(Domain2.Shared.Exception.DomainExceptionType.Fatal, "auth with impersonation is not supported in ServiceAccount auth type");
        }

        public async Task<bool> CheckTokenValidityAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
        {
            throw await System.Threading.Tasks.Task.FromResult(new NotImplementedException());
        }

        public async Task BeforeTokenLogoutAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
        {
            // Completes with no work; this auth type keeps nothing per token to clean up.
            await System.Threading.Tasks.Task.FromResult<object>(null);
        }

        public async Task CreateNewAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            throw await System.Threading.Tasks.Task.FromResult(new NotImplementedException());
        }

        public async Task UpdateAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            throw await System.Threading.Tasks.Task.FromResult(new NotImplementedException());
        }

        public async Task ResetAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            throw await System.Threading.Tasks.Task.FromResult(new NotImplementedException());
        }

        public Domain2.Shared.DataModel.AuthInfo.AuthInfoKeys_Type GetAuthType()
        {
            // Lets the caller route AuthInfo records of this type to this module.
            return AuthInfo.AuthInfoKeys_Type.UsrPwd_ServiceAccount;
        }

        public Domain2.Shared.DataModel.AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag()
        {
            // Reuses the module's own type, so the first-login change check is keyed on the same
            // value.
            return this.GetAuthType();
        }

        public void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            // Creates the AuthData type that AuthenticateOnceAsync casts to; the owner domain and
            // user from authInfo are passed into LoadFromKVData.
            AuthData authData = new AuthData();
            authData.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
            // Overwrites any AuthData already on authInfo.
            authInfo.AuthData = authData;
        }

        public void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns only the login and never the password. The result is empty when AuthData is
        /// missing, is another type, or has a null Login.
        /// </summary>
        public string GetAuthDataAsStringWithoutPassword(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour)
        {
            AuthData auth_data = authInfo.AuthData as AuthData;

            if (auth_data != null)
            {
                return auth_data.Login ?? string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
