/*
 * Represents a UDP channel section with the same on-image layout as the TCP channel section. The
 * base content comes first, then the section's OEM mapping from version 7, then a 16-bit endpoint
 * count. Each endpoint then has its channel id (version 3 and up), its mapping (version 6 and up),
 * a type byte and its own data. Reading discards the current endpoints and recreates each one via
 * the section factory from its type byte.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class UdpChannelSection : ChannelSection
    {
        #region Declarations

        /// <summary>
        /// The list instance is fixed; only its contents change, through AddEndpoints and
        /// ReadContent.
        /// </summary>
        readonly List<TcpUdpEndPoint> m_EndPoints;

        #endregion

        #region Properties

        public ReadOnlyCollection<TcpUdpEndPoint> EndPoints {
            get {
                // Callers get a read-only view that still reflects later changes to the list.
                return m_EndPoints.AsReadOnly();
            }
        }

        #endregion

        public UdpChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43554450u, channelId)
        {
            m_EndPoints = new List<TcpUdpEndPoint>();
        }

        #region Overrides

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, 1, false);

            base.WriteContent(bw, uidMapper);
            if (m_SectionCustomDataLikeVersion >= 7) {
                m_ParametersMapping.Write(bw, partInfo);
            }
            // The count is cast to 16 bits, so the list must hold at most 65535 endpoints for the
            // count to match.
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_EndPoints.Count, bw);
            foreach (TcpUdpEndPoint endPoint in m_EndPoints)
            {
                if (m_SectionCustomDataLikeVersion >= 3) {
                    GenericBitConverter.WriteUInt32(Image.Endianness, endPoint.ChannelId, bw);
                    if (m_SectionCustomDataLikeVersion >= 6) {
                        endPoint.ParametersMapping.Write(bw, partInfo);
                    }
                }
                // Writing the type byte first lets the reader choose the concrete endpoint class
                // before parsing its data.
                GenericBitConverter.WriteUInt8(Image.Endianness, endPoint.GetEndpointType(), bw);
                endPoint.Write(bw, uidMapper, m_SectionCustomDataLikeVersion);
            }
        }

        /// <summary>
        /// strippedImage defaults to false here and is only passed on to the base read.
        /// </summary>
        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
        {
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, 1, false);

            base.ReadContent(br, sectionLength, strippedImage);
            if (m_SectionCustomDataLikeVersion >= 7) {
                m_ParametersMapping.Read(br, partInfo);
            }
            m_EndPoints.Clear();
            ushort endPointsCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            for (ushort epi = 0; epi < endPointsCount; ++epi)
            {
                uint channelId = 0;
                // Before version 3 no id or mapping is stored, so the endpoint gets channel id 0
                // and a freshly constructed mapping.
                OemParametersMapping oemParametersMapping = new OemParametersMapping(this);
                if (m_SectionCustomDataLikeVersion >= 3) {
                    channelId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                    if (m_SectionCustomDataLikeVersion >= 6) {
                        oemParametersMapping.Read(br, partInfo);
                    }
                }
                TcpUdpEndPoint.EndPointType endPointType = (TcpUdpEndPoint.EndPointType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
                TcpUdpEndPoint endPoint = SharkExecutableImage.SectionFactory.CreateEndpoint<TcpUdpEndPoint>(this, (byte)endPointType, channelId);
                if (endPoint != null)
                {
                    // The mapping is attached before Read because the DNS endpoint's Read applies
                    // OEM values through it.
                    endPoint.ParametersMapping = oemParametersMapping;
                    endPoint.Read(br, m_SectionCustomDataLikeVersion);
                    m_EndPoints.Add(endPoint);
                }
                else
                {
                    throw new System.ArgumentException(string.Format("Invalid end point type: {0}", endPointType));
                }
            }
        }

        #endregion

        public void AddEndpoints(IEnumerable<TcpUdpEndPoint> endPoints)
        {
            // An array argument is reused; any other sequence is enumerated once into an array.
            var endpointsArray = endPoints as TcpUdpEndPoint[] ?? endPoints.ToArray();
            foreach (var e in endpointsArray)
            {
                e.SetParent(this);
            }
            m_EndPoints.AddRange(endpointsArray);
        }
    }
}
