/*
 * Writes a PlatformIO variable address as the base VariableAddress part, then its binary parsing
 * parameters, a UInt16 maximum offset and, for built-in types only, the multi-byte order. ToString
 * shows only the parsing parameters.
 */
using System;
using System.IO;
using System.Collections.Generic;

using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PlatformIOVariableAddress : VariableAddress
    {
        ////////////////////////////////fields/////////////////////////////////
        //
        //
        private IOBinaryParsingBaseParameters m_BaseParameters;
        private ushort m_MaxOffset;
        private byte[] m_MultiByteOrder;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PlatformIOVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, IOBinaryParsingBaseParameters baseParameters, ushort maxOffset, byte[] multiByteOrder)
            :base(group, variableAndOffset, userMappedVariables)
        {
            // All three values are stored as given; for built-in types Write reads
            // m_MultiByteOrder, so it must be non-null then.
            m_BaseParameters = baseParameters;
            m_MaxOffset = maxOffset;
            m_MultiByteOrder = multiByteOrder;
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // The base part comes first, then the parameters and the maximum offset; this order is
            // the layout in the image.
            base.Write(bw, uidMapper, partInfo);
            this.m_BaseParameters.Write(this.Image.Endianness, bw);
            GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_MaxOffset, bw);

            // Other variable types write nothing after the maximum offset.
            switch (this.m_BaseParameters.Type)
            {
                // A number is the image's built-in value (as the other sections' variables)
                case IOBinaryParsingBaseParameters.VariableType.BuiltIn:
                case IOBinaryParsingBaseParameters.VariableType.BuiltInWIthMasks:
                    // One byte per entry with no count in front, so this method does not record
                    // how many order bytes there are; an order of {1, 0} adds two bytes.
                    for (int i = 0; i < this.m_MultiByteOrder.Length; i++)
                    {
                        GenericBitConverter.WriteUInt8(this.Image.Endianness, this.m_MultiByteOrder[i], bw);
                    }
                    break;
            }

        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override string ToString()
        {
            // Returns the parsing parameters' text alone; the group and variable name do not
            // appear in it.
            return this.m_BaseParameters.ToString();
        }
    }
}
