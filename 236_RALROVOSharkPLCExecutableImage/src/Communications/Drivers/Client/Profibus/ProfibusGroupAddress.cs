/*
 * Stores where a Profibus group sits: slave address, slot address, slot size, a special definition
 * flag and a byte-or-word flag. Write and Read move these as five single bytes in the same order,
 * and ToString formats them as a short label.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Profibus
{
    public class ProfibusGroupAddress : GroupAddress
    {
        private byte m_SlaveAddress = 3;
        private byte m_SlotAddress;
        private byte m_SlotSize;
        private bool m_SpecialDefiniton;
        private bool m_ByteOrWord;

        public byte SlaveAddress
        {
            get { return m_SlaveAddress; }
        }

        public byte SlotAddress
        {
            get { return m_SlotAddress; }
        }

        public ProfibusGroupAddress(VariableGroup group, byte slaveAddress, byte slotAddress, byte slotSize, bool specialDefinition, bool byteOrWord) : base(group)
        {
            m_SlaveAddress = slaveAddress;
            m_SlotAddress = slotAddress;
            m_SlotSize = slotSize;
            m_SpecialDefiniton = specialDefinition;
            m_ByteOrWord = byteOrWord;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SlaveAddress, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SlotAddress, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SlotSize, bw);
            // Flags are written as 1 or 0, and Read treats any nonzero byte as true.
            GenericBitConverter.WriteUInt8(Image.Endianness, m_SpecialDefiniton ? (byte)1 : (byte)0, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_ByteOrWord ? (byte)1 : (byte)0, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_SlaveAddress = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_SlotAddress = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_SlotSize = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_SpecialDefiniton = GenericBitConverter.ReadUInt8(Image.Endianness, br) != 0;
            m_ByteOrWord = GenericBitConverter.ReadUInt8(Image.Endianness, br) != 0;
        }

        public override string ToString()
        {
            // For slave 3, slot 4, size 8, word and special definition, this gives "3 - 4/8 WC". A
            // byte group shows " B", and "C" appears only with the special definition.
            return string.Format("{0} - {1}/{2}{3}{4}", m_SlaveAddress, m_SlotAddress, m_SlotSize, m_ByteOrWord ? " W" : " B", m_SpecialDefiniton ? "C" : "");
        }
    }
}
