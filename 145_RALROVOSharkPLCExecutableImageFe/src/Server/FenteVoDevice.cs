/*
 * Server device entry whose WriteAddress and ReadAddress handle the three address fields in one
 * fixed sequence, and whose factory gives the reader blank FenteVoVariableAddress entries to fill.
 * The properties are read-only, so the fields are set only by the constructor or by ReadAddress.
 */
using System.IO;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server;
using RALROVO.SharkPLC.ExecutableImage.Fentevo;
using RALROVO.FenteVo.UnitConfiguration;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server;

/// <summary>
/// Server-side device entry for a FenteVo controller; its address block is the controller address,
/// access code and write password, in that order.
/// </summary>
public class FenteVoDevice : ServerDeviceAddress
{
	private byte m_ControllerAddress;

	private string m_AccessCode;

	private ushort m_WritePassword;

	public byte ControllerAddress => m_ControllerAddress;

	public string AccessCode => m_AccessCode;

	public ushort WritePassword => m_WritePassword;

	public FenteVoDevice(SharkExecutableImage image, byte controllerAddress, string accessCode, ushort writePassword)
		: base(image)
	{
		m_ControllerAddress = controllerAddress;
		m_AccessCode = accessCode;
		m_WritePassword = writePassword;
	}

	protected override void WriteAddress(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
	{
		GenericBitConverter.WriteUInt8(base.Image.Endianness, m_ControllerAddress, bw);
		// The access code is written without a null terminator, so ReadAddress must pass the same
		// nullTermination flag to find where it ends.
		GenericBitConverter.WriteTerminatedString(base.Image.Endianness, m_AccessCode, nullTermination: false, bw);
		GenericBitConverter.WriteUInt16(base.Image.Endianness, m_WritePassword, bw);
	}

	protected override void ReadAddress(BinaryReader br, ImagePartSimpleInfo partInfo)
	{
		m_ControllerAddress = GenericBitConverter.ReadUInt8(base.Image.Endianness, br);
		m_AccessCode = GenericBitConverter.ReadTerminatedString(base.Image.Endianness, nullTermination: false, br);
		m_WritePassword = GenericBitConverter.ReadUInt16(base.Image.Endianness, br);
	}

	/// <summary>
	/// Returns an entry with type None, address 0, ReadOnly access and no raw data, which Read then
	/// overwrites.
	/// </summary>
	protected override ServerVariableAddress CreateServerVariableAddress()
	{
		return new FenteVoVariableAddress(base.Image);
	}
}
