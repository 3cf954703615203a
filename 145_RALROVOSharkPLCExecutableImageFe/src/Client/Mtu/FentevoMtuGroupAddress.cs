/*
 * Group address for the FenteVo MTU client driver, stored as one 16-bit device address in the
 * image's byte order, so each group takes two bytes. Read takes back exactly what Write emitted.
 */
using System.IO;
using RALROVO.Core.Nt;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

public class FentevoMtuGroupAddress : GroupAddress
{
	private ushort m_DeviceAddress;

	public FentevoMtuGroupAddress(VariableGroup group, ushort deviceAddress)
		: base(group)
	{
		m_DeviceAddress = deviceAddress;
	}

	public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
	{
		GenericBitConverter.WriteUInt16(base.Image.Endianness, m_DeviceAddress, bw);
	}

	public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
	{
		m_DeviceAddress = GenericBitConverter.ReadUInt16(base.Image.Endianness, br);
	}
}
