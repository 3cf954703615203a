/*
 * A variable group that is only written, adding a write period and two option flags to the common
 * group data. The period is stored as whole milliseconds in an unsigned 32-bit field, followed by
 * one flag byte that Write and Read encode with the same bits.
 */
using System;
using System.IO;
using RALROVO.Core.Persistence;


namespace RALROVO.SharkPLC.ExecutableImage
{
	public class WriteOnlyVariableGroup : VariableGroup
	{
		private TimeSpan m_WritePeriod;
		private bool m_ChangesOnly;
		private bool m_DoLogicalOrOverlapped;

		public TimeSpan WritePeriod
		{
			get { return m_WritePeriod; }
			set { m_WritePeriod = value; }
		}

		public bool ChangesOnly
		{
			get { return m_ChangesOnly; }
			set { m_ChangesOnly = value; }
		}

		public bool DoLogicalOrOverlapped
		{
			get { return m_DoLogicalOrOverlapped; }
			set { m_DoLogicalOrOverlapped = value; }
		}

		/// <summary>
		/// Leaves the period at zero and both flags false until they are set or read.
		/// </summary>
		internal WriteOnlyVariableGroup(ClientDriverSectionBase driver) : base(driver) {}

		public WriteOnlyVariableGroup(ClientDriverSectionBase driver, TimeSpan writePeriod, bool changesOnly,
			FqNameAndOffset groupCommError, FqNameAndOffset groupCommTimestamp, FqNameAndOffset groupCommBlock, FqNameAndOffset forceComm) :
			base(driver, groupCommError, groupCommTimestamp, groupCommBlock, forceComm)
		{
			m_WritePeriod = writePeriod;
			m_ChangesOnly = changesOnly;
			// Only the property setter or a read can turn this flag on.
			m_DoLogicalOrOverlapped = false;
		}

		protected override GroupType GetGroupType()
		{
			return GroupType.WriteOnly;
		}

		protected override void WriteGroupTypeSpecificParameters(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(Image.Endianness, (System.UInt32)m_WritePeriod.TotalMilliseconds, bw);

			// Bit 0 holds ChangesOnly and bit 1 DoLogicalOrOverlapped: ChangesOnly alone gives
			// 0x01, and both together give 0x03.
			System.Byte flags = 0;
			flags |= (byte)(m_ChangesOnly ? 1 : 0);
			flags |= (byte)(m_DoLogicalOrOverlapped ? 0x02 : 0);
			RALROVO.Core.Platforms.GenericBitConverter.WriteUInt8(Image.Endianness, flags, bw);
		}

		protected override void ReadGroupTypeSpecificParameters(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			m_WritePeriod = TimeSpan.FromMilliseconds(RALROVO.Core.Platforms.GenericBitConverter.ReadUInt32(Image.Endianness, br));
			System.Byte flags = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8(Image.Endianness, br);
			// Bits other than 0 and 1 are ignored.
			m_ChangesOnly = (flags & 1) != 0;
			m_DoLogicalOrOverlapped = (flags & 2) != 0;
		}
	}
}
