/*
 * Adapts the DS2-style domain client interface to a DS3 REST client. Each method builds a
 * RequestV3 carrying one shared diagnostics object, awaits the matching DS3Client call, and maps
 * the DS3 entities back into DS2 result types. The DS2-style methods take DS2 credentials and
 * first convert them with ConvertCredentials, mapping some pseudo-tokens to configured
 * login/password pairs before use. The DS3-native methods take ServerCredentialsV3 directly and
 * mostly pass request objects through. A failed transport call becomes ResponseExceptionV3 in
 * ValidateCall, while DS3 result codes are thrown, returned as GlobalResponse errors, or passed
 * through in ResponseV3, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
// ReSharper disable IdentifierTypo
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Domain2.ServerAccess;
using RALROVO.DomainWrapper.Client.Clients.Capabilities;
using RALROVO.DS3.Shared;
using RALROVO.Service.Client.ApiCaller;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.StatServer.Shared;

namespace RALROVO.DomainWrapper.Client.Clients
{
	#region Interface

	/// <summary>
	/// Wraps domain call using DS2 format and SOAP, but executes to DS3 services
	/// 
	/// This class should be instantiated only by DomainClientProvider
	/// </summary>
	internal class DomainClientDS3 : IDomainClient
	{
		#region Internal consts
		
		/// <summary>
		/// Application name sent when registering a user device. It is also the only application
		/// whose DS3 permissions are converted into DS2 external permissions, and that comparison
		/// is exact and case-sensitive.
		/// </summary>
		private const string DeviceAppName_SCADA = "SCADA";
		/// <summary>
		/// Persistent pseudo-tokens that are not sent to DS3 as tokens.
		/// TryConvertPersistentTokenToPassword matches them case-insensitively and swaps in the
		/// login and password configured for each.
		/// </summary>
		private const string Token_IisFrontend = "iis_frontend";
		private const string Token_ShortUrl = "short_url";
		
		#endregion
		#region Private variables

		/// <summary>
		/// Single DS3 REST client built in the constructor; every DS3 call of this class goes
		/// through it.
		/// </summary>
		private DS3.Client.DS3Client m_DS3Client;
		/// <summary>
		/// Never null after construction, because a missing config is replaced by a default
		/// instance. The persistent token mapping therefore reads it without null checks.
		/// </summary>
		private DomainWrapperClientDS3Config m_Config;
		private Action<string, double> m_StatisticRateAction;
		private ILoggerFactory m_LoggerFactory;
		/// <summary>
		/// Null when no logger factory is given, which is why every log call uses the
		/// null-conditional operator.
		/// </summary>
		private ILogger m_Logger;
		
		/// <summary>
		/// Created once with an empty Methods dictionary and handed out as the same instance by
		/// GetCapabilities.
		/// </summary>
		private DomainClientCapabilities m_Capabilities;
		/// <summary>
		/// One diagnostics object holding the client type and instance id. It is attached by
		/// reference to every request sent by this instance rather than created per call.
		/// </summary>
		private RequestDiagnostics m_SharedReqDiagnostics;
		
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the DomainClientDS3 class.
		/// </summary>
		/// <param name="config">DS3 extended config</param>
		/// <param name="url">URL to the DS3 server</param>
		/// <param name="serviceId">Id of this service on the server. Used by the server for logging and for thresholds for API call exec time measurement</param>
		/// <param name="applicationType">Kind of app, for ex. by Engy this is "Acc.Desktop", "Acc.Web", "MngDesktop", "Cwm.Desktop", "Cwm.CmdLine", etc.</param>
		/// <param name="applicationInstanceId">Id of the particular instance of this app</param>
		public DomainClientDS3(
			DomainWrapperClientDS3Config config,
			string url,
			string serviceId,
			string applicationType,
			string applicationInstanceId,
			IStatisticsService statisticsService,
			ILoggerFactory loggerFactory
		)
		{
			// The logger factory is also passed into the DS3 client settings, so the inner client
			// logs through the same factory.
			m_Config = config;
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory?.CreateLogger<DomainClientDS3>();
			
			// Diagnostics come only from the application type and instance id; the service id goes
			// to the DS3 client settings instead.
			m_SharedReqDiagnostics = new RequestDiagnostics
			{
				ClientType = applicationType,
				ClientId = applicationInstanceId
			};

			// Falls back to a default config so later code can read m_Config unconditionally.
			if (m_Config == null)
			{
				m_Config = new DomainWrapperClientDS3Config();
			}
			
			// The server URL, service id, logger factory and statistics service go only to the DS3
			// client; this class keeps no copy of the URL or service id.
			DS3.Client.DS3ClientSettings settings = new DS3.Client.DS3ClientSettings
			{
				ServiceBaseUri = url,
				ServiceId = serviceId,
				LoggerFactory = loggerFactory,
				StatisticsService = statisticsService
			};
			
			this.m_DS3Client = new DS3.Client.DS3Client(settings);
			
			// Capabilities start with no methods listed, and nothing else in this class adds
			// entries.
			this.m_Capabilities = new DomainClientCapabilities();
			this.m_Capabilities.Methods = new Dictionary<string, DomainClientCapabilities.Method>();
		}
		
		#endregion

		#region Private methods
		
		/// <summary>
		/// Maps the two supported DS2 credential kinds onto one ServerCredentialsV3. A token
		/// credential sets only Token, and a login/password credential sets Domain, Name and
		/// Password. Any other credential type throws a plain Exception naming the type.
		/// </summary>
		private ServerCredentialsV3 ConvertCredentials(DomainWrapperClient.Credentials credentialsDS2)
		{
			ServerCredentialsV3 result = new ServerCredentialsV3();

			if (credentialsDS2 is DomainWrapperClient.CredentialsToken tokenCredentials)
			{
				result.Token = tokenCredentials.Token;
			}
			else if (credentialsDS2 is DomainWrapperClient.CredentialsLoginPassword loginPasswordCredentials)
			{
				if (string.IsNullOrEmpty(loginPasswordCredentials.Domain) && !string.IsNullOrEmpty(loginPasswordCredentials.Login))
				{
					// Only the first backslash splits, so "A\B\c" becomes domain "A" and login
					// "B\c".
					int indexOfBackslash = loginPasswordCredentials.Login.IndexOf('\\');
					if (indexOfBackslash >= 0)
					{
						loginPasswordCredentials.Domain = loginPasswordCredentials.Login.Substring(0, indexOfBackslash);
						loginPasswordCredentials.Login = loginPasswordCredentials.Login.Substring(indexOfBackslash + 1);
					}
				}
				result.Domain = loginPasswordCredentials.Domain;
				result.Name = loginPasswordCredentials.Login;
				result.Password = loginPasswordCredentials.Password;
			}
			else
			{
				throw new Exception("Unsupported DS2 credentials type '" + credentialsDS2.GetType().Name + "' for DS3 client.");
			}
			
			return result;
		}
		
		#endregion
		#region Public methods: DS2 interface

		/// <summary>
		/// Unlike Authenticate, which reports a failed login as an error GlobalResponse, this
		/// throws ResponseExceptionV3 for any non-zero result via ProcessLoginResult. It returns a
		/// TokenInfo only on success.
		/// </summary>
		public async Task<DomainWrapperClient.TokenInfo> Login(DomainWrapperClient.Credentials credentials)
		{
			GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult> authResult = await this.Authenticate(credentials);
			return ProcessLoginResult(authResult);
		}
		
		/// <summary>
		/// Same flow as Login, but the token and user fields describe the impersonated user
		/// returned by AuthenticateImperson.
		/// </summary>
		public async Task<DomainWrapperClient.TokenInfo> LoginImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate)
		{
			GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult> authResult = await this.AuthenticateImperson(credentials, userToImpersonate);
			return ProcessLoginResult(authResult);
		}

		/// <summary>
		/// Turns an authentication response into TokenInfo. A non-zero result code is rethrown with
		/// its code, code text and description. Otherwise the data fields are copied, with missing
		/// domain or user ids becoming Guid.Empty.
		/// </summary>
		private DomainWrapperClient.TokenInfo ProcessLoginResult(GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult> authResult)
		{
			DomainWrapperClient.Ds2AuthenticateResult authData = authResult?.Data;
			
			if (authResult.Result.Code != 0)
			{
				throw new ResponseExceptionV3(authResult.Result.Code, authResult.Result.CodeTxt, authResult.Result.Desc);
			}
			
			return new DomainWrapperClient.TokenInfo()
			{
				IsOk = true, // NOTE: authResult.Result.Code == 0
				Token = authData?.Token,
				Domain = authData?.Domain ?? Guid.Empty,
				DomainName = authData?.DomainName,
				Login = authData?.Login,
				FullName = authData?.FullName,
				User = authData?.User ?? Guid.Empty,
				Username = authData?.Username
			}; 
		}

		/// <summary>
		/// Only transport failures throw here; a non-zero DS3 result is reported as false.
		/// </summary>
		public async Task<bool> Logout(DomainWrapperClient.Credentials credentials, string token)
		{
			ServerCredentialsV3 credentialsV3 = ConvertCredentials(credentials);
			var response = await m_DS3Client.Logout_Execute(new RequestV3<LogoutRequest> { CredentialsV3 = credentialsV3, Diagnostics = this.m_SharedReqDiagnostics, Request = new LogoutRequest() });
			
			CheckResponseStatus("Logout", response, false, false);
			return response.Response.Result.Code == 0;
		}

		/// <summary>
		/// Delegates to UpdatePassword and reduces its GlobalResponse to success or failure. DS3
		/// errors come back as false, while transport failures still throw.
		/// </summary>
		public async Task<bool> ChangePassword(DomainWrapperClient.Credentials credentials, string oldPassword, string newPassword)
		{
			GlobalResponse<EmptyData> resp = await this.UpdatePassword(credentials, oldPassword, newPassword);

			return resp.Result.Code == 0;
		}

		/// <summary>
		/// When fake token is inserted before creating domain client (for example "iis_frontend" and "short_url" in Engy) then
		/// the token will be automatically converted to login and password because I cannot insert this kind of token directly to DS3
		/// 
		/// This method should not be used when method "Login" is used because it handles "CredentialsToken" exactly this way.
		/// </summary>
		/// <param name="tokenCredentials">Input auth data with token in .Token</param>
		/// <param name="passwordCredentials">Output auth data with login and password</param>
		/// <returns>True if token mapping was found and password data were created, false otherwise</returns>
		public bool TryConvertPersistentTokenToPassword(DomainWrapperClient.CredentialsToken tokenCredentials, out DomainWrapperClient.CredentialsLoginPassword passwordCredentials)
		{
			// The out value is null on every false return.
			passwordCredentials = null;
			if (tokenCredentials != null)
			{
				// The token text is compared as given, ignoring case with the invariant culture,
				// so "IIS_Frontend" matches. A null token equals neither constant and yields
				// false.
				string tokenLc = tokenCredentials.Token;
				if (Token_IisFrontend.Equals(tokenLc, StringComparison.InvariantCultureIgnoreCase))
				{
					// Login and password come from config with no domain set. ConvertCredentials
					// may therefore still split a DOMAIN\login value stored in the config.
					passwordCredentials = new DomainWrapperClient.CredentialsLoginPassword()
					{
						Login = this.m_Config.PersistentTokenMapping_IisFrontend,
						Password = this.m_Config.PersistentTokenMapping_IisFrontendPassword
					};
					return true;
				}
				if (Token_ShortUrl.Equals(tokenLc, StringComparison.InvariantCultureIgnoreCase))
				{
					passwordCredentials = new DomainWrapperClient.CredentialsLoginPassword()
					{
						Login = this.m_Config.PersistentTokenMapping_ShortUrl,
						Password = this.m_Config.PersistentTokenMapping_ShortUrlPassword
					};
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fetches one user through DS3 GetUser and maps it to the DS2 User shape. Persistent
		/// pseudo-tokens are first swapped for their configured login and password, so those
		/// callers are authenticated by password instead of by token. A non-zero result or missing
		/// data throws.
		/// </summary>
		public async Task<DomainWrapperClient.User> GetUserInfo(DomainWrapperClient.Credentials credentials, bool fillGroups, bool fillMetadata, bool fillExternalPermissions, string externalPermissionsAppName)
		{
			if (this.TryConvertPersistentTokenToPassword(credentials as DomainWrapperClient.CredentialsToken, out DomainWrapperClient.CredentialsLoginPassword passwordCredentials))
			{
				credentials = passwordCredentials;
			}
			
			ServerCredentialsV3 credentialsV3 = ConvertCredentials(credentials);

			// The base property set is always requested; group and permission properties are
			// appended only when asked for.
			List<string> requiredProps = new List<string>() 
				{ "guid", "login", "nativeDomain", "firstname", "surname", "email", "phone" };
			if (fillGroups)
			{
				requiredProps.Add("directGroups");
				requiredProps.Add("indirectGroups");
				requiredProps.Add("implicitGroups");
			}
			if (fillExternalPermissions)
			{
				requiredProps.Add("appPermissions");
			}

			var response = await m_DS3Client.GetUser_Execute(new RequestV3<GetUserRequest> {
				CredentialsV3 = credentialsV3,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new GetUserRequest(),
				DataSpecification = new RequestDataSpecification {
					Select = new RequestSelect {
						InitialPropertySet = RequestSelectPropertySet.NoProperties,
						IncludeProperties = requiredProps
					},
					Filters = new RequestFilters {
						new RequestFilterScopeV3 {
							// Restricts the lookup to users in the Ok state.
							Condition = new RequestConditionScalarWithScalarV3 {
								Property = "state",
								Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
								Value = AmUserState.Ok
							}
						}
					}
				}
			});
			
			// Both flags are set, so a non-zero result and an OK result without data each throw
			// ResponseExceptionV3. This lets the mapping below dereference Data directly.
			this.CheckResponseStatus("GetUser", response, mustBeResultOk: true, mustHaveDataIfResultOk: true);
			
			DS3.Shared.AmUser user = response.Response.Data;
			// The response data version serves as the revision and must parse as a GUID; otherwise
			// Guid.Parse throws after the server round-trip.
			Guid userRevision = RevisionStringToGuid(response.Response.DataSpecification.DataVersion);
			
			// Name joins first name and surname with a space and trims, so a user with only a
			// surname gets no leading space. MemberOf unions direct, indirect and implicit groups.
			// When direct groups are absent, the whole expression is null and the fallback yields
			// an empty list; missing indirect or implicit groups just contribute nothing. Metadata
			// is always an empty list.
			DomainWrapperClient.User result = new DomainWrapperClient.User()
			{
				Id = user.Guid.Value,
				Domain = user.NativeDomain.Value.Guid.Value,
				DomainName = user.NativeDomain.Value.Name.Value,
				Name = (user.Firstname.ValueOrDefault + " " + user.Surname.ValueOrDefault).Trim(),
				Description = user.Description.ValueOrDefault,
				Login = user.Login.Value,
				RevisionHash = userRevision,
				Email = user.Email.ValueOrDefault,
				Phone = user.Phone.ValueOrDefault,
				MemberOf = (user.DirectGroups.ValueOrDefault?
						// NOTE: "directGroups" is different for User object in swagger definition, but in this code it is returned as in AmGroupBase object
						.Select(o => new DomainWrapperClient.Group
						{
			                Name = o.Name.Value,
			                Description = null,
			                Domain = o.NativeDomain.Value.Guid.Value,
			                DomainName = o.NativeDomain.Value.Name.Value
						})
						.Union(
							user.IndirectGroups.ValueOrDefault?
								.Select(o => new DomainWrapperClient.Group
								{
									Name = o.Name.Value,
									Description = null,
									Domain = o.NativeDomain.Value.Guid.Value,
									DomainName = o.NativeDomain.Value.Name.Value
								})
							?? Enumerable.Empty<DomainWrapperClient.Group>()
						)
						.Union(
							user.ImplicitGroups.ValueOrDefault?
							.Select(o => new DomainWrapperClient.Group
							{
								Name = o.Name.Value,
								Description = null,
								Domain = o.NativeDomain.Value.Guid.Value,
								DomainName = o.NativeDomain.Value.Name.Value
							})
							?? Enumerable.Empty<DomainWrapperClient.Group>()
					  	)
			          	?.ToList()
			      ) 
			         ?? new List<DomainWrapperClient.Group>(),
				UsersMetadata = new List<DomainWrapperClient.Metadata>(),
				ExternalPermissions = new List<DomainWrapperClient.ExternalPermissions>()
			};
			
			// Permissions are converted only when requested, matching the only case in which
			// appPermissions was selected; otherwise the empty list set above stays.
			if (fillExternalPermissions)
			{
				result.ExternalPermissions = this.ConvertScadaApplicationPermissionsFromDS3ToDS2(user.AppPermissions.ValueOrDefault);
			}
			
			return result;
		}
		
		#region DS3 auth token info
		
		/// <summary>
		/// Looks up a foreign token through GetTokensInfo, authenticating with the given
		/// credentials, and returns the first token info or null. propertySet picks the selected
		/// fields: 0 selects the user guid only, 1 the identity and native domain fields
		/// GetTokenInfo reads, 2 just the native domain name GetDomainAuthPolicy reads, and
		/// anything else all properties.
		/// </summary>
		private async Task<AmTokenInfo> GetTokenInfoDS3(ServerCredentialsV3 credentialsV3, string token, int propertySet, bool throwInvalidCredentialsIfNotExists)
		{
			RequestSelect tokenInfoSelect = new RequestSelect();
			
			switch (propertySet)
			{
				case 0:
					tokenInfoSelect.InitialPropertySet = RequestSelectPropertySet.NoProperties;
					tokenInfoSelect.IncludeProperties = new List<string>()
						{ "user.guid" };
					break;
				case 1:
					tokenInfoSelect.InitialPropertySet = RequestSelectPropertySet.NoProperties;
					tokenInfoSelect.IncludeProperties = new List<string>()
						{ "user.guid", "user.login", "user.firstname", "user.surname", "user.nativeDomain.guid", "user.nativeDomain.name" };
					break;
				case 2:
					tokenInfoSelect.InitialPropertySet = RequestSelectPropertySet.NoProperties;
					tokenInfoSelect.IncludeProperties = new List<string>()
						{ "user.nativeDomain.name" };
					break;
				default:
					tokenInfoSelect.InitialPropertySet = RequestSelectPropertySet.AllProperties;
					break;
			}
			
			// The token is sent as a one-element ForeignTokens list, and only the first returned
			// entry is used.
			var response = await m_DS3Client.GetTokensInfo_Execute(new RequestV3<GetTokensInfoRequest>
			{
				CredentialsV3 = credentialsV3,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new GetTokensInfoRequest
				{
					ForeignTokens = new List<string> { token }
				},
				DataSpecification = new RequestDataSpecification()
				{
					Select = tokenInfoSelect
				}
			});

			// With throwInvalidCredentialsIfNotExists false, a non-zero result does not throw. The
			// method then returns the first item of Data, or null when Data is null or empty.
			// Missing data on an OK result is tolerated as well.
			CheckResponseStatus("GetTokensInfo", response, mustBeResultOk: throwInvalidCredentialsIfNotExists, mustHaveDataIfResultOk: false);
			
			
			return response.Response.Data?.FirstOrDefault();
		}
		
		/// <summary>
		/// Reports whether the token is known to DS3. An unknown token gives IsOk false carrying
		/// only the token; a known one is filled from property set 1.
		/// </summary>
		public async Task<DomainWrapperClient.TokenInfo> GetTokenInfo(DomainWrapperClient.Credentials credentials, string token)
		{
			ServerCredentialsV3 credentialsV3 = ConvertCredentials(credentials);

			// The lookup uses the token parameter; the credentials only authenticate the call.
			AmTokenInfo tokenInfo = await GetTokenInfoDS3(credentialsV3, token, propertySet: 1, throwInvalidCredentialsIfNotExists: false);
			
			if (tokenInfo == null)
			{
				return new DomainWrapperClient.TokenInfo
				{
					IsOk = false,
					Token = token
				};
			}
			
			// The fields read below are exactly those selected by property set 1. Reading any
			// other user property needs that list extended first.
			AmUser user = tokenInfo.User.Value;

			DomainWrapperClient.TokenInfo result = new DomainWrapperClient.TokenInfo
			{
				IsOk = true,
				Token = token,
				
				Domain = user.NativeDomain.Value.Guid.Value,
				DomainName = user.NativeDomain.Value.Name.Value,
				User = user.Guid.Value,
				Username = (user.Firstname.ValueOrDefault + " " + user.Surname.ValueOrDefault).Trim(),
				Login = user.Login.Value,
				FullName = user.NativeDomain.Value.Name.Value + @"\" + user.Login.Value
			};
			
			return result;
		}

		#endregion
		
		#region DS3 metadata

		/// <summary>
		/// Makes no DS3 call and ignores its arguments; it always returns one placeholder entry
		/// saying metadata was migrated.
		/// </summary>
		public async Task<IEnumerable<DomainWrapperClient.Metadata>> GetUserMetadata(DomainWrapperClient.Credentials credentials, string[] keys, string[] values)
		{
			await Task.CompletedTask;
			return new List<DomainWrapperClient.Metadata>()
			{
				new DomainWrapperClient.Metadata() { App = "Cymerex" /* Hardcoded to be backwards compatible with DS2 code that is now obsolete for some time now. */, Key = "Metadata not implemented", Value = "It was migrated to StructuredStorage"}
			};
		}
		
		/// <summary>
		/// Accepts and discards the metadata without any DS3 call, always reporting success.
		/// </summary>
		public async Task<bool> SetUserMetadata(DomainWrapperClient.Credentials credentials, IEnumerable<DomainWrapperClient.Metadata> metadata)
		{
			await Task.CompletedTask;
			return true;
		}
		
		#endregion
		#region DS3 domains management

		/// <summary>
		/// Returns only the default domain's name. A non-zero result or missing data throws
		/// ResponseExceptionV3.
		/// </summary>
		public async Task<string> GetDefaultDomain(DomainWrapperClient.Credentials credentials)
		{
			ServerCredentialsV3 credentialsV3 = this.ConvertCredentials(credentials);
			var response = await this.m_DS3Client.GetDefaultDomain_Execute(new RequestV3<GetDefaultDomainRequest> { CredentialsV3 = credentialsV3, Diagnostics = this.m_SharedReqDiagnostics });
			
			CheckResponseStatus("GetDefaultDomain", response, mustBeResultOk: true, mustHaveDataIfResultOk: true);
			return response.Response.Data.Name.Value;
		}

		#endregion
		#region DS3 login
		
		/// <summary>
		/// Logs in through DS3 and maps the logged user to the DS2 result. A non-zero DS3 result is
		/// returned as an error GlobalResponse rather than thrown. Transport failures and an OK
		/// result without data throw.
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> Authenticate(DomainWrapperClient.Credentials credentials)
		{
			ServerCredentialsV3 credentialsV3 = this.ConvertCredentials(credentials);
			var response = await this.m_DS3Client.Login_Execute(new RequestV3<LoginRequest> { CredentialsV3 = credentialsV3, Diagnostics = this.m_SharedReqDiagnostics });
			
			CheckResponseStatus("Login", response, mustBeResultOk: false, mustHaveDataIfResultOk: true);
			
			// On a failed login, the code, code text and message are carried into a DS2 Result
			// that has no data.
			if (response.ResultOk == false)
			{
				return ConvertV3ErrorResultToGlobalResponse<DomainWrapperClient.Ds2AuthenticateResult, LoginResponse>(response);
			}
			
			LoginResponse loginResp = response.Response.Data;
			AmUser user = loginResp.LoggedUser.Value;

			// Without impersonation, the authenticating user and the acting user are the same, so
			// both the AuthUser and AsUser fields come from LoggedUser.
			DomainWrapperClient.Ds2AuthenticateResult authResult = new DomainWrapperClient.Ds2AuthenticateResult
			{
				Token = loginResp.Token.Value,
				
				Login = user.Login.Value,
				Username = (user.Firstname.ValueOrDefault + " " + user.Surname.ValueOrDefault).Trim(),
				Domain = user.NativeDomain.Value.Guid.Value,
				DomainName = user.NativeDomain.Value.Name.Value,
				User = user.Guid.Value,
				
				ClientType = DomainWrapperClient.DomainClientType.DS3,
				FullName = user.NativeDomain.Value.Name.Value + @"\" + user.Login.Value,
				AuthUserLogin = loginResp.LoggedUser.Value.Login.Value,
				AuthUserDomain = loginResp.LoggedUser.Value.NativeDomain.Value.Name.Value,
				AsUserLogin = loginResp.LoggedUser.Value.Login.Value,
				AsUserDomain = loginResp.LoggedUser.Value.NativeDomain.Value.Name.Value
			};
			return new GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>(new global::RALROVO.Core.Rest.RemoteData.Result(), authResult);
		}

		/// <summary>
		/// Logs in with the caller's credentials while acting as another user, given as "login" or
		/// "domain\login".
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>> AuthenticateImperson(DomainWrapperClient.Credentials credentials, string userToImpersonate)
		{
			ServerCredentialsV3 credentialsV3 = this.ConvertCredentials(credentials);
			string impersonatedUserDomain = null;
			string impersonatedUserLogin = null;
			
			string[] parts = userToImpersonate.Split('\\');
			if (parts.Length == 1)
			{
				impersonatedUserLogin = parts[0];
			}
			else if (parts.Length == 2)
			{
				impersonatedUserDomain = parts[0];
				impersonatedUserLogin = parts[1];
			}
			else
			{
				throw new Exception("AuthenticateImperson - bad format of userToImpersonate");
			}
			
			var response = await this.m_DS3Client.LoginImpersonated_Execute(new RequestV3<LoginImpersonatedRequest> { 
				CredentialsV3 = credentialsV3,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new LoginImpersonatedRequest
				{
					ImpersonatedUserDomain = impersonatedUserDomain,
					ImpersonatedUserLogin = impersonatedUserLogin
				}
			});

			// Same handling as Authenticate: DS3 errors are returned, while transport failures and
			// missing data throw.
			CheckResponseStatus("LoginImpersonated", response, mustBeResultOk: false, mustHaveDataIfResultOk: true);
			
			if (response.ResultOk == false)
			{
				return ConvertV3ErrorResultToGlobalResponse<DomainWrapperClient.Ds2AuthenticateResult, LoginImpersonatedResponse>(response);
			}
			
			LoginImpersonatedResponse loginResp = response.Response.Data;
			AmUser user = loginResp.ImpersonatedUser.Value;

			// The top-level identity fields, Token and FullName describe the impersonated user.
			// The AuthUser fields keep the real logged-in user and the AsUser fields the
			// impersonated one.
			DomainWrapperClient.Ds2AuthenticateResult authResult = new DomainWrapperClient.Ds2AuthenticateResult
			{
				Token = loginResp.Token.Value,
				
				Login = user.Login.Value,
				Username = (user.Firstname.ValueOrDefault + " " + user.Surname.ValueOrDefault).Trim(),
				Domain = user.NativeDomain.Value.Guid.Value,
				DomainName = user.NativeDomain.Value.Name.Value,
				User = user.Guid.Value,
				
				ClientType = DomainWrapperClient.DomainClientType.DS3,
				FullName = user.NativeDomain.Value.Name.Value + @"\" + user.Login.Value,
				AuthUserLogin = loginResp.LoggedUser.Value.Login.Value,
				AuthUserDomain = loginResp.LoggedUser.Value.NativeDomain.Value.Name.Value,
				AsUserLogin = loginResp.ImpersonatedUser.Value.Login.Value,
				AsUserDomain = loginResp.ImpersonatedUser.Value.NativeDomain.Value.Name.Value
			};
			return new GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult>(new global::RALROVO.Core.Rest.RemoteData.Result(), authResult);
		}
		
		public async Task<GlobalResponse<DomainWrapperClient.Ds2AuthInfoResult>> GetAuthInfo(DomainWrapperClient.Credentials credentials, DomainWrapperClient.AuthInfoType? authInfoType)
		{
			await Task.CompletedTask;
			throw new NotImplementedException("TODO");
		}

		/// <summary>
		/// Changes a password by sending the old and new values with algorithm "Plain". The target
		/// Guid is left without a value, so the request names no user id. DS3 errors come back as
		/// an error GlobalResponse, and only transport failures throw.
		/// </summary>
		public async Task<GlobalResponse<EmptyData>> UpdatePassword(DomainWrapperClient.Credentials credentials, string oldPassword, string newPassword)
		{
			ServerCredentialsV3 credentialsV3 = this.ConvertCredentials(credentials);
			var callResult = await m_DS3Client.UpdateUserPasswordAuthData_Execute(new RequestV3<UpdateUserPasswordAuthDataRequest>
			{
				CredentialsV3 = credentialsV3,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new UpdateUserPasswordAuthDataRequest
				{
					Guid = NullableStruct<Guid>.NoValue,
					OldAuthData = new AmPasswordAuthData
					{
						Alg = "Plain",
						Password = oldPassword
					},
					NewAuthData = new AmPasswordAuthData
					{
						Alg = "Plain",
						Password = newPassword
					}
				}
			});

			this.CheckResponseStatus("UpdateUserPasswordAuthData", callResult, mustBeResultOk: false, mustHaveDataIfResultOk: false);
			
			if (callResult.ResultOk == false)
			{
				return this.ConvertV3ErrorResultToGlobalResponse<EmptyData, UpdateUserPasswordAuthDataResponse>(callResult);
			}
			
			return new GlobalResponse<EmptyData>(new Result(), new EmptyData());
		}
		
		/// <summary>
		/// Reads a domain's password policy and reshapes it into four DS2 policy items. It rejects
		/// non-password policy types, resolves the domain name if missing, queries the domain by
		/// name, then maps length, repetition, complexity and validity period.
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>> GetDomainAuthPolicy(
			DomainWrapperClient.Credentials credentials,
			DomainWrapperClient.AuthInfoType? authInfoType,
			string domainName
		)
		{

			// A null type is treated like USR_PWD. Any other type returns result code 112 with no
			// data and makes no DS3 call.
			if (authInfoType.HasValue && authInfoType.Value != DomainWrapperClient.AuthInfoType.USR_PWD)
			{
				return new GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>(new Result(112, "Unsupported policy type"));
			}
			
			ServerCredentialsV3 credentialsV3 = this.ConvertCredentials(credentials);
			// With no domain name given, it is taken from the caller. A login/password caller gets
			// it via GetUserInfo, and a token caller via a lookup of its own token with property
			// set 2. If that lookup finds nothing, domainName stays null and is used as the filter
			// value as is.
			if (string.IsNullOrEmpty(domainName))
			{
				// Name is set only for login/password credentials, since ConvertCredentials fills
				// only Token for token credentials.
				if (credentialsV3.Name != null)
				{
					DomainWrapperClient.User user = await this.GetUserInfo(credentials, false, false, false, null);
					
					domainName = user.DomainName;
				}
				else
				{
					domainName = (await this.GetTokenInfoDS3(credentialsV3, credentialsV3.Token, 2, false))?.User.Value.NativeDomain.Value.Name.Value;
				}
			}

			var callResult = await this.m_DS3Client.GetDomains_Execute(new RequestV3<GetDomainsRequest> { 
				CredentialsV3 = credentialsV3,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new GetDomainsRequest(), 
				DataSpecification = new RequestDataSpecification
				{
					Filters = new RequestFilters
					{
						new RequestFilterScopeV3 
						{ 
							Condition = new RequestConditionScalarWithScalarV3()
							{
								Property = "name",
								Value = domainName,
								Operator = RequestConditionOperatorScalarWithScalarV3.Eq
							}
						}
					},
					Select = new RequestSelect()
					{
						InitialPropertySet = RequestSelectPropertySet.NoProperties,
						IncludeProperties = new List<string>() {"guid", "authPolicy"}
					}
				}
			});

			// DS3 errors come back as an error GlobalResponse; transport failures and an OK result
			// without data throw.
			this.CheckResponseStatus("GetDomainAuthPolicy-GetDomain-by-name", callResult, mustBeResultOk: false, mustHaveDataIfResultOk: true);
			
			if (callResult.ResultOk == false)
			{
				return this.ConvertV3ErrorResultToGlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult, IEnumerable<AmDomain>>(callResult);
			}
			
			// Only the first matching domain is used. No match returns DB_DATA_VALUE_NOT_FOUND
			// with the message "DomainNotFound".
			AmDomain amDomain = callResult.Response.Data.FirstOrDefault();
			if (amDomain == null)
			{
				return new GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>(new Result(GlobalResultCode.DB_DATA_VALUE_NOT_FOUND, "DomainNotFound"));
			}

			// A missing auth policy and a missing password policy inside it both lead to the same
			// "No password policy set." result.
			AmPasswordAuthPolicy passwordPolicy = amDomain.AuthPolicy.ValueOrDefault?.PasswordPolicy.ValueOrDefault;
			if (passwordPolicy == null)
			{
				return new GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>(new Result(GlobalResultCode.DB_DATA_VALUE_NOT_FOUND, "No password policy set."));
			}
			
			// All four items carry the domain guid and type USR_PWD. MinLength, Repetition and
			// ValidityDayCount are copied as numbers, and the requirement flags are packed into
			// one complexity number.
			return new GlobalResponse<DomainWrapperClient.Ds2DomainAuthPolicyResult>(new Result(), new DomainWrapperClient.Ds2DomainAuthPolicyResult()
			{
				Items = new List<DomainWrapperClient.Ds2DomainAuthPolicyResultItem>()
				{
					new DomainWrapperClient.Ds2DomainAuthPolicyResultItem()
					{
						Type = DomainWrapperClient.AuthInfoType.USR_PWD, // NOTE: DS2 had credential info of: Authentication, AuthorizationPolicy, AuthorizationInfo, DS3 knows only password
						PolicyType = DomainWrapperClient.AuthPolicyType.Length,
						Value = passwordPolicy.MinLength.Value,
						Guid = amDomain.Guid.Value
					},
					new DomainWrapperClient.Ds2DomainAuthPolicyResultItem()
					{
						Type = DomainWrapperClient.AuthInfoType.USR_PWD, // NOTE: DS2 had credential info of: Authentication, AuthorizationPolicy, AuthorizationInfo, DS3 knows only password
						PolicyType = DomainWrapperClient.AuthPolicyType.Repetition,
						Value = passwordPolicy.Repetition.Value,
						Guid = amDomain.Guid.Value
					},
					new DomainWrapperClient.Ds2DomainAuthPolicyResultItem()
					{
						Type = DomainWrapperClient.AuthInfoType.USR_PWD, // NOTE: DS2 had credential info of: Authentication, AuthorizationPolicy, AuthorizationInfo, DS3 knows only password
						PolicyType = DomainWrapperClient.AuthPolicyType.Complexity,
						Value = this.ConvertPolicyFromDS3RequirementsToDS2Complextity(passwordPolicy.Requirements.Value),
						Guid = amDomain.Guid.Value
					},
					new DomainWrapperClient.Ds2DomainAuthPolicyResultItem()
					{
						Type = DomainWrapperClient.AuthInfoType.USR_PWD, // NOTE: DS2 had credential info of: Authentication, AuthorizationPolicy, AuthorizationInfo, DS3 knows only password
						PolicyType = DomainWrapperClient.AuthPolicyType.Period,
						Value = passwordPolicy.ValidityDayCount.Value,
						Guid = amDomain.Guid.Value
					}
				}
				
			});
		}

		/// <summary>
		/// Packs the DS3 requirement flags into a DS2 complexity bit mask by adding a fixed weight
		/// per flag: number 1, uppercase 2, lowercase 4, special character 8, old and new different
		/// 16. For example, requiring a number and an uppercase letter gives 3, adding the old/new
		/// difference gives 19, and no flags give 0.
		/// </summary>
		private int ConvertPolicyFromDS3RequirementsToDS2Complextity(AmPasswordAuthPolicyRequirements requirements)
		{
			return
				(requirements.HasFlag(AmPasswordAuthPolicyRequirements.MustContainAtLeastOneNumber) ? 1 : 0) // 1
			+ (requirements.HasFlag(AmPasswordAuthPolicyRequirements.MustContainAtLeastOneUppercaseLetter) ? 2 : 0) // 2
			+ (requirements.HasFlag(AmPasswordAuthPolicyRequirements.MustContainAtLeastOneLowercaseLetter) ? 4 : 0) // 4
			+ (requirements.HasFlag(AmPasswordAuthPolicyRequirements.MustContainAtLeastOneSpecialCharacter) ? 8 : 0) // 8
			+ (requirements.HasFlag(AmPasswordAuthPolicyRequirements.DifferentOldNew) ? 16 : 0)
			;
		}
		
		#endregion

		/// <summary>
		/// Parses the DS3 data version string as a GUID. A null or non-GUID string throws, which
		/// aborts GetUserInfo.
		/// </summary>
		private Guid RevisionStringToGuid(string dataVersion)
		{
			Guid guid = Guid.Parse(dataVersion);
			return guid;
		}
		
		#region Ds 3 External permissions
		
		/// <summary>
		/// Builds DS2 external permissions from DS3 app permissions, emitting one item per
		/// effective permission key. A null input or no matching entries gives an empty list.
		/// </summary>
		private List<DomainWrapperClient.ExternalPermissions> ConvertScadaApplicationPermissionsFromDS3ToDS2(IEnumerable<AmTheMemberAppPermissions> appPermsDS3)
		{
			List<DomainWrapperClient.ExternalPermissions> resultPermissions = new List<DomainWrapperClient.ExternalPermissions>();
			if (appPermsDS3 != null)
			{
				foreach (var appPerm in appPermsDS3)
				{
					// Entries that are null, lack effective permissions, or belong to another
					// application are skipped; the application must equal "SCADA" exactly.
					if (appPerm?.EffectivePerms.HasNotNullValue == true && appPerm.Application == DeviceAppName_SCADA)
					{
						string domainName = null;
						// A "Domain.Name" condition marks a domain-scoped permission and supplies
						// its domain name. Without conditions or without that key, hasDomainName
						// is false and domainName stays null.
						bool hasDomainName = appPerm.Conditions.ValueOrDefault?.TryGetValue("Domain.Name", out domainName) ?? false;

						foreach (var permItem in appPerm.EffectivePerms.Value)
						{
							// The name prefix follows the scope, so key "X" becomes "Domain_X"
							// when the domain condition exists and "System_X" otherwise. Enabled
							// is true only for Allow.
							DomainWrapperClient.ExternalPermissions permDS2 = new DomainWrapperClient.ExternalPermissions()
							{
								AppName = "Scada",
								Domain = Guid.Empty, // NOTE: profUsr.Domain seems to be 00000000-0000-0000-0000-000000000000, only the name is set
								DomainName = domainName,
								Name = (hasDomainName ? @"Domain_" : @"System_") + permItem.Key, // NOTE: This is different, because in DS2 the domain permissions were listed separately and it did have whole permission path including "Scada/" at start
								Enabled = permItem.Value == AmEffectivePermissionValue.Allow, // NOTE: Allowed / Denied / Undefined were DS2 values, DS3 values are Deny / Allow
								IsPermissionWithDomain = hasDomainName,
							};

							resultPermissions.Add(permDS2);
						}
					}
				}
			}

			return resultPermissions;
		}
		
		#endregion
		
		#region Ds 3 Groups

        public async Task<GlobalResponse<DomainWrapperClient.Ds2GetGroupInfoResponse>> GetGroupInfo(DomainWrapperClient.Credentials credentials, Guid? groupId, Dictionary<string, object> filter)
        {
	        await Task.CompletedTask;
	        throw new NotImplementedException("TODO");
        }

        #endregion

        #endregion
        #region Public methods: Device management

		/// <summary>
		/// Registers a SCADA user device for the caller. It first fetches the user through
		/// GetUserInfo to learn the user guid, so two DS3 calls are made, and the first throws if
		/// the user cannot be read.
		/// </summary>
		public async Task<GlobalResponse<DomainWrapperClient.Ds2SetDeviceResponse>> SetDevice(DomainWrapperClient.Credentials credentials, string deviceId, string platform, string deviceName)
		{
			ServerCredentialsV3 credentialsV3 = this.ConvertCredentials(credentials);
			
			DomainWrapperClient.User user = await GetUserInfo(credentials, false, false, false, null);
			
			var result = await m_DS3Client.CreateUserDevice_Execute(new RequestV3<CreateUserDeviceRequest>
			{
				CredentialsV3 = credentialsV3,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new CreateUserDeviceRequest
				{
					UserGuid = user.Id,
					DeviceIdentifier = deviceId,
					Application = DeviceAppName_SCADA,
					Platform = platform,
					Description = deviceName
				}
			});
			
			// Transport failures throw here. A non-OK DS3 result is returned as an error response.
			var response = this.ValidateCall(result, "CreateUser");
			// A non-zero code is passed through with its code, code text and message; success
			// returns an empty DS2 response.
			if (response.Result.Code != 0)
			{
				return new GlobalResponse<DomainWrapperClient.Ds2SetDeviceResponse>(new global::RALROVO.Core.Rest.RemoteData.Result(response.Result.Code, response.Result.CodeTxt, response.Result.Message));
			}
			var respDS2 = new DomainWrapperClient.Ds2SetDeviceResponse()
			{
			};
			return new GlobalResponse<DomainWrapperClient.Ds2SetDeviceResponse>(new global::RALROVO.Core.Rest.RemoteData.Result(), respDS2);
		}
		
		public async Task<GlobalResponse<DomainWrapperClient.Ds2RemoveDeviceResponse>> RemoveDevice(DomainWrapperClient.Credentials credentials, string deviceId)
		{
			await Task.CompletedTask;
			throw new NotImplementedException("TODO");
		}
		
		#endregion
		
		#region Public methods: Utils

		public uint Ds2GetAppId()
		{
			System.Diagnostics.Debug.WriteLine("DomainClientDS3.Ds2GetAppId was called but is not implemented");
			throw new NotImplementedException(); // NOTE: There will not even be such method in DS3, it was in DS2 only
		}

		public Domain2Client Ds2GetClient()
		{
			System.Diagnostics.Debug.WriteLine("DomainClientDS3.Ds2GetClient was called but is not implemented");
			throw new NotImplementedException(); // NOTE: There will not even be such method in DS3, it was in DS2 only
		}
		
		#endregion
		#region Public methods: Capabilities

		/// <summary>
		/// Returns the shared instance, not a copy, so changes one caller makes are seen by every
		/// later caller.
		/// </summary>
		public DomainClientCapabilities GetCapabilities()
		{
			return this.m_Capabilities;
		}
		
		#endregion

		#region Abstract client methods implementations
		
		/// <summary>
		/// These methods take ServerCredentialsV3 directly and return ResponseV3 with the DS3
		/// result. ValidateCall throws only on transport failure, so a non-zero result reaches the
		/// caller inside the response.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.CreateUserResponse>> CreateUser(global::RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 credentials, DomainWrapperClient.CreateUserRequest createUserRequest)
		{
			var result = await m_DS3Client.CreateUser_Execute(new RequestV3<CreateUserRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = createUserRequest
			});

			var response = this.ValidateCall(result, "CreateUser");
			return new ResponseV3<DomainWrapperClient.CreateUserResponse>(response.Result, new DomainWrapperClient.CreateUserResponse { Guid = response.Data.Guid });
		}

		/// <summary>
		/// Forwards the request to DS3 DeleteUserPhysically; the DS2 response carries only the
		/// result.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.DeleteUserResponse>> DeleteUser(ServerCredentialsV3 credentials, DomainWrapperClient.DeleteUserRequest deleteUserRequest)
		{
			var result = await m_DS3Client.DeleteUserPhysically_Execute(new RequestV3<DeleteUserPhysicallyRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = deleteUserRequest
			});
			
			var response = this.ValidateCall(result, "DeleteUser");
			return new ResponseV3<DomainWrapperClient.DeleteUserResponse>(response.Result, new DomainWrapperClient.DeleteUserResponse { });
		}

		/// <summary>
		/// Runs the update first and then, only when NewLogin is set, a separate rename call. A
		/// non-zero rename result is returned at once, after the update has already run. Otherwise
		/// the update call is validated last and its result returned, so a transport failure of the
		/// update surfaces only after the rename.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.UpdateUserResponse>> UpdateUser(ServerCredentialsV3 credentials, DomainWrapperClient.UpdateUserRequest updateUserRequest)
		{
			var result = await m_DS3Client.UpdateUser_Execute(new RequestV3<UpdateUserRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = updateUserRequest
			});
			
			// A null NewLogin means no rename, but an empty string still triggers a rename call.
			if (updateUserRequest.NewLogin != null)
			{
				var resultRename = await m_DS3Client.RenameUser_Execute(new RequestV3<RenameUserRequest>()
				{
					CredentialsV3 = credentials,
					Diagnostics = this.m_SharedReqDiagnostics,
					Request = new RenameUserRequest()
					{
						Guid = updateUserRequest.Guid,
						NewLogin = updateUserRequest.NewLogin
					}
				});
				
				var responseRename = this.ValidateCall(resultRename, "UpdateUser.RenameUser_Execute");
				if (responseRename.Result.Code != 0)
				{
					return new ResponseV3<DomainWrapperClient.UpdateUserResponse>(responseRename.Result, new DomainWrapperClient.UpdateUserResponse { });
				}
			}

			var response = this.ValidateCall(result, "UpdateUser.UpdateUser_Execute");
			return new ResponseV3<DomainWrapperClient.UpdateUserResponse>(response.Result, new DomainWrapperClient.UpdateUserResponse { });
		}

		/// <summary>
		/// Finds the domains a user may manage from their allowed permissions. Permission rows are
		/// filtered to the given user and domain guids, effective value Allow, and one of the two
		/// manage permissions. Holding System_ManageAnyDomain switches to listing every domain.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>> GetUserManagedDomains(ServerCredentialsV3 credentials, DomainWrapperClient.GetUserManagedDomainsRequest request)
		{
			var result = await m_DS3Client.GetMemberPermissions_Execute(new RequestV3<GetMemberPermissionsRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new GetMemberPermissionsRequest(),
				DataSpecification = new RequestDataSpecification()
				{
					Select = new RequestSelect()
					{
						InitialPropertySet = RequestSelectPropertySet.NoProperties,
						IncludeProperties = new List<string>()
							{ "targetDomainGuid", "targetDomainName", "permissionName" }
					},
					Filters = new RequestFilters()
					{
						new RequestFilterScopeV3()
						{
							// All five conditions are combined with And, so a row must match every
							// one of them.
							Condition = new RequestConditionLogicV3()
							{
								Operator = RequestConditionOperatorLogicV3.And,
								Conditions = new List<RequestConditionV3>()
								{
									new RequestConditionScalarWithScalarV3()
									{
										Property = "memberType",
										Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
										Value = "User"
									},
									new RequestConditionScalarWithScalarV3()
									{
										Property = "effectiveValue",
										Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
										Value = "Allow"
									},
									new RequestConditionScalarWithScalarV3()
									{
										Property = "memberGuid",
										Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
										Value = request.UserId
									},
									new RequestConditionScalarWithScalarV3()
									{
										Property = "memberDomainGuid",
										Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
										Value = request.DomainId
									},
									new RequestConditionScalarWithScalarsV3()
									{
										Operator = RequestConditionOperatorScalarWithScalarsV3.In,
										Property = "permissionName",
										Values = new HashSet<object>(new string[] { "Domain_ManageDomain", "System_ManageAnyDomain" })
									}
								}
							}
						}
					}
				}
			});

			var response = this.ValidateCall(result, "GetUserManagedDomains.GetMemberPermissions_Execute");

			// Tuple compares by value, so the set keeps each (guid, name) pair once; two
			// permission rows for the same domain yield one entry.
			HashSet<Tuple<Guid, string>> managedDomains = new HashSet<Tuple<Guid, string>>();
			
			// Checked over all returned rows; a single System_ManageAnyDomain row is enough.
			bool manageAnyDomain = response.Data.Any(x => x.PermissionName == "System_ManageAnyDomain");
			if (manageAnyDomain)
			{
				// A user who may manage any domain gets the full domain list from GetDomains
				// rather than the permission targets.
				ResponseV3<IEnumerable<AmDomain>> responseDomains;
				var resultDomains = await m_DS3Client.GetDomains_Execute(new RequestV3<GetDomainsRequest>()
				{
					CredentialsV3 = credentials,
					Diagnostics = this.m_SharedReqDiagnostics,
					Request = new GetDomainsRequest(),
					DataSpecification = new RequestDataSpecification()
					{
						Select = new RequestSelect()
						{
							InitialPropertySet = RequestSelectPropertySet.NoProperties,
							IncludeProperties = new List<string>()
								{ "guid", "name" }
						}
					}
				});
				responseDomains = this.ValidateCall(resultDomains, "GetUserManagedDomains.GetDomains_Execute");
				foreach (var item in responseDomains.Data)
				{
					Tuple<Guid, string> tup = new Tuple<Guid, string>(item.Guid.ValueOrDefault, item.Name.ValueOrDefault);
					if (!managedDomains.Contains(tup))
					{
						managedDomains.Add(tup);
					}
				}
			}
			else
			{
				foreach (var item in response.Data)
				{
					Tuple<Guid,string> tup = new Tuple<Guid,string>(item.TargetDomainGuid.ValueOrDefault, item.TargetDomainName.ValueOrDefault);
					if (!managedDomains.Contains(tup))
					{
						managedDomains.Add(tup);
					}
				}
			}

			// The returned result is that of the permission query; the domain list call is checked
			// only for transport failure.
			return new ResponseV3<DomainWrapperClient.GetUserManagedDomainsResponse>(response.Result, new DomainWrapperClient.GetUserManagedDomainsResponse()
			{
				ManagedDomains = managedDomains,
				ManageAnyDomain = manageAnyDomain
			});
		}

		/// <summary>
		/// Forwards the DS3 request as given, selecting the contact and validity fields for each
		/// user.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.GetDomainUsersResponse>> GetDomainUsers(ServerCredentialsV3 credentials, DomainWrapperClient.GetDomainUsersRequest request)
		{
			var result = await m_DS3Client.GetDomainUsers_Execute(new RequestV3<GetDomainUsersRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = request,
				DataSpecification = new RequestDataSpecification()
				{
					Select = new RequestSelect()
					{
						IncludeProperties = new List<string>()
						{
							"description",
							"firstname",
							"relationType",
							"login",
							"email",
							"phone",
							"surname",
							"validFrom",
							"validTo"
						}
					}
				}
			});
			
			// Data is materialized into a list for the DS2 response.
			var response = this.ValidateCall(result, "GetDomainUsers");
			return new ResponseV3<DomainWrapperClient.GetDomainUsersResponse>(response.Result, new DomainWrapperClient.GetDomainUsersResponse()
			{
				Users = response.Data.ToList()
			});
		}

		/// <summary>
		/// Resolves a login within one domain to exactly one user's guid, login, native domain and
		/// relation type.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.GetUserBaseResponse>> GetUserBase(ServerCredentialsV3 credentials, DomainWrapperClient.GetUserBaseRequest request)
		{
			var result = await m_DS3Client.GetDomainUsers_Execute(new RequestV3<GetDomainUsersRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new GetDomainUsersRequest()
				{
					DomainGuid = request.DomainId
				},
				DataSpecification = new RequestDataSpecification()
				{
					Select = new RequestSelect()
					{
						InitialPropertySet = RequestSelectPropertySet.NoProperties,
						IncludeProperties = new List<string>()
						{
							"guid",
							"login",
							"nativeDomain",
							"relationType"
						}
					},
					Filters = new RequestFilters()
					{
						new RequestFilterScopeV3()
						{
							Condition = new RequestConditionLogicV3()
							{
								Operator = RequestConditionOperatorLogicV3.And,
								Conditions = new List<RequestConditionV3>()
								{
									new RequestConditionScalarWithScalarV3()
									{
										Property = "login",
										Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
										Value = request.Login
									}
								}
							}
						}
					}
				}
			});
			
			var response = this.ValidateCall(result, "GetUserBase");
			// Zero matches and more than one match both return NotPossible without data, with
			// different messages; data is returned only for exactly one user.
			if (response.Data.Count() == 0)
			{
				return new ResponseV3<DomainWrapperClient.GetUserBaseResponse>(new ResultV3(V3BaseResultCode.NotPossible, "DS3.GetUserBase - missing user"));
			}
			if (response.Data.Count() > 1)
			{
				return new ResponseV3<DomainWrapperClient.GetUserBaseResponse>(new ResultV3(V3BaseResultCode.NotPossible, "DS3.GetUserBase - more users found for this login"));
			}

			AmUser amUser = response.Data.First();
			return new ResponseV3<DomainWrapperClient.GetUserBaseResponse>(response.Result, new DomainWrapperClient.GetUserBaseResponse()
			{
				Guid = amUser.Guid,
				Login = amUser.Login,
				NativeDomain = amUser.NativeDomain,
				RelationType = amUser.RelationType
			});
		}

		/// <summary>
		/// Passes the request through to the DS3 password update, unlike UpdatePassword, which
		/// builds the request from plain old and new passwords.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>> UpdateUserPassword(ServerCredentialsV3 credentials, DomainWrapperClient.UpdateUserPasswordRequest request)
		{
			var result = await m_DS3Client.UpdateUserPasswordAuthData_Execute(new RequestV3<UpdateUserPasswordAuthDataRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = request
			});
			
			var response = this.ValidateCall(result, "UpdateUserPassword");
			return new ResponseV3<DomainWrapperClient.UpdateUserPasswordResponse>(response.Result, new DomainWrapperClient.UpdateUserPasswordResponse());
		}

		/// <summary>
		/// Looks up a group guid by name inside one domain.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.GetGroupIdResponse>> GetGroupId(ServerCredentialsV3 credentials, DomainWrapperClient.GetGroupIdRequest request)
		{
			var result = await m_DS3Client.GetDomainGroups_Execute(new RequestV3<GetDomainGroupsRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = new GetDomainGroupsRequest()
				{
					DomainGuid = request.DomainId
				},
				DataSpecification = new RequestDataSpecification()
				{
					Select = new RequestSelect()
					{
						InitialPropertySet = RequestSelectPropertySet.NoProperties,
						IncludeProperties = new List<string>()
							{ "guid" }
					},
					Filters = new RequestFilters()
					{
						new RequestFilterScopeV3()
						{
							Condition = new RequestConditionScalarWithScalarV3()
							{
								Property = "name",
								Operator = RequestConditionOperatorScalarWithScalarV3.Eq,
								Value = request.GroupName
							}
						}
					}
				}
			});
			
			
			var response = this.ValidateCall(result, "GetGroupId");
			// No match is not an error: the response carries the OK result and a default GroupId.
			// More than one match returns NotPossible.
			if (response.Data.Count() == 0)
			{
				return new ResponseV3<DomainWrapperClient.GetGroupIdResponse>(response.Result, new DomainWrapperClient.GetGroupIdResponse());
			}
			if (response.Data.Count() > 1)
			{
				return new ResponseV3<DomainWrapperClient.GetGroupIdResponse>(new ResultV3(V3BaseResultCode.NotPossible, "DS3.GetGroupId - more groups found for this name"));
			}
			else
			{
				return new ResponseV3<DomainWrapperClient.GetGroupIdResponse>(response.Result, new DomainWrapperClient.GetGroupIdResponse()
				{
					GroupId = response.Data.First().Guid.ValueOrDefault
				});
			}
		}

		public async Task<ResponseV3<DomainWrapperClient.AddMemberToGroupByFullnameResponse>> AddMemberToGroupByFullname(ServerCredentialsV3 credentials, DomainWrapperClient.AddMemberToGroupByFullnameRequest request)
		{
			var result = await m_DS3Client.AddMemberToGroupByFullname_Execute(new RequestV3<AddMemberToGroupByFullnameRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = request
			});
			
			var response = this.ValidateCall(result, "AddMemberToGroupByFullname");
			return new ResponseV3<DomainWrapperClient.AddMemberToGroupByFullnameResponse>(response.Result, new DomainWrapperClient.AddMemberToGroupByFullnameResponse());
		}

		public async Task<ResponseV3<DomainWrapperClient.RemoveMemberFromGroupResponse>> RemoveMemberFromGroup(ServerCredentialsV3 credentials, DomainWrapperClient.RemoveMemberFromGroupRequest request)
		{
			var result = await m_DS3Client.RemoveMemberFromGroup_Execute(new RequestV3<RemoveMemberFromGroupRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = request
			});

			var response = this.ValidateCall(result, "RemoveMemberFromGroup");
			return new ResponseV3<DomainWrapperClient.RemoveMemberFromGroupResponse>(response.Result, new DomainWrapperClient.RemoveMemberFromGroupResponse());
		}

		/// <summary>
		/// The new group's guid is taken from the response data.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.CreateGroupResponse>> CreateGroup(ServerCredentialsV3 credentials, DomainWrapperClient.CreateGroupRequest request)
		{
			var result = await m_DS3Client.CreateGroup_Execute(new RequestV3<CreateGroupRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				Request = request
			});
			
			var response = this.ValidateCall(result, "CreateGroup");
			return new ResponseV3<DomainWrapperClient.CreateGroupResponse>(response.Result, new DomainWrapperClient.CreateGroupResponse()
			{
				Guid = response.Data.Guid.ValueOrDefault
			});
		}

		/// <summary>
		/// Lists only users that are direct children of the given group, using GetAllUsers with a
		/// group filter instead of a domain query. nativeDomain is selected in addition to the
		/// fields GetDomainUsers selects.
		/// </summary>
		public async Task<ResponseV3<DomainWrapperClient.GetGroupUsersResponse>> GetGroupUsers(ServerCredentialsV3 credentials, DomainWrapperClient.GetGroupUsersRequest request)
		{
			var result = await m_DS3Client.GetAllUsers_Execute(new RequestV3<GetAllUsersRequest>()
			{
				CredentialsV3 = credentials,
				Diagnostics = this.m_SharedReqDiagnostics,
				DataSpecification = new RequestDataSpecification()
				{
					Select = new RequestSelect()
					{
						InitialPropertySet = RequestSelectPropertySet.NoProperties,
						IncludeProperties = new List<string>()
						{
							"description",
							"firstname",
							"relationType",
							"login",
							"email",
							"phone",
							"surname",
							"validFrom",
							"validTo",
							"nativeDomain"
						}
					}
				},
				Request = new GetAllUsersRequest()
				{
					MustBeDirectChildOfGroupByGuid = request.GroupId
				}
			});
			
			var response = this.ValidateCall(result, "GetGroupUsers");
			return new ResponseV3<DomainWrapperClient.GetGroupUsersResponse>(response.Result, new DomainWrapperClient.GetGroupUsersResponse()
			{
				Users = response.Data.ToList()
			});
		}

		#endregion

		/// <summary>
		/// Separates transport failure from the DS3 result. A call that did not complete throws
		/// ResponseExceptionV3 with a "DS3[method] - Call failed." message. A completed call
		/// returns its ResponseV3 unchanged, whatever its result code.
		/// </summary>
		private ResponseV3<T> ValidateCall<T>(ApiCallerResult<ResponseV3<T>> apiCallerResult, string method)
		{
			if (apiCallerResult.CallOk == false)
			{
				var result = apiCallerResult.BuildResultV3($"DS3[{method}] - Call failed.");
				throw new ResponseExceptionV3(result.Code, result.CodeTxt, result.Message);
			}
			
			return apiCallerResult.Response;
		}
		
		/// <summary>
		/// Shared checker for the DS2-style methods. After the transport check, mustBeResultOk
		/// turns any non-zero code into a logged warning and ResponseExceptionV3.
		/// mustHaveDataIfResultOk throws NotPossible, with an error log, when an OK result carries
		/// null data. With both false, only transport failures throw and the caller inspects the
		/// result.
		/// </summary>
		private void CheckResponseStatus<TResp>(string contextMessage, ApiCallerResult<ResponseV3<TResp>> callerResult, bool mustBeResultOk, bool mustHaveDataIfResultOk)
		{
			ResponseV3<TResp> responseObj = this.ValidateCall(callerResult, contextMessage);

			ResultV3 res = responseObj.Result;
			if (mustBeResultOk && res.Code != 0)
			{
				this.m_Logger?.LogWarning($"DS3[{contextMessage}] - ResultCode in not Ok but {res.Code} ({res.CodeTxt}).");
				throw new ResponseExceptionV3(res.Code, res.CodeTxt, res.Message);
			}
			// The data check applies only to OK results, so a non-zero result with null data
			// passes when mustBeResultOk is false.
			if (mustHaveDataIfResultOk && res.Code == 0 && responseObj.Data == null)
			{
				string msg = $"DS3[{contextMessage}] - Missing wanted data object.";
				this.m_Logger?.LogError(msg);
				throw new ResponseExceptionV3((int)V3BaseResultCode.NotPossible, V3BaseResultCode.NotPossible.ToString(), msg);
			}
		}
		
		/// <summary>
		/// Converts a failed DS3 call into a DS2 GlobalResponse holding only the error code, code
		/// text and message; the DS3 payload of type T3 is discarded. The error result is built
		/// from the caller result itself, with no extra message.
		/// </summary>
		private GlobalResponse<T2> ConvertV3ErrorResultToGlobalResponse<T2, T3>(ApiCallerResult<ResponseV3<T3>> callerResult)
		{
			ResultV3 errorRes = callerResult.BuildResultV3(null);
			
			return new GlobalResponse<T2>(new global::RALROVO.Core.Rest.RemoteData.Result(errorRes.Code, errorRes.CodeTxt, errorRes.Message));
		}
	}
	
	#endregion
}
