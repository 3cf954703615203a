/*
 * Variable address for the AlvoTix link driver that names a remote value by GUID and describes its
 * value type, length and sign. Write appends these after the base address fields in this order:
 * the 16 GUID bytes, a type byte, a 16-bit length and a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.AlvoTix1
{
		public class AlvoTixLinkVariableAddress : VariableAddress
		{
				private Guid m_Guid;
				private AlvoTixValueType m_ValueType;
				private ushort m_Length;
				private bool m_Signed;

				public AlvoTixLinkVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, Guid guid, AlvoTixValueType valueType, ushort length, bool signed) : base(group, variableAndOffset, userMappedVariables)
				{
						m_Guid = guid;
						m_ValueType = valueType;
						m_Length = length;
						m_Signed = signed;
				}

				public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
				{
						base.Write(bw, uidMapper, partInfo);

						byte[] guidBytes = m_Guid.ToByteArray();

						// Guid.ToByteArray stores its first three fields little-endian. On a
						// little-endian host, BitConverter recovers their values, which are then
						// written in the image's byte order. The last eight bytes go out
						// unchanged.
						GenericBitConverter.WriteUInt32(Image.Endianness, BitConverter.ToUInt32(guidBytes, 0), bw);
						GenericBitConverter.WriteUInt16(Image.Endianness, BitConverter.ToUInt16(guidBytes, 4), bw);
						GenericBitConverter.WriteUInt16(Image.Endianness, BitConverter.ToUInt16(guidBytes, 6), bw);
						byte[] data = new byte[8];
						Array.Copy(guidBytes, 8, data, 0, 8);
						GenericBitConverter.WriteBytes(data, bw);

						GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_ValueType, bw);
						GenericBitConverter.WriteUInt16(Image.Endianness, m_Length, bw);
						GenericBitConverter.WriteBool(Image.Endianness, m_Signed, bw);
				}

				public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
				{
						throw new Exception("The method or operation is not implemented.");
				}

				public override string ToString()
				{
						// The text form is the GUID and the value type name joined by a dot.
						return string.Format("{0}.{1}", m_Guid.ToString(), m_ValueType.ToString());
				}
		}
}
