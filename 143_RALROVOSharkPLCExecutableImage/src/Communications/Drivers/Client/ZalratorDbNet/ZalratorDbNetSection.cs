using System;
using System.Linq;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage.Zalrator;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet
{
	/// <summary>
	/// Stored as one byte in the image, so only the low eight bits survive serialization.
	/// </summary>
	[Flags]
	public enum Flags
	{
		None = 0x0,
		IntegrationMode = 0x01,
	}

    /// <summary>
    /// implementation of a Zalrator DB.Net driver section
    /// </summary>
    public partial class ZalratorDbNetSection : ClientDriverSection
	{
		#region Private fields
		private Byte m_MasterAddress;
		private UInt32 m_MasterPassword;
		private Flags m_Flags;
		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Constructs a DB.Net driver section from image
		/// </summary>
		/// <param name="image">The image as owner</param>
		/// <param name="commErrorVariableFqName">The communication error variable as fq-name (Variable/Program/Image.Variable or Variable</param>
		/// <param name="prioRefreshVariableFqName">The priority refresh variable as fq-name (Variable/Program/Image.Variable or Variable</param>
		/// <param name="sectionCustomDataLikeVersion">The version of the internal structure</param>
		/// <param name="masterAddress">This devices address (in ZALRATOR DB.Net the master)</param>
		/// <param name="masterPassword">The master password</param>
		public ZalratorDbNetSection(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName,
			ulong sectionCustomDataLikeVersion, Byte masterAddress, UInt32 masterPassword, bool syncMode, bool integMode)
			:base (image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, Constants.Marker_ZalratorDbNet)
		{
			this.m_MasterAddress = masterAddress;
			this.m_MasterPassword = masterPassword;
			// The sync mode argument is not stored; only integration mode sets a flag.
			this.m_Flags = (integMode) ? Flags.IntegrationMode : Flags.None;
		}
		#endregion

		#region Re-/Write from/to Archive

		protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
		{
			RALROVO.Core.Platforms.GenericBitConverter.WriteUInt8(this.Image.Endianness, this.m_MasterAddress, bw);
			RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(this.Image.Endianness, this.m_MasterPassword, bw);
			// The flags byte exists only from structure version 2 on; older versions omit it so
			// earlier images keep their layout.
			if (this.m_SectionCustomDataLikeVersion >= 2)
			{
				RALROVO.Core.Platforms.GenericBitConverter.WriteUInt8(this.Image.Endianness, (Byte)this.m_Flags, bw);
			}
			base.WriteContent(bw, uidMapper);
		}

		public override void ReadContent(BinaryReader br, UInt32 sectionLength, bool strippedImage = false)
		{
			this.m_MasterAddress = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			this.m_MasterPassword = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
			// Must use the same version test as WriteContent, or the following base content is
			// read from the wrong offset. Below version 2 the flags stay as constructed.
			if (this.m_SectionCustomDataLikeVersion >= 2)
			{
				this.m_Flags = (Flags)RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
			}
			// The section's own fields precede the base content, matching the write order.
			base.ReadContent(br, sectionLength, strippedImage);
		}
		#endregion

		// Reading these sections is not supported (their variables' Read throws, as in the first commit), so
		// the reader's address factories, which 236's current section base declares, are not either
		public override DeviceAddress CreateDeviceAddress() => throw new NotSupportedException();

		public override GroupAddress CreateGroupAddress(VariableGroup group) => throw new NotSupportedException();

		public override VariableAddress CreateVariableAddress(VariableGroup group) => throw new NotSupportedException();
	}
}
