using System.Text.Json;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Represent used credentials
    /// </summary>
    public struct CanonizedCredentials
    {

        /// <summary>
        /// Returns OK if the credentials has been successfully processed
        /// </summary>
        public bool Ok; 

        /// <summary>
        /// Returns message about an error if error has occured
        /// </summary>
        public string ErrorMessage;

        /// <summary>
        /// The method for authorization
        /// </summary>
        public CredentialsMethod Method;

        /// <summary>
        /// The containers for authorization
        /// </summary>
        public CredentialsItems Credentials;
    }
}
