/*
 * Holds a URI, a user name and a PasswordEntry as a value type; equality compares all three, with
 * the password compared by encoding and text. It is serialized as elements in the namespace that
 * PasswordEntry also uses. Reading accepts the URI under either of two element names, while
 * writing emits only "uri".
 */
using System;
using System.Security.Principal;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Server
{
    [SerializationGuid("B23DC5C9-B1A5-4bfd-B874-E66604351CDF")]
    public struct ServerIdentity : IRalrovoSerializable
    {
        // --- public members -----------------------------------

        public const string ServerDescriptionFileXmlNamespace = "http://dev.vendor.example/server/description";

        public string Uri;

        public string Name;

        public PasswordEntry Password;

        public ServerIdentity(string uri, string name, PasswordEntry password)
        {
            Uri = uri;
            Name = name;
            Password = password;
        }

        public static bool operator ==(ServerIdentity x, ServerIdentity y)
        {
            return x.Uri == y.Uri && x.Name == y.Name && x.Password == y.Password;
        }

        public static bool operator !=(ServerIdentity x, ServerIdentity y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // The password encoding is not hashed, but entries equal under == still hash alike
            // because their Uri, Name and Text match. Different triples can collide, such as
            // "ab"+"c" and "a"+"bc", and equality still tells them apart.
            return (Uri + Name + Password.Text).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ServerIdentity && this == (ServerIdentity)obj;
        }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public string DefaultName { get { return "serverIdentity"; } }

        public void ReadFrom(IReader reader)
        {
            string type = reader.ReadValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "bindingType", "NetTcpBinding"); // filled for backward compatibility.
            Uri = reader.ReadValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "uri", "");

            // An empty or missing "uri" element makes the reader fall back to an "address"
            // element.
            if (string.IsNullOrEmpty(Uri)) // backward compatibility.
            {
                Uri = reader.ReadValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "address", "");
            }

            // Guards against a null value from the reader, so Uri is never null after ReadFrom.
            if (Uri == null) Uri = "";
            
            Name = reader.ReadValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "user", "");
            Password = reader.ReadObject<PasswordEntry>(ServerIdentity.ServerDescriptionFileXmlNamespace, "password");
        }

        public void WriteTo(IWriter writer)
        {
            // Null fields are skipped instead of written, so a later ReadFrom finds them missing
            // and uses the defaults, "" for uri and user.
            if (Uri != null)
            {
                writer.WriteValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "uri", Uri.ToString());
            }
            if (Name != null) writer.WriteValueAsElement<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "user", Name);
            // The password object is written only when its text is non-null.
            if (Password.Text != null) writer.WriteObject(ServerIdentity.ServerDescriptionFileXmlNamespace, "password", Password);
        }
    }
}
