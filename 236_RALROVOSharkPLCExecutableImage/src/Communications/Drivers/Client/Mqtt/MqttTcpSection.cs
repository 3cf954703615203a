/*
 * Describes an MQTT-over-TCP client driver section of the executable image and converts it to and
 * from bytes. WriteContent writes, in order, the device list, the client id, user name and
 * password, three timeouts, one packed subscription-options byte, the topic filters, the publish
 * topics and the message processors, then hands over to the base section. ReadContent walks the
 * identical sequence. MqttSubscriptionOptions packs its four settings into that single byte. The
 * factory methods return MQTT device, group and variable addresses whose fields start at zero or
 * empty.
 */
using System;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using System.IO;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    /// <summary>
    /// Four subscription settings that travel as one byte: bit 0 is NoLocal, bit 1 is
    /// RetainAsPublished, bits 2-3 are RetainHandling, bits 4-5 are QoS, and bits 6-7 are written
    /// as zero.
    /// </summary>
    public struct MqttSubscriptionOptions
    {
        public bool NoLocal;
        public bool RetainAsPublished;
        public MqttRetainHandling RetainHandling;
        public MqttQoS QoS;

        public void WriteContent(Endianness kind, BinaryWriter bw)
        {
            var b = this.NoLocal ? 1 : 0;
            b |= this.RetainAsPublished ? 2 : 0;
            // Masking with 3 keeps an out-of-range enum value from spilling into neighbouring
            // bits. Example: NoLocal true, RetainAsPublished false, RetainHandling 2 and QoS 1
            // give 1 | 8 | 16 = 25.
            b |= (((byte)this.RetainHandling) & 3) << 2;
            b |= (((byte)this.QoS) & 3) << 4;
            GenericBitConverter.WriteUInt8(kind, (byte)b, bw);
        }

        public static MqttSubscriptionOptions Read(Endianness kind, BinaryReader br)
        {
            // Reverses WriteContent. With byte 25, bit 0 is set, bit 1 is clear, (25 >> 2) & 3 = 2
            // and (25 >> 4) & 3 = 1. Bits 6 and 7 are ignored.
            var b = GenericBitConverter.ReadUInt8(kind, br);
            return new MqttSubscriptionOptions
            {
                NoLocal = (b & 1) == 1,
                RetainAsPublished = (b & 2) == 2,
                RetainHandling = (MqttRetainHandling)(byte)((b >> 2) & 3),
                QoS = (MqttQoS)(byte)((b >> 4) & 3),
            };
        }
    }

    public class MqttTcpSection : ClientDriverSection
    {
        /// <summary>
        /// Connection settings persisted by WriteContent. Each string and array here may be null
        /// and is then written as empty.
        /// </summary>
        private MqttSubscriptionOptions m_SubscriptionOptions;
        private string m_ClientIdentifier;
        private string m_UserName;
        private string m_Password;
        private string[] m_TopicFilters;
        private string[] m_PublishTopics;
        private ushort m_KeepAliveTimeoutSeconds;
        private ushort m_QoSTimeoutSeconds;
        private uint m_SessionExpiryIntervalSeconds;

        public ushort KeepAliveTimeoutSeconds { get => this.m_KeepAliveTimeoutSeconds; set => this.m_KeepAliveTimeoutSeconds = value; }
        public ushort QoSTimeoutSeconds { get => this.m_QoSTimeoutSeconds; set => this.m_QoSTimeoutSeconds = value; }
        public uint SessionExpiryIntervalSeconds { get => this.m_SessionExpiryIntervalSeconds; set => this.m_SessionExpiryIntervalSeconds = value; }
        public MqttSubscriptionOptions SubscriptionOptions { get => this.m_SubscriptionOptions; set => this.m_SubscriptionOptions = value; }
        public string ClientIdentifier { get => this.m_ClientIdentifier; set => this.m_ClientIdentifier = value; }
        public string UserName { get => this.m_UserName; set => this.m_UserName = value; }
        public string Password { get => this.m_Password; set => this.m_Password = value; }
        public string[] TopicFilters { get => this.m_TopicFilters; set => this.m_TopicFilters = value; }
        public string[] PublishTopics { get => this.m_PublishTopics; set => this.m_PublishTopics = value; }

        /// <summary>
        /// Written after the publish topics. Null is written as a count of zero.
        /// </summary>
        public IMessageProcessor[] MessageProcessors { get; set; }

        /// <summary>
        /// The last argument packs the characters 'D', 'M', 'Q', 'T' into one 32-bit value, with
        /// 'D' in the highest byte. Each section class in this document passes a different packed
        /// value.
        /// </summary>
        public MqttTcpSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion)
            : base(image,
                commErrorVariable,
                prioRefreshVariable,
                sectionCustomDataLikeVersion,
                'D' << 24 | 'M' << 16 | 'Q' << 8 | 'T' << 0)
        { }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            var endian = this.Image.Endianness;

            // Built the same way in ReadContent, so the devices are written and read with matching
            // part information.
            var partInfo = new ImagePartSimpleInfo(
                this.m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, false);
            this.WriteDevices(bw, partInfo);

            // Each string is a 16-bit UTF-8 byte length followed by the bytes (see WriteString).
            WriteString(endian, this.m_ClientIdentifier, bw);
            WriteString(endian, this.m_UserName, bw);
            WriteString(endian, this.m_Password, bw);

            GenericBitConverter.WriteUInt16(endian, this.m_KeepAliveTimeoutSeconds, bw);
            GenericBitConverter.WriteUInt16(endian, this.m_QoSTimeoutSeconds, bw);
            GenericBitConverter.WriteUInt32(endian, this.m_SessionExpiryIntervalSeconds, bw);

            this.SubscriptionOptions.WriteContent(endian, bw);

            var topicFilters = this.m_TopicFilters ?? Array.Empty<string>();
            // The count is capped at 65535 so it fits its 16-bit field. Entries past that cap are
            // not written at all.
            var totalTopicFilters = (ushort)Math.Min(ushort.MaxValue, topicFilters.Length);
            GenericBitConverter.WriteUInt16(endian, totalTopicFilters, bw);
            var topicFilterBytes = topicFilters.Select(topicFilter => Encoding.UTF8.GetBytes(topicFilter)).ToArray();
            // All lengths come first and all byte blocks after them, so ReadContent reads the
            // whole size table before any text. Example: filters "a/b" and "c" write count 2, then
            // lengths 3 and 1, then the 4 bytes of "a/b" and "c".
            for (int i = 0; i < totalTopicFilters; ++i)
            {
                var arrayLength = (ushort)Math.Min(ushort.MaxValue, topicFilterBytes[i].Length);
                GenericBitConverter.WriteUInt16(endian, arrayLength, bw);
            }
            for (int i = 0; i < totalTopicFilters; ++i)
            {
                GenericBitConverter.WriteBytes(topicFilterBytes[i], bw);
            }

            // Same layout as the topic filters: capped count, then the length table, then the
            // UTF-8 bytes.
            var publishTopics = this.m_PublishTopics ?? Array.Empty<string>();
            var totalPublishTopics = (ushort)Math.Min(ushort.MaxValue, publishTopics.Length);
            GenericBitConverter.WriteUInt16(endian, totalPublishTopics, bw);
            var topicBytes = publishTopics.Select(publishTopic => Encoding.UTF8.GetBytes(publishTopic)).ToArray();
            for (int i = 0; i < totalPublishTopics; ++i)
            {
                var arrayLength = (ushort)Math.Min(ushort.MaxValue, topicBytes[i].Length);
                GenericBitConverter.WriteUInt16(endian, arrayLength, bw);
            }
            for (int i = 0; i < totalPublishTopics; ++i)
            {
                GenericBitConverter.WriteBytes(topicBytes[i], bw);
            }

            // Each processor is serialized by IMessageProcessor.Write. The count is capped at
            // 65535, like the topic lists.
            var processors = this.MessageProcessors ?? Array.Empty<IMessageProcessor>();
            var totalProcessors = (ushort)System.Math.Min(processors.Length, ushort.MaxValue);
            GenericBitConverter.WriteUInt16(endian, totalProcessors, bw);
            for (int p = 0; p < totalProcessors; ++p)
            {
                IMessageProcessor.Write(endian, processors[p], bw);
            }

            // The base section content comes last, and ReadContent also calls its base last.
            // Moving either call breaks the pairing.
            base.WriteContent(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            var endian = this.Image.Endianness;

            var partInfo = new ImagePartSimpleInfo(
                this.m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, false);
            this.ReadDevices(br, partInfo);

            this.m_ClientIdentifier = ReadString(endian, br);
            this.m_UserName = ReadString(endian, br);
            this.m_Password = ReadString(endian, br);

            this.m_KeepAliveTimeoutSeconds = GenericBitConverter.ReadUInt16(endian, br);
            this.m_QoSTimeoutSeconds = GenericBitConverter.ReadUInt16(endian, br);
            this.m_SessionExpiryIntervalSeconds = GenericBitConverter.ReadUInt32(endian, br);

            this.SubscriptionOptions = MqttSubscriptionOptions.Read(endian, br);

            var topicFilterCount = GenericBitConverter.ReadUInt16(endian, br);
            // Reads the whole size table before any string bytes, mirroring the two loops in
            // WriteContent.
            var topicFilterSizes = Enumerable.Range(0, topicFilterCount).Select(_ => GenericBitConverter.ReadUInt16(endian, br)).ToArray();
            var topicFilters = new string[topicFilterCount];
            for (int i = 0; i < topicFilterCount; ++i)
            {
                var arr = GenericBitConverter.ReadBytes(br, topicFilterSizes[i]);
                // Decodes as UTF-8, the encoding WriteContent used. A size of zero gives an empty
                // string.
                topicFilters[i] = Encoding.UTF8.GetString(arr);
            }
            this.m_TopicFilters = topicFilters;

            var publishTopicCount = GenericBitConverter.ReadUInt16(endian, br);
            var publishTopicSizes = Enumerable.Range(0, publishTopicCount).Select(_ => GenericBitConverter.ReadUInt16(endian, br)).ToArray();
            var publishTopics = new string[publishTopicCount];
            for (int i = 0; i < publishTopicCount; ++i)
            {
                var arr = GenericBitConverter.ReadBytes(br, publishTopicSizes[i]);
                publishTopics[i] = Encoding.UTF8.GetString(arr);
            }
            this.m_PublishTopics = publishTopics;

            var processorCount = GenericBitConverter.ReadUInt16(endian, br);
            var processors = new IMessageProcessor[processorCount];
            for (int p = 0; p < processorCount; ++p)
            {
                // Each processor is rebuilt by IMessageProcessor.Read. It has to consume exactly
                // what IMessageProcessor.Write produced, or the base content that follows is read
                // from the wrong position.
                processors[p] = IMessageProcessor.Read(endian, br);
            }
            this.MessageProcessors = processors;

            base.ReadContent(br, sectionLength, strippedImage);
        }

        /// <summary>
        /// Writes a 16-bit length, then the UTF-8 bytes. Null is written as length 0 with no bytes.
        /// Example: "abc" becomes length 3 followed by 3 bytes.
        /// </summary>
        private static void WriteString(Endianness endian, string value, BinaryWriter bw)
        {
            value = value ?? string.Empty;
            var arr = Encoding.UTF8.GetBytes(value);
            var arrayLength = (ushort)arr.Length;
            GenericBitConverter.WriteUInt16(endian, arrayLength, bw);
            bw.Write(arr);
        }

        /// <summary>
        /// Reads the length, then that many bytes. After a null was written, this returns an empty
        /// string, not null.
        /// </summary>
        private static string ReadString(Endianness endian, BinaryReader br)
        {
            var arrayLength = GenericBitConverter.ReadUInt16(endian, br);
            var arr = br.ReadBytes(arrayLength);
            return Encoding.UTF8.GetString(arr);
        }

        /// <summary>
        /// The factory methods return addresses with a null driver, zero ids, no result
        /// identifiers, an empty variable name and no mapped variables.
        /// </summary>
        public override DeviceAddress CreateDeviceAddress() => new MqttDeviceAddress(null);

        public override GroupAddress CreateGroupAddress(VariableGroup group) =>
            new MqttGroupAddress(group, 0, 0, 0, Array.Empty<ushort>());

        public override VariableAddress CreateVariableAddress(VariableGroup group) =>
            new MqttVariableAddress(group, FqNameAndOffset.Empty, Array.Empty<string>());

        /// <summary>
        /// Returns 3 whatever the section version.
        /// </summary>
        protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion) => 3;
    }
}
