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
using RALROVO.Domain2.Auth.RfidSimple.Shared.DataModel;
using RALROVO.Core.Caching;
using RALROVO.Domain2.Auth.RfidSimple.Extensions;

namespace RALROVO.Domain2.Auth.RfidSimple
{
	/// <summary>
	/// Auth module RFIDSIMPLE for DS2
	/// </summary>
	public class AuthRfidSimple : I_DS_API_InternalAuthModule
	{
		
		public enum Algorithm : int
		{
			/// <summary>
			/// Hashing chipNumber with pepper and salt with using the SHA256 algorithm with UTF8 encoding.
			/// </summary>
			SHA256_DS2 = 0
		}

		#region Singleton

		private static AuthRfidSimple m_Instance;
		private static object m_constructorLock = new object();

		// members
		private string m_Pepper;
		private TimeSpan m_CacheElementValidity;
		private TimeSpan m_CacheCheckElementsValidity;
		private SimpleCache<string, Guid> m_ChipNumHashCache;
		private Algorithm m_NewestAlgorithm = Algorithm.SHA256_DS2;
		

		/// <summary>
		/// Reset cache if domain limitation changed.
		/// </summary>
		private void ResetCache()
		{
			// The old cache is replaced as a whole, so every cached chip-to-user mapping is
			// dropped, not just one entry.
			m_ChipNumHashCache = null;
			m_ChipNumHashCache = new SimpleCache<string, Guid>(m_CacheCheckElementsValidity);
		}

		/// <summary>
		/// Tries to get Guid of user by chipNumber from local cache.
		/// </summary>
		/// <param name="chipNumber">ChipNumber</param>
		/// <returns>Guid of user with ChipNumber authentication or NULL if it isn't in cache.</returns>
		private Guid? GetCachedUserGuid(string chipNumber)
		{
			string chipNumHash = GetChipCodeHashForCache(chipNumber);

			// The cache returns Guid.Empty for a missing key, and ClearCachedUserGuid also writes
			// Guid.Empty, so an empty Guid always means that no user is cached for this chip.
			Guid guid = m_ChipNumHashCache.GetItem(chipNumHash);
			if (guid == Guid.Empty)
			{
				// not found
				return null;
			}

			// found
			return guid;
		}

		/// <summary>
		/// Inserts Guid of user into cache + setup removing time for cached item.
		/// </summary>
		/// <param name="chipNumber">chipNumber in plaintext</param>
		/// <param name="userGuid">Guid of user</param>
		private void SetUserGuidToCache(string chipNumber, Guid userGuid)
		{
			string chipNumHash = GetChipCodeHashForCache(chipNumber);
			// Entries live for m_CacheElementValidity. checkValidityInTryGet makes an expired
			// entry a miss when it is read.
			m_ChipNumHashCache.SetItem(chipNumHash, userGuid, m_CacheElementValidity, true);
		}

		/// <summary>
		/// Removes Guid of user from cache by chipNumber item.
		/// </summary>
		/// <param name="chipNumber">chipNumber in plaintext</param>
		private void ClearCachedUserGuid(string chipNumber)
		{
			string chipNumHash = GetChipCodeHashForCache(chipNumber);
			m_ChipNumHashCache.GetItem(chipNumHash);
			// The entry is overwritten with Guid.Empty and zero validity, which GetCachedUserGuid
			// then reads as a miss.
			m_ChipNumHashCache.SetItem(chipNumHash, Guid.Empty, new TimeSpan(0), false);
		}

		/// <summary>
		/// Returns base64encoded string from ChipNumHash.
		/// </summary>
		/// <param name="chipNumber">chipNumber in plaintext</param>
		/// <returns>base64 string of chipNumber hash</returns>
		private string GetChipCodeHashForCache(string chipNumber)
		{
			// Cache keys are hashed with an empty salt and an empty pepper, so the plaintext chip
			// number is never kept as a key. The key is always the same for one chip number, which
			// lets lookup and clear find the same entry. It is a different value from the salted
			// and peppered hash in the store.
			return Convert.ToBase64String(GetChipCodeHash(chipNumber, string.Empty, string.Empty, m_NewestAlgorithm));
		}

		/// <summary>
		/// Private constructor because Singleton
		/// </summary>
		private AuthRfidSimple()
		{			
		}

		/// <summary>
		/// Singleton instance
		/// </summary>
		/// <returns>singleton AuthRfidSimple instance</returns>
		public static I_DS_API_InternalAuthModule GetInstance()
		{
			lock (m_constructorLock)
			{
				// The lock makes sure that concurrent first calls create one instance only.
				if (m_Instance == null) m_Instance = new AuthRfidSimple();
			}
			return m_Instance;
		}

		#endregion // Singleton

		#region I_DS_InternalAuthModule

		/// <summary>
		/// Initializes AuthRfidSimple module with config parameters.
		/// </summary>
		/// <param name="authModulesConfig">Configuration with Auth.RfidSimplePepper parameter.</param>
		/// <param name="cacheConfig">Configuration with CacheElementValidity and CacheCheckElementsValidity parameters.</param>
		public void Initialize(AuthModulesConfig authModulesConfig, CacheConfig cacheConfig)
		{
			m_Pepper = authModulesConfig.AuthRfidSimplePepper;
			// The config values are taken as milliseconds. For example, CacheElementValidity
			// 300000 gives a TimeSpan of 5 minutes.
			m_CacheElementValidity = new TimeSpan(0, 0, 0, 0, cacheConfig.CacheElementValidity);
			m_CacheCheckElementsValidity = new TimeSpan(0, 0, 0, 0, cacheConfig.CacheCheckElementsValidity);

			// The pepper is checked only after the cache timings are set. If it is null or empty,
			// init throws and the cache is not created, so nothing can be hashed or looked up.
			if (string.IsNullOrEmpty(m_Pepper))
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Error during Auth.RfidSimple init!");

			ResetCache();
		}

		/// <summary>
		/// Authenticates a user. User logins
		/// only if his guid is stored in the db.
		/// If auth is successful, returns valid token value.
		/// </summary>
		/// <param name="authInfo">Authentication user data (e.g. chip number).</param>
		/// <param name="defaultDomainByConfig">Info about default domain (if no domain is set).</param>
		/// <param name="globalTokenGenerator">Token generator to create a token.</param>
		/// <returns>Returns User if authentication is successful, null otherwise if custom login failed.</returns>
		public async Task<InternalAuthResult> AuthenticateAsync(
			AuthInfo authInfo,
			DomainInfoDetail defaultDomainByConfig,
			DefaultDomainBehaviour defaultDomainBehaviour,
			Func<string> globalTokenGenerator,
            AuditMessageCtx auditMessageCtx)
		{
			// This throws when no user is found, so on return user is never null.
			Tuple<UserInfoBase, bool> authInternalResult = await AuthenticateInternalAsync(authInfo: authInfo, transactionName: null, auditMessageCtx: auditMessageCtx);
            UserInfoBase user = authInternalResult.Item1;

			// Token into token table with authtime token duration
			DomainLimitation domLimit = (await Store.Store.GetInstance().GetDomainLimitationsAsync(user.OwnerContext_Domain, null, auditMessageCtx)).FirstOrDefault(x => x.Key == DomainLimitation.DomainLimitationsKeys_Key.TokenMaxLifetime);

            // Token creation needs a positive AuthTime, in minutes, in the user's domain policy.
            // ValueAsInt.Value is read only after Value is known to be non-empty.
            if (domLimit == null || string.IsNullOrEmpty(domLimit.Value) || domLimit.ValueAsInt.Value <= 0)
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "tokenValidity missing in domain policy or bad value");

			DateTime nowUtc = DateTime.UtcNow;
			TokenInfo tokenInfo = new TokenInfo()
			{
				AuthType = GetAuthType(),
				CreatedUtc = nowUtc,
				Token = globalTokenGenerator(),
				User = user.Guid.Value,
				ValidToUtc = nowUtc.Add(new TimeSpan(0, domLimit.ValueAsInt.Value, 0)),
				CustomData = domLimit.ValueAsInt.Value.ToString()
			};

            await Store.Store.GetInstance().InsertTokenAsync(tokenInfo: tokenInfo, transactionName: string.Empty, auditMessageCtx: auditMessageCtx);

			return InternalAuthResult.CreateSuccessResult(tokenInfo, user, authInternalResult.Item2);
		}

		/// <summary>
		/// Authenticates a user. User logins
		/// only if his guid is stored in the db.
		/// No token is generated when auth is successful.
		/// </summary>
		/// <param name="authInfo">Authentication user data (e.g. chip number).</param>
		public async Task<InternalAuthOnceResult> AuthenticateOnceAsync(
			AuthInfo authInfo,
			DomainInfoDetail defaultDomainByConfig,
			DefaultDomainBehaviour defaultDomainBehaviour,
            AuditMessageCtx auditMessageCtx)
		{
			Tuple<UserInfoBase, bool> authInternalResult = await AuthenticateInternalAsync(authInfo: authInfo, transactionName: null, auditMessageCtx: auditMessageCtx);
			return InternalAuthOnceResult.CreateSuccessResult(authInternalResult.Item1, authInternalResult.Item2);
		}

		/// <summary>
		/// Authenticate user with impersonation.
		/// </summary>
		public async Task<InternalAuthResult> AuthenticateImpersonAsync(
			AuthInfo authInfo,
			UserInfoBase userToImpersonate, 
			DomainInfoDetail defaultDomainByConfig,
			DefaultDomainBehaviour defaultDomainBehaviour,
			Func<string> globalTokenGenerator,
            AuditMessageCtx auditMessageCtx)
		{
			// The yield keeps the method asynchronous. Every call ends in the exception.
			await Task.Yield();
			throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "auth with impersonation is not supported in RFID auth type");
		}

		/// <summary>
		/// Does additional checks when a token is retrieved from DB for a user request to backend, e.g. if password expired.
		/// </summary>
		/// <param name="token">Token</param>
		/// <returns>True if token is valid, False otherwise.</returns>
		public async Task<bool> CheckTokenValidityAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
		{
			// An expired token is rejected before CustomData is parsed, so a token with bad
			// CustomData that has already expired returns false instead of throwing.
			if (token.ValidToUtc <= DateTime.UtcNow)
				return false;
			if (!string.IsNullOrEmpty(token.CustomData))
			{
				// CustomData holds the authtime in minutes that AuthenticateAsync stored when it
				// created the token. When it is empty, the token is never extended and simply runs
				// out at ValidToUtc.
				int tkValiditity;
				if (!Int32.TryParse(token.CustomData, out tkValiditity)) // Check if string is integer
					throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Token validity shift couldn't be parsed to int: " + token.CustomData);

                // Extends only once less than half of the authtime remains, and the new expiry is
                // now plus half of it. Example: with 60 minutes stored, a token with 20 minutes
                // left becomes valid for 30 minutes from now, while one with 40 minutes left is
                // not touched. The store is therefore written at most about once per half period,
                // not on every request.
                if (token.ValidToUtc < DateTime.UtcNow.Add(new TimeSpan(0, tkValiditity / 2, 0))) // if less than half of tk life val. remains -> extends
                    await Store.Store.GetInstance().UpdateTokenInfoAsync(token: token.Token, validToUtc: DateTime.UtcNow.Add(new TimeSpan(0, tkValiditity / 2, 0)), customData: null, keysToUpdate: new List<TokenInfo.TokenInfoKeys>() { TokenInfo.TokenInfoKeys.ValidToUtc }, transactionName: null, auditMessageCtx: auditMessageCtx);
            }
            return true;
		}
		
		/// <summary>
		/// Might do operations before the user is logged out.
		/// </summary>
		/// <param name="token">Token</param>
		public async Task BeforeTokenLogoutAsync(TokenInfo token, AuditMessageCtx auditMessageCtx)
		{
			await Task.FromResult<object>(null);
		}
	
		/// <summary>
		/// Creates new Auth with specific type to selected user.
		/// </summary>
		/// <param name="authInfo">AuthInfo contains new Auth data to insert.</param>
		/// <param name="user">UserInfo contains selected user</param>
		/// <param name="transactionName">Name of transaction to participate if bigger method exists.</param>
		/// <param name="auditMessageCtx">Context variables used for store operation auditing.</param>
		public async Task CreateNewAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			authInfo = await GetCheckAuthDataOnInsertUpdateAsync(authInfo: authInfo, user: user, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
			await Store.Store.GetInstance().InsertUserAuthInfoAsync(user.Guid.Value, authInfo, transactionName, auditMessageCtx);
		}
		
		/// <summary>
		/// Updates one Auth of user.
		/// </summary>
		/// <param name="authInfo">AuthInfo contains new Auth data and Guid of Auth record for updating.</param>
		/// <param name="user">UserInfo contains selected user.</param>
		/// <param name="transactionName">Name of transaction to participate if bigger method exists.</param>
		/// <param name="auditMessageCtx">Context variables used for store operation auditing.</param>
		public async Task UpdateAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			if (authInfo.OldAuthData == null)
				throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Auth.RfidSimple: OldAuthData needed");

			if (!authInfo.Guid.HasValue)
				throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Auth.RfidSimple: Guid needed");

			// check domain name into user data
			AuthDataRfidSimple authData = authInfo.GetAuthData();
			if (string.IsNullOrEmpty(authData.Domain))
			{
				if (user.DomainInfoRole != null && user.DomainInfoRole.DomainInfo != null && !string.IsNullOrEmpty(user.DomainInfoRole.DomainInfo.DomainName))
					authData.Domain = user.DomainInfoRole.DomainInfo.DomainName;
				else
					authData.Domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(user.OwnerContext_Domain, null, null, null, null, transactionName, auditMessageCtx))[0].DomainName;
			}

			// authenticate with old auth data to check if the data are right
			AuthInfo oldAuthInfoCheck = authInfo.Copy();
			AuthDataRfidSimple oldAuthData = authInfo.GetOldAuthData();
			// The old chip is verified in the same domain as the new auth data, so the domain must
			// be resolved above before this runs.
			oldAuthInfoCheck.AuthData = new AuthDataRfidSimple() { Domain = authData.Domain, ChipNumber = oldAuthData.ChipNumber };
			InternalAuthOnceResult oldLoginResult = await AuthenticateOnceAsync(authInfo: oldAuthInfoCheck, defaultDomainByConfig: null, defaultDomainBehaviour: DefaultDomainBehaviour.VerifyHint, auditMessageCtx: auditMessageCtx);
			if (!oldLoginResult.IsSuccess)
				throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Auth.RfidSimple: OldAuthData is not correct");
			// The guids are compared only after both are known to be set, so a null on either side
			// gives a clear internal error instead of a false mismatch.
			if (!oldLoginResult.User.Guid.HasValue || !user.Guid.HasValue)  // should not happen because of previos check
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth.RfidSimple: Internal error: Guid of user is NULL");
			if (oldLoginResult.User.Guid != user.Guid)
				throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Auth.RfidSimple: user mismatch");

			// insert created datetime ...
			authInfo = await GetCheckAuthDataOnInsertUpdateAsync(authInfo: authInfo, user: user, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

			// set transaction here
			bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
			// A transaction is opened here only when the caller has none. Commit and rollback are
			// done only for a transaction opened here, which leaves an outer transaction under the
			// caller's control.
			if (!isTransactionSet)
			{
				transactionName = "UpdateAuthAsync_" + Guid.NewGuid();
				Store.Store.GetInstance().StartTransaction(transactionName, false);
			}

			try
			{
				// The current record is copied to history before it is overwritten. Both steps
				// share one transaction, so they succeed or fail together.
				await Store.Store.GetInstance().CopyUserAuthInfoToHistoryAsync(userGuid: user.Guid.Value, authInfo: authInfo, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
				await Store.Store.GetInstance().UpdateUserAuthInfoAsync(userGuid: user.Guid.Value, authInfo: authInfo, keysToUpdate: null, updateAuthData: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

				if (!isTransactionSet)
				{
					Store.Store.GetInstance().CommitTransaction(transactionName);
				}
			}
			catch (DomainException ex)
			{
				if (!isTransactionSet)
				{
					Store.Store.GetInstance().RollbackTransaction(transactionName);
				}
				// Only a DomainException triggers the rollback here. Other exceptions propagate
				// without it.
				throw ex;
			}

			//ClearCache for old chipNumber
			ClearCachedUserGuid(oldAuthData.ChipNumber);
		}

		/// <summary>
		/// Resets one Auth of user.
		/// </summary>
		/// <param name="authInfo">AuthInfo contains new Auth data and Guid of Auth record for resetting.</param>
		/// <param name="user">UserInfo contains selected user.</param>
		/// <param name="transactionName">Name of transaction to participate if bigger method exists.</param>
		/// <param name="auditMessageCtx">Context variables used for store operation auditing.</param>
		public async Task ResetAuthAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			if (!authInfo.Guid.HasValue)
				throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Auth.RfidSimple: Guid needed");

			// Reset needs no OldAuthData and does no old-chip check, unlike UpdateAuthAsync.
			AuthDataRfidSimple authData = authInfo.GetAuthData();

			authInfo = await GetCheckAuthDataOnInsertUpdateAsync(authInfo: authInfo, user: user, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

			// set transaction here
			bool isTransactionSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
			if (!isTransactionSet)
			{
				transactionName = "ResetAuthAsync_" + Guid.NewGuid();
				Store.Store.GetInstance().StartTransaction(transactionName, false);
			}

			try
			{
				await Store.Store.GetInstance().CopyUserAuthInfoToHistoryAsync(userGuid: user.Guid.Value, authInfo: authInfo, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
				await Store.Store.GetInstance().UpdateUserAuthInfoAsync(userGuid: user.Guid.Value, authInfo: authInfo, keysToUpdate: null, updateAuthData: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

				if (!isTransactionSet)
				{
					Store.Store.GetInstance().CommitTransaction(transactionName);
				}
			}
			catch (DomainException ex)
			{
				if (!isTransactionSet)
				{
					Store.Store.GetInstance().RollbackTransaction(transactionName);
				}
				throw ex;
			}

			//ClearCache
			ResetCache();
		}
	
		/// <summary>
		/// Get Auth type for specific Auth module => Type of authentication
		/// </summary>
		/// <returns>AuthType</returns>
		public AuthInfo.AuthInfoKeys_Type GetAuthType()
		{
			return AuthInfo.AuthInfoKeys_Type.RFID_SIMPLE;
		}
		
		/// <summary>
		/// Gets Authtype for checking password active status.
		/// </summary>
		/// <returns>AuthType</returns>
		public AuthInfo.AuthInfoKeys_Type GetAuthTypeForCheckChangeAfter1stLoginFlag()
		{
			return GetAuthType();
		}

		/// <summary>
		/// Converts object with specific type into AuthDataObject from authInfo.
		/// </summary>
		/// <param name="kvdata">Object with AuthData form DS2 API Gateway.</param>
		/// <param name="authInfo">authInfo for filling the data to</param>
		public void FillAuthDataFromKVData(object kvdata, AuthInfo authInfo)
		{
			AuthDataRfidSimple rfidSimpleAuth = new AuthDataRfidSimple();
			rfidSimpleAuth.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
			authInfo.AuthData = rfidSimpleAuth;
		}

		/// <summary>
		/// Converts object with specific type into AuthDataObject from authInfo.
		/// </summary>
		/// <param name="kvdata">Object with AuthData form DS2 API Gateway.</param>
		/// <param name="authInfo">authInfo for filling the data to</param>
		public void FillOldAuthDataFromKVData(object kvdata, AuthInfo authInfo)
		{
			AuthDataRfidSimple rfidSimpleAuth = new AuthDataRfidSimple();
			rfidSimpleAuth.LoadFromKVData(kvdata, authInfo.OwnerContext_Domain, authInfo.OwnerContext_User);
			authInfo.OldAuthData = rfidSimpleAuth;
		}
		
		/// <summary>
		/// Casts IKVData interface to specific class.
		/// </summary>
		/// <param name="authInfo">authInfo with encapsulated data</param>
		/// <param name="defaultDomainByConfig">Default domain from config</param>
        /// <param name="defaultDomainBehaviour">Behaviour if login hint (domain) is not set or wrong</param>
		/// <returns>AuthData as string </returns>
		public string GetAuthDataAsStringWithoutPassword(AuthInfo authInfo, DomainInfoDetail defaultDomainByConfig, DefaultDomainBehaviour defaultDomainBehaviour)
		{
			AuthDataRfidSimple rfidSimpleAuthData = authInfo.AuthData as AuthDataRfidSimple;
			if (rfidSimpleAuthData != null)
				return (string.IsNullOrEmpty(rfidSimpleAuthData.Domain) ? "NULL" : rfidSimpleAuthData.Domain + ":") + (string.IsNullOrEmpty(rfidSimpleAuthData.ChipNumber) ? "NULL" : "xxxx");
			return string.Empty;
		}

		/// <summary>
		/// Computes chipNumber hash with combination of pepper and salt.
		/// Hashing by chipNumber hash algorithm version.
		/// </summary>
		/// <param name="chipNum">Unprotected chipNumber for UID.</param>
		/// <param name="salt">Salt for chipNumber hashing.</param>
		/// <param name="pepper">Common secret word for chipNumber hashing.</param>
		/// <param name="algorithm">Hash algorithm for creating the hash.</param>
		/// <returns>Hashed chipNumber in byte array</returns>
		internal static byte[] GetChipCodeHash(string chipNum, string salt, string pepper, Algorithm algorithm)
		{
			string toHash = String.Empty;
			if (algorithm == Algorithm.SHA256_DS2)
			{
				// The concatenation order is pepper, then chip number, then salt. Changing it
				// would make every stored hash fail to verify, because existing records are
				// checked with the algorithm saved for each of them.
				toHash = pepper + chipNum + salt;
			}
			else
			{
				// Records that were hashed with an algorithm this enum does not handle cannot be
				// verified at all. Any new value needs its own branch here.
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported hash algorithm: " + algorithm.ToString());
			}

			using (SHA256Managed SHA256 = new SHA256Managed())
			{
				return SHA256.ComputeHash(Encoding.UTF8.GetBytes(toHash));
			}
		}

		/// <summary>
		/// Compares two hashes and returns true if are same, otherwise false.
		/// </summary>
		/// <param name="sha1">first Hash of password</param>
		/// <param name="sha2">second Hash of password</param>
		/// <returns>True or false if hashes are the same or not.</returns>
		internal static bool CompareHash(byte[] sha1, byte[] sha2)
		{
			// SequenceEqual returns true only when both arrays have the same length and the same
			// bytes in the same order.
			return sha1.SequenceEqual(sha2);
		}
		#endregion // I_DS_InternalAuthModule

		#region Private helpers

		private async Task<AuthInfo> GetCheckAuthDataOnInsertUpdateAsync(AuthInfo authInfo, UserInfoBase user, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			if (user.Guid == null)
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth.RfidSimple internal error - user Guid is null on Insert/Update operation");

			// get chipNumber of new authInfo
			AuthDataRfidSimple authData = authInfo.GetAuthData();
			if (string.IsNullOrEmpty(authData.ChipNumber))
				throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth.RfidSimple internal error - user AuthData is null or empty, chipNumber expected");

			// if user ob is empty, downloads basic user
			if (user.UserInfoBaseData == null || string.IsNullOrEmpty(user.UserInfoBaseData.Login))
			{
  				// Policy checks and the domain lookup need a full user. Exactly one match is
  				// required.
  				List<UserInfoBase> users = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid.Value, null, null, null, null, true, true, true, true, transactionName, auditMessageCtx);

				if (users.Count == 1)
				{
					user = users[0];  // strongly typed user info
				}
				else
					throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth.RfidSimple internal error - system couldn't find info about user: " + user.Guid.Value.ToString());
			}

			// check user domain policy
			List<AuthTypePolicyInfo> policy = await Store.Store.GetInstance().GetDomainAuthTypePolicyAsync(user.OwnerContext_Domain, GetAuthType(), transactionName, auditMessageCtx);
            // The policy check receives the pepper together with the plaintext chip.
            await policy.CheckChipCodePolicy(chipNum: authData.ChipNumber, pepper: m_Pepper, user: user, transactionName: transactionName, auditMessageCtx: auditMessageCtx);

            // A fresh random salt per credential gives the same chip number different stored
            // hashes across credentials.
            string salt = Guid.NewGuid().ToString();

			// set salt and chipNumber hash for chipNumber
			authInfo.SetSalt(salt);
			authInfo.SetChipNumHash(GetChipCodeHash(chipNum: authData.ChipNumber, salt: salt, pepper: m_Pepper, algorithm: m_NewestAlgorithm));

			// set chip number expiration
			authInfo.ValidTo = DateTime.UtcNow.Add(new TimeSpan(policy.GetChipCodeValidity(), 0, 0, 0));

			// store algorithm
			authInfo.SetAlgorithm(m_NewestAlgorithm);

			// don't have to be changed after first login
			authInfo.ChangeAfter1stLogin = false;

			// check that there is no same hash of chipNumber
			List<AuthInfo> authInfos = await Store.Store.GetInstance().GetUserAuthInfoAsync(user: null, type: GetAuthType(), domainGuid: null, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
			foreach (AuthInfo authInfoEx in authInfos)
			{
				if (CompareHash(authInfoEx.GetChipNumHash(), authInfo.GetChipNumHash()))
					throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Auth.RfidSimple: Fatal error: hash of chipNumber is not unique");
			}

			return authInfo;
		}

		private async Task<Tuple<UserInfoBase, bool>> AuthenticateInternalAsync(AuthInfo authInfo, string transactionName, AuditMessageCtx auditMessageCtx)
		{
            UserInfoBase user = null;
			bool isChangeAfter1stLogin = false;

			AuthDataRfidSimple authData = authInfo.GetAuthData();
			if (String.IsNullOrEmpty(authData.ChipNumber))
				throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "authData: chipNumber not found");

			// try cache
			Guid? loginGuid = GetCachedUserGuid(authData.ChipNumber);
			// A cache hit skips the expiry check and the ChangeAfter1stLogin lookup, so
			// isChangeAfter1stLogin stays false and an expired chip can still log in until its
			// cache entry runs out.
			if (loginGuid != null)
            {
				user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(
					null,
					loginGuid,
					null, null, null, null,
					true,
					true,
					true,
					true,
					transactionName,
					auditMessageCtx))[0];
			}
			else
			{
				// cache not found

				// Find DomainInfoDetail matching
				DomainInfoDetail domainInfo = new DomainInfoDetail();
				domainInfo.Guid = null;

				// When no domain is given, domainInfo.Guid stays null, and the auth infos are
				// queried with a null guid.
				if (!string.IsNullOrEmpty(authData.Domain))
				{
					Dictionary<string, string> filter = new Dictionary<string, string>();
					filter.Add("DomainInfoDetail." + DomainInfoDetail.DomainInfoDetailKeys.DomainName.ToString(), DataModelHelpers.MakeEscapedStringForFilter(authData.Domain));
					List<DomainInfoDetail> dids = await Store.Store.GetInstance().GetDomainInfoDetailAsync(null, filter, null, null, null, transactionName, auditMessageCtx);
					// There should be a specific (valid) domain name/id stored in object authData["domain"]
					if (dids == null || dids.Count != 1)
						throw new DomainException(1000u, "Auth.RfidSimple: True domain not found");
					domainInfo = dids[0];
				}

				// NORMAL auth - one authInfo is found
				List<AuthInfo> authInfosOfCorrectDomain = await Store.Store.GetInstance().GetUserAuthInfoAsync(user: null, type: GetAuthType(), domainGuid: domainInfo.Guid, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
				foreach (AuthInfo auth in authInfosOfCorrectDomain)
				{
					// Each candidate is hashed with its own salt and its stored algorithm, so the
					// cost of a login grows with the number of records searched.
					if (CompareHash(auth.GetChipNumHash(), GetChipCodeHash(chipNum: authData.ChipNumber, salt: auth.GetSalt(), pepper: m_Pepper, algorithm: auth.GetAlgorithm())))
					{
						// User is VALID and right chipNumber was found. So set user and exit the loop
						// check expired chipNumber
						if (auth.ValidTo <= DateTime.UtcNow)
							throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "Auth.RfidSimple: Chip number expire");

						user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, auth.OwnerContext_User, null, null, null, null, true, true, true, true, transactionName, auditMessageCtx))[0];

						isChangeAfter1stLogin = auth.ChangeAfter1stLogin == true;

						break;
					}
				}

				// add user info to cache
				if (user != null)
				{
					// Only successful logins are cached. Failed chip numbers are looked up in the
					// store again each time.
					SetUserGuidToCache(authData.ChipNumber, user.Guid.Value);
				}
			}

			// If no information is found, user is automatically NULL => user not found
			if (user == null)
				throw new DomainException(1000u, "Auth.RfidSimple: True user not found");

			return new Tuple<UserInfoBase, bool>(user, isChangeAfter1stLogin);
		}

		#endregion
	}
}
