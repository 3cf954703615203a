/*
 * Logout request whose only field of its own says whether the logout came from a timeout. It
 * extends the base serialization with that one attribute.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu logout
    /// </summary>
    [DataContract(Name = "logoutRequest")]
    public class LogoutRequest : RequestBase
    {
        [DataMember(Name = "isTimeoutLogout")]
        public bool IsTimeoutLogout;

        /// <inheritdoc />
        public override string DefaultName => "logoutRequest";

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            // The base fields, credentials and culture, are read first, then isTimeoutLogout,
            // which falls back to false when the attribute is missing.
            base.ReadFrom(reader);
            IsTimeoutLogout = reader.ReadValueAsAttribute(RequestXmlNamespace, "isTimeoutLogout", false);
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            // Writing follows the same order as reading: base fields first, then the flag.
            base.WriteTo(writer);
            writer.WriteValueAsAttribute(RequestXmlNamespace, "isTimeoutLogout", IsTimeoutLogout);
        }
    }
}
