/*
 * Models the BACnet network address kinds a driver section stores, each as a class that serializes
 * its own fields through GenericBitConverter in the given endianness. Write does not emit the type
 * code: the owning section writes the NetworkAddressType as a byte first, and on read uses that
 * byte to pick the class to construct before calling Read. Equals compares the class and every
 * field, which lets the section drop duplicate addresses with List.IndexOf. Read must consume
 * exactly the fields Write produced, in the same order, or every later field in the stream shifts.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet
{
	/// <summary>
	/// The ordinal of each member is the type byte stored ahead of the address payload, so
	/// reordering or inserting members changes the stored format; None is 0 and IPv4 is 6.
	/// </summary>
	public enum NetworkAddressType
	{
		None,
		Ethernet,
		ArcnetOrMasterSlave,
		LonTalk,
		LonTalkNeuronId,
		Broadcast,
		IPv4
	}

	/// <summary>
	/// Write and Read mirror each other over the same stream position; neither handles the type
	/// byte, which the caller writes and reads.
	/// </summary>
	public interface IBacnetAddress
	{
		NetworkAddressType Type { get; }
		void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion);
		void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion);
	}

	/// <summary>
	/// Carries no payload: Write and Read leave the stream untouched, and any two instances compare
	/// equal.
	/// </summary>
	public class BacnetAddressNone : IBacnetAddress
	{
		public NetworkAddressType Type
		{
			get { return NetworkAddressType.None; }
		}

		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
		}

		public override bool Equals(object obj)
		{
			return obj is BacnetAddressNone;
		}
	}

	public class BacnetAddressEthernet : IBacnetAddress
	{
		private UInt16 m_Network;
		private UInt64 m_MacAddress;

		public UInt16 Network
		{
			get { return m_Network; }
			set { m_Network = value; }
		}

		public UInt64 MacAddress
		{
			get { return m_MacAddress; }
			set { m_MacAddress = value; }
		}

		public NetworkAddressType Type
		{
			get { return NetworkAddressType.Ethernet; }
		}

		/// <summary>
		/// Payload is 10 bytes: the 16-bit network number, then the 64-bit MAC value.
		/// </summary>
		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
			GenericBitConverter.WriteUInt16(endianess, m_Network, bw);
			GenericBitConverter.WriteUInt64(endianess, m_MacAddress, bw);
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
			m_Network = GenericBitConverter.ReadUInt16(endianess, br);
			m_MacAddress = GenericBitConverter.ReadUInt64(endianess, br);
		}

		/// <summary>
		/// Equal only to another Ethernet address with the same network and MAC; an address of
		/// another class is never equal, even when its fields match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is BacnetAddressEthernet)
			{
				BacnetAddressEthernet other = (BacnetAddressEthernet)obj;
				return other.Network == Network && other.MacAddress == MacAddress;
			}
			return false;
		}
	}

	public class BacnetAddressArcnetOrMasterSlave : IBacnetAddress
	{
		private UInt16 m_Network;
		private byte m_Address;

		public UInt16 Network
		{
			get { return m_Network; }
			set { m_Network = value; }
		}

		public byte Address
		{
			get { return m_Address; }
			set { m_Address = value; }
		}

		public NetworkAddressType Type
		{
			get { return NetworkAddressType.ArcnetOrMasterSlave; }
		}

		/// <summary>
		/// Payload is 3 bytes: the network number, then a one-byte station address.
		/// </summary>
		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
			GenericBitConverter.WriteUInt16(endianess, m_Network, bw);
			GenericBitConverter.WriteUInt8(endianess, m_Address, bw);
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
			m_Network = GenericBitConverter.ReadUInt16(endianess, br);
			m_Address = GenericBitConverter.ReadUInt8(endianess, br);
		}

		public override bool Equals(object obj)
		{
			if (obj is BacnetAddressArcnetOrMasterSlave)
			{
				BacnetAddressArcnetOrMasterSlave other = (BacnetAddressArcnetOrMasterSlave)obj;
				return other.Network == Network && other.Address == Address;
			}
			return false;
		}
	}

	public class BacnetAddressLonTalk : IBacnetAddress
	{
		private UInt16 m_Network;
		private byte m_LonOctet1;
		private byte m_LonOctet2;

		public UInt16 Network
		{
			get { return m_Network; }
			set { m_Network = value; }
		}

		public byte LonOctet1
		{
			get { return m_LonOctet1; }
			set { m_LonOctet1 = value; }
		}

		public byte LonOctet2
		{
			get { return m_LonOctet2; }
			set { m_LonOctet2 = value; }
		}

		public NetworkAddressType Type
		{
			get { return NetworkAddressType.LonTalk; }
		}

		/// <summary>
		/// Payload is 4 bytes: the network number, then the two LON octets in order.
		/// </summary>
		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
			GenericBitConverter.WriteUInt16(endianess, m_Network, bw);
			GenericBitConverter.WriteUInt8(endianess, m_LonOctet1, bw);
			GenericBitConverter.WriteUInt8(endianess, m_LonOctet2, bw);
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
			m_Network = GenericBitConverter.ReadUInt16(endianess, br);
			m_LonOctet1 = GenericBitConverter.ReadUInt8(endianess, br);
			m_LonOctet2 = GenericBitConverter.ReadUInt8(endianess, br);
		}

		public override bool Equals(object obj)
		{
			if (obj is BacnetAddressLonTalk)
			{
				BacnetAddressLonTalk other = obj as BacnetAddressLonTalk;
				return other.Network == Network && other.m_LonOctet1 == LonOctet1 && other.m_LonOctet2 == m_LonOctet2;
			}
			return false;
		}
	}

	public class BacnetAddressLonTalkNeuronId : IBacnetAddress
	{
		private UInt16 m_Network;
		private byte m_Subnet;
		private UInt64 m_NeuronId;

		public UInt16 Network
		{
			get { return m_Network; }
			set { m_Network = value; }
		}

		public byte Subnet
		{
			get { return m_Subnet; }
			set { m_Subnet = value; }
		}

		public UInt64 NeuronId
		{
			get { return m_NeuronId; }
			set { m_NeuronId = value; }
		}

		public NetworkAddressType Type
		{
			get { return NetworkAddressType.LonTalkNeuronId; }
		}

		/// <summary>
		/// Payload is 11 bytes: the network number, the subnet byte, then the 64-bit Neuron ID.
		/// </summary>
		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
			GenericBitConverter.WriteUInt16(endianess, m_Network, bw);
			GenericBitConverter.WriteUInt8(endianess, m_Subnet, bw);
			GenericBitConverter.WriteUInt64(endianess, m_NeuronId, bw);
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
			m_Network = GenericBitConverter.ReadUInt16(endianess, br);
			m_Subnet = GenericBitConverter.ReadUInt8(endianess, br);
			m_NeuronId = GenericBitConverter.ReadUInt64(endianess, br);
		}

		public override bool Equals(object obj)
		{
			if (obj is BacnetAddressLonTalkNeuronId)
			{
				BacnetAddressLonTalkNeuronId other = (BacnetAddressLonTalkNeuronId)obj;
				return other.Network == Network && other.Subnet == Subnet && other.NeuronId == NeuronId;
			}
			return false;
		}
	}

	public class BacnetAddressBroadcast : IBacnetAddress
	{
		private UInt16 m_Network;

		public UInt16 Network
		{
			get { return m_Network; }
			set { m_Network = value; }
		}

		public NetworkAddressType Type
		{
			get { return NetworkAddressType.Broadcast; }
		}

		/// <summary>
		/// Payload is only the 2-byte network number.
		/// </summary>
		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
			GenericBitConverter.WriteUInt16(endianess, m_Network, bw);
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
			m_Network = GenericBitConverter.ReadUInt16(endianess, br);
		}

		public override bool Equals(object obj)
		{
			return obj is BacnetAddressBroadcast && ((BacnetAddressBroadcast)obj).Network == Network;
		}
	}

	public class BacnetAddressIPv4 : IBacnetAddress
	{
		private UInt16 m_Network;
		private UInt32 m_IPv4;
		private UInt16 m_Port;

		public UInt16 Network
		{
			get { return m_Network; }
			set { m_Network = value; }
		}

		public UInt32 IPv4
		{
			get { return m_IPv4; }
			set { m_IPv4 = value; }
		}

		public UInt16 Port
		{
			get { return m_Port; }
			set { m_Port = value; }
		}

		public NetworkAddressType Type
		{
			get { return NetworkAddressType.IPv4; }
		}

		/// <summary>
		/// Payload is 8 bytes: the network number, the 32-bit IPv4 value and the 16-bit port, each
		/// converted with the given endianness.
		/// </summary>
		public void Write(Endianness endianess, BinaryWriter bw, ulong driverSectionVersion)
		{
			GenericBitConverter.WriteUInt16(endianess, m_Network, bw);
			GenericBitConverter.WriteUInt32(endianess, m_IPv4, bw);
			GenericBitConverter.WriteUInt16(endianess, m_Port, bw);
		}

		public void Read(Endianness endianess, BinaryReader br, ulong driverSectionVersion)
		{
			m_Network = GenericBitConverter.ReadUInt16(endianess, br);
			m_IPv4 = GenericBitConverter.ReadUInt32(endianess, br);
			m_Port = GenericBitConverter.ReadUInt16(endianess, br);
		}

		public override bool Equals(object obj)
		{
			if (obj is BacnetAddressIPv4)
			{
				BacnetAddressIPv4 other = (BacnetAddressIPv4)obj;
				return other.Network == Network && other.IPv4 == IPv4 && other.Port == Port;
			}
			return false;
		}
	}
}
