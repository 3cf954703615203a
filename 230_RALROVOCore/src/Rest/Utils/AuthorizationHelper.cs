/*
 * Extracts a user name and password from an HTTP Basic Authorization header and returns them
 * together in an AuthenticationInformation instance.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Text;

namespace RALROVO.Core.Rest.Utils
{
    public static class AuthorizationHelper
    {
        private static readonly char[] PasswordSeparators = new char[] { ':' };
        private static readonly char[] AuthHeaderSeparators = new char[] { ' ' };

        public class AuthenticationInformation
        {
            public string UserName;
            public string Password;
        }

        /// <summary>
        /// Returns null when there is no well-formed Basic header. The "Basic " prefix check is case-sensitive.
        /// </summary>
        public static AuthenticationInformation GetBasicAuthData(HttpContext context)
        {
            // When the Authorization header has several values, only the first one is examined.
            string authorization = context.Request.Headers.ContainsKey("Authorization") ? System.Linq.Enumerable.FirstOrDefault(context.Request.Headers["Authorization"]) : null;
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                // The split keeps at most two non-empty parts, so a header that is just "Basic "
                // yields one part and returns null.
                string[] headerParts = authorization.Split(AuthHeaderSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
                if (headerParts.Length < 2)
                    return null;
                string base64String = headerParts[1]?.Trim();
                string[] credentials;
                try
                {
                    // Only the first colon separates the two parts: "user:pa:ss" gives user name
                    // "user" and password "pa:ss", and "user:" gives an empty password. Decoded
                    // bytes that are not valid UTF-8 are replaced, not rejected.
                    credentials = Encoding.UTF8.GetString(Convert.FromBase64String(base64String)).Split(PasswordSeparators, 2);
                }
                catch (FormatException)
                {
                    return null;
                }
                if (credentials.Length < 2)
                    return null;
                string userName = credentials[0];
                string password = credentials[1];
                return new AuthenticationInformation() { UserName = userName, Password = password };
            }
            return null;
        }
    }
}
