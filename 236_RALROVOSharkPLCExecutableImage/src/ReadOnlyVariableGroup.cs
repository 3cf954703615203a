/*
 * A variable group that is only refreshed, adding a refresh rate to the common group data and
 * storing it as whole milliseconds in an unsigned 32-bit field.
 */
using System;
using System.IO;
using RALROVO.Core.Persistence;

namespace RALROVO.SharkPLC.ExecutableImage
{
	public class ReadOnlyVariableGroup : VariableGroup
	{
		private TimeSpan m_RefreshRate;

		public TimeSpan RefreshRate
		{
			get { return m_RefreshRate; }
			set { m_RefreshRate = value; }
		}

		/// <summary>
		/// Leaves the refresh rate at zero until it is set or read.
		/// </summary>
		internal ReadOnlyVariableGroup(ClientDriverSectionBase driver) : base(driver)
		{
		}

		public ReadOnlyVariableGroup(ClientDriverSectionBase driver, TimeSpan refreshRate, FqNameAndOffset groupCommError, FqNameAndOffset groupCommTimestamp,
			FqNameAndOffset groupCommBlock, FqNameAndOffset forceComm) :
			base(driver, groupCommError, groupCommTimestamp, groupCommBlock, forceComm)
		{
			m_RefreshRate = refreshRate;
		}

		protected override GroupType GetGroupType()
		{
			return GroupType.ReadOnly;
		}

		protected override void WriteGroupTypeSpecificParameters(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			// The cast truncates TotalMilliseconds: 1.5 ms is stored as 1 and 250 ms as 250.
			RALROVO.Core.Platforms.GenericBitConverter.WriteUInt32(Image.Endianness, (System.UInt32)m_RefreshRate.TotalMilliseconds, bw);
		}

		protected override void ReadGroupTypeSpecificParameters(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			m_RefreshRate = TimeSpan.FromMilliseconds(RALROVO.Core.Platforms.GenericBitConverter.ReadUInt32(Image.Endianness, br));
		}
	}
}
