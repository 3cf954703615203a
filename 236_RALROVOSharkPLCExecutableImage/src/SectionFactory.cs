/*
 * Registry that maps a four-byte section marker, or a one-byte endpoint type, to the creator
 * registered for it and asks that creator for a new part. Registration takes a lock and keeps the
 * last creator registered for each key. The Create methods throw ArgumentNullException both for an
 * unknown key and for a creator that returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class SectionFactory
    {
        #region Initilization

        /// <summary>
        /// Keyed by section marker; one creator may own several markers.
        /// </summary>
        private readonly Dictionary<UInt32, ISectionCreator> m_SectionCreators = new Dictionary<UInt32, ISectionCreator>();
        private readonly Dictionary<Byte, IEndpointCreator> m_EndpointCreators = new Dictionary<Byte, IEndpointCreator>();

        /// <summary>
        /// Shared by the registration methods of both registries.
        /// </summary>
        private readonly Object m_Lock = new Object();

        public SectionFactory(SharkExecutableImage img)
		{ }

        #endregion

        #region ISectionsCreator

        public void RegisterCreator(ISectionCreator creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }
            lock (m_Lock)
            {
                // Each marker the creator reports is mapped to it, overwriting any earlier creator
                // for that marker.
                foreach (var marker in creator.AvailableMarkers)
                {
                    m_SectionCreators[marker] = creator;
                }
            }
        }
        public void RegisterCreators(IEnumerable<ISectionCreator> creators)
        {
            if (creators == null)
            {
                throw new ArgumentNullException("creators");
            }
            // Items are registered one by one, so a null item throws after the earlier ones are
            // already in place.
            foreach (var item in creators)
            {
                RegisterCreator(item);
            }
        }

        internal T CreateSection<T>(ImagePartBase parent, UInt32 marker, UInt64 sectionCustomDataLikeVersion)
            where T : ImagePartBase
        {
            ISectionCreator sectionCreator;
            if (!m_SectionCreators.TryGetValue(marker, out sectionCreator))
            {
                // Spells out the marker's bytes from high to low, so 0x4D455441 shows as
                // 4D455441,META in the message.
                var markerBytes = new byte[] {
                    (byte)(marker >> 24),
                    (byte)(marker >> 16),
                    (byte)(marker >> 8),
                    (byte)(marker & 0xFF) };
                var markerString = Encoding.ASCII.GetString(markerBytes);
                throw new ArgumentNullException("creator", string.Format("Section creator is not registered. Marker: {0:X8},{1}", marker, markerString));
            }

            // The parent, marker and version are passed through unchanged.
            T section = sectionCreator.CreateSection<T>(parent, marker, sectionCustomDataLikeVersion);
            if (section == null)
            {
                throw new ArgumentNullException("section", string.Format("Section creator does not provide an object. Marker: {0}", marker));
            }
            return section;
        }

        #endregion

        #region IEndpointCreator

        public void RegisterEndpointCreator(IEndpointCreator creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }
            lock (m_Lock)
            {
                // The same overwrite rule as for sections applies: the last creator registered for
                // a type wins.
                foreach (var type in creator.AvailableTypes)
                {
                    m_EndpointCreators[type] = creator;
                }
            }
        }

        internal T CreateEndpoint<T>(ChannelSection parent, Byte type, UInt32 channelId)
            where T : ImagePartBase
        {
            IEndpointCreator endpointCreator;
            if (!m_EndpointCreators.TryGetValue(type, out endpointCreator))
            {
                // Unlike the section message, this one gives the type as a plain decimal number.
                throw new ArgumentNullException("creator", string.Format("Endpoint creator is not registered. Type: {0}", type));
            }

            T endpoint = endpointCreator.CreateEndpoint<T>(parent, type, channelId);
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint", string.Format("Section creator does not provide an object. Type: {0}", type));
            }
            return endpoint;
        } 

        #endregion
    }
}
