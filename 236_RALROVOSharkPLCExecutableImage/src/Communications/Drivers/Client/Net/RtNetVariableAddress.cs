/*
 * Describes a variable address that writes the common VariableAddress fields, then the binary
 * parsing base parameters, then one byte holding its NetSrvStType value.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
    public class RtNetVariableAddress : VariableAddress
    {
        private IOBinaryParsingBaseParameters m_BaseParameters;

        /// <summary>
        /// Complex and String share 0x80, so a byte of 0x80 cannot tell them apart. NotAvailable
        /// uses 0xFF.
        /// </summary>
        public enum NetSrvStType : byte
        {
            SimpleBinaryParser = 0x00,

            Complex = 0x80,
            String = 0x80,

            Tpg = 0x81, // 129

            NotAvailable = 0xFF
        }
        private NetSrvStType m_NetType;

        public RtNetVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, System.Collections.Generic.IEnumerable<string> userMappedVariables,  IOBinaryParsingBaseParameters baseParameters, NetSrvStType netType)
            : base(group, variableAndOffset, userMappedVariables)
        {
            this.m_BaseParameters = baseParameters;
            this.m_NetType = netType;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            // m_BaseParameters is used without a null check, so the constructor must receive a
            // non-null instance before Write is called.
            this.m_BaseParameters.Write(this.Image.Endianness, bw);

            // The type byte always follows the base parameters, as the last field of this address.
            GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)this.m_NetType, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new NotImplementedException();
        }
    }
}
