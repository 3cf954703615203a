using RALROVO.Core.Platforms;
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// TeltonikaAlarmChannelsCreator.
    /// </summary>
    public class TeltonikaAlarmChannelsCreator : ISectionCreator
    {
        /// <summary>
        /// Gets the available markers.
        /// </summary>
        /// <value>
        /// The available markers.
        /// </value>
        public System.Collections.Generic.IEnumerable<uint> AvailableMarkers
        {
            get
            {
                return new uint[] { Teltonika.Constants.Marker_AlarmChannel_Teltonika };
            }
        }

        /// <summary>
        /// Creates the part of the Sharkware image for this marker.
        /// </summary>
        /// <typeparam name="T">Typically will be a subclass of ImagePartBase.</typeparam>
        /// <param name="parent">The parent.</param>
        /// <param name="marker">The marker.</param>
        /// <param name="sectionCustomDataLikeVersion">The section version.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public T CreateSection<T>(ImagePartBase parent, uint marker, ulong sectionCustomDataLikeVersion) where T : ImagePartBase
        {
            if (marker == Teltonika.Constants.Marker_AlarmChannel_Teltonika)
            {
                // Returns null when the parent is not an AlarmsSectionV4p or T is not a base of
                // AlarmTeltonikaChannelV4p.
                return new AlarmTeltonikaChannelV4p(parent as AlarmsSectionV4p, sectionCustomDataLikeVersion) as T;
            }
            throw new ArgumentException($"Invalid marker: {marker}");
        }
    }

    /// <summary>
    /// Represents one entry in the Teltonika alarm channels section.
    /// </summary>
    public class AlarmTeltonikaChannelV4p : AlarmChannelV4p
    {
        private Uri m_Server;
        private bool m_CertificateValidation;

        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>
        /// The server.
        /// </value>
        public Uri Server
        {
            get
            {
                return m_Server;
            }
            set
            {
                m_Server = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [certificate validation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [certificate validation]; otherwise, <c>false</c>.
        /// </value>
        public bool CertificateValidation
        {
            get
            {
                return m_CertificateValidation;
            }
            set
            {
                m_CertificateValidation = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmTeltonikaChannelV4p"/> class.
        /// </summary>
        /// <param name="alarmsSection">The alarms section.</param>
        /// <param name="sectionVersion">The section version.</param>
        public AlarmTeltonikaChannelV4p(AlarmsSectionV4p alarmsSection, ulong sectionVersion) : base(alarmsSection, sectionVersion, Teltonika.Constants.Marker_AlarmChannel_Teltonika)
        {
        }

        /// <summary>
        /// Gets the type of the alarm channel.
        /// </summary>
        /// <returns></returns>
        protected override AlarmChannelKind GetChannelKind()
        {
            return AlarmChannelKind.Teltonika;
        }

        /// <summary>
        /// Writes the content.
        /// </summary>
        /// <param name="bw">The bw.</param>
        /// <param name="uidMapper">The uid mapper.</param>
        /// <param name="strippedImage">if set to <c>true</c> [stripped image].</param>
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper, bool strippedImage)
        {
            base.WriteContent(bw, uidMapper, strippedImage);

            // An empty scheme is written as "http" so the reader always gets a scheme and the
            // default-port choice below has one to test; m_Server must not be null here.
            string scheme = string.IsNullOrEmpty(m_Server.Scheme) ? "http" : m_Server.Scheme;
            GenericBitConverter.WriteTerminatedString(Image.Endianness, scheme, false, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, m_Server.Host, false, bw);
            // Port 0 is replaced by the scheme's default port, so the image never stores 0 for
            // http or https; any other scheme with port 0 stops the write with an
            // ArgumentException.
            if (m_Server.Port == 0)
            {
                if (string.Equals(scheme, "http", StringComparison.InvariantCultureIgnoreCase))
                {
                    GenericBitConverter.WriteUInt16(Image.Endianness, 80, bw);
                }
                else if (string.Equals(m_Server.Scheme, "https", StringComparison.InvariantCultureIgnoreCase))
                {
                    GenericBitConverter.WriteUInt16(Image.Endianness, 443, bw);
                }
                else
                {
                    throw new ArgumentException("Port for URL unknown");
                }
            }
            else
            {
                // The cast keeps only the low 16 bits; ports outside 0 to 65535 would be stored
                // wrongly.
                GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_Server.Port, bw);
            }
            GenericBitConverter.WriteTerminatedString(Image.Endianness, m_Server.PathAndQuery, false, bw);
            string username = string.Empty;
            string password = string.Empty;
            if (!string.IsNullOrEmpty(m_Server.UserInfo))
            {
                // Only the first colon divides login from password; with no colon the password is
                // written as empty.
                var chunks = m_Server.UserInfo.Split(new[] { ':' }, 2);
                username = chunks[0];
                password = chunks.Length > 1 ? chunks[1] : string.Empty;
            }
            GenericBitConverter.WriteTerminatedString(Image.Endianness, username, false, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, password, false, bw);
            uint flags = 0;
            // This comparison is case-sensitive, unlike the port checks, so bit 0x01 is set only
            // for a scheme spelled exactly "https".
            if (string.Equals(scheme, "https"))
            {
                flags |= 0x01;
            }
            if (m_CertificateValidation)
            {
                flags |= 0x02;
            }
            // Field order here (scheme, host, port, path and query, username, password, flags)
            // must match ReadContent exactly, since the reader has no field tags.
            GenericBitConverter.WriteUInt32(Image.Endianness, flags, bw);
        }

        /// <summary>
        /// Reads the content.
        /// </summary>
        /// <param name="br">The br.</param>
        /// <param name="sectionLength">Length of the section.</param>
        /// <param name="strippedImage">if set to <c>true</c> [stripped image].</param>
        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            base.ReadContent(br, sectionLength, strippedImage);
            string scheme = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            string host = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            ushort port = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            string pathQuery = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            string username = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            string password = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
            // The password is kept only when a username is present; an empty username drops both
            // from the rebuilt URI.
            string userInfo = string.IsNullOrEmpty(username) ? string.Empty : username + ":" + password + "@";
            string portSeparator = string.Empty;
            // The port is left out of the rebuilt URI only when it is the scheme's default, 80 for
            // http or 443 for https; for example http with 8080 gives ":8080", while https with
            // 443 gives nothing.
            if (!string.Equals(scheme, "http", StringComparison.InvariantCultureIgnoreCase) || port != 80)
            {
                if (!string.Equals(scheme, "https", StringComparison.InvariantCultureIgnoreCase) || port != 443)
                {
                    portSeparator = string.Format(":{0}", port);
                }
            }
            // Host and path are joined as read, so the path must begin with "/" or be empty for
            // the URI to parse; a malformed result throws UriFormatException.
            m_Server = new Uri(scheme + Uri.SchemeDelimiter + userInfo + host + portSeparator + pathQuery);
            uint flags = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            // Only bit 0x02 is read back; the https bit 0x01 is ignored because the scheme string
            // already carries it.
            m_CertificateValidation = (flags & 0x2) == 0x2;
        }
    }
}
