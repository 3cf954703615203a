/*
 * Holds a password's text together with its encoding as a value type; instances are compared by
 * both fields and serialized as two attributes. ComputeHash produces a DataHash over the encoding
 * byte followed by the UTF-8 text. ConnectedPrincipals compares that hash with a stored one during
 * quick authentication of credential-based logins.
 */
using System;
using System.Text;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Server
{
    [SerializationGuid("772C8C03-A173-49c7-A393-B459DC72234C")]
    public struct PasswordEntry : IRalrovoSerializable
    {
        // --- public members ---------------------------------------------------
        public PasswordEncoding Encoding;
        public string Text;

        // --- public constructors ----------------------------------------------
        public PasswordEntry(PasswordEncoding encoding, string text)
        {
            Encoding = encoding;
            Text = text;
        }

        // --- public static operators ------------------------------------------
        public static bool operator ==(PasswordEntry x, PasswordEntry y)
        {
            return x.Encoding == y.Encoding && x.Text == y.Text;
        }

        public static bool operator !=(PasswordEntry x, PasswordEntry y)
        {
            return !(x == y);
        }

        // --- public helper methods ---------------------------------------------

        public override int GetHashCode()
        {
            // The encoding is mixed in as a trailing character, so entries that are equal under ==
            // always hash alike. A null Text concatenates as empty.
            return (Text + (char)Encoding).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is PasswordEntry && this == (PasswordEntry)obj;
        }

        public DataHash ComputeHash()
        {
            // compute data hash expected for storing hashed credentials within ConnectedPrincipal class.

            byte[] passwordBytes;
            // Null text and empty text both hash only the single encoding byte, so they produce
            // the same DataHash.
            if (string.IsNullOrEmpty(Text)) passwordBytes = new byte[] { (byte)Encoding };
            else
            {
                // One extra leading byte holds the encoding. For example, "ab" gives three bytes:
                // the encoding byte, then 0x61 and 0x62. The cast keeps only the low 8 bits of the
                // enum value.
                passwordBytes = new byte[System.Text.Encoding.UTF8.GetByteCount(Text) + 1];
                passwordBytes[0] = (byte)Encoding;
                System.Text.Encoding.UTF8.GetBytes(Text, 0, Text.Length, passwordBytes, 1);
            }
            return new DataHash(passwordBytes);
        }

        // --- public properties --------------------------------------------
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public string DefaultName { get { return "passwordEntry"; } }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes read as ClearText encoding and empty text.
            Encoding = reader.ReadValueAsAttribute<PasswordEncoding>(ServerIdentity.ServerDescriptionFileXmlNamespace, "encoding", PasswordEncoding.ClearText);
            Text = reader.ReadValueAsAttribute<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "text", "");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<PasswordEncoding>(ServerIdentity.ServerDescriptionFileXmlNamespace, "encoding", Encoding);
            // A null Text is written as empty, and as a side effect this instance's field is set
            // to "".
            if (Text == null) Text = "";
            writer.WriteValueAsAttribute<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "text", Text);
        }
    }
}
