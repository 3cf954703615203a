/*
 * Holds and serializes the MQTT settings of one variable group: a processor id, a topic id, a flag
 * word and a list of result identifiers. Write emits the three 16-bit values, then a
 * variable-length count, then one 16-bit value per identifier. Read consumes the same fields in
 * the same order and replaces all four.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public class MqttGroupAddress : GroupAddress
    {
        private ushort m_ProcessorId;
        public ushort ProcessorId
        {
            get { return this.m_ProcessorId; }
            set { this.m_ProcessorId = value; }
        }

        private ushort m_TopicId;
        public ushort TopicId
        {
            get { return this.m_TopicId; }
            set { this.m_TopicId = value; }
        }

        private ushort m_Flags;
        public ushort Flags
        {
            get { return this.m_Flags; }
            set { this.m_Flags = value; }
        }

        /// <summary>
        /// May be null while the group is being built. Write treats null as an empty list, and Read
        /// always leaves a non-null array here.
        /// </summary>
        private ushort[] m_ResulIdentifiers;
        public ushort[] ResultIdentifiers
        {
            get { return this.m_ResulIdentifiers; }
            set { this.m_ResulIdentifiers = value; }
        }

        public MqttGroupAddress(VariableGroup group, ushort processorId, ushort topicId, ushort flags, ushort[] resultIdentifiers)
            : base(group)
        {
            this.m_ProcessorId = processorId;
            this.m_TopicId = topicId;
            this.m_Flags = flags;
            this.m_ResulIdentifiers = resultIdentifiers;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // Every value uses the image's endianness, the same one Read uses, so both sides agree
            // on byte order.
            var endian = this.Image.Endianness;

            GenericBitConverter.WriteUInt16(endian, this.m_ProcessorId, bw);
            GenericBitConverter.WriteUInt16(endian, this.m_TopicId, bw);
            GenericBitConverter.WriteUInt16(endian, this.m_Flags, bw);

            // Example: identifiers {5, 9} produce a count of 2 followed by two 16-bit values. Null
            // produces a count of 0 and no values.
            var resultIds = this.m_ResulIdentifiers ?? System.Array.Empty<ushort>();
            GenericBitConverter.WriteVarLength32IntMSB(endian, bw, resultIds.Length);
            for (int i = 0; i < resultIds.Length; ++i)
            {
                GenericBitConverter.WriteUInt16(endian, resultIds[i], bw);
            }
        }
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            var endian = this.Image.Endianness;

            this.m_ProcessorId = GenericBitConverter.ReadUInt16(endian, br);
            this.m_TopicId = GenericBitConverter.ReadUInt16(endian, br);
            this.m_Flags = GenericBitConverter.ReadUInt16(endian, br);

            // The count decides how many 16-bit values follow, and a count of 0 yields an empty
            // array.
            var resultIds = GenericBitConverter.ReadVarLength32IntMSB(endian, br);
            var identifiers = new ushort[resultIds];
            for (int i = 0; i < identifiers.Length; ++i)
            {
                identifiers[i] = GenericBitConverter.ReadUInt16(endian, br);
            }
            this.m_ResulIdentifiers = identifiers;
        }
    }
}
