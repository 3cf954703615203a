/*
 * Converts between ServerCredentials and two v3 credential shapes. A non-empty token wins and is
 * the only value carried over; otherwise name, password and domain are copied. When converting
 * from v3, the password is wrapped as a clear-text PasswordEntry.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Shared.UserManagement
{
    /// <summary>
    /// Converting of credentials
    /// </summary>
    public static class CredentialsUtilities
    {
        /// <summary>
        /// Convert v3 credentails to v4 credentails
        /// </summary>
        /// <param name="serverCredentialsV3"></param>
        /// <returns></returns>
        public static ServerCredentials ConvertV3Credentils(ServerCredentialsV3 serverCredentialsV3)
        {
            // When a token is set, the result holds the token only, and the input's name, password
            // and domain are dropped. A null input fails here when Token is read.
            if (!string.IsNullOrEmpty(serverCredentialsV3.Token))
            {
                return new ServerCredentials(serverCredentialsV3.Token);
            }

            // The v3 password is a plain string, so it is wrapped with PasswordEncoding.ClearText
            // together with the name and domain.
            return new ServerCredentials(serverCredentialsV3.Name, new PasswordEntry(PasswordEncoding.ClearText, serverCredentialsV3.Password), serverCredentialsV3.Domain);
        }

        /// <summary>
        /// Converting of v4 credentials to v3 credentials.
        /// </summary>
        /// <param name="serverCredentials"></param>
        /// <returns></returns>
        public static ServerCredentialsV3 ConvertCredentials(ServerCredentials serverCredentials)
        {
            if (!string.IsNullOrEmpty(serverCredentials.Token))
            {
                // The v3 object gets only the token; its name, password and domain stay at their
                // defaults.
                return new ServerCredentialsV3 { Token = serverCredentials.Token };
            }

            return new ServerCredentialsV3 
                { Name = serverCredentials.Name, Password = serverCredentials.Password, Domain = serverCredentials.Domain };
        }

        /// <summary>
        /// Same conversion as ConvertV3Credentils, but taking the ServerCredentialsV3 type from the
        /// Rest.V3 namespace.
        /// </summary>
        public static ServerCredentials ConvertV3Credentials(RALROVO.Service.Shared.Rest.V3.ServerCredentialsV3 serverCredentialsV3)
        {
            if (!string.IsNullOrEmpty(serverCredentialsV3.Token))
            {
                return new ServerCredentials(serverCredentialsV3.Token);
            }

            return new ServerCredentials(serverCredentialsV3.Name, new PasswordEntry(PasswordEncoding.ClearText, serverCredentialsV3.Password), serverCredentialsV3.Domain);
        }
    }
}
