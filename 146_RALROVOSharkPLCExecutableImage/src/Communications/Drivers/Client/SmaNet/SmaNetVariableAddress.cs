/*
 * Describes where one variable of this driver's group sits and serializes it. The output is the
 * base class record, then the binary parsing parameters, then, for built-in types only, one byte
 * for each entry of the byte order array. Only writing is supported: Read throws, and ToString
 * reports the parsing parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet
{
    public class SmaNetVariableAddress : VariableAddress
    {
        private IOBinaryParsingBaseParameters m_BaseParameters;
        /// <summary>
        /// This byte order list is written after the parameters only when the type is BuiltIn. Its
        /// length alone sets how many bytes are written.
        /// </summary>
        private Byte[] m_MultiByteOrder;

        public IOBinaryParsingBaseParameters BaseParameters { get { return m_BaseParameters; } }

        //------------------------------------------------------
        public SmaNetVariableAddress(VariableGroup group, 
                                FqNameAndOffset variableAndOffset, 
                                IEnumerable<String> userMappedVariables,
                                IOBinaryParsingBaseParameters baseParameters,
                                Byte [] multiByteOrder)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_BaseParameters = baseParameters;
            // The array reference is stored, not copied, so later changes to the caller's array
            // show up in what Write emits.
            m_MultiByteOrder = multiByteOrder;
        }

        //------------------------------------------------------
        public override void Write(BinaryWriter bw, UidMapper uidMapper, 
                        ImagePartSimpleInfo partInfo)
        {
            // Base fields come first, then the parameters. This order defines the record layout
            // that any reader must follow.
            base.Write(bw, uidMapper, partInfo);
            m_BaseParameters.Write(Image.Endianness, bw);

            // Only multi-byte values (236's BuiltIn kind, the older Int32 and Float) carry a byte order
            // list; for other types nothing follows the base parameters, so a reader must know the type before
            // reading further.
            if (m_BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
            {
                for (int i = 0; i < m_MultiByteOrder.Length; i++)
                {
                    // Each entry takes one byte, so the written size equals the array length; for
                    // example, four entries add four bytes.
                    GenericBitConverter.WriteUInt8(Image.Endianness, m_MultiByteOrder[i], bw);
                }
            }
        }

        //------------------------------------------------------
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Reading these records back is not supported, and any call throws.
            throw new Exception("The method or operation is not implemented.");
        }

        //------------------------------------------------------
        public override string ToString()
        {
            return m_BaseParameters.ToString();
        }

    } //SmaNetVariableAddress

} //namespace
