/*
 * Represents a TCP channel section with an ordered endpoint list, written after the base channel
 * content. On the image, the section's own OEM mapping comes first from version 7. Then comes a
 * 16-bit endpoint count, and for each endpoint the channel id (version 3 and up), its mapping
 * (version 6 and up), a type byte and the endpoint's own data. Reading clears the list and
 * rebuilds each endpoint through the section factory, attaching the mapping read just before it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class TcpChannelSection : ChannelSection
    {
        #region Declarations

        /// <summary>
        /// The list instance is fixed; its contents change only through AddEndpoints and
        /// ReadContent.
        /// </summary>
        readonly List<TcpUdpEndPoint> m_EndPoints;

        #endregion

        #region Properties

        public ReadOnlyCollection<TcpUdpEndPoint> EndPoints {
            get {
                // Returns a read-only view over the live list, so callers see later additions but
                // cannot modify it.
                return m_EndPoints.AsReadOnly();
            }
        }

        #endregion

        public TcpChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43544350u, channelId)
        {
            m_EndPoints = new List<TcpUdpEndPoint>();
        }

        #region Methods

        /// <summary>
        /// Exposes the protected WriteContent to outside callers.
        /// </summary>
        public void WriteContentSmh(BinaryWriter bw, UidMapper uidMapper)
        {
            WriteContent(bw, uidMapper);
        }

        #endregion

        #region Overrides

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, 1, false);

            base.WriteContent(bw, uidMapper);
            if (m_SectionCustomDataLikeVersion >= 7) {
                m_ParametersMapping.Write(bw, partInfo);
            }
            // The count is cast to 16 bits, so the list must hold at most 65535 endpoints for the
            // count to match the entries written.
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_EndPoints.Count, bw);
            foreach (TcpUdpEndPoint endPoint in m_EndPoints) { 
                if (m_SectionCustomDataLikeVersion >= 3) {
                    GenericBitConverter.WriteUInt32(Image.Endianness, endPoint.ChannelId, bw);
                    if (m_SectionCustomDataLikeVersion >= 6) {
                        endPoint.ParametersMapping.Write(bw, partInfo);
                    }
                }
                // The type byte precedes the endpoint data so that the reader can pick the
                // concrete class before parsing it.
                GenericBitConverter.WriteUInt8(Image.Endianness, endPoint.GetEndpointType(), bw);
                endPoint.Write(bw, uidMapper, m_SectionCustomDataLikeVersion);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, 1, false);

            base.ReadContent(br, sectionLength, strippedImage);
            if (m_SectionCustomDataLikeVersion >= 7) {
                m_ParametersMapping.Read(br, partInfo);
            }
            // Clearing first makes a repeated read replace the endpoints instead of appending to
            // them.
            m_EndPoints.Clear();
            ushort endPointsCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            for (ushort epi = 0; epi < endPointsCount; ++epi)
            {
                // Before version 3 no id is stored, so the endpoint gets channel id 0 and a
                // freshly constructed mapping.
                uint channelId = 0;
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
                    // The mapping is attached before Read because the DNS endpoint's Read looks up
                    // OEM values through ParametersMapping.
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
            // An array argument is used as is; any other sequence is materialized once so that it
            // is enumerated only one time.
            var endpointsArray = endPoints as TcpUdpEndPoint[] ?? endPoints.ToArray();
            foreach (var e in endpointsArray)
            {
                e.SetParent(this);
            }
            m_EndPoints.AddRange(endpointsArray);
        }
    }
}
