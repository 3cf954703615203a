/*
 * Authenticates users by login and password against hashes kept in the shared Store, and writes
 * new, changed or reset password hashes back to it. All public authenticate methods go through
 * AuthenticateInternalAsync. It resolves the domain, finds exactly one user in it, loads that
 * user's USR_PWD auth record and compares a hash recomputed with the record's own salt and
 * algorithm. AuthenticateAsync and AuthenticateImpersonAsync then issue a stored token whose
 * lifetime comes from the domain's TokenMaxLifetime limitation. Create, update and reset share
 * GetCheckAuthDataOnInsertUpdateAsync, which checks the domain password policy and hashes with a
 * fresh salt. Initialize must be called on the instance from GetInstance before use, because the
 * peppered algorithms read the pepper it loads.
 */
using RALROVO.Domain2.Auth.UsrPwd.Extensions;
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Auth.UsrPwd
{
    /// <summary>
    /// Process-wide singleton implementing the internal auth module interface; the constructor is
    /// private, so callers get the instance through GetInstance.
    /// </summary>
    public class Auth : I_DS_API_InternalAuthModule
    {
        /// <summary>
        /// Guards lazy creation in GetInstance so that concurrent first calls still produce one
        /// instance.
        /// </summary>
        private static object m_constructorLock = new object();
        private static Auth m_Instance = null;

        /// <summary>
        /// Secret mixed into the password by SHA256_DS2 and PBKDF2_DS2; it is set by Initialize and
        /// is null until then.
        /// </summary>
        private string m_Pepper = null;
        /// <summary>
        /// Volatile so that a thread checking the flag sees a write made by another thread's
        /// Initialize.
        /// </summary>
        private volatile bool m_IsInitialized = false;

        /// <summary> Store per createNewAuth | updateAuth </summary>
        private Algorithm m_NewestAlgorithm = Algorithm.PBKDF2_DS2;

        /// <summary>
        /// PBKDF2 round count used only by the PBKDF2_DS2 branch of GetPasswordHash. The count is
        /// not passed to the record, so changing it makes existing PBKDF2_DS2 hashes recompute
        /// differently and fail to verify.
        /// </summary>
        private const int Pbkdf2Iterations = 10000;

        private Auth()
        {

        }

        /// <summary>
        /// Returns the one shared instance, creating it under the lock on first use; Initialize is
        /// a separate call and is not triggered here.
        /// </summary>
        public static I_DS_API_InternalAuthModule GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null)
                {
                    m_Instance = new Auth();
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// Loads the pepper once, and later calls do nothing even if the config differs. An empty
        /// or missing pepper throws and leaves the flag false, so a later call with valid config
        /// can still succeed.
        /// </summary>
        public void Initialize(AuthModulesConfig authModulesConfig, CacheConfig cacheConfig)
        {
            if (!m_IsInitialized)
            {
                m_Pepper = authModulesConfig.AuthUsrPwdPepper;
                if (String.IsNullOrEmpty(m_Pepper))
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during Auth.UsrPwd init!");
                }

                m_IsInitialized = true;
            }
        }

        public async Task<InternalAuthResult> AuthenticateAsync(
             AuthInfo authInfo
            , DomainInfoDetail defaultDomainByConfig
            , DefaultDomainBehaviour defaultDomainBehaviour
            , Func<string> globalTokenGenerator
            , AuditMessageCtx auditMessageCtx
            )
        {
            // The random suffix makes the timer key unique per call, so overlapping calls of the
            // same method do not stop each other's measurements.
            String tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateAsync" + tid);
            try
            {
                // Throws a DomainException on any failed check, so reaching the next line means
                // the password matched; no transaction name is passed for the lookups.
                var authInternalResult = await AuthenticateInternalAsync(
                     authInfo
                    , defaultDomainByConfig
                    , defaultDomainBehaviour
                    , null
                    , auditMessageCtx
                    );
                // Item1 is the authenticated user; Item2 says whether the stored record still
                // requires a password change after first login.
                UserInfoBase user = authInternalResult.Item1;

                // Token lifetime is read from the limitations of the user's owner domain, not from
                // the domain named at login.
                var validityList = await Store.Store.GetInstance().GetDomainLimitationsAsync(user.OwnerContext_Domain, null, auditMessageCtx);
                var tokenValidityItem = validityList.FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.TokenMaxLifetime);
                // Rejects a missing limitation, an empty value or a non-positive number of
                // minutes, so no token is issued without a positive lifetime.
                if (tokenValidityItem is null
                 || String.IsNullOrEmpty(tokenValidityItem.Value)
                 || tokenValidityItem.ValueAsInt.Value <= 0
                 )
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "tokenValidity missing in domain policy or bad value");
                }

                // One timestamp feeds both CreatedUtc and ValidToUtc. For example, a limitation of
                // 30 gives ValidToUtc = CreatedUtc + 30 minutes and CustomData "30", which
                // CheckTokenValidityAsync later parses to slide the expiry.
                DateTime utcNow = DateTime.UtcNow;
                TokenInfo tokenInfo = new TokenInfo()
                {
                    AuthType = GetAuthType(),
                    CreatedUtc = utcNow,
                    Token = globalTokenGenerator(),
                    User = user.Guid.Value,
                    ValidToUtc = utcNow.Add(new TimeSpan(0, tokenValidityItem.ValueAsInt.Value, 0)),
                    CustomData = tokenValidityItem.ValueAsInt.Value.ToString()
                };
                // The token is inserted before the result is built, so a failed insert throws and
                // no token reaches the caller.
                await Store.Store.GetInstance().InsertTokenAsync(tokenInfo, String.Empty, auditMessageCtx);
                return InternalAuthResult.CreateSuccessResult(tokenInfo, user, authInternalResult.Item2);
            }
            finally
            {
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateAsync" + tid);
            }
        }

        /// <summary>
        /// Verifies credentials without creating or storing a token; UpdateAuthAsync uses it to
        /// confirm the old password.
        /// </summary>
        public async Task<InternalAuthOnceResult> AuthenticateOnceAsync(
             AuthInfo authInfo
            , DomainInfoDetail defaultDomainByConfig
            , DefaultDomainBehaviour defaultDomainBehaviour
            , AuditMessageCtx auditMessageCtx
        )
        {
            String tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("Provider.AuthenticateOnceAsync" + tid);
            try
            {
                var authInternalResult = await AuthenticateInternalAsync(
                     authInfo
                    , defaultDomainByConfig
                    , defaultDomainBehaviour
                    , null
                    , auditMessageCtx
                    );
                return InternalAuthOnceResult.CreateSuccessResult(authInternalResult.Item1, authInternalResult.Item2);
            }
            finally
            {
                TimePerformance.GetInstance.Stop("Provider.AuthenticateOnceAsync" + tid);
            }
        }

        /// <summary>
        /// Authenticates the caller with authInfo, then issues a token whose User and lifetime come
        /// from userToImpersonate. The result pairs that token with the caller's own user and the
        /// caller's change-after-first-login flag.
        /// </summary>
        public async Task<InternalAuthResult> AuthenticateImpersonAsync(
             AuthInfo authInfo
            , UserInfoBase userToImpersonate
            , DomainInfoDetail defaultDomainByConfig
            , DefaultDomainBehaviour defaultDomainBehaviour
            , Func<string> globalTokenGenerator
            , AuditMessageCtx auditMessageCtx
        )
        {
            String tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateImpersonAsync" + tid);
            try
            {
                var authInternalResult = await AuthenticateInternalAsync(
                     authInfo
                    , defaultDomainByConfig
                    , defaultDomainBehaviour
                    , null
                    , auditMessageCtx
                    );
                // From here on, the impersonated user replaces the authenticated one for the
                // limitation lookup and for token ownership.
                UserInfoBase user = userToImpersonate;

                var validityList = await Store.Store.GetInstance().GetDomainLimitationsAsync(user.OwnerContext_Domain, null, auditMessageCtx);
                var tokenValidityItem = validityList.FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.TokenMaxLifetime);
                if (tokenValidityItem is null
                 || String.IsNullOrEmpty(tokenValidityItem.Value)
                 || tokenValidityItem.ValueAsInt.Value <= 0
                 )
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "tokenValidity missing in domain policy or bad value");
                }

                DateTime utcNow = DateTime.UtcNow;
                TokenInfo tokenInfo = new TokenInfo()
                {
                    AuthType = GetAuthType(),
                    CreatedUtc = utcNow,
                    Token = globalTokenGenerator(),
                    User = user.Guid.Value,
                    ValidToUtc = utcNow.Add(new TimeSpan(0, tokenValidityItem.ValueAsInt.Value, 0)),
                    CustomData = tokenValidityItem.ValueAsInt.Value.ToString()
                };
                await Store.Store.GetInstance().InsertTokenAsync(tokenInfo, String.Empty, auditMessageCtx);
                return InternalAuthResult.CreateSuccessResult(tokenInfo, authInternalResult.Item1, authInternalResult.Item2);
            }
            finally
            {
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateImpersonAsync" + tid);
            }
        }

        /// <summary>
        /// Returns false once the token has expired. Otherwise it returns true and, when CustomData
        /// holds the lifetime in minutes, slides the expiry forward to now plus half the lifetime,
        /// writing it only if that is later than the current expiry. For example, with a lifetime
        /// of 60 and 20 minutes left, now + 30 is later, so the Store is updated; with 40 minutes
        /// left, now + 30 is earlier and nothing changes.
        /// </summary>
        public async Task<bool> CheckTokenValidityAsync(
              TokenInfo token
            , AuditMessageCtx auditMessageCtx
        )
        {
            if (token.ValidToUtc <= DateTime.UtcNow)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(token.CustomData))
            {
                // A non-numeric CustomData throws instead of returning false.
                if (!Int32.TryParse(token.CustomData, out Int32 minutes))
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Token validity shift couldn't be parsed to int: " + token.CustomData);
                }
                // Uses integer division. A 1-minute lifetime gives a shift of 0, so the expiry
                // never moves, and 45 gives 22.
                DateTime utcNowTokenValidityShift = DateTime.UtcNow.Add(new TimeSpan(0, minutes / 2, 0));
                if (utcNowTokenValidityShift > token.ValidToUtc)
                {
                    // Only the ValidToUtc key is listed, so only that field is updated; the token
                    // object passed in keeps its old ValidToUtc.
                    await Store.Store.GetInstance().UpdateTokenInfoAsync(token.Token,
                        new DateTime?(utcNowTokenValidityShift), null, new List<TokenInfo.TokenInfoKeys>()
                        {
                            TokenInfo.TokenInfoKeys.ValidToUtc
                        }, null, auditMessageCtx);
                }
            }

            return true;
        }

        /// <summary>
        /// Nothing is done before logout for this auth type; awaiting an already completed task
        /// keeps the async signature.
        /// </summary>
        public async Task BeforeTokenLogoutAsync(
             TokenInfo token
            , AuditMessageCtx auditMessageCtx
            )
        {
            await Task.FromResult<object>(null);
        }

        /// <summary>
        /// Checks the password against policy, hashes it with a fresh salt and inserts the
        /// resulting auth record for the user under the given transaction name.
        /// </summary>
        public async Task CreateNewAuthAsync
        (
             AuthInfo authInfo
            , UserInfoBase user
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            authInfo = await GetCheckAuthDataOnInsertUpdateAsync(authInfo, user, transactionName, auditMessageCtx);
            await Store.Store.GetInstance().InsertUserAuthInfoAsync(user.Guid.Value, authInfo, transactionName, auditMessageCtx);
        }

        /// <summary>
        /// Changes a password only after proving the old one. OldAuthData and the record Guid are
        /// required, and a missing login or domain is filled from the user or the Store. The old
        /// password is then checked through AuthenticateOnceAsync before the new hash is written,
        /// with a history copy in the same transaction.
        /// </summary>
        public async Task UpdateAuthAsync
        (
                    AuthInfo authInfo
            , UserInfoBase user
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            if (authInfo.OldAuthData == null)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: OldAuthData needed");
            }

            if (!authInfo.Guid.HasValue)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: Guid needed");
            }
            AuthData authData = authInfo.GetAuthData();

            // The login comes from the user object when it is present; otherwise it is read from
            // the Store by user Guid, taking the first returned row.
            if (String.IsNullOrEmpty(authData.Login))
            {
                if (user.UserInfoBaseData != null && !String.IsNullOrEmpty(user.UserInfoBaseData.Login))
                {
                    authData.Login = user.UserInfoBaseData.Login;
                }
                else
                {
                    authData.Login = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null,
                        user.Guid, null, null, null, null, false, true, false, false,
                        transactionName, auditMessageCtx, false))[0].UserInfoBaseData.Login;
                }
            }

            // The domain must be filled here, because the check below passes no default domain
            // together with NoDomainWillNotFlyAndCheckUsers, and that combination rejects an empty
            // domain.
            if (String.IsNullOrEmpty(authData.Domain))
            {
                if (user.DomainInfoRole != null && user.DomainInfoRole.DomainInfo != null
                    && !String.IsNullOrEmpty(user.DomainInfoRole.DomainInfo.DomainName)
                    )
                {
                    authData.Domain = user.DomainInfoRole.DomainInfo.DomainName;
                }
                else
                {
                    authData.Domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(
                        user.OwnerContext_Domain,
                        null, null, null, null, transactionName, auditMessageCtx)
                    )[0].DomainName;
                }
            }

            // Works on a copy, so the authInfo being saved keeps the new password in its AuthData;
            // only the copy carries the old password.
            AuthInfo checkAuthInfo = authInfo.Copy();
            AuthData oldAuthData = authInfo.GetOldAuthData();
            checkAuthInfo.AuthData = new AuthData()
            {
                Domain = authData.Domain,
                Login = authData.Login,
                Password = oldAuthData.Password
            };

            // AuthenticateInternalAsync throws on a wrong old password, so that error surfaces
            // from this call; any result not marked successful is reported as incorrect
            // OldAuthData.
            InternalAuthOnceResult internalAuthResult = await AuthenticateOnceAsync(checkAuthInfo, null,
                DefaultDomainBehaviour.NoDomainWillNotFlyAndCheckUsers, auditMessageCtx);
            if (!internalAuthResult.IsSuccess)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: OldAuthData is not correct");
            }

            if (!internalAuthResult.User.Guid.HasValue || !user.Guid.HasValue)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR,
                    "Auth: Internal error: Guid of user is NULL");
            }
            // The login and domain must resolve to the same account that is being updated, so the
            // old password has to belong to that account.
            if (internalAuthResult.User.Guid != user.Guid)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: user mismatch");
            }

            // nyni se muzeme pustit do heshovani
            authInfo = await GetCheckAuthDataOnInsertUpdateAsync(authInfo, user, transactionName, auditMessageCtx);

            // Joins the caller's transaction when one is open under transactionName. Otherwise it
            // opens its own under a unique name and commits or rolls back only that one.
            bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "UpdateAuthAsync_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName);
            }

            // insert do historie
            try
            {
                // History copy and update run in one transaction, so when this method owns it, a
                // DomainException from either rolls both back.
                await Store.Store.GetInstance().CopyUserAuthInfoToHistoryAsync(user.Guid.Value, authInfo, transactionName, auditMessageCtx);
                await Store.Store.GetInstance().UpdateUserAuthInfoAsync(user.Guid.Value, authInfo, null, true, transactionName, auditMessageCtx);
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            }
            catch (DomainException adex)
            {
                // Only a transaction started here is rolled back; a caller's transaction is left
                // to the caller, and the exception is rethrown either way.
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                }
                throw adex;
            }
        }

        /// <summary>
        /// Same flow as UpdateAuthAsync, but without OldAuthData or any check of the current
        /// password, so it sets a new password without knowing the current one.
        /// </summary>
        public async Task ResetAuthAsync
        (
             AuthInfo authInfo
            , UserInfoBase user
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            if (!authInfo.Guid.HasValue)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Auth: Guid needed");
            }
            AuthData authData = authInfo.GetAuthData();

            // Login and domain are filled as in UpdateAuthAsync, taking the first row when they
            // are read from the Store.
            if (String.IsNullOrEmpty(authData.Login))
            {
                if (user.UserInfoBaseData != null)
                {
                    authData.Login = user.UserInfoBaseData.Login;
                }
                else
                {
                    authData.Login = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null,
                        user.Guid, null, null, null, null, false, true, false, false,
                        transactionName, auditMessageCtx, false))[0].UserInfoBaseData.Login;
                }
            }

            if (String.IsNullOrEmpty(authData.Domain))
            {
                if (user.DomainInfoRole != null && user.DomainInfoRole.DomainInfo != null)
                {
                    authData.Domain = user.DomainInfoRole.DomainInfo.DomainName;
                }
                else
                {
                    authData.Domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(user.OwnerContext_Domain,
                        null, null, null, null, transactionName, auditMessageCtx))[0].DomainName;
                }
            }

            // nyni se muzeme pustit do heshovani
            authInfo = await GetCheckAuthDataOnInsertUpdateAsync(authInfo, user, transactionName, auditMessageCtx);

            // Same transaction rule as UpdateAuthAsync: only a transaction opened here is
            // committed or rolled back here.
            bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
            if (!isTransactionSet)
            {
                transactionName = "ResetAuthAsync_" + Guid.NewGuid().ToString();
                Store.Store.GetInstance().StartTransaction(transactionName);
            }

            // insert do historie
            try
            {
                await Store.Store.GetInstance().CopyUserAuthInfoToHistoryAsync(user.Guid.Value, authInfo, transactionName, auditMessageCtx);
                await Store.Store.GetInstance().UpdateUserAuthInfoAsync(user.Guid.Value, authInfo, null, true, transactionName, auditMessageCtx);
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
            }
            catch (DomainException adex)
            {
                if (!isTransactionSet)
                {
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                }
                throw adex;
            }
        }

        /// <summary>
        /// Identifies this module's records. It selects the USR_PWD auth record at login, loads the
        /// matching domain policy and tags issued tokens.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type GetAuthType()
        {
            return AuthInfo.AuthInfoKeys_Type.USR_PWD;
        }

        /// <summary>
        /// The change-after-first-login check uses this module's own auth type.
        /// </summary>
        public AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag()
        {
            return GetAuthType();
        }

        /// <summary>
        /// Replaces any existing AuthData with a new object parsed from the key-value data, scoped
        /// by the record's owner domain and user.
        /// </summary>
        public void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            AuthData kvData = new AuthData();
            kvData.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
            authInfo.AuthData = kvData;
        }

        /// <summary>
        /// Same parsing as FillAuthDataFromKVData, but stores the result as OldAuthData, which
        /// UpdateAuthAsync requires.
        /// </summary>
        public void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo)
        {
            AuthData kvData = new AuthData();
            kvData.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
            authInfo.OldAuthData = kvData;
        }

        /// <summary>
        /// Builds a loggable "domain\login:xxxx" string that never contains the password. The
        /// domain falls back to the default domain name, then to "NULL", and an empty password
        /// shows "NULL" instead of "xxxx". For example, an empty domain with default "d1", login
        /// "a:b" and a set password gives d1\a/:b:xxxx.
        /// </summary>
        public string GetAuthDataAsStringWithoutPassword(
              AuthInfo authInfo
            , DomainInfoDetail defaultDomainByConfig
            , DefaultDomainBehaviour defaultDomainBehaviour
        )
        {
            if (authInfo.AuthData is AuthData kvData)
            {
                return new StringBuilder(MakeEscapedString(!string.IsNullOrEmpty(kvData.Domain) ? kvData.Domain : (defaultDomainByConfig == null ? "NULL" : defaultDomainByConfig.DomainName ?? "NULL"))).Append('\\').Append(MakeEscapedString(kvData.Login ?? "NULL")).Append(':').Append(string.IsNullOrEmpty(kvData.Password) ? "NULL" : "xxxx").ToString();
            }
            else
            {
                // AuthData of any other type yields an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Hashing schemes. The scheme used for a record is passed to SetAlgorithm and read back
        /// with GetAlgorithm, so older records still verify while new hashes use m_NewestAlgorithm,
        /// which is PBKDF2_DS2.
        /// </summary>
        public enum Algorithm
        {
            SHA256_DS2 = 0, // PEPPER + PASSWORD + SALT              sha256
            SHA256_DS1 = 1, // SALT + PASSWORD                       sha256
            NONE_INRESET = 2, // Pouze pro RESET - ktere si jej sam zadava
            PBKDF2_DS2 = 3, // PEPPER + PASSWORD, SALT               pbkdf2 hmac-sha256
        }

        /// <summary>
        /// Returns a 32-byte hash for every supported algorithm. The two SHA256 cases build a
        /// concatenated string and fall through to the SHA-256 call after the switch, while
        /// PBKDF2_DS2 returns directly. The same inputs always give the same bytes, which lets
        /// login recompute the hash and compare it.
        /// </summary>
        internal static byte[] GetPasswordHash(string pwd, string salt, string pepper, Algorithm algorithm)
        {
            string saltAndPwd = String.Empty;
            switch (algorithm)
            {
                case Algorithm.SHA256_DS1:
                    saltAndPwd = salt + pwd;
                    break;

                case Algorithm.SHA256_DS2:
                    saltAndPwd = pepper + pwd + salt;
                    break;

                // Pepper plus password form the PBKDF2 password and the salt stays separate; the
                // 32 bytes match the SHA-256 output length.
                case Algorithm.PBKDF2_DS2:
                    using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pepper + pwd), Encoding.UTF8.GetBytes(salt), Pbkdf2Iterations, HashAlgorithmName.SHA256))
                        return pbkdf2.GetBytes(32);

                // A record in reset state has no usable hash, so a login against it fails with
                // CHANGE_AFTER_1ST_LOGIN rather than a bad-password error.
                case Algorithm.NONE_INRESET:
                    throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "User is in RESET phase");

                default:
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported hash algorithm: " + algorithm.ToString());
            }

            using (SHA256Managed sha256Managed = new SHA256Managed())
                return sha256Managed.ComputeHash(Encoding.UTF8.GetBytes(saltAndPwd));
        }

        /// <summary>
        /// Compares two hashes by OR-ing the XOR of every byte pair instead of returning at the
        /// first difference, so the loop length depends only on the array length. For example,
        /// {1,2} against {1,3} leaves diff at 0 after the first pair and sets it to 2^3 = 1 after
        /// the second, so the result is false. Different lengths return false at once, and a null
        /// array throws.
        /// </summary>
        private bool CompareHash(byte[] sha1, byte[] sha2)
        {
            if (sha1 == null)
            {
                throw new ArgumentNullException(nameof(sha1));
            }
            if (sha2 == null)
            {
                throw new ArgumentNullException(nameof(sha2));
            }
            if (sha1.Length != sha2.Length)
            {
                return false;
            }

            int diff = 0;
            for (int i = 0; i < sha1.Length; i++)
            {
                diff |= sha1[i] ^ sha2[i];
            }
            return diff == 0;
        }

        /// <summary>
        /// Used by create, update and reset. It requires a user Guid and a non-empty new password,
        /// makes sure the user has a login, and checks the password against the domain's USR_PWD
        /// policy. It then writes salt, hash, algorithm, expiry and a cleared change flag into
        /// authInfo, which is both modified and returned.
        /// </summary>
        private async Task<AuthInfo> GetCheckAuthDataOnInsertUpdateAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            if (!user.Guid.HasValue)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UsrPwd.Auth internal error - user Guid is null on Insert/Update operation");
            }

            AuthData authData = authInfo.GetAuthData();
            if (String.IsNullOrEmpty(authData.Password))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UsrPwd.Auth internal error - user AuthData is null or empty, password expected");
            }

            UserInfoBase userWithLogin = user;
            // When the user object has no login, the user is loaded by Guid and exactly one match
            // is required.
            if (user.UserInfoBaseData == null || String.IsNullOrEmpty(user.UserInfoBaseData.Login))
            {
                List<UserInfoBase> userInfoBaseAsync = await Store.Store.GetInstance().GetUserInfoBaseAsync(new Guid?(), user.Guid.Value, null, null, null, null, false, true, false, false, transactionName, auditMessageCtx, false);
                if (userInfoBaseAsync.Count == 1)
                {
                    userWithLogin = userInfoBaseAsync[0];
                }
                else
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UsrPwd.Auth internal error - system couldn't find info about user: " + user.Guid.Value.ToString());
                }
            }

            if (String.IsNullOrEmpty(userWithLogin.UserInfoBaseData.Login))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "UsrPwd.Auth internal error - user hasn't login: " + user.Guid.Value.ToString());
            }

            // The policy is read for the user's owner domain and this module's auth type; an
            // exception from CheckPwdPolicy stops the method before anything is hashed.
            List<AuthTypePolicyInfo> policy = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(user.OwnerContext_Domain,
                new AuthInfo.AuthInfoKeys_Type?(GetAuthType()), transactionName, auditMessageCtx);
            await UsrPwdPolicyExtensions.CheckPwdPolicy(policy, authData.Password, m_Pepper, user, transactionName, auditMessageCtx);

            // A new GUID string per call gives every create, update or reset a fresh salt, so
            // equal passwords do not produce equal stored hashes.
            string salt = Guid.NewGuid().ToString();
            authInfo.SetSalt(salt);
            authInfo.SetPwdHash(GetPasswordHash(authData.Password, salt, m_Pepper, m_NewestAlgorithm));
            // Password expiry is counted in whole days from now. For example, a policy validity of
            // 90 gives ValidTo = now + 90 days, after which login throws "Password expire".
            authInfo.ValidTo = new DateTime?(DateTime.UtcNow.Add(new TimeSpan(UsrPwdPolicyExtensions.GetPwdValidity(policy), 0, 0, 0)));
            authInfo.SetAlgorithm(m_NewestAlgorithm);
            // A freshly set password no longer requires a change after first login.
            authInfo.ChangeAfter1stLogin = new bool?(false);
            return authInfo;
        }

        /// <summary>
        /// Puts a slash before each backslash and colon, so the separators in
        /// GetAuthDataAsStringWithoutPassword stay unambiguous. For example, "a:b" becomes "a/:b"
        /// and "x\y" becomes "x/\y".
        /// </summary>
        public static string MakeEscapedString(string original)
        {
            return original.Replace("\\", "/\\").Replace(":", "/:");
        }

        /// <summary> result + CheckChangeAfter1stLoginNeeded </summary>
        private async Task<Tuple<UserInfoBase, bool>> AuthenticateInternalAsync(
             AuthInfo authInfo
            , DomainInfoDetail defaultDomainByConfig
            , DefaultDomainBehaviour defaultDomainBehaviour
            , string transactionName
            , AuditMessageCtx auditMessageCtx
        )
        {
            // Core check behind every authenticate method. It normalizes domain and login,
            // resolves the domain, finds exactly one user, loads that user's USR_PWD record,
            // rejects an expired one and compares hashes. Every failure throws, so a returned
            // tuple always means the password matched.
            String tid = "__" + CallIdentifier.GetInstance.GetRandomString();
            TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateInternalAsync" + tid);
            try
            {
                TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateInternalAsync.AuthData" + tid);
                AuthData authData = authInfo.GetAuthData();
                // A login may carry its own domain. When both the login and the Domain property
                // name one, they must be equal; whenever a domain is found in the login, the login
                // is reduced to its bare part.
                var (lDomain, lLogin) = DataModelHelpers.GetDomainAndLoginFromFullName(authData.Login);
                if (!string.IsNullOrEmpty(lDomain))
                {
                    if (!string.IsNullOrEmpty(authData.Domain))
                    {
                        if (authData.Domain == lDomain)
                        {
                            authData.Login = lLogin;
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "authData: domain is present inside login and domain properties, but does not match");
                        }
                    }
                    else
                    {
                        authData.Domain = lDomain;
                        authData.Login = lLogin;
                    }
                }
                // Login and password are always required; an empty domain is rejected here only
                // when there is no default domain and the behaviour is
                // NoDomainWillNotFlyAndCheckUsers.
                if ((String.IsNullOrEmpty(authData.Domain) && defaultDomainByConfig == null && defaultDomainBehaviour == DefaultDomainBehaviour.NoDomainWillNotFlyAndCheckUsers)
                 || (String.IsNullOrEmpty(authData.Login) || String.IsNullOrEmpty(authData.Password))
                 )
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "authData: domain, login or password not found");
                }
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateInternalAsync.AuthData" + tid);

                TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateInternalAsync.DomainInfoDetail" + tid);
                // Starts from the configured default. An explicit domain name overrides it, and
                // with no name, YesDomainWillBeFoundSearchUsersForLogin overrides it with the
                // domain of the user owning the login, or with null if no user has it.
                DomainInfoDetail domainInfoDetail = defaultDomainByConfig;

                //ziskani domeny
                if (!String.IsNullOrEmpty(authData.Domain))
                {
                    Dictionary<string, string> domainFilter = new Dictionary<string, string>();
                    domainFilter.Add($"{nameof(DomainInfoDetail)}.{DomainInfoDetail.DomainInfoDetailKeys.DomainName}", DataModelHelpers.MakeEscapedStringForFilter(authData.Domain));
                    var domainsTmp = await Store.Store.GetInstance().GetDomainInfoDetailAsync(null, domainFilter, null, null, null, transactionName, auditMessageCtx);
                    // Exactly one domain must match the name. Zero or several both fail with code
                    // 1000, the same code used for an unknown user or a bad password.
                    if (domainsTmp == null || domainsTmp.Count != 1)
                    {
                        throw new DomainException(1000u, "Auth.UsrPwd: True domain not found");
                    }
                    domainInfoDetail = domainsTmp[0];
                }
                else if (defaultDomainBehaviour == DefaultDomainBehaviour.YesDomainWillBeFoundSearchUsersForLogin)
                {
                    domainInfoDetail = await GetDomainFromLogin(authData.Login, transactionName, auditMessageCtx);
                }
                if (domainInfoDetail == null)
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "domain not found for login");
                }
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateInternalAsync.DomainInfoDetail" + tid);

                //ziskani uzivatele
                TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateInternalAsync.userFilter" + tid);
                // The login is escaped for use as a filter value and searched only inside the
                // resolved domain, where exactly one user must match.
                Dictionary<string, string> userFilter = new Dictionary<string, string>();
                userFilter.Add($"{nameof(UserInfoBaseData)}.{UserInfoBaseData.UserInfoBaseDataKeys.Login}", DataModelHelpers.MakeEscapedStringForFilter(authData.Login));
                var usersTmp = await Store.Store.GetInstance().GetUserInfoBaseAsync(domainInfoDetail.Guid, null, userFilter, null, null, null, true, true, true, true, transactionName, auditMessageCtx);
                if (usersTmp == null || usersTmp.Count != 1)
                {
                    throw new DomainException(1000u, "Auth.UsrPwd: True user in domain not found");
                }
                UserInfoBase user = usersTmp[0];
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateInternalAsync.userFilter" + tid);

                //ziskani heslove info - uloziste uzivatele
                TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateInternalAsync.authInfos" + tid);
                // Only the first record of type USR_PWD is used; the user's records of other auth
                // types are ignored.
                AuthInfo authInfoFromDB = (await Store.Store.GetInstance().GetUserAuthInfoAsync(user, null, null, transactionName, auditMessageCtx)).FirstOrDefault(x => x.Type == GetAuthType());
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateInternalAsync.authInfos" + tid);
                if (authInfoFromDB == null)
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Type");
                }

                // This is a lifted nullable comparison, so a null ValidTo gives false and such a
                // record does not expire here; an expired record throws CHANGE_AFTER_1ST_LOGIN.
                if (authInfoFromDB.ValidTo <= DateTime.UtcNow)
                {
                    throw new DomainException(DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, "Auth.UsrPwd: Password expire");
                }

                TimePerformance.GetInstance.Start("AuthUsrPwd.AuthenticateInternalAsync.CompareHash" + tid);
                // The hash is recomputed with the salt and algorithm stored in the record, so
                // records hashed with older algorithms still verify.
                if (!CompareHash(authInfoFromDB.GetPwdHash(), GetPasswordHash(authData.Password, authInfoFromDB.GetSalt(), m_Pepper, authInfoFromDB.GetAlgorithm())))
                {
                    throw new DomainException(1000u, "Auth.UsrPwd: Bad password");
                }
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateInternalAsync.CompareHash" + tid);

                // A null ChangeAfter1stLogin counts as false.
                return new Tuple<UserInfoBase, bool>(user, authInfoFromDB.ChangeAfter1stLogin.GetValueOrDefault() == true);
            }
            finally
            {
                TimePerformance.GetInstance.Stop("AuthUsrPwd.AuthenticateInternalAsync" + tid);
            }
        }

        /// <summary>
        /// Searches users in all domains by login to find the domain for a login given without one.
        /// Several matches throw, and no match returns null, which AuthenticateInternalAsync
        /// reports as "domain not found for login".
        /// </summary>
        private async Task<DomainInfoDetail> GetDomainFromLogin(string login, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            Dictionary<string, string> userFilter = new Dictionary<string, string>
            {
                {
                    $"{nameof(UserInfoBaseData)}.{nameof(UserInfoBaseData.UserInfoBaseDataKeys.Login)}",
                    DataModelHelpers.MakeEscapedStringForFilter(login)
                }
            };
            var userInfos = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, null, userFilter, null, null, null, true, false, false, false, transactionName, auditMessageCtx);
            if (userInfos.Count > 1)
            {
                throw new DomainException(DomainExceptionType.INPUT_ERROR, "More than one user found for login " + login);
            }

            if (userInfos.Count > 0)
            {
                return userInfos[0].DomainInfoRole.DomainInfo;
            }

            return null;
        }
    }
}
