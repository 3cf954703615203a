/*
 * Describes where a client variable lives for this driver, as a communication uid plus an offset
 * and a length, and serializes it after the base variable-address data. Write appends three 32-bit
 * values in the image's byte order, so each address adds 12 bytes to whatever the base writes.
 */
using RALROVO.Core.Platforms;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communication.Drivers.Client.Sscp
{
    public class SscpVariableAddress : VariableAddress
    {
        private uint m_CommUid;
        private uint m_Offset;
        private uint m_Length;

        public uint CommUid
        {
            get
            {
                return m_CommUid;
            }
            set
            {
                m_CommUid = value;
            }
        }

        public uint Offset
        {
            get
            {
                return m_Offset;
            }
            set
            {
                m_Offset = value;
            }
        }

        public uint Length
        {
            get
            {
                return m_Length;
            }
            set
            {
                m_Length = value;
            }
        }

        public SscpVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset,
            IEnumerable<string> userMappedVariables, uint commUid, uint offset, uint length)
            :
            base(group, variableAndOffset, userMappedVariables)
        {
            m_CommUid = commUid;
            m_Offset = offset;
            m_Length = length;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // Base fields come first. The three values here must follow in the order uid, offset,
            // length.
            base.Write(bw, uidMapper, partInfo);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_CommUid, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_Offset, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_Length, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Formats the address as uid/length+offset, so uid 7 with length 4 and offset 12 prints
        /// "7/4+12". Length comes before offset here, unlike the binary order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}+{2}", m_CommUid, m_Length, m_Offset);
        }
    }
}
