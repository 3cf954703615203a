/*
 * Ties a channel id to CAN port parameters and a driver section, and writes them in that order.
 * CanPortParameters and DriverSection must both be set before Write is called.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;

// ReSharper disable once CheckNamespace
namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels
{
    public class CanEndPoint : ImagePartBase
    {
        protected uint m_ChannelId;

        private DriverSection m_DriverSection;
        
        public uint ChannelId { get { return m_ChannelId; } }

        public DriverSection DriverSection
        {
            get => m_DriverSection;
            set => m_DriverSection = value;
        }

        /// <summary>
        /// Shares its backing field with DriverSection, and returns null when the stored section is
        /// of another type.
        /// </summary>
        public ClientDriverSection ClientDriverSection
        { 
            get => m_DriverSection as ClientDriverSection; 
            set => m_DriverSection = value;
        }

        public CanPortParameters CanPortParameters { get; set; }


        public CanEndPoint(SharkExecutableImage image, uint channelId) : base(image)
        {
            m_ChannelId = channelId;
        }

        public void Write(BinaryWriter bw, UidMapper uidMapper, ulong channelSectionVersion)
        {
            GenericBitConverter.WriteUInt32(Image.Endianness, m_ChannelId, bw);
            // The channel section's version is passed on as the port-parameter version, so it
            // decides whether the redundancy fields appear.
            CanPortParameters.Write(Image.Endianness, bw, channelSectionVersion);
            DriverSection.Write(bw, uidMapper);
        }
        public virtual void Read(BinaryReader br, ulong driverSectionVersion)
        {
            m_ChannelId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            CanPortParameters.Read(Image.Endianness, br, driverSectionVersion);
            throw new NotImplementedException($"{DriverSection} read");
        }
    }
}
