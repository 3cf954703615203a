using System.Runtime.Serialization;

namespace RALROVO.SharkPLC.Licenses.RemoteAccess
{
    /// <summary>
    /// The licence activation request, written from its one caller (the IDE's licensing dialog 273):
    /// the licence number and the user's e-mail. Serialized as the licence server's other contract
    /// (<see cref="ResponseStatus"/>) is: a data contract with lower-case member names.
    /// </summary>
    [DataContract]
    public class ActivateLicenseInputMessage
    {
        public ActivateLicenseInputMessage(string licenseNumber, string email)
        {
            LicenseNumber = licenseNumber;
            Email = email;
        }

        [DataMember(Name = "licenseNumber")]
        public string LicenseNumber { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// The licence server's answer to an activation: its status and, when the status is
    /// success, the encoded licence the dialog keeps and uploads to the controller.
    /// </summary>
    [DataContract]
    public class ActivateLicenseOutputMessage
    {
        [DataMember(Name = "status")]
        public ResponseStatus Status { get; set; }

        [DataMember(Name = "encodedLicense")]
        public string EncodedLicense { get; set; }
    }
}
