/*
 * Holds the device addresses of a server driver section and writes them as a 32-bit count followed
 * by each device, reading them back through a subclass factory. Unlike the client sections, the
 * part info used on read carries the received section length and stripped flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using System.Linq;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ServerDriverSection : DriverSection
    {
        private List<ServerDeviceAddress> m_Devices;

        /// <summary>
        /// The list is exposed directly and can be replaced, so entries may be null; WriteContent
        /// skips them.
        /// </summary>
        public List<ServerDeviceAddress> Devices
        {
            get => this.m_Devices;
            set => this.m_Devices = value;
        }

        protected ServerDriverSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint sectionMarker) :
            base(image, sectionCustomDataLikeVersion, sectionMarker)
        {
            this.m_Devices = new List<ServerDeviceAddress>();
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Create a simple info object used in client partition
            ImagePartSimpleInfo simpleInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, false);

            // Null entries write no bytes, so they are left out of the count to keep the count
            // in agreement with the data.
            GenericBitConverter.WriteUInt32(Image.Endianness, (System.UInt32)this.Devices.Count(d => d != null), bw);

            foreach (ServerDeviceAddress dev in Devices)
            {
                dev?.Write(bw, uidMapper, simpleInfo);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            ImagePartSimpleInfo simpleInfo = new ImagePartSimpleInfo(this.m_SectionCustomDataLikeVersion, sectionLength, this.m_InfrastructureSubPartsVersion, strippedImage);

            UInt32 deviceCount = GenericBitConverter.ReadUInt32(Image.Endianness, br);

            // Reading replaces the list with a new one whose capacity is the stored count.
            this.m_Devices = new List<ServerDeviceAddress>((Int32)deviceCount);

            for (uint deviceIndex = 0; deviceIndex < deviceCount; ++deviceIndex)
            {
                var serverDeviceAddress = this.CreateServerDeviceAddress();
                // A null factory result is skipped, so the list can hold fewer devices than the
                // count.
                if (serverDeviceAddress != null)
                {
                    serverDeviceAddress.Read(br, simpleInfo);
                    this.m_Devices.Add(serverDeviceAddress);
                }
            }
        }

        protected abstract ServerDeviceAddress CreateServerDeviceAddress();
    }
}
