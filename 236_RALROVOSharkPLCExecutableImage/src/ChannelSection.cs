/*
 * Channel sections for a communication section. ChannelSection stores a 32-bit channel id and an
 * OEM parameter mapping. DirectChannelSection adds hook methods for channel-specific data and a
 * nested driver section. CommunicationSection writes a channel count, from version 2 the image's
 * mapped variable total, and then each channel. On read it picks the class by marker, with three
 * markers built in and the rest left to the section factory. In a direct channel, the write and
 * read order is the id, then the channel-specific data, then the driver section, so overrides of
 * the hooks must keep their own reads and writes in step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Base Channel Section
    /// </summary>
    public abstract class ChannelSection : ImageSection
    {
        /// <summary>
        /// Set by the constructor and overwritten by ReadContent. There is no public setter.
        /// </summary>
        private uint m_ChannelId;

        public uint ChannelId 
        {
            get { return m_ChannelId; }
        }

        /// <summary>
        /// Protected, so derived classes can replace it without going through the setter.
        /// </summary>
        protected OemParametersMapping m_ParametersMapping;

        public OemParametersMapping ParametersMapping
        {
            get { return m_ParametersMapping; }
            // Assigning a mapping re-parents it to this channel.
            set
            {
                m_ParametersMapping = value;
                m_ParametersMapping.SetParent(this);
            }
        }

        protected ChannelSection(SharkExecutableImage image, 
            ulong sectionCustomDataLikeVersion, 
            uint sectionMarker, 
            uint channelId)
            : base(image, sectionCustomDataLikeVersion, sectionMarker)
        {
            m_ChannelId = channelId;
            m_ParametersMapping = new OemParametersMapping(this);
        }

        /// <summary>
        /// Reads the driver's section header, creates the driver by marker through the section
        /// factory, and reads it with the driver's own SectionLength. It throws ArgumentException
        /// when no factory is set.
        /// </summary>
        protected DriverSection ReadDriverSection(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // Read new driver section
            SectionInformation driverSectionInfo = SharkExecutableImage.ReadSectionInfo(
                this.Image.Endianness, br, true);

            if (SharkExecutableImage.SectionFactory != null)
            {
                DriverSection driverSection = SharkExecutableImage.SectionFactory.
                CreateSection<DriverSection>(this, driverSectionInfo.Marker,
                    driverSectionInfo.SectionCustomDataLikeVersion);
                driverSection.ReadContent(br, driverSectionInfo.SectionLength, strippedImage);
                return driverSection;
            }
            else
            {
                throw new ArgumentException("Unknown driver section: " + driverSectionInfo.Marker.ToString());
            }
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt32(this.Image.Endianness, this.m_ChannelId, bw);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            this.m_ChannelId = GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
        }
    }       

    /// <summary>
    /// Base class for all direct channels sections
    /// </summary>
    public abstract class DirectChannelSection : ChannelSection
    {
        /// <summary>
        /// Backs both DriverSection and ClientDriverSection, so setting either property replaces
        /// the same driver.
        /// </summary>
        internal DriverSection m_DriverSection;

        public DriverSection DriverSection
        {
            get { return m_DriverSection; }
            set
            {
                m_DriverSection = value;
                if (m_DriverSection != null)
                {
                    m_DriverSection.SetParent(this);
                }
            }
        }

        /// <summary>
        /// Returns null when the stored driver is not a ClientDriverSection.
        /// </summary>
        public ClientDriverSection ClientDriverSection
        {
            get { return m_DriverSection as ClientDriverSection; }
            set
            {
                m_DriverSection = value;
                if (m_DriverSection != null)
                {
                    m_DriverSection.SetParent(this);
                }
            }
        }

        public DirectChannelSection(SharkExecutableImage image, 
            ulong sectionCustomDataLikeVersion, 
            uint sectionMarker, 
            uint channelId)
            : base(image, sectionCustomDataLikeVersion, sectionMarker, channelId)
        {}

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            base.WriteContent(bw, uidMapper);
            WriteChannelSpecificData(bw, uidMapper);
            // Writes the driver as a full section with its header, which ReadDriverSection reads
            // back. A driver must therefore be assigned before writing.
            m_DriverSection.Write(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            base.ReadContent(br, sectionLength, strippedImage);
            ReadChannelSpecificData(br, strippedImage);
            // Runs last so that the driver's bytes follow the channel-specific data, matching the
            // write order.
            m_DriverSection = ReadDriverSection(br, sectionLength, strippedImage);
        }

        /// <summary>
        /// Used in derived classes to write additional parameters
        /// </summary>
        /// <param name="bw"></param>
        protected virtual void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {}

        /// <summary>
        /// Used in derived classes to read the additional parameters
        /// </summary>
        /// <param name="br"></param>
        /// <param name="strippedImage"></param>
        protected virtual void ReadChannelSpecificData(BinaryReader br, bool strippedImage)
        {}
    }

    /// <summary>
    /// A communication section
    /// </summary>
    public abstract class CommunicationSection : ImageSection
    {
        /// <summary>
        /// Exposed only as a read-only wrapper, so the list changes only through AddChannels and
        /// ReadContent.
        /// </summary>
        protected List<ChannelSection> m_Channels;

        public ReadOnlyCollection<ChannelSection> Channels
        {
            get { return m_Channels.AsReadOnly(); }
        }

        public CommunicationSection(SharkExecutableImage image,
            ulong sectionCustomDataLikeVersion,
            uint marker) :
            base(image, sectionCustomDataLikeVersion, marker)
        {
            m_Channels = new List<ChannelSection>();
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort)m_Channels.Count, bw);
            // Versions 2 and later insert the image's MappedVariableTotalCount as a 32-bit value
            // between the count and the channels.
            if (SectionCustomDataLikeVersion > 1)
            {
                GenericBitConverter.WriteUInt32(this.Image.Endianness, this.Image.MappedVariableTotalCount, bw);
            }
            for (int i = 0; i < m_Channels.Count; i++)
            {
                m_Channels[i].Write(bw, uidMapper);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            m_Channels.Clear();

            // The mapped variable count that WriteContent adds from version 2 is consumed and
            // skipped.
            uint channelCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            if (SectionCustomDataLikeVersion > 1)
            {
                // The value is read only to advance the stream and is not stored.
                GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
            }

            for (uint i = 0; i < channelCount; i++)
            {
                // Read the channel section
                SectionInformation channelSectionInfo = SharkExecutableImage.ReadSectionInfo(
                    this.Image.Endianness, br, true);

                ChannelSection channelSection = null;

                // Three markers build built-in channel classes directly. GenericChannelSection
                // receives the loop index i, and the other two receive zero and default arguments.
                switch(channelSectionInfo.Marker)
                {
                    case 0x4347454E: // CGEN
                        channelSection = new GenericChannelSection((SharkExecutableImage)this.Image, 
                            channelSectionInfo.SectionCustomDataLikeVersion, i);
                        break;
                    case 0x43534552: // CSER
                        channelSection = new SerialChannelSection((SharkExecutableImage)this.Image,
                            channelSectionInfo.SectionCustomDataLikeVersion, default(SerialPortParameters), 0);
                        break;
                    case 0x43544350: // CTCP
                        channelSection = new TcpChannelSection((SharkExecutableImage)this.Image,
                            channelSectionInfo.SectionCustomDataLikeVersion, 0);
                        break;
                    default:
                        // Any other marker goes to the section factory with the image as parent. A
                        // null result skips that channel.
                        channelSection = SharkExecutableImage.SectionFactory.CreateSection<ChannelSection>(
                            this.Image, channelSectionInfo.Marker, 
                            channelSectionInfo.SectionCustomDataLikeVersion);
                        break;
                }

                if (channelSection != null)
                {
                    // The content length passed is the header's SectionLength minus 16; for
                    // example, a SectionLength of 40 gives 24.
                    channelSection.ReadContent(br, channelSectionInfo.SectionLength - 16, strippedImage);
                    m_Channels.Add(channelSection);
                }
            }
        }

        public void AddChannels(IEnumerable<ChannelSection> channels)
        {
            // Enumerates the input only once and sets this section as each channel's parent before
            // adding them.
            IEnumerable<ChannelSection> channelsEnumeration = channels as ChannelSection[] ?? channels.ToArray();

            foreach (ChannelSection channel in channelsEnumeration)
            {
                channel.SetParent(this);
            }

            m_Channels.AddRange(channelsEnumeration);
        }
    }
}
