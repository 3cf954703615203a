/*
 * Pulls the user name and password from an HTTP Basic Authorization header and hands them back in
 * a small string-keyed bag. GetBasicAuthData decodes the header and fills the bag under the un and
 * pw keys, and callers read them back through the indexer with the same constants.
 */
namespace RALROVO.Core.Rest.Utils
{
    using Microsoft.AspNetCore.Http;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class AuthorizationHelper
    {
        public const string UserName_AuthKey = "un";
        public const string Password_AuthKey = "pw";
        public const string ClientId_AuthKey = "cid";

        static readonly char[] PasswordSeparators = new[] { ':' };
        static readonly char[] AuthHeaderSeparators = new[] { ' ' };

        public static AuthenticationInformation GetBasicAuthData(HttpContext context)
        {
            // Only the first value of the Authorization header is used; if the header is absent,
            // the method ends up returning null.
            var authHeader = context.Request.Headers.ContainsKey("Authorization") ? context.Request.Headers["Authorization"].FirstOrDefault() : null;

            // The prefix check is case-sensitive, so any other scheme, or a different casing of
            // Basic, also returns null.
            if (authHeader != null && authHeader.StartsWith("Basic "))
            {
                // Get the encoded user value.
                var encodedUser = authHeader.Split(AuthHeaderSeparators, 2, StringSplitOptions.RemoveEmptyEntries)[1]?.Trim();

                // Convert the encoded value  (Base 64).
                var decodedUser = Encoding.UTF8.GetString(Convert.FromBase64String(encodedUser));

                // Split to UserName and Password.
                var usernamePassword = decodedUser.Split(PasswordSeparators, 2);

                string userName = usernamePassword[0];
                string password = usernamePassword[1];

                return new AuthenticationInformation()
                {
                    [UserName_AuthKey] = userName,
                    [Password_AuthKey] = password
                };
            }

            return null;
        }


        public class AuthenticationInformation
        {
            private Dictionary<string, string> m_Data;

            public AuthenticationInformation()
            {
                m_Data = new Dictionary<string, string>();
            }

            /// <summary>
            /// Reading an absent key returns null instead of throwing; setting a key replaces any
            /// value already stored.
            /// </summary>
            public string this[string key]
            {
                get
                {
                    string value;
                    m_Data.TryGetValue(key, out value);

                    return value;
                }

                set
                {
                    m_Data[key] = value;
                }
            }
        }
    }
}
