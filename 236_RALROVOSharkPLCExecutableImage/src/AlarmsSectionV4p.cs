/*
 * Reads and writes the version 4 alarms section, where each channel is a nested section identified
 * by a marker. AlarmChannelsCreator turns a marker into an SMTP or GSM channel object.
 * AlarmsSectionV4p writes a channel count and then each channel. On read, it parses each channel's
 * section header, asks the section factory for the matching object, and lets that object read its
 * content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Lists two markers and builds the matching channel for each. Any other marker throws
    /// ArgumentException.
    /// </summary>
    public class AlarmChannelsCreator : ISectionCreator
    {
        public IEnumerable<uint> AvailableMarkers
        {
            get
            {
                return new uint[] {
                    0x4147534D, // AGSM
                    0x41535450  // ASTP
                };
            }
        }

        public T CreateSection<T>(ImagePartBase parent, uint marker, ulong sectionCustomDataLikeVersion)
            where T : ImagePartBase
        {
            switch (marker)
            {
                case 0x4147534D: // AGSM
                    // The parent is cast with as, so a parent that is not an AlarmsSectionV4p
                    // reaches the constructor as null. The result is also cast with as T, which
                    // yields null when T does not fit.
                    return new AlarmGsmChannelV4p(parent as AlarmsSectionV4p, sectionCustomDataLikeVersion) as T;
                case 0x41535450: // ASTP
                    return new AlarmSmtpChannelV4p(parent as AlarmsSectionV4p, sectionCustomDataLikeVersion) as T;
                default:
                    throw new ArgumentException($"Invalid marker: {marker}");
            }
        }
    }
    
    public class AlarmsSectionV4p : ImageSection
    {
        private readonly List<AlarmChannelV4p> m_Channels = new List<AlarmChannelV4p>();

        public List<AlarmChannelV4p> Channels
        {
            get { return m_Channels; }
        }

        /// <summary>
        /// Uses the same marker as the legacy AlarmsSection. The version separates the two, and
        /// versions below 4 throw.
        /// </summary>
        public AlarmsSectionV4p(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : 
            base(image, sectionCustomDataLikeVersion, 0x414C524D)
        {
            // Minimum version supported
            if (sectionCustomDataLikeVersion < 4) throw new NotSupportedException("This class doesn't support version lower than 4");
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort)m_Channels.Count, bw);
            for (int i = 0; i < m_Channels.Count; i++)
            {
                // ReadContent expects each channel to begin with a section header read by
                // ReadSectionInfo, so channels go through Write rather than WriteContent.
                m_Channels[i].Write(bw, uidMapper);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // Cleared first, so a read replaces the channels instead of appending.
            m_Channels.Clear();
            ushort channelCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            for (int i = 0; i < channelCount; i++)
            {
                // Each channel's marker and version come from its own header. The channel's
                // ReadContent is given this section's sectionLength, which the shown channel
                // ReadContent methods do not use.
                SectionInformation sectionInfo = SharkExecutableImage.ReadSectionInfo(this.Image.Endianness, br, true);
                AlarmChannelV4p channel = SharkExecutableImage.SectionFactory.CreateSection<AlarmChannelV4p>(this, 
                    sectionInfo.Marker, sectionInfo.SectionCustomDataLikeVersion);
                if (channel != null)
                {
                    channel.ReadContent(br, sectionLength, strippedImage);
                    m_Channels.Add(channel);
                }
            }
        }

        public void AddChannels(IEnumerable<AlarmChannelV4p> channels)
        {
            // Enumerates the input only once and sets this section as each channel's parent before
            // adding them.
            IEnumerable<AlarmChannelV4p> channelsEnumeration = channels as AlarmChannelV4p[] ?? channels.ToArray();

            foreach (AlarmChannelV4p channel in channelsEnumeration)
            {
                channel.SetParent(this);
            }

            m_Channels.AddRange(channelsEnumeration);
        }
    }
}
