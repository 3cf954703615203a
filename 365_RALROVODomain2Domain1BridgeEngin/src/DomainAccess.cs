/*
 * Implements the IDomain WCF contract by passing each supported call to a BridgeImplementation.
 * Each call is wrapped in CallMethodWithRatings, or its async form, with the operation name and
 * two identifying strings. For calls that take a user name, both strings are that name. Otherwise
 * the first is a fixed label such as "CHIP" or "TOKEN" and the second is the chip number or token
 * id. The service runs as one instance with concurrent calls, so one BridgeImplementation serves
 * every caller at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Remote;
using System.Threading.Tasks;
using RemoteAccess = RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.Domain2.Domain1Bridge.Engine
{
	[ServiceBehavior(Namespace = @"http://dev.domainservice.example/domain-service", ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single,
		UseSynchronizationContext = false, IncludeExceptionDetailInFaults = false)]
	public class DomainAccess : IDomain
	{
		BridgeImplementation m_BridgeImplementation;

		/// <summary>
		/// The host calls this constructor when it builds the service from its type. The other
		/// constructor lets a caller supply the bridge object.
		/// </summary>
		public DomainAccess() : this(new BridgeImplementation()) { }

		public DomainAccess(BridgeImplementation bridgeImplementation) 
		{ 
			m_BridgeImplementation = bridgeImplementation;
		}

		public RemoteAccess.UserInfo AuthenticateUser(string name, string password, bool fillGroups, out List<RemoteAccess.GroupInfo> groups, out Guid revisionHash)
		{
#pragma warning disable 0168
			// C# anonymous methods cannot capture out parameters. The delegate therefore writes
			// into these locals, which are copied to the real out parameters once the wrapped call
			// returns.
			List<RemoteAccess.GroupInfo> groupsTmp = null;
			Guid revisionHashTmp = Guid.Empty;
#pragma warning restore 0168
 
			RemoteAccess.UserInfo x = m_BridgeImplementation.CallMethodWithRatings<RemoteAccess.UserInfo>("AuthenticateUser", name, name,
				delegate() { return m_BridgeImplementation.AuthenticateUser(name, password, fillGroups, out groupsTmp, out revisionHashTmp); });
			groups = groupsTmp;
			revisionHash = revisionHashTmp;
			return x;
		}

		public RegisterTokenForRfidAuthenticationResult RegisterTokenForRfidAuthentication(string chipNumber)
		{
			return m_BridgeImplementation.CallMethodWithRatings<RegisterTokenForRfidAuthenticationResult>("RegisterTokenForRfidAuthentication", "CHIP", chipNumber,
				delegate() { return m_BridgeImplementation.RegisterTokenForRfidAuthentication(chipNumber); });
		}

		public AuthenticateTokenResult AuthenticateToken(string tokenId, bool fillGroups, string[] tokenMetadataApps)
		{
			// Receives the login that AuthenticateToken reports; it is discarded and only the
			// result is returned.
			string login = null;
			return m_BridgeImplementation.CallMethodWithRatings<AuthenticateTokenResult>("AuthenticateToken", "TOKEN", tokenId,
				delegate() { return m_BridgeImplementation.AuthenticateToken(tokenId, fillGroups, tokenMetadataApps, out login); });
		}

		public ManageTokenResult ManageToken(string name, string password, ManageTokenOperation operation, RemoteAccess.TokenInfo tokenInfo)
		{
			return m_BridgeImplementation.CallMethodWithRatings<ManageTokenResult>("ManageToken", name, name,
				delegate() { return m_BridgeImplementation.ManageToken(name, password, operation, tokenInfo); });
		}

		public GetTokenInfoResult GetTokenInfo(string name, string password, string tokenId)
		{
			return m_BridgeImplementation.CallMethodWithRatings<GetTokenInfoResult>("GetTokenInfo", name, name,
				delegate() { return m_BridgeImplementation.GetTokenInfo(name, password, tokenId, false); });
		}

		public ChangePasswordResult ChangePassword(string name, string password, string newPassword)
		{
			return m_BridgeImplementation.CallMethodWithRatings<ChangePasswordResult>("ChangePassword", name, name,
				delegate() { return m_BridgeImplementation.ChangePassword(name, password, newPassword); });
		}

		public RemoteAccess.UserInfo GetUserFromPartialInformation(
			string name, string password, RemoteAccess.UserInfo partialInformation, bool fillGroups, 
			out List<RemoteAccess.GroupInfo> groups, out Guid revisionHash)
		{
#pragma warning disable 0168
			// Same pattern as AuthenticateUser: locals stand in for the out parameters inside the
			// delegate and are copied out afterwards.
			List<RemoteAccess.GroupInfo> groupsTmp = null;
			Guid revisionHashTmp = Guid.Empty;
#pragma warning restore 0168

			RemoteAccess.UserInfo x = m_BridgeImplementation.CallMethodWithRatings<RemoteAccess.UserInfo>("GetUserFromPartialInformation", name, name,
				delegate() { return m_BridgeImplementation.GetUserFromPartialInformation(name, password, partialInformation, fillGroups, out groupsTmp, out revisionHashTmp); });
			groups = groupsTmp;
			revisionHash = revisionHashTmp;
			return x;
		}

		public RemoteAccess.UserInfo GetUserById(string name, string password, Guid userId)
		{
			throw new NotImplementedException();
		}

		public IList<RemoteAccess.UserInfo> GetAllUsers(string name, string password)
		{
			throw new NotImplementedException();
		}

		public IList<RemoteAccess.GroupInfo> GetAllGroups(string name, string password, bool includeMembers)
		{
			throw new NotImplementedException();
		}

		public async Task<GetUserStoreDataResult> GetUserStoreData(ServerCredentials credentials, string[] keys, string[] values)
		{
			// When credentials.Name is null or empty, the label becomes "TOKEN" and the
			// identifying value becomes credentials.Token. For example, Name "" with Token "t1"
			// gives ("TOKEN", "t1"), while Name "bob" gives ("bob", "bob"). A null credentials
			// object throws before the bridge is reached.
			return await m_BridgeImplementation.CallMethodWithRatingsAsync<GetUserStoreDataResult>("GetUserStoreData", 
				!String.IsNullOrEmpty(credentials.Name) ? credentials.Name : "TOKEN", 
				!String.IsNullOrEmpty(credentials.Name) ? credentials.Name : credentials.Token,
				delegate() { return m_BridgeImplementation.GetUserStoreData(credentials, keys, values); }); 
		}

		public async Task<SetUserStoreDataResult> SetUserStoreData(ServerCredentials credentials, SimpleKeyValuePair[] data)
		{
			// Identifies the caller by the same name-or-token choice as GetUserStoreData.
			return await m_BridgeImplementation.CallMethodWithRatingsAsync<SetUserStoreDataResult>("SetUserStoreData",
				!String.IsNullOrEmpty(credentials.Name) ? credentials.Name : "TOKEN", 
				!String.IsNullOrEmpty(credentials.Name) ? credentials.Name : credentials.Token,
				delegate() { return m_BridgeImplementation.SetUserStoreData(credentials, data); });
		}

	}
}
