/*
 * Checks a login against one service account whose username and password come from configuration.
 * GetInstance hands out a single shared instance, and Initialize copies the expected credentials
 * into it. AuthenticateOnceAsync then compares the incoming AuthData against those credentials. On
 * a match it builds a synthetic user that owns an open domain with unbounded validity and holds
 * four enabled permissions, all scoped to the fixed service account Guid. Initialize must run
 * before AuthenticateOnceAsync, because until then the stored credentials are empty and every
 * attempt fails with a bad-config error. FillAuthDataFromKVData produces the AuthData object that
 * the authenticate and GetAuthDataAsStringWithoutPassword methods expect to find in AuthInfo.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;

namespace RALROVO.Domain2.Auth.UsrPwd.ServiceAccount
{
    public class AuthServiceAccount : I_DS_API_InternalAuthModule
    {
        /// <summary>
        /// Set as the Login of every authenticated user, whatever username is configured, so the
        /// built user always shows this value and not the name that was typed.
        /// </summary>
        public const string ServiceAccount_Login              = "ServiceAccount";
        /// <summary>
        /// Set as the fully qualified name of the built user; it embeds the same braced Guid as
        /// ServiceAccount_Guid.
        /// </summary>
        public const string ServiceAccount_FullyQualifiedName = "Ds2Config{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}\\ServiceAccount";
        /// <summary>
        /// Parsed on each successful login into the domain Guid used for OwnerContext_Domain and
        /// for every effective permission.
        /// </summary>
        public const string ServiceAccount_Guid               = "{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}";

        /// <summary>
        /// Shared instance, created lazily by GetInstance.
        /// </summary>
        private static AuthServiceAccount m_Instance;

        /// <summary>
        /// Guards lazy creation so that concurrent first calls to GetInstance create only one
        /// instance.
        /// </summary>
        private static object m_constructorLock = new object();

        /// <summary>
        /// Expected credentials, assigned only by Initialize and null before it runs.
        /// </summary>
        private string m_ServiceAccountUsername;
        private string m_ServiceAccountPassword;

        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private AuthServiceAccount()
        {

        }


        /// <summary>
        /// Takes the lock on every call, not only the first, and always returns the same instance
        /// once it exists.
        /// </summary>
        public static I_DS_API_InternalAuthModule GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                    m_Instance = new AuthServiceAccount();
            }

            return m_Instance;
        }

        /// <summary>
        /// Each call overwrites the credentials on the single shared instance, so the last call
        /// wins; cacheConfig is not read.
        /// </summary>
        public void Initialize(AuthModulesConfig authModulesConfig, CacheConfig cacheConfig)
        {
            m_ServiceAccountUsername = authModulesConfig.AuthServiceAccountUsername;
            m_ServiceAccountPassword = authModulesConfig.AuthServiceAccountPassword;
        }



        public async Task<InternalAuthResult> AuthenticateAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx)
        {
            await Task.FromResult(new System.NotImplementedException());
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Succeeds only when both configured credentials are non-empty and the supplied login and
        /// password equal them. Every failure path throws DomainException instead of returning a
        /// failure result. The default-domain and audit arguments are not read.
        /// </summary>
        public async Task<InternalAuthOnceResult> AuthenticateOnceAsync(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, AuditMessageCtx auditMessageCtx)
        {
            // The cast yields null both when AuthData is missing and when it holds another type,
            // so both cases lead to the same error below.
            var authData = authInfo.AuthData as AuthData;

            if (authData == null)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth.UsrPwd.ServiceAccount: AuthData is null or bad IKVData type");
            }

            // Checked before comparing, so an empty configured value can never be matched by an
            // empty supplied value.
            if (string.IsNullOrEmpty(m_ServiceAccountUsername) ||
                string.IsNullOrEmpty(m_ServiceAccountPassword))
            {
                throw new DomainException(1000u, "Auth.UsrPwd.ServiceAccount: Bad config");
            }

            // String == is an ordinal, case-sensitive comparison, so "serviceaccount" does not
            // match "ServiceAccount".
            if (authData.Login == m_ServiceAccountUsername &&
                authData.Password == m_ServiceAccountPassword)
            {
                // One new Guid per login is shared by the user, its base data and its detail, so
                // the three records refer to the same user. Two logins by the same account
                // therefore get different user Guids.
                Guid userInfoGuid = Guid.NewGuid();
                
                // DateTime.MinValue and MaxValue are used as bounds so that neither the user nor
                // its domain ever falls outside its validity dates.
                var userInfo = new UserInfoBase()
                {
                    Guid = userInfoGuid,

                    UserInfoBaseData = new UserInfoBaseData()
                    {
                        Guid = userInfoGuid,
                        ValidTo = DateTime.MaxValue,
                        State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK,
                        Login = ServiceAccount_Login,
                        FullyQualifiedName = ServiceAccount_FullyQualifiedName,
                    },

                    UserInfoDetail = new UserInfoDetail()
                    {
                        Guid = userInfoGuid,
                        ValidFrom = DateTime.MinValue,
                    },

                    DomainInfoRole = new DomainInfoRole()
                    {
                        Role = DomainInfoRole.DomainInfoRoleKeys_Role.Owner,

                        DomainInfo = new DomainInfoDetail()
                        {
                            ValidFrom = DateTime.MinValue,
                            ValidTo = DateTime.MaxValue,
                            State = DomainInfoDetail.DomainInfoDetailKeys_State.OPENED
                        }
                    }
                };

                var serviceAccountGuid = new Guid(ServiceAccount_Guid);

                // Four enabled permissions (impersonation, users read, users write and items
                // read), each scoped to the service account domain, which matches the
                // OwnerContext_Domain set below.
                userInfo.PermissionInfo_Effective = new List<PermissionInfo>()
                {
                    new PermissionInfo()
                    {
                        Permission = InternalDs2PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.DS_USERS_RANDOM_IMPERSON),
                        State = PermissionInfo.PermissionInfoKeys_State.ENABLE,
                        Domain = serviceAccountGuid
                    },
                    new PermissionInfo()
                    {
                        Permission = InternalDs2PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.DS_DATA_USERS_Read),
                        State = PermissionInfo.PermissionInfoKeys_State.ENABLE,
                        Domain = serviceAccountGuid
                    },
                    new PermissionInfo()
                    {
                        Permission = InternalDs2PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.DS_DATA_USERS_Write),
                        State = PermissionInfo.PermissionInfoKeys_State.ENABLE,
                        Domain = serviceAccountGuid
                    },
                    new PermissionInfo()
                    {
                        Permission = InternalDs2PermissionDataBase.GetPermission(PermissionDataKeys.PermissionKeys.DS_DATA_ITEMS_Read),
                        State = PermissionInfo.PermissionInfoKeys_State.ENABLE,
                        Domain = serviceAccountGuid
                    }
                };

                userInfo.OwnerContext_Domain = serviceAccountGuid;

                // Wraps the built user in an already completed task, since no I/O happens on this
                // path.
                return await Task.FromResult(InternalAuthOnceResult.CreateSuccessResult(userInfo, false));
            }
            else
            {
                // A wrong login and a wrong password produce the same error code and message.
                throw new DomainException(1000u, "Auth.UsrPwd.ServiceAccount: Bad password");
            }
        }

        /// <summary>
        /// Always fails with DomainException, because impersonation is rejected for this auth type.
        /// </summary>
        public async Task<InternalAuthResult> AuthenticateImpersonAsync(AuthInfo authInfo, UserInfoBase userToImpersonate, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour, Func<string> globalTokenGenerator, AuditMessageCtx auditMessageCtx)
        {
            await Task.Yield();
            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "auth with impersonation is not supported in ServiceAccount auth type");
        }

        public async Task<bool> CheckTokenValidityAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
        {
            await Task.FromResult(new System.NotImplementedException());
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Has nothing to clean up before logout and completes immediately.
        /// </summary>
        public async Task BeforeTokenLogoutAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
        {
            await Task.FromResult((object)null);
        }

        public async Task CreateNewAuthAsync(
            AuthInfo authInfo
            , UserInfoBase user
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            await Task.FromResult(new System.NotImplementedException());
            throw new System.NotImplementedException();
        }



        public async Task UpdateAuthAsync(
            AuthInfo authInfo
            , UserInfoBase user
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            await Task.FromResult(new System.NotImplementedException());
            throw new System.NotImplementedException();
        }

        public async Task ResetAuthAsync(
            AuthInfo authInfo
            , UserInfoBase user
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            await Task.FromResult(new System.NotImplementedException());
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns the USR_PWD_SERVICE_ACCOUNT type key.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type GetAuthType()
        {
            return AuthInfo.AuthInfoKeys_Type.USR_PWD_SERVICE_ACCOUNT;
        }

        /// <summary>
        /// Reuses the GetAuthType value for the change-after-first-login check.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag()
        {
            return GetAuthType();
        }

        /// <summary>
        /// Replaces authInfo.AuthData with a new AuthData loaded from kvdata, using the owner
        /// domain and owner user from authInfo. This is the type that AuthenticateOnceAsync casts
        /// to.
        /// </summary>
        public void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            var obj = new RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel.AuthData();
            obj.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
            authInfo.AuthData = obj;
        }

        public void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            //NOTE: this is not supported for this type
            throw new NotImplementedException();
        }


        /// <summary>
        /// Returns only the login. The result is an empty string when AuthData is absent, of
        /// another type, or has a null login; the password is never included.
        /// </summary>
        public string GetAuthDataAsStringWithoutPassword(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour)
        {
            var authData = authInfo.AuthData as AuthData;

            if (authData != null)
            {
                return authData.Login ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
