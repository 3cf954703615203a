/*
 * Variable address for the MTU CAN driver, laid out as the base variable fields, then the binary
 * parsing parameters, then one byte per byte order entry for array variables. Read mirrors Write,
 * so what it consumes depends on the parameters' type it reads first.
 */
using System.IO;
using RALROVO.Core.Nt;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

public class MtuCanVariableAddress : VariableAddress
{
	private IOBinaryParsingBaseParameters m_BaseParameters;

	private byte[] m_MultiByteOrder;

	public MtuCanVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, IOBinaryParsingBaseParameters baseParameters, byte[] multiByteOrder)
		: base(group, variableAndOffset, userMappedVariables)
	{
		m_BaseParameters = baseParameters;
		m_MultiByteOrder = multiByteOrder;
	}

	public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
	{
		base.Write(bw, uidMapper, partInfo);
		m_BaseParameters.Write(base.Image.Endianness, bw);
		// Byte order bytes are present only for arrays (the image's one array kind; this part named float and
		// numerical arrays), one per element of m_MultiByteOrder; other types write none.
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
			// The loop fills m_MultiByteOrder in place, so the number of bytes consumed is the
			// length of the array given to the constructor. The section factory supplies eight,
			// and any other length than was written would shift every later field.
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
