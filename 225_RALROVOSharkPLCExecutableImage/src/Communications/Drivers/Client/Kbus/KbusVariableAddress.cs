using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus
{
    public class KbusVariableAddress : VariableAddress
    {
        private IOBinaryParsingBaseParameters m_BaseParameters;
        private byte[] m_MultiByteOrder;

        /// <summary>
        /// multiByteOrder must be non-null whenever the base parameters have built-in
        /// type, because Write walks it.
        /// </summary>
        public KbusVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables,
            IOBinaryParsingBaseParameters baseParameters, byte[] multiByteOrder)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_BaseParameters = baseParameters;
            m_MultiByteOrder = multiByteOrder;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);
            m_BaseParameters.Write(Image.Endianness, bw);
            IOBinaryParsingBaseParameters.VariableType varType = m_BaseParameters.Type;
            // Byte-order bytes follow only for built-in (multi-byte) variables. Other types
            // write none, so any reader must check the type before reading them.
            if (varType == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
            {
                // The array is written with no length prefix, so its length must match what the
                // consumer expects for the variable type.
                for (int i = 0; i < m_MultiByteOrder.Length; i++)
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, m_MultiByteOrder[i], bw);
                }
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
