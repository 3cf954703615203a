/*
 * A Profibus variable address that, after the base VariableAddress data, writes its binary parsing
 * parameters and a 16-bit maximum offset. For built-in types it also writes the multi-byte order
 * bytes. ToString shows only the parsing parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Profibus
{
    public class ProfibusVariableAddress : VariableAddress
    {
        private IOBinaryParsingBaseParameters m_BaseParameters;
        private ushort m_MaxOffset;
        /// <summary>
        /// The byte order entries Write emits for built-in types; the array must be non-null when
        /// the type is BuiltIn.
        /// </summary>
        private byte[] m_MultiByteOrder;

        public ProfibusVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, IOBinaryParsingBaseParameters baseParameters, ushort maxOffset, byte[] multiByteOrder)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_BaseParameters = baseParameters;
            m_MaxOffset = maxOffset;
            m_MultiByteOrder = multiByteOrder;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            m_BaseParameters.Write(Image.Endianness, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_MaxOffset, bw);
            // The order bytes are written one by one with no length before them, and only for
            // built-in types. Other types add nothing after the maximum offset.
            if(m_BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
            {
                for(int k = 0; k < m_MultiByteOrder.Length; ++k)
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, m_MultiByteOrder[k], bw);
                }
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string ToString()
        {
            return m_BaseParameters.ToString();
        }
    }
}
