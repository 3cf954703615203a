using RALROVO.SCADA.Shared.Authorization;
using System;
using System.Linq;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Web;

namespace RALROVO.SCADA.Shared.Authorization
{
	/// <summary>
	/// Reads the access token from a web request, looking in the query string, a dedicated header
	/// and a cookie. Which source wins depends on the HTTP method.
	/// </summary>
	public static class ClientAuth
	{
		internal const string ScadaTokenCookieName = "ScadaToken";
		internal const string ScadaTokenHeaderName = "RALROVO.ScadaToken";
		internal const string ScadaTokenUriParamName = "t";


		/// <summary>
		/// Obtains authorization token from the request.
		/// </summary>
		/// <param name="requestContext">
		/// An object containing the request information - a <see cref="HttpContext"/>
		/// or the one of a WCF encapsulation. See the details of the code to verify the supported object types.
		/// </param>
		/// <returns>The token; <c>null</c> if nothing was passed in the request.</returns>
		/// <exception cref="System.NotSupportedException">The type of <paramref name="requestContext"/> is unknown.</exception>
		public static string GetAuthorizationToken(object requestContext)
		{
			// Both casts return null rather than throwing, so a null or unknown context falls
			// through to the NotSupportedException below.
			HttpContext httpContext = requestContext as HttpContext;
			IncomingWebRequestContext incomingWebRequestContext = requestContext as IncomingWebRequestContext;

			if(httpContext != null)
				return GetAuthorizationToken(httpContext);
			else if(incomingWebRequestContext != null)
				return GetAuthorizationToken(incomingWebRequestContext);
			else
				throw new NotSupportedException(string.Format("Cannot obtain token from request of the type {0}.", requestContext == null ? "null" : requestContext.GetType().FullName));
		}

		/// <summary>
		/// Finds the first non-empty token and returns it.
		/// </summary>
		/// <param name="tokens">Tokens to search through.</param>
		/// <returns>The token found or <c>null</c>.</returns>
		private static string GetFirstSetToken(params string[] tokens)
		{
			// Whitespace-only values count as absent, so a blank header does not hide a token in
			// the URL or cookie. If every source is empty, the result is null.
			return tokens.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
		}

		/// <summary>
		/// Obtains the token according to the HTTP method in the request.
		/// </summary>
		/// <param name="httpMethod">HTTP method in the request.</param>
		/// <param name="token_Url">Token in the request URL.</param>
		/// <param name="token_Header">Token in the request header.</param>
		/// <param name="token_Cookie">Token in the request cookies.</param>
		/// <returns>The token found or <c>null</c>.</returns>
		private static string GetTokenByHttpMethod(string httpMethod, string token_Url, string token_Header, string token_Cookie)
		{
			/*
			 * Currently, there are two officially supported ways for passing the token via the request:
			 * - through the request URL (query part, i.e. after the question mark) - for GET or POST requests
			 * - through the app. specific request header - for GET or POST requests
			 * (The deprecated, but still supported way through the cookies is not listed here and is treated as the last resort.)
			 * 
			 * Unfortunatelly, *NOT* passing the token through the request URL is not always possible in POST requests,
			 * because POST requests are not idempotent - repeated the same request again would cause the request to be
			 * perceived as different but identical http request - thus causing a request of a different unique URL what
			 * might cause problems under specific circumstances.
			 *
			 * On the other side, passing the token through the request URL has several disadvantages as well:
			 * - firstly, it artificially creates a lot of cache misses on the client side, see: http://webcache.googleusercontent.com/search?q=cache:McE6r6Q-ukwJ:www.thinkbroadband.com/news/7496-internet-explorer-caching-bug-gets-fixed+&cd=2&hl=cs&ct=clnk&gl=cz&client=firefox-b-ab
			 * - secondly, some logging tools do *not* log the request URL, but keep only the path part, that is often the most important part in eventual analysis
			 * - thirdly, the request URL (not the path) type of token does *not* contain the initial '?' which can cause problems especially in situations when the request URL ends with a '/'
			 * - fourthly, WCF request logging (at least that what is present out-of-the-box) does not contain query part of the request URL
			 *
			 * One special case is the standard <img> control, that does not allow the support of the aforementioned
			 * additional header in its default configuration - but because we are using the requests in those <img>
			 * tags only for the graphs (GETs), the default mechanism of passing the token through the request URL
			 * is sufficient.
			 */

			// Prefer the URL token for GET requests;
			// prefer the header one for all other methods (POST for example).
			if(httpMethod == HttpMethod.Get.Method)
				return GetFirstSetToken(token_Url, token_Header, token_Cookie);
			else
				return GetFirstSetToken(token_Header, token_Url, token_Cookie);
		}

		/// <summary>
		/// Obtains authorization token from the request.
		/// </summary>
		/// <param name="context">The context of the request.</param>
		/// <returns>The token; may be <c>null</c>.</returns>
		private static string GetAuthorizationToken(HttpContext context)
		{
			// Get the value from the cookie and from an additional header (the header is the officially supported way).
			HttpCookie tokenCookie = context.Request.Cookies[ScadaTokenCookieName];
			// A missing cookie leaves the value null, and GetFirstSetToken then skips it.
			string token_Cookie = tokenCookie == null ? null : tokenCookie.Value;
			string token_Header = context.Request.Headers[ScadaTokenHeaderName];
			// Get the value from URL parameter (this is another officially supported way).
			string token_Url = context.Request.QueryString[ScadaTokenUriParamName];

			// HttpRequest.HttpMethod is upper case, so "GET" matches HttpMethod.Get.Method
			// exactly. Any other casing would take the header-first branch.
			return GetTokenByHttpMethod(context.Request.HttpMethod, token_Url, token_Header, token_Cookie);
		}

		/// <summary>
		/// Obtains authorization token from the request.
		/// </summary>
		/// <returns>The token; may be <c>null</c>.</returns>
		private static string GetAuthorizationToken(IncomingWebRequestContext request)
		{
			// Stays null when the cookie header has no ScadaToken pair, because TryGetValue sets
			// the out value to default on a miss.
			string token_Cookie;

			// parse cokies
			(request.Headers["Cookie"] ?? "")
				.Split(new[] { ';' })
				.Where(i => i.Contains("="))
				.Select(i => i.Trim().Split(new[] { '=' }, 2))
				.GroupBy(i => i.First())
				.ToDictionary(g => g.Key, g => g.First().Last())
				.TryGetValue(ScadaTokenCookieName, out token_Cookie);

			// Get the value from an additional header (this is the actually offcially supported option).
			string token_Header = request.Headers[ScadaTokenHeaderName];
			// Get the value from URL parameter (this is another officially supported option).
			string token_Url = request.UriTemplateMatch.QueryParameters[ScadaTokenUriParamName];

			// The comparison with "GET" is ordinal and case-sensitive, so a lower-case method
			// counts as non-GET and the header is preferred.
			return GetTokenByHttpMethod(request.Method, token_Url, token_Header, token_Cookie);
		}
	}
}
