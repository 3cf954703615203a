/*
 * Endpoint addressed by a host name, written after the base endpoint data as a terminated string
 * and a 32-bit port. Version-gated fields follow: from version 2 the local port and timeout in
 * milliseconds, from version 4 a flags byte, and from version 5 PauseBetweenTlgs. The driver
 * section closes the record. Read resets the optional fields to defaults before parsing, and OEM
 * storage can override the host name and port.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class TcpUdpDnsEndPoint : TcpUdpEndPoint
    {
        #region Declarations

        bool m_CertificateValidation;
        string m_Hostname;
        TimeSpan m_PauseBetweenTlgs = TimeSpan.Zero;
        /// <summary>
        /// Four seconds matches the timeout Read restores when the image predates version 2.
        /// </summary>
        TimeSpan m_Timeout = TimeSpan.FromSeconds(4);
        bool m_UseSsl;

        #endregion

        #region Properties

        public bool CertificateValidation {
            get {
                return m_CertificateValidation;
            }
            set {
                m_CertificateValidation = value;
            }
        }
        public string Hostname {
            get {
                return m_Hostname;
            }
            set {
                m_Hostname = value;
            }
        }
        public TimeSpan PauseBetweenTlgs {
            get {
                return m_PauseBetweenTlgs;
            }
            set {
                m_PauseBetweenTlgs = value;
            }
        }
        public TimeSpan Timeout {
            get {
                return m_Timeout;
            }
            set {
                m_Timeout = value;
            }
        }
        public bool UseSsl {
            get {
                return m_UseSsl;
            }
            set {
                m_UseSsl = value;
            }
        }

        #endregion

        public TcpUdpDnsEndPoint(ChannelSection parent, uint channelId) : base(parent, channelId)
        {
        }

        #region Overrides

        public override byte GetEndpointType()
        {
            return (byte)EndPointType.DNS;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ulong channelSectionVersion)
        {
            base.Write(bw, uidMapper, channelSectionVersion);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, m_Hostname, false, bw);
            // The port is widened to 32 bits on the image, and Read narrows it back to 16 bits.
            GenericBitConverter.WriteUInt32(Image.Endianness, m_Port, bw);
            if (channelSectionVersion >= 2) {
                GenericBitConverter.WriteUInt32(Image.Endianness, m_LocalPort, bw);
                // The timeout is stored as whole milliseconds: 4 seconds is written as 4000, and
                // fractions of a millisecond are dropped.
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Timeout.TotalMilliseconds, bw);
                if (channelSectionVersion >= 4) {
                    // Bit 0 carries UseSsl and bit 1 CertificateValidation, so with both set the
                    // flags value is 3.
                    int flags = 0;
                    if (m_UseSsl) {
                        flags |= (1 << 0);
                    }
                    if (m_CertificateValidation) {
                        flags |= (1 << 1);
                    }
                    GenericBitConverter.WriteUInt8(Image.Endianness, (byte)flags, bw);
                    if (channelSectionVersion >= 5) {
                        GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_PauseBetweenTlgs.TotalMilliseconds, bw);
                    }
                }
            }
            // The driver section is written last and is dereferenced without a check, so it must
            // be assigned before Write.
            DriverSection.Write(bw, uidMapper);
        }

        public override void Read(BinaryReader br, ulong channelSectionVersion)
        {
            base.Read(br, channelSectionVersion);
            m_Hostname = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            // The cast keeps only the low 16 bits, so 70000 would become 4464.
            m_Port = (ushort)GenericBitConverter.ReadUInt32(Image.Endianness, br);

            // Apply OEM parameters if any
            if (Image.OemStorage != null) {
                // When OEM storage has values for this endpoint's mapping, they replace the host
                // name and port just read from the image, and the port is again narrowed to 16
                // bits.
                string hostName;
                if (Image.OemStorage.GetData<string>(OemParam.IP_Hostname, ParametersMapping, out hostName)) {
                    m_Hostname = hostName;
                }
                int port;
                if (Image.OemStorage.GetData<int>(OemParam.IP_Port, ParametersMapping, out port)) {
                    m_Port = (ushort)port;
                }
            }

            // Set defaults
            m_UseSsl = false;
            m_CertificateValidation = false;
            m_PauseBetweenTlgs = TimeSpan.Zero;
            m_LocalPort = 0;
            m_Timeout = TimeSpan.FromSeconds(4);

            // Each version gate nests inside the previous one, so a version-5 image carries all
            // three groups of fields while a version-1 image carries none of them.
            if (channelSectionVersion >= 2) {
                m_LocalPort = (ushort)GenericBitConverter.ReadUInt32(Image.Endianness, br);
                m_Timeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                if (channelSectionVersion >= 4) {
                    int flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                    m_UseSsl = ((flags & (1 << 0)) > 0);
                    m_CertificateValidation = ((flags & (1 << 1)) > 0);
                    if (channelSectionVersion >= 5) {
                        m_PauseBetweenTlgs = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                    }
                }
            }

            // The nested driver section's header supplies its marker, version and length; the
            // factory picks the class from the marker, and the content read then fills it.
            SectionInformation sectionInfo = SharkExecutableImage.ReadSectionInfo(Image.Endianness, br, true);
            DriverSection = SharkExecutableImage.SectionFactory.CreateSection<DriverSection>(this, sectionInfo.Marker, sectionInfo.SectionCustomDataLikeVersion);
            DriverSection.ReadContent(br, sectionInfo.SectionLength, true);
        }

        #endregion

    }
}
