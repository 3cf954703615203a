/*
 * Finds the authorization token of a WCF or ASP.NET Core request and handles impersonated logins.
 * Both GetAuthorizationToken overloads gather four candidates — the cookie, the current header,
 * the obsolete header and query parameter t — and hand them to GetTokenByHttpMethod, which returns
 * the first non-blank one in an order that depends on the HTTP method.
 * ProcessCheckCredentialsImperson validates the request, asks the domain wrapper client to
 * authenticate as another user, reports the outcome through the audit callback, and then either
 * returns the tokens or throws.
 */
using System.Net.Http;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RALROVO.DomainWrapper.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using Microsoft.AspNetCore.Http;
using RALROVO.Core.Access.Client;
using System.Net;
using RALROVO.Core.Access.Authentication;
using System;
using RALROVO.Core.Rest.RemoteData;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Web;

namespace RALROVO.SCADA.Shared.Authorization
{
	public static class ClientAuth
	{
		public const string ScadaTokenCookieName = "ScadaToken";
		public const string ScadaTokenHeaderName = "Ralrovo-AuthToken";
		public const string ScadaTokenHeaderName_Obsolete = "RALROVO.ScadaToken";

		public const string ScadaTokenUriParamName = "t";

		public static string GetAuthorizationToken(OperationContext context)
		{
			// Without the HTTP request property every header token is null, the URL token is empty
			// and the method is null, so the non-GET order applies and the result is null.
			var messageProperty = context.IncomingMessageProperties.ContainsKey(HttpRequestMessageProperty.Name) ? (HttpRequestMessageProperty)context.IncomingMessageProperties[HttpRequestMessageProperty.Name] : null;
			// The Cookie header is split on ';' and the first part containing "ScadaToken=" is
			// taken with that text removed and then trimmed; for example "a=1; ScadaToken=abc"
			// gives "abc".
			var token_Cookie = messageProperty?.Headers[HttpRequestHeader.Cookie]?.Split(';').FirstOrDefault(x => x.Contains(ScadaTokenCookieName + "="))?.Replace(ScadaTokenCookieName + "=", "")?.Trim();
			var token_Header = messageProperty?.Headers[ScadaTokenHeaderName];
			var token_Header_Obsolete = messageProperty?.Headers[ScadaTokenHeaderName_Obsolete];
			// QueryString.Contains is a plain substring test, so ParseQueryString can still return
			// null for t; null counts as blank and is skipped later, just like the empty default.
			var token_Url = messageProperty?.QueryString != null && messageProperty.QueryString.Contains(ScadaTokenUriParamName) ? System.Web.HttpUtility.ParseQueryString(messageProperty.QueryString)[ScadaTokenUriParamName] : string.Empty;
			return GetTokenByHttpMethod(messageProperty?.Method, token_Url, token_Header, token_Header_Obsolete, token_Cookie);
		}

		public static string GetAuthorizationToken(Microsoft.AspNetCore.Http.HttpContext context)
		{
			var token_Cookie = context.Request.Cookies[ScadaTokenCookieName];
			// Casting StringValues gives null when the header is absent; several values are joined
			// with commas.
			var token_Header = (string)context.Request.Headers[ScadaTokenHeaderName];
			var token_Header_Obsolete = (string)context.Request.Headers[ScadaTokenHeaderName_Obsolete];
			var token_Url = (string)context.Request.Query[ScadaTokenUriParamName];
			return GetTokenByHttpMethod(context.Request.Method, token_Url, token_Header, token_Header_Obsolete, token_Cookie);
		}

		/// <summary>
		/// Skips null, empty and whitespace entries, and returns null when every entry is blank.
		/// </summary>
		private static string GetFirstSetToken(params string[] tokens) => tokens.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));

		public static string GetTokenByHttpMethod(string httpMethod, string token_Url, string token_Header, string token_Header_Obsolete, string token_Cookie)
		{
			//Because of HTTP GET doesn't send header used by SCADA application the URL token has the highest priority.
			//For other methods the priority is Header - Obsolete header - Url - Cookie.
			if (httpMethod == HttpMethod.Get.Method)
				return GetFirstSetToken(token_Url, token_Header, token_Header_Obsolete, token_Cookie);
			// The comparison with "GET" is case-sensitive, so a lowercase "get" takes this
			// header-first order. For example, with URL token "u" and header token "h", GET
			// returns "u" and POST returns "h".
			return GetFirstSetToken(token_Header, token_Header_Obsolete, token_Url, token_Cookie);
		}

		/// <summary>
		/// auditAction must not be null, because both outcomes invoke it directly. A request that
		/// fails validation throws before anything is audited.
		/// </summary>
		public static async Task<AuthenticationResponse> ProcessCheckCredentialsImperson(CheckCredentialsImpersonRequest request, DomainWrapperClient domainWrapperClient, Action<IRalrovoIdentity, string, string, object[]> auditAction)
		{
			var credentials = request.Credentials;

			//IMPORTANT SECURITY CHECKS
			if (credentials.Token != null)
			{
				// Requests that already carry a token are rejected before the domain wrapper
				// client is called.
				throw new ArgumentException($"{nameof(ServerCredentials.Token)} must not be specified.");
			}
			if (string.IsNullOrEmpty(credentials.Name) || string.IsNullOrEmpty(request.UserToImpersonate))
			{
				throw new ArgumentException("Invalid user name or user to impersonate.");
			}


			//Prefilling credentials data set
			DomainWrapperClient.Credentials credentialsDS = DomainWrapperClient.CredentialsConverter(credentials);

			await domainWrapperClient.GetUserInfo(credentialsDS, false, false, false, RALROVO.SCADA.Shared.ScadaConstants.ScadaExternalPermissonsKey);

			//Impersonated authentication
			GlobalResponse<DomainWrapperClient.Ds2AuthenticateResult> impersonatedLoginResponse = await domainWrapperClient.Ds2AuthenticateImperson(credentialsDS, request.UserToImpersonate);

			// Success needs both non-null Data and a non-empty token; anything else goes to the
			// failure branch.
			if (impersonatedLoginResponse.Data != null && !string.IsNullOrEmpty(impersonatedLoginResponse.Data.Token))
			{
				// login OK
				var identity = new Identity(impersonatedLoginResponse.Data.AuthUserLogin, impersonatedLoginResponse.Data.AuthUserDomain);
				// The audit identity is the user who authenticated, while the message names the
				// impersonated user as domain\login.
				auditAction.Invoke(identity, "LOGIN_IMPERSO", "Logged with password and impersonated to user '{0}\\{1}'.", new object[] { impersonatedLoginResponse.Data.AsUserDomain, impersonatedLoginResponse.Data.AsUserLogin });
				// The impersonated domain and login come first, then the token, then the domain
				// and login of the user who authenticated.
				return new AuthenticationResponse(impersonatedLoginResponse.Data.AsUserDomain, impersonatedLoginResponse.Data.AsUserLogin, impersonatedLoginResponse.Data.Token, impersonatedLoginResponse.Data.AuthUserDomain, impersonatedLoginResponse.Data.AuthUserLogin);
			}
			else
			{
				// login failed
				auditAction.Invoke(null, "LOGIN_IMPERSO_ERROR", "Impersonated login failed for {0}\\{1}. Code: {2} ({3}) {4}", new object[] { credentials.Domain, credentials.Name, impersonatedLoginResponse.Result.Code, impersonatedLoginResponse.Result.CodeTxt, impersonatedLoginResponse.Result.Desc });
				// The failure audit passes a null identity and the result's code, code text and
				// description; this exception follows it.
				throw new InvalidCredentialException("Problem with token registration.");
			}
		}
	}
}
