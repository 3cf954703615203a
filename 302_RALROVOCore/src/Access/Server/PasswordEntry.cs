/*
 * Stores a password as its text together with the encoding that text is in, compares entries by
 * both, and turns an entry into a data hash over the encoding byte followed by the UTF-8 text. It
 * serializes both values as attributes under the server description namespace, falling back to
 * ClearText and an empty string when they are absent.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Text;

namespace RALROVO.Core.Access.Server
{
	[SerializationGuidAttribute("772C8C03-A173-49c7-A393-B459DC72234C")]
	public struct PasswordEntry
		: IRalrovoSerializable
	{
		#region Fields
		public PasswordEncoding Encoding;
		public string Text;
		#endregion
		
		#region Ctors
		public PasswordEntry(PasswordEncoding encoding, string text)
		{
			this.Encoding = encoding;
			this.Text = text;
		}
		#endregion

		#region Operators
		public static bool operator ==(PasswordEntry x, PasswordEntry y)
		{
			return x.Encoding == y.Encoding && x.Text == y.Text;
		}
		public static bool operator !=(PasswordEntry x, PasswordEntry y)
		{
			return !(x == y);
		}
		#endregion

		#region Overrides
		public override int GetHashCode()
		{
			// Appending the encoding as a char keeps hash codes consistent with ==, which compares
			// both fields. A null Text concatenates as empty.
			return (this.Text + ((char)this.Encoding).ToString()).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is PasswordEntry))
				return false;
			return this == (PasswordEntry)obj;
		}
		#endregion

		#region Public methods
		public DataHash ComputeHash()
		{
			byte[] srcData;
			if (string.IsNullOrEmpty(this.Text))
			{
				// Empty and null text both hash just the encoding byte, so they give the same
				// hash.
				srcData = new byte[] { (byte)this.Encoding };
			}
			else
			{
				// One extra byte in front holds the encoding. For text "ab" the buffer is three
				// bytes: the encoding byte, then 0x61 and 0x62.
				srcData = new byte[UTF8Encoding.UTF8.GetByteCount(this.Text) + 1];
				srcData[0] = (byte)this.Encoding;
				UTF8Encoding.UTF8.GetBytes(this.Text, 0, this.Text.Length, srcData, 1);
			}
			return new DataHash(srcData);
		}
		#endregion

		#region IRalrovoSerializable implementation
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

		public string DefaultName => "passwordEntry";

		public void ReadFrom(IReader reader)
		{
			this.Encoding = reader.ReadValueAsAttribute<PasswordEncoding>(ServerIdentity.ServerDescriptionFileXmlNamespace, "encoding", PasswordEncoding.ClearText);
			this.Text = reader.ReadValueAsAttribute<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "text", string.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<PasswordEncoding>(ServerIdentity.ServerDescriptionFileXmlNamespace, "encoding", this.Encoding);
			// Null text is replaced with an empty string before writing, which also changes the
			// instance this is called on.
			if (this.Text == null)
				this.Text = string.Empty;
			writer.WriteValueAsAttribute<string>(ServerIdentity.ServerDescriptionFileXmlNamespace, "text", this.Text);
		}
		#endregion
	}
}
