/*
 * Holds the settings of an Sscp client group address and writes them into the image as three
 * bytes, after whatever the base group address handles: a register-as-group flag, the registered
 * group id, and a changes-only flag.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communication.Drivers.Client.Sscp
{
    public class SscpGroupAddress : GroupAddress
    {
        private bool m_RegisterAsGroup;
        private byte m_RegisteredGroupId;
        private bool m_ChangesOnly;

        public SscpGroupAddress(VariableGroup group, bool registerAsGroup, byte registeredGroupId, bool changesOnly)
        : base(group)
        {
            m_RegisterAsGroup = registerAsGroup;
            m_RegisteredGroupId = registeredGroupId;
            m_ChangesOnly = changesOnly;
        }

        public override void Write(System.IO.BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // The order is fixed as flag, id, flag, and each bool is encoded as 1 or 0, so a
            // reader must consume exactly three bytes in this sequence.
            GenericBitConverter.WriteUInt8(Image.Endianness, m_RegisterAsGroup ? (byte)1 : (byte)0, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_RegisteredGroupId, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_ChangesOnly ? (byte)1 : (byte)0, bw);
        }

        public override void Read(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
