using System;

namespace RALROVO.Core2.Rest.Utils
{
    public class CredentialsValidationOptions
    {
        /// <summary>
        ///  nepovolí domainĚeno\uĚivatelskÈ_jmÈno + heslo autentizaci
        /// </summary>
        public bool DisallowPasswordMethod;

        /// <summary>
        ///  nepovolí autentizaci pomocÌ tokenu, kter√Ω se dene do requestu
        /// </summary>
        public bool DisallowTokenMethod;

        /// <summary>
        ///  kdyby v nÏm bylo vyplnÏn· pole AutentizaËnÌToken (a uĚivatel je v API nastaven pro auth. token), bude toho vyuĚito a pole s loginem nebude vyhodnocov·na.
        /// </summary>
        public bool IgnorePasswordMethodIfTokenExists;
    }

    public class CredentialsHelper
    {
        /// <summary>
        /// Maps empty, or with trim also whitespace-only, to null, so later checks only need a null
        /// test.
        /// </summary>
        static string CanonizeEmptyString(string value, bool trim)
        {
            if (trim)
            {
                if (!String.IsNullOrWhiteSpace(value))
                    return value.Trim();
                else
                    return null;
            }
            else
            {
                if (!String.IsNullOrEmpty(value))
                    return value;
                else
                    return null;
            }
        }

        /// <summary>
        /// Mutates the input Token, Domain and Login. Password is not canonized, so an empty
        /// password still counts as present.
        /// </summary>
        public static CanonizedCredentials CanonizeCredentials(CredentialsItems inputCredentials, CredentialsValidationOptions options)
        {
            CanonizedCredentials output = new CanonizedCredentials();
            output.Credentials = new CredentialsItems();

            inputCredentials.Token = CanonizeEmptyString(inputCredentials.Token, trim: false);
            inputCredentials.Domain = CanonizeEmptyString(inputCredentials.Domain, trim: false);
            inputCredentials.Login = CanonizeEmptyString(inputCredentials.Login, trim: false);

            bool hasToken = inputCredentials.Token != null;
            bool hasPassword = (inputCredentials.Login != null && inputCredentials.Password != null);

            // token?
            if (hasToken)
            {
                output.Method = CredentialsMethod.Token;

                // Method stays Token when refused, but the error message still makes Ok false.
                if (options?.DisallowTokenMethod == true)
                {
                    // access for this token-only request is not permited
                    output.ErrorMessage = $"Cannot use authentication token in this method.";
                    return output;
                }

                // is combined with password? if forbidden and ignoring of such combination is not set
                if (hasPassword)
                {
                    // With the ignore option set, only the token is copied and login and password
                    // are dropped.
                    if (options?.IgnorePasswordMethodIfTokenExists != true)
                    {
                        output.Method = CredentialsMethod.Unknown;
                        output.ErrorMessage = $"Cannot use authentication token with other credentials properties.";
                        return output;
                    }
                    //else: ignore combination and continue
                }
                //else: continue

                output.Credentials.Token = inputCredentials.Token;
            }
            else if (hasPassword)
            {
                if (options?.DisallowPasswordMethod == true)
                {
                    // access for this password request is not permited
                    output.ErrorMessage = $"Cannot use domain+username+password authentication in this method.";
                }
                else
                {
                    output.Method = CredentialsMethod.Password;
                    // nothing else said about the token... continue

                    output.Credentials.Domain = inputCredentials.Domain;
                    output.Credentials.Login = inputCredentials.Login;
                    output.Credentials.Password = inputCredentials.Password;
                }
            }
            else
            {
                output.Method = CredentialsMethod.Unknown;

                // With null options every comparison is false, so no message is set; Ok is still
                // false because Method is Unknown. With both methods disallowed no message is set
                // either.
                if (options?.DisallowTokenMethod == false && options?.DisallowPasswordMethod == false)
                {
                    output.ErrorMessage = $"Missing authentication token.";
                }
                else if (options?.DisallowTokenMethod == false && options?.DisallowPasswordMethod == true)
                {
                    output.ErrorMessage = $"Missing authentication token.";
                }
                else if (options?.DisallowTokenMethod == true && options?.DisallowPasswordMethod == false)
                {
                    output.ErrorMessage = $"Missing domain+username+password.";
                }
            }

            // Ok requires both a known method and no message; the DisallowPasswordMethod branch
            // relies on Method staying at its default.
            output.Ok = output.Method != CredentialsMethod.Unknown && output.ErrorMessage == null;

            return output;
        }
    }
}
