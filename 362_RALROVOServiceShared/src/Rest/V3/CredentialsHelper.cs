namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Options for validation of credentials (which items and combination are allowed)
    /// </summary>  
    public class CredentialsValidationOptions
    {
        /// <summary>
        /// If true, the domain + login + password method is invalid
        /// </summary>
        public bool DisallowPasswordMethod;

        /// <summary>
        /// If true, the token method is invalid.
        /// </summary>
        public bool DisallowTokenMethod;

        /// <summary>
        /// If the domain or login or pass or token is filled while token exists, do not throw error
        /// and ignore all items but whole token
        /// </summary>
        public bool IgnorePasswordMethodIfTokenExists;
    }

    /// <summary>
    /// Entirity credentials items
    /// </summary>  
    public class CredentialsHelper
    {
        private static string CanonizeEmptyString(string value, bool trim)
        {
            if (trim)
            {
                return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            }
            else
            {
                return string.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Canonize credentials to server format. Process the empty strings to null.
        /// </summary>
        /// <returns>Canonized credentials, Ok is true if the credentials items are valid for server</returns>
        public static CanonizedCredentials CanonizeCredentials(CredentialsItems inputCredentials, CredentialsValidationOptions options)
        {
            // CanonizedCredentials is assigned field by field from default, so it must be a
            // struct, and so must Credentials.
            CanonizedCredentials canonized = default;
            canonized.Credentials = default;

            // The input object is modified in place. Password is not canonized, so an empty
            // password still counts as present.
            inputCredentials.Token = CanonizeEmptyString(inputCredentials.Token, false);
            inputCredentials.Domain = CanonizeEmptyString(inputCredentials.Domain, false);
            inputCredentials.Login = CanonizeEmptyString(inputCredentials.Login, false);

            bool existsToken = inputCredentials.Token != null;
            // Domain is not required, so login plus password is enough for the password method.
            bool existsCombie = inputCredentials.Login != null
                && inputCredentials.Password != null;            

            if (existsToken)
            {
                canonized.Method = CredentialsMethod.Token;
                // With a null options object every ?. check is false or null, so nothing is
                // disallowed and ignore-if-token is treated as false.
                if (options?.DisallowTokenMethod == true)
                {                 
                    canonized.ErrorMessage = "Cannot use authentication token in this method.";
                }
                else if (existsCombie && options?.IgnorePasswordMethodIfTokenExists != true)
                {
                    // Method is reset so that Ok below is false even though a token exists.
                    canonized.Method = CredentialsMethod.Unknown;
                    canonized.ErrorMessage = "Cannot use authentication token with other credentials properties.";
                }
                else
                {
                    canonized.Credentials.Token = inputCredentials.Token;
                }
            }

            else if (existsCombie)
            {
                if (options?.DisallowPasswordMethod == true)
                {
                    canonized.ErrorMessage = "Cannot use domain+username+password authentication in this method.";
                }
                else
                {
                    canonized.Method = CredentialsMethod.Password;
                    canonized.Credentials.Domain = inputCredentials.Domain;
                    canonized.Credentials.Login = inputCredentials.Login;
                    canonized.Credentials.Password = inputCredentials.Password;
                }
            }
            
            else
            {
                canonized.Method = CredentialsMethod.Unknown;
                // With null options or both methods disallowed, no branch matches and ErrorMessage
                // stays null; Ok is still false because Method is Unknown.
                if (options?.DisallowTokenMethod == false && options?.DisallowPasswordMethod == false)
                {
                    canonized.ErrorMessage = "Missing authentication token.";
                }
                else if (options?.DisallowTokenMethod == false && options?.DisallowPasswordMethod == true)
                {
                    canonized.ErrorMessage = "Missing authentication token.";
                }
                else if (options?.DisallowTokenMethod == true && options?.DisallowPasswordMethod == false)
                {
                    canonized.ErrorMessage = "Missing domain+username+password.";
                }
            }
            
            // Ok requires a known method and no message, so for example a disallowed token gives
            // Method Token and Ok false.
            canonized.Ok = canonized.Method != CredentialsMethod.Unknown && canonized.ErrorMessage == null;
            return canonized;
        }
    }
}
