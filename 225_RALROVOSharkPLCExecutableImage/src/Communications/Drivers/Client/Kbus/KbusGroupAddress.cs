/*
 * Holds the KBUS addressing of one variable group (terminal number, offset, size and flags) and
 * writes or reads it as a fixed 12-byte record in the image's endianness.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus
{
    public class KbusGroupAddress : GroupAddress
    {
        private int m_GroupOffset;
        private int m_GroupSize;
        private KbusGroupFlags m_Flags;

        private byte m_TerminalNumber;

        public KbusGroupAddress(VariableGroup group, byte terminalNumber, int groupOffset, int groupSize, KbusGroupFlags flags)
            : base(group)
        {
            m_TerminalNumber = terminalNumber;
            m_GroupOffset = groupOffset;
            m_GroupSize = groupSize;
            m_Flags = flags;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // The byte terminal number is widened to a 16-bit field, so Read must consume fields
            // in exactly this order and width.
            GenericBitConverter.WriteUInt16(Image.Endianness, m_TerminalNumber, bw);
            GenericBitConverter.WriteInt32(Image.Endianness, m_GroupOffset, bw);
            GenericBitConverter.WriteInt32(Image.Endianness, m_GroupSize, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_Flags, bw);
        }
		
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        { 
            // Narrowing to byte drops the high byte of the 16-bit field, which Write always emits
            // as zero.
            m_TerminalNumber = (byte)GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_GroupOffset = GenericBitConverter.ReadInt32(Image.Endianness, br);
            m_GroupSize = GenericBitConverter.ReadInt32(Image.Endianness, br);
            m_Flags = (KbusGroupFlags)GenericBitConverter.ReadUInt16(Image.Endianness, br);
        }
    }
}
