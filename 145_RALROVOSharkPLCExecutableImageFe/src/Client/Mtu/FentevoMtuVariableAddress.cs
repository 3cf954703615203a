/*
 * Variable address for the FenteVo MTU client driver, laid out as the base variable fields, then
 * the binary parsing parameters, then a run of byte order bytes for array variables. Read must
 * mirror Write field by field, because the parameters' type, read back first, decides whether the
 * byte order run follows.
 */
using System.IO;
using RALROVO.Core.Nt;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

public class FentevoMtuVariableAddress : VariableAddress
{
	private IOBinaryParsingBaseParameters m_BaseParameters;

	/// <summary>
	/// Byte order table. Its length, set by the caller, is how many bytes Write emits and Read
	/// consumes, and Read overwrites the passed array in place rather than allocating a new one.
	/// </summary>
	private byte[] m_MultiByteOrder;

	public FentevoMtuVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, IOBinaryParsingBaseParameters baseParameters, byte[] multiByteOrder)
		: base(group, variableAndOffset, userMappedVariables)
	{
		m_BaseParameters = baseParameters;
		m_MultiByteOrder = multiByteOrder;
	}

	public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
	{
		base.Write(bw, uidMapper, partInfo);
		m_BaseParameters.Write(base.Image.Endianness, bw);
		// Only arrays carry byte order bytes (the image's one array kind; this part named float and numerical
		// arrays); any other type writes nothing further.
		if (m_BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.Array)
		{
			for (int i = 0; i < m_MultiByteOrder.Length; i++)
			{
				GenericBitConverter.WriteUInt8(base.Image.Endianness, m_MultiByteOrder[i], bw);
			}
		}
	}

	public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
	{
		base.Read(br, partInfo);
		m_BaseParameters.Read(base.Image.Endianness, br);
		if (m_BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.Array)
		{
			for (int i = 0; i < m_MultiByteOrder.Length; i++)
			{
				m_MultiByteOrder[i] = GenericBitConverter.ReadUInt8(base.Image.Endianness, br);
			}
		}
	}

	public override string ToString()
	{
		return m_BaseParameters.ToString();
	}
}
