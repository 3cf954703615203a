/*
 * Variable address for the UPLC internal bus that locates a value by data type, hardware type and
 * element number. Write appends these after the base fields as two bytes and a 16-bit number, in
 * the image's byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.UPLCInternalBus
{
		public class UPLCInternalBusVariableAddress : VariableAddress
		{
				private byte m_DataType;
				private byte m_HwType;
				private ushort m_ElementNumber;

				public UPLCInternalBusVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, byte dataType, byte hwType, ushort elementNumber) : base(group, variableAndOffset, userMappedVariables)
				{
						m_DataType = dataType;
						m_HwType = hwType;
						m_ElementNumber = elementNumber;
				}

				public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
				{
						base.Write(bw, uidMapper, partInfo);

						GenericBitConverter.WriteUInt8(Image.Endianness, m_DataType, bw);
						GenericBitConverter.WriteUInt8(Image.Endianness, m_HwType, bw);
						GenericBitConverter.WriteUInt16(Image.Endianness, m_ElementNumber, bw);
				}

				public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
				{
						throw new Exception("The method or operation is not implemented.");
				}

				public override string ToString()
				{
						// Invariant culture keeps the numbers free of locale formatting, so data
						// type 3 and element 12 give "3 12". The hardware type is not shown.
						return string.Format(CultureInfo.InvariantCulture, "{0} {1}", m_DataType, m_ElementNumber);
				}
		}
}
