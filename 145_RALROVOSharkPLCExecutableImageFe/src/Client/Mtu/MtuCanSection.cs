/*
 * Client driver section for the MTU CAN driver that puts four 32-bit values ahead of the shared
 * section content: master address, device address, MgmFramePeriod and MgmTimeout, with the two
 * times in whole milliseconds. ReadContent takes them in exactly that order before handing the
 * rest to the base reader. The address factories give the base reader blank group and variable
 * entries to fill.
 */
using System.IO;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;
using System;
using RALROVO.SharkPLC.ExecutableImage.Fentevo;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

public class MtuCanSection : ClientDriverSection
{
	private uint m_DeviceAddress;

	private uint m_MasterAddress;

	private TimeSpan m_MgmFramePeriod;

	private TimeSpan m_MgmTimeout;

	public uint DeviceAddress
	{
		get
		{
			return m_DeviceAddress;
		}
		set
		{
			m_DeviceAddress = value;
		}
	}

	public uint MasterAddress
	{
		get
		{
			return m_MasterAddress;
		}
		set
		{
			m_MasterAddress = value;
		}
	}

	public TimeSpan MgmFramePeriod
	{
		get
		{
			return m_MgmFramePeriod;
		}
		set
		{
			m_MgmFramePeriod = value;
		}
	}

	public TimeSpan MgmTimeout
	{
		get
		{
			return m_MgmTimeout;
		}
		set
		{
			m_MgmTimeout = value;
		}
	}

	/// <summary>
	/// The last base argument is the section marker, the same value as
	/// Constants.Marker_FentevoMtuCan.
	/// </summary>
	public MtuCanSection(SharkExecutableImage image, FqNameAndOffset commErrorVariableFqName, FqNameAndOffset prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion)
		: base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1145918531u)
	{
	}

	protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
	{
		// These four values precede the base content, so moving base.WriteContent or swapping
		// master and device here would misalign ReadContent.
		GenericBitConverter.WriteUInt32(base.Image.Endianness, m_MasterAddress, bw);
		GenericBitConverter.WriteUInt32(base.Image.Endianness, m_DeviceAddress, bw);
		// TotalMilliseconds is a double and the cast keeps only the whole part, so a period of 1.5
		// ms is stored as 1 and reads back as 1 ms.
		GenericBitConverter.WriteUInt32(base.Image.Endianness, (uint)m_MgmFramePeriod.TotalMilliseconds, bw);
		GenericBitConverter.WriteUInt32(base.Image.Endianness, (uint)m_MgmTimeout.TotalMilliseconds, bw);
		base.WriteContent(bw, uidMapper);
	}

	public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
	{
		m_MasterAddress = GenericBitConverter.ReadUInt32(base.Image.Endianness, br);
		m_DeviceAddress = GenericBitConverter.ReadUInt32(base.Image.Endianness, br);
		m_MgmFramePeriod = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(base.Image.Endianness, br));
		m_MgmTimeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(base.Image.Endianness, br));
		base.ReadContent(br, sectionLength, strippedImage);
	}

	// The readers' address factories (the section writes no devices, only its groups; a variable's byte order
	// is the 8 bytes 424's TransformByteOrder gives)
	public override DeviceAddress CreateDeviceAddress() => throw new System.NotSupportedException();

	public override GroupAddress CreateGroupAddress(VariableGroup group) => new MtuCanGroupAddress(group);

	public override VariableAddress CreateVariableAddress(VariableGroup group) => new MtuCanVariableAddress(group, FqNameAndOffset.Empty, null, default, new byte[8]);
}
