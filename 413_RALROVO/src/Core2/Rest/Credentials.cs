/*
 * Turns a set of login inputs into either a token method or a domain, login and password method.
 * It reports which method was chosen, whether the result is acceptable and, if not, why. Empty
 * token, domain and login strings become null first, and a token takes priority. Options can
 * forbid either method, or let a token override a login and password that were also supplied.
 */
using System;

namespace RALROVO.Core2.Rest
{
    public struct CredentialsItems
    {
        public string Domain;
        public string Login;
        public string Password;
        public string Token;
    }

    public struct CanonizedCredentials
    {
        public CredentialsMethod Method;
        public bool Ok;
        public string ErrorMessage;
        public CredentialsItems Credentials;
    }

    // helper class for canonizing basic credentials items
    public class CredentialsHelper
    {
        /// <summary>
        /// With trim false, only null and "" become null and whitespace is kept. With trim true,
        /// blank strings become null and other strings are trimmed, so "  a " gives "a".
        /// </summary>
        private static string CanonizeEmptyString(string value, bool trim)
        {
            if (trim == false)
            {
                return string.IsNullOrEmpty(value) ? null : value;
            }
            else
            {
                return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            }
        }

        public static CanonizedCredentials CanonizeCredentials(CredentialsItems inputCredentials, CredentialsValidationOptions options)
        {
            var result = new CanonizedCredentials();
            result.Credentials = new CredentialsItems();

            // The struct is passed by value, so these assignments change only the local copy. The
            // password is not normalized, so an empty password still counts as present.
            inputCredentials.Token = CanonizeEmptyString(inputCredentials.Token, trim: false);
            inputCredentials.Domain = CanonizeEmptyString(inputCredentials.Domain, trim: false);
            inputCredentials.Login = CanonizeEmptyString(inputCredentials.Login, trim: false);

            bool token = (inputCredentials.Token != null);
            bool passwords = (inputCredentials.Login != null && inputCredentials.Password != null);

            if (token)
            {
                result.Method = CredentialsMethod.Token;

                // Method stays Token here, but Ok ends up false because the error message is set.
                if (options != null && options.DisallowTokenMethod)
                {
                    result.ErrorMessage = "Cannot use authentication token in this method.";
                }
                else
                {
                    // A login and password sent together with a token give an error, unless the
                    // options say to ignore them. In that case only the token is kept, and domain,
                    // login and password stay null.
                    if (passwords && !(options?.IgnorePasswordMethodIfTokenExists ?? false))
                    {
                        result.Method = CredentialsMethod.Unknown;
                        result.ErrorMessage = "Cannot use authentication token with other credentials properties.";
                    }
                    else
                    {
                        result.Credentials.Token = inputCredentials.Token;
                    }
                }
            }
            else if (passwords)
            {
                if (options != null && options.DisallowPasswordMethod)
                {
                    result.ErrorMessage = "Cannot use domain+username+password authentication in this method.";
                }
                else
                {
                    result.Method = CredentialsMethod.Password;

                    result.Credentials.Domain = inputCredentials.Domain;
                    result.Credentials.Login = inputCredentials.Login;
                    result.Credentials.Password = inputCredentials.Password;
                }
            }
            else
            {
                result.Method = CredentialsMethod.Unknown;
                // With neither credential supplied, the message names whichever method is still
                // allowed, preferring the token. When both methods are disallowed no message is
                // set, and the result fails only because the method is Unknown.
                if ((options == null || !options.DisallowTokenMethod) && (options == null || !options.DisallowPasswordMethod))
                {
                    result.ErrorMessage = "Missing authentication token.";
                }
                else if ((options != null && !options.DisallowTokenMethod) && (options != null && options.DisallowPasswordMethod))
                {
                    result.ErrorMessage = "Missing authentication token.";
                }
                else if ((options != null && options.DisallowTokenMethod) && (options != null && !options.DisallowPasswordMethod))
                {
                    result.ErrorMessage = "Missing domain+username+password.";
                }
            }

            // For example, an empty token with login "a" and password "p" gives the password
            // method with Ok true.
            result.Ok = ((result.Method != CredentialsMethod.Unknown) && (result.ErrorMessage == null));

            return result;
        }
    }
}
