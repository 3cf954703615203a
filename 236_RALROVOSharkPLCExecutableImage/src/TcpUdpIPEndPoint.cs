/*
 * Endpoint addressed by an IPv4 address. It is written after the base endpoint data as a version
 * byte of 0, the address as a 32-bit value, and a 32-bit port. The same version-gated local port,
 * timeout, flags and PauseBetweenTlgs fields as the DNS endpoint follow, then the driver section.
 * Only IPv4 is accepted: writing another family throws, and reading any version byte other than 0
 * throws. Read restores defaults for the optional fields before parsing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class TcpUdpIPEndPoint : TcpUdpEndPoint
    {
        #region Declarations

        bool m_CertificateValidation;
        /// <summary>
        /// IPAddress.None belongs to the IPv4 family, so a new endpoint already reports type IPv4.
        /// </summary>
        IPAddress m_IPAddress = IPAddress.None;
        TimeSpan m_PauseBetweenTlgs = TimeSpan.Zero;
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
         public IPAddress IPAddress {
            get {
                return m_IPAddress;
            }
            set {
                m_IPAddress = value;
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

        #region Constructors

        public TcpUdpIPEndPoint(ChannelSection parent, uint channelId) : base(parent, channelId)
        {
        }

        #endregion

        #region Overrides

        public override byte GetEndpointType()
        {
            // A null or non-IPv4 address throws here, before the channel section has written the
            // type byte.
            if (m_IPAddress != null && m_IPAddress.AddressFamily == AddressFamily.InterNetwork) {
                return (byte)EndPointType.IPv4;
            }

            throw new ArgumentException("Bad IP address family.");
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ulong channelSectionVersion)
        {
            base.Write(bw, uidMapper, channelSectionVersion);
            if (m_IPAddress != null)
            {
                if (m_IPAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    byte[] addressBytes = m_IPAddress.GetAddressBytes();
                    uint ipv4Address = (uint)addressBytes[0] << 24 | (uint)addressBytes[1] << 16 | (uint)addressBytes[2] << 8 | (uint)addressBytes[3];
                    GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);  // IP address version
                    GenericBitConverter.WriteUInt32(Image.Endianness, ipv4Address, bw);
                }
                else
                {
                    throw new ArgumentException("Bad IP address family.");
                }
            }
            else
            {
                throw new ArgumentException("Missing IP address specification.");
            }
            // The port and local port are written as 32-bit values although they are held as 16
            // bits.
            GenericBitConverter.WriteUInt32(Image.Endianness, m_Port, bw);
            if (channelSectionVersion >= 2) {
                GenericBitConverter.WriteUInt32(Image.Endianness, m_LocalPort, bw);
                // Only whole milliseconds are written, so a 1.5 ms timeout is written as 1.
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Timeout.TotalMilliseconds, bw);
                if (channelSectionVersion >= 4) {
                    // Bit 0 is UseSsl and bit 1 is CertificateValidation, so SSL without
                    // validation gives 1.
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

            // The driver section is written last without a null check, so it has to be assigned
            // before Write.
            DriverSection.Write(bw, uidMapper);
        }

        public override void Read(BinaryReader br, ulong channelSectionVersion)
        {
            base.Read(br, channelSectionVersion);

            byte addressFamily = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // Any value other than 0 stops the read before the address bytes are consumed.
            if (addressFamily != 0) {
                throw new ArgumentException(string.Format("Invalid address type: {0}", addressFamily));
            }
            uint ipv4Address = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            // Unpacks in the same most-significant-first order that Write uses, so 0xC0A8010A
            // gives back 192.168.1.10.
            byte[] addressBytes = new byte[4] { (byte)(ipv4Address >> 24), (byte)(ipv4Address >> 16), (byte)(ipv4Address >> 8), (byte)(ipv4Address & 0xFF) };
            m_IPAddress = new IPAddress(addressBytes);
            // Only the low 16 bits of the stored port are kept.
            m_Port = (ushort)GenericBitConverter.ReadUInt32(Image.Endianness, br);

            // Set defaults
            m_UseSsl = false;
            m_CertificateValidation = false;
            m_PauseBetweenTlgs = TimeSpan.Zero;
            m_LocalPort = 0;
            // These defaults match the field initializers and are set before the version checks,
            // so values from an earlier read cannot remain for an older image.
            m_Timeout = TimeSpan.FromSeconds(4);

            if (channelSectionVersion >= 2)
            {
                m_LocalPort = (ushort)GenericBitConverter.ReadUInt32(Image.Endianness, br);
                m_Timeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                if (channelSectionVersion >= 4)
                {
                    int flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                    m_UseSsl = ((flags & (1 << 0)) > 0);
                    m_CertificateValidation = ((flags & (1 << 1)) > 0);
                    if (channelSectionVersion >= 5) {
                        m_PauseBetweenTlgs = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));
                    }
                }
            }

            // Reads the nested driver section header, builds the section from its marker and
            // version through the factory, and fills it from the stream.
            SectionInformation sectionInfo = SharkExecutableImage.ReadSectionInfo(Image.Endianness, br, true);
            DriverSection = SharkExecutableImage.SectionFactory.CreateSection<DriverSection>(this, sectionInfo.Marker, sectionInfo.SectionCustomDataLikeVersion);
            DriverSection.ReadContent(br, sectionInfo.SectionLength, true);
        }

        #endregion

        public string GetHost()
        {
            // A null address is reported as 0.0.0.0.
            if ( m_IPAddress == null)
            {
                return "0.0.0.0";
            }
            return m_IPAddress.ToString();
        }

    }
}
