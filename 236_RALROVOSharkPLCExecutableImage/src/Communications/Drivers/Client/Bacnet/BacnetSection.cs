/*
 * Holds a BACnet client driver section: a table of distinct network addresses, the devices, an
 * integration-mode flag and, through ClientDriverSection, the rest of the driver content. Before
 * writing, the address table and device indexes are rebuilt from the variable groups, so the
 * indexes stored in groups and device addresses point into tables written just ahead of them.
 * Reading restores the same tables in the same order and then hands over to the base class.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet
{
	public class BacnetSection : ClientDriverSection
	{
		public List<IBacnetAddress> Addresses
		{
			get { return m_Addresses; }
		}

		/// <summary>
		/// Filled by ExtractAddressesFromVariableGroups before a write or by ReadContent; an
		/// address's position in the list is its index.
		/// </summary>
		private readonly List<IBacnetAddress> m_Addresses = new List<IBacnetAddress>();

		private bool m_IntegrationMode;

		public BacnetSection(SharkExecutableImage image, FqNameAndOffset commErrorVariableFqName, FqNameAndOffset prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion, bool integrationMode)
			: base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 0x44424143u)
		{
			m_IntegrationMode = integrationMode;
		}

		/// <summary>
		/// Walks the groups in order, so first use decides the indexes. Example: groups 0 and 1 on
		/// different devices whose addresses are equal IPv4 values both get address index 0, and
		/// the table holds one entry. A group whose DeviceAddress is null throws ArgumentException.
		/// </summary>
		private void ExtractAddressesFromVariableGroups()
		{
			m_Addresses.Clear();
			for (int i = 0; i < VariableGroups.Count; i++)
			{
				BacnetGroupAddress btga = VariableGroups[i].GroupAddress as BacnetGroupAddress;
				if (btga != null)
				{
					if (btga.DeviceAddress == null)
						throw new ArgumentException("Bacnet: GroupAddress->DeviceAddress cannot be null");

					int devAddrIdx = Devices.IndexOf(btga.DeviceAddress);
					if (devAddrIdx < 0)
					{
						// A device not yet listed is appended, so its index is the last position.
						AddDevices(new DeviceAddress[] { btga.DeviceAddress });
						devAddrIdx = Devices.Count - 1;
					}
					btga.DeviceAddressIndex = (uint)devAddrIdx;

					BacnetDeviceAddress bda = btga.DeviceAddress as BacnetDeviceAddress;
					if (bda != null)
					{
						if (bda.BacnetAddress == null)
							throw new ArgumentException("Bacnet: DeviceAddress->BacnetAddress cannot be null");

						// IndexOf uses the address classes' Equals, so equal values are shared,
						// not only the same object.
						int index = m_Addresses.IndexOf(bda.BacnetAddress);
						if (index < 0)
						{
							m_Addresses.Add(bda.BacnetAddress);
							index = m_Addresses.Count - 1;
						}
						bda.BacnetAddressIndex = (uint)index;
					}
				}
			}
		}

		protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
		{
			// Must run before anything is written so that the count and the indexes agree.
			ExtractAddressesFromVariableGroups();

			GenericBitConverter.WriteUInt16(Image.Endianness, (UInt16)m_Addresses.Count, bw);
			for (int i = 0; i < m_Addresses.Count; i++)
			{
				// The type byte goes first so ReadContent can choose the class to construct.
				GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Addresses[i].Type, bw);
				m_Addresses[i].Write(Image.Endianness, bw, m_SectionCustomDataLikeVersion);
			}
			// Version 2 adds the flags word, with bit 0 for integration mode; version 4 also
			// places the device list before it.
			if (m_SectionCustomDataLikeVersion >= 2)
			{
				if (m_SectionCustomDataLikeVersion >= 4)
				{
					ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, false);
					WriteDevices(bw, partInfo);
				}

				UInt32 flags = 0;
				if (m_IntegrationMode)
					flags |= 0x00000001;

				GenericBitConverter.WriteUInt32(Image.Endianness, flags, bw);
			}

			base.WriteContent(bw, uidMapper);
		}

		/// <summary>
		/// Mirrors WriteContent field for field; devices are read here, before base.ReadContent, so
		/// later lookups by DeviceAddressIndex can find them.
		/// </summary>
		public override void ReadContent(BinaryReader br, UInt32 sectionLength, bool strippedImage = false)
		{
			m_Addresses.Clear();
			UInt16 addrCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
			for (int i = 0; i < addrCount; i++)
			{
				NetworkAddressType type = (NetworkAddressType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
				IBacnetAddress addr = null;
				// A type byte that matches no case leaves addr null, and that entry is neither
				// read nor added.
				switch (type)
				{
					case NetworkAddressType.None:
						addr = new BacnetAddressNone();
						break;
					case NetworkAddressType.Ethernet:
						addr = new BacnetAddressEthernet();
						break;
					case NetworkAddressType.ArcnetOrMasterSlave:
						addr = new BacnetAddressArcnetOrMasterSlave();
						break;
					case NetworkAddressType.LonTalk:
						addr = new BacnetAddressLonTalk();
						break;
					case NetworkAddressType.LonTalkNeuronId:
						addr = new BacnetAddressLonTalkNeuronId();
						break;
					case NetworkAddressType.Broadcast:
						addr = new BacnetAddressBroadcast();
						break;
					case NetworkAddressType.IPv4:
						addr = new BacnetAddressIPv4();
						break;
				}
				if (addr != null)
				{
					addr.Read(Image.Endianness, br, m_SectionCustomDataLikeVersion);
					m_Addresses.Add(addr);
				}
			}
			if (m_SectionCustomDataLikeVersion >= 2)
			{
				if (m_SectionCustomDataLikeVersion >= 4)
				{
					ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, m_InfrastructureSubPartsVersion, strippedImage);
					ReadDevices(br, partInfo);
				}

				UInt32 flags = GenericBitConverter.ReadUInt32(Image.Endianness, br);
				m_IntegrationMode = (flags & 0x00000001) != 0;
			}

			base.ReadContent(br, sectionLength, strippedImage);
		}

		// The address factories the client driver base asks for when it reads the devices, groups and variables
		public override DeviceAddress CreateDeviceAddress() => new BacnetDeviceAddress(this);

		public override GroupAddress CreateGroupAddress(VariableGroup group) => new BacnetGroupAddress(group);

		public override VariableAddress CreateVariableAddress(VariableGroup group) =>
			new BacnetVariableAddress(group, FqNameAndOffset.Empty, null, 0, false);
	}
}
