/*
 * Server variable entry stored as a one-byte object type, a 16-bit object address, a one-byte
 * access mode, then a 32-bit length followed by that many raw bytes. Read takes the fields back in
 * the same order. The image-only constructor builds the blank entry that FenteVoDevice's factory
 * hands to Read.
 */
using System.IO;
using RALROVO.FenteVo.UnitConfiguration;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage.Fentevo;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server;

/// <summary>
/// Server variable entry naming a FenteVo communication object by its type and address, with an
/// access mode and optional raw data.
/// </summary>
public class FenteVoVariableAddress : ServerVariableAddress
{
	private FenteVoComObjType m_ComObjType;

	private ushort m_ComObjAddr;

	private FenteVoVarAccess m_VarAccess;

	private byte[] m_RawData;

	public FenteVoComObjType ComObjType
	{
		get
		{
			return m_ComObjType;
		}
		set
		{
			m_ComObjType = value;
		}
	}

	public ushort ComObjAddr
	{
		get
		{
			return m_ComObjAddr;
		}
		set
		{
			m_ComObjAddr = value;
		}
	}

	public FenteVoVarAccess VarAccess
	{
		get
		{
			return m_VarAccess;
		}
		set
		{
			m_VarAccess = value;
		}
	}

	public byte[] RawData
	{
		get
		{
			return m_RawData;
		}
		set
		{
			m_RawData = value;
		}
	}

	public FenteVoVariableAddress(SharkExecutableImage image, FenteVoComObjType objType, ushort objNumber, FenteVoVarAccess varAccess, byte[] rawData = null)
		: base(image)
	{
		m_ComObjType = objType;
		m_ComObjAddr = objNumber;
		m_VarAccess = varAccess;
		m_RawData = rawData;
	}

	public FenteVoVariableAddress(SharkExecutableImage image)
		: this(image, FenteVoComObjType.None, 0, FenteVoVarAccess.ReadOnly)
	{
	}

	public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
	{
		GenericBitConverter.WriteUInt8(base.Image.Endianness, (byte)m_ComObjType, bw);
		GenericBitConverter.WriteUInt16(base.Image.Endianness, m_ComObjAddr, bw);
		GenericBitConverter.WriteUInt8(base.Image.Endianness, (byte)m_VarAccess, bw);
		// Null raw data and an empty array both write a length of 0, so an entry with no data
		// carries 8 bytes, and one with 3 raw bytes carries 11.
		if (m_RawData != null)
		{
			GenericBitConverter.WriteUInt32(base.Image.Endianness, (uint)m_RawData.Length, bw);
			GenericBitConverter.WriteBytes(m_RawData, bw);
		}
		else
		{
			GenericBitConverter.WriteUInt32(base.Image.Endianness, 0u, bw);
		}
	}

	public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
	{
		m_ComObjType = (FenteVoComObjType)GenericBitConverter.ReadUInt8(base.Image.Endianness, br);
		m_ComObjAddr = GenericBitConverter.ReadUInt16(base.Image.Endianness, br);
		m_VarAccess = (FenteVoVarAccess)GenericBitConverter.ReadUInt8(base.Image.Endianness, br);
		uint rawDataLength = GenericBitConverter.ReadUInt32(base.Image.Endianness, br);
		// A length of 0 reads back as null rather than an empty array, so an empty RawData comes
		// back from an image as null.
		m_RawData = ((rawDataLength > 0) ? GenericBitConverter.ReadBytes(br, (int)rawDataLength) : null);
	}
}
