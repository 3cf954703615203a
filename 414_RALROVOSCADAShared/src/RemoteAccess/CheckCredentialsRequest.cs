using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu checkCredentials
    /// </summary>
    [DataContract(Name = "checkCredentialsRequest")]
    public class CheckCredentialsRequest : RequestBase
    {
        /// <summary>
        /// When non-empty, the request authenticates by RFID instead of by the credentials alone.
        /// </summary>
        [DataMember(Name = "rfidSimple")]
        public string RfidSimple;

        public bool IsSpecialAuthentication => !string.IsNullOrEmpty(RfidSimple);

    }

    /// <summary>
    /// Uchovává data obsluhy zpráv typu checkCredentialsImperson
    /// </summary>
    [DataContract(Name = "checkCredentialsImpersonRequest")]
    public class CheckCredentialsImpersonRequest : RequestBase
    {
        /// <summary>
        /// Name of the user to act as after the request's own credentials are checked.
        /// </summary>
        [DataMember(Name = "userToImpersonate")]
        public string UserToImpersonate;
    }
}
