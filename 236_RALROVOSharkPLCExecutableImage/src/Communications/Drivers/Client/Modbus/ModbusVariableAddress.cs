using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// Written from its caller (424's Modbus client deploy): a data point of a Modbus variable group, as
    /// Profibus' address writes one. Layout (chosen here): the VariableAddress fields, the parsing parameters, the
    /// write offset gap (UInt16), then the 8-byte byte order (the source byte of each output byte).
    /// </summary>
    public class ModbusVariableAddress : VariableAddress
    {
        private readonly IOBinaryParsingBaseParameters m_BaseParameters;
        private readonly ushort m_WriteOffsetGap;
        private readonly byte[] m_ByteOrder;

        public ModbusVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables,
            IOBinaryParsingBaseParameters baseParameters, ushort writeOffsetGap, byte[] byteOrder)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_BaseParameters = baseParameters;
            m_WriteOffsetGap = writeOffsetGap;
            m_ByteOrder = byteOrder ?? new byte[8];
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);
            m_BaseParameters.Write(Image.Endianness, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_WriteOffsetGap, bw);
            for (var i = 0; i < 8; i++)
                GenericBitConverter.WriteUInt8(Image.Endianness, i < m_ByteOrder.Length ? m_ByteOrder[i] : (byte)0, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            return m_BaseParameters.ToString();
        }
    }
}
