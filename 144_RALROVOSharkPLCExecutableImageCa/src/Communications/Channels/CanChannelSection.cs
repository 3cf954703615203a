/*
 * Extends a channel section with a list of CAN end points. After the base content it writes a
 * 16-bit count and then each end point, passing along the section's version so every end point
 * uses the same layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels
{
    public class CanChannelSection : ChannelSection
    {
        private List<CanEndPoint> m_EndPoints;

        /// <summary>
        /// Returns the live list, not a copy, so callers can change what will be written.
        /// </summary>
        public List<CanEndPoint> EndPoints
        {
            get => m_EndPoints;
        }

        public CanChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId)
            : base(image, sectionCustomDataLikeVersion, 1128481102u, channelId)
        {
            m_EndPoints = new List<CanEndPoint>();
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            base.WriteContent(bw, uidMapper);
            // The count goes before the entries so a reader knows how many end points follow.
            RALROVO.Core.Platforms.GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_EndPoints.Count, bw);
            foreach (var eP in m_EndPoints)
            {
                eP.Write(bw, uidMapper, m_SectionCustomDataLikeVersion);
            }
        }

        /// <summary>
        /// Appends to the existing list and never clears it, so calling twice with the same items
        /// writes them twice.
        /// </summary>
        public void AddEndpoints(IEnumerable<CanEndPoint> endPoints)
        {
            var endPointsArray = endPoints as CanEndPoint[] ?? endPoints.ToArray();
            m_EndPoints.AddRange(endPointsArray);
        }
    }
}
