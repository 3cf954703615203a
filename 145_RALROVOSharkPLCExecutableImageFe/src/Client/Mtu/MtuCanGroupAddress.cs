/*
 * Group address for the MTU CAN driver, stored as a 32-bit CAN identifier followed by a one-byte
 * mux, which makes five bytes per group in the image's byte order. Read takes them back in that
 * same order.
 */
using System.IO;
using RALROVO.Core.Nt;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

public class MtuCanGroupAddress : GroupAddress
{
	private uint m_CanIdentifier;

	private byte m_Mux;

	public uint CanIdentifier
	{
		get
		{
			return m_CanIdentifier;
		}
		set
		{
			m_CanIdentifier = value;
		}
	}

	public byte Mux
	{
		get
		{
			return m_Mux;
		}
		set
		{
			m_Mux = value;
		}
	}

	public MtuCanGroupAddress(VariableGroup group)
		: base(group)
	{
	}

	public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
	{
		GenericBitConverter.WriteUInt32(base.Image.Endianness, m_CanIdentifier, bw);
		GenericBitConverter.WriteUInt8(base.Image.Endianness, m_Mux, bw);
	}

	/// <summary>
	/// Overwrites both fields of whatever instance the section factory created, so a fresh instance
	/// needs no setup before reading.
	/// </summary>
	public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
	{
		m_CanIdentifier = GenericBitConverter.ReadUInt32(base.Image.Endianness, br);
		m_Mux = GenericBitConverter.ReadUInt8(base.Image.Endianness, br);
	}
}
