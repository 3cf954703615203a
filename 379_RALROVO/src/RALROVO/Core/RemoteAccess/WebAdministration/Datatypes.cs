using System.Runtime.Serialization;

namespace RALROVO.Core.RemoteAccess.WebAdministration
{
    /// <summary>
    /// Data pro identifikaci
    /// </summary>
    [DataContract]
    public struct AdminCredentials
    {
        /// <summary>
        /// Uzivatel
        /// </summary>
        [DataMember]
        public string User;
        /// <summary>
        /// Heslo
        /// </summary>
        [DataMember]
        public string Password;
    }

    /// <summary>
    /// Chyba na serveru
    /// </summary>
    [DataContract(Name = "responseError")]
    public struct ResponseError
    {
        /// <summary>
        /// Kod chybu
        /// </summary>
        [DataMember(Name = "Code")]
        public string Code;
        /// <summary>
        /// Text chyby
        /// </summary>
        [DataMember(Name = "Message")]
        public string Message;
    }
}
