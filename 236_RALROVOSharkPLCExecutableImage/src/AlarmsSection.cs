/*
 * Legacy alarms section for versions up to 3. It writes the channel count as 16 bits and then each
 * channel, passing the section version to that channel's Write. Reading goes through
 * AlarmChannel.ReadFromStream and keeps only non-null channels.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    [Obsolete("Use AlarmsSectionV4p class instead.")]
    public class AlarmsSection : ImageSection
    {
        private readonly List<AlarmChannel> m_Channels = new List<AlarmChannel>();

        public List<AlarmChannel> Channels
        {
            get { return m_Channels; }
        }

        public AlarmsSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : 
            base(image, sectionCustomDataLikeVersion, 0x414C524D)
        {
            // Maximum version supported
            if (sectionCustomDataLikeVersion > 3) throw new NotSupportedException("This class doesn't support version greater than 3");
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort)m_Channels.Count, bw);
            for (int i = 0; i < m_Channels.Count; i++)
            {
                m_Channels[i].Write(bw, uidMapper, SectionCustomDataLikeVersion);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // The list is not cleared first, so read channels are appended to any that are already
            // present.
            ushort channelCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            for (int i = 0; i < channelCount; i++)
            {
                AlarmChannel channel = AlarmChannel.ReadFromStream(
                    this.Image.Endianness, this.Image, br, SectionCustomDataLikeVersion);
                if (channel != null)
                {
                    m_Channels.Add(channel);
                }
            }
        }

        public void AddChannels(IEnumerable<AlarmChannel> channels)
        {
            // Enumerates the input only once, reusing it directly when it is already an array.
            // Each channel gets this section as its parent before being added.
            IEnumerable<AlarmChannel> channelsEnumeration = channels as AlarmChannel[] ?? channels.ToArray();

            foreach (AlarmChannel channel in channelsEnumeration)
            {
                channel.SetParent(this);
            }

            m_Channels.AddRange(channelsEnumeration);
        }
    }
}
