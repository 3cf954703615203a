using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu changePassword
    /// </summary>
    [DataContract(Name = "changePasswordRequest")]
    public class ChangePasswordRequest : RequestBase
    {
        /// <summary>
        /// The current credentials travel in the inherited Credentials.
        /// </summary>
        [DataMember(Name = "newPassword")]
        public string NewPassword;
    }
}
