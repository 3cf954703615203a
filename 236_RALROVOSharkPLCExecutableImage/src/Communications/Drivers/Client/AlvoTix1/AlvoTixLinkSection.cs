/*
 * Holds the login name and password for the AlvoTix link client driver section and writes them
 * ahead of the common client-driver content. Each credential goes out as one length byte followed
 * by its raw UTF-8 bytes. The base class then writes the rest of the section.
 */
using System.IO;
using System;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.Core.Persistence;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.AlvoTix1
{
		public class AlvoTixLinkSection : ClientDriverSection
		{
				private string m_Username = "admin";
				private string m_Password = "rw";

				public string Password {
					get { return m_Password; }
					set { m_Password = value; }
				}

				public string Username
				{
						get { return m_Username; }
						set { m_Username = value; }
				}

				/// <summary>
				/// Passes the base constructor this driver's fixed section identifier, along with
				/// the communication-error and priority-refresh variables.
				/// </summary>
				public AlvoTixLinkSection(SharkExecutableImage image, FqNameAndOffset commErrorVariableFqName, FqNameAndOffset prioRefreshVariableName, ulong sectionCustomDataLikeVersion) : base(image, commErrorVariableFqName, prioRefreshVariableName, sectionCustomDataLikeVersion, 1397771313u)
				{
				}

				protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
				{
						byte[] usernameBin = UTF8Encoding.UTF8.GetBytes(m_Username);
						// The length counts encoded bytes, not characters, so a multi-byte
						// character adds more than one.
						GenericBitConverter.WriteUInt8(Image.Endianness, (byte)usernameBin.Length, bw);
						for (int i = 0; i < usernameBin.Length; i++)
						{
								bw.Write(usernameBin[i]);
						}
						byte[] passwordBin = UTF8Encoding.UTF8.GetBytes(m_Password);
						GenericBitConverter.WriteUInt8(Image.Endianness, (byte)passwordBin.Length, bw);
						for (int i = 0; i < passwordBin.Length; i++)
						{
								bw.Write(passwordBin[i]);
						}

						// Base content follows the credentials, so a reader must consume both
						// length-prefixed strings first.
						base.WriteContent(bw, uidMapper);
				}

				public override DeviceAddress CreateDeviceAddress()
				{
						throw new System.NotImplementedException();
				}

				public override GroupAddress CreateGroupAddress(VariableGroup group)
				{
						throw new System.NotImplementedException();
				}

				public override VariableAddress CreateVariableAddress(VariableGroup group)
				{
						throw new System.NotImplementedException();
				}
		}
}
