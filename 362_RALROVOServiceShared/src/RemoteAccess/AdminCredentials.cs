using System.Runtime.Serialization;

namespace RALROVO.Service.Shared.RemoteAccess
{
    /// <summary>
    /// Administrator Credentials
    /// </summary>
    [DataContract]
    public struct AdminCredentials
    {
        /// <summary>
        /// Username
        /// </summary>
        [DataMember]
        public string User;
        /// <summary>
        /// Password
        /// </summary>
        [DataMember]
        public string Password; 
    }
}
