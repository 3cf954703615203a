/*
 * Serializes a BACnet client group's settings: the action, the index of its device in the owning
 * section's device list, and a flags word. Write lays the fields out by section version. Read,
 * from version 4 on, restores them and turns the stored index back into a DeviceAddress through
 * the parent section's Devices list, so that list must already be filled when a group is read.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet
{
	/// <summary>
	/// PropertyAccess, None and ReadProperty all share the value 0, which is written as the action
	/// byte.
	/// </summary>
	public enum GroupAction
	{
		PropertyAccess,
		// The IDE's names of the same action (its label "Access Object Property", a group reading
		// its points' properties)
		None = PropertyAccess,
		ReadProperty = PropertyAccess,
	}

	public class BacnetGroupAddress : GroupAddress
	{
		private GroupAction m_Action;
		/// <summary>
		/// Position in the section's Devices list; BacnetSection assigns it before writing so it
		/// matches the order in which devices are written.
		/// </summary>
		private UInt32 m_DeviceAddressIndex;
		bool m_UseSingleQuery;

		public GroupAction Action
		{
			get { return m_Action; }
			set { m_Action = value; }
		}

		internal UInt32 DeviceAddressIndex
		{
			get { return m_DeviceAddressIndex; }
			set { m_DeviceAddressIndex = value; }
		}

		public bool UseSingleQuery
		{
			get { return m_UseSingleQuery; }
			set { m_UseSingleQuery = value; }
		}

		public BacnetGroupAddress(VariableGroup group)
			: base(group)
		{ }

		public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
		{
			GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Action, bw);
			GenericBitConverter.WriteUInt32(Image.Endianness, m_DeviceAddressIndex, bw);

			// Sections below version 4 carry the device object id inline; DeviceAddress must then
			// be a BacnetDeviceAddress, or the cast throws.
			if (partInfo.SectionVersion < 4)
				GenericBitConverter.WriteUInt32(Image.Endianness, ((BacnetDeviceAddress)DeviceAddress).DeviceObjectId, bw);

			if (partInfo.SectionVersion >= 3)
			{
				// Bit 0 holds UseSingleQuery; the other bits are written as zero.
				UInt32 flags = 0;
				if (m_UseSingleQuery)
					flags |= 0x00000001;

				GenericBitConverter.WriteUInt32(Image.Endianness, flags, bw);
			}
		}

		public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			if (partInfo.SectionVersion <= 3)
			{
				throw new NotImplementedException();
			}
			else
			{
				m_Action = (GroupAction)GenericBitConverter.ReadUInt8(Image.Endianness, br);
				m_DeviceAddressIndex = GenericBitConverter.ReadUInt32(Image.Endianness, br);

				// Without a BacnetSection grandparent the index is kept and DeviceAddress is left
				// as it was; an index past the end of Devices throws.
				BacnetSection bs = Parent?.Parent as BacnetSection;
				if (bs != null)
					DeviceAddress = bs.Devices[(int)m_DeviceAddressIndex];

				if (partInfo.SectionVersion < 4)
					GenericBitConverter.ReadUInt32(Image.Endianness, br);	// skip device id

				if (partInfo.SectionVersion >= 3)
				{
					UInt32 flags = GenericBitConverter.ReadUInt32(Image.Endianness, br);
					m_UseSingleQuery = (flags & 0x00000001) != 0;
				}
			}
		}
	}
}
