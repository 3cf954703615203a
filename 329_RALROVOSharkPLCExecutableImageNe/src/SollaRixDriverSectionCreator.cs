using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ExecutableImage.Net.SollaRix
{
    /// <summary>
    /// The actual section creator used to specialize a part to an actual section.
    /// This is used as a factory class.
    /// </summary>
    public class SollaRixDriverSectionCreator : ISectionCreator
    {
        /// <summary>
        /// Stored but not passed to the created sections.
        /// </summary>
        private readonly ILoggerFactory m_LoggerFactory;
        public IEnumerable<uint> AvailableMarkers
        {
            get
            {
                // Exposes the dictionary keys so the caller can route only these markers to this
                // creator; currently only Marker_Net_SollaRix.
                return m_Creators.Keys;
            }
        }
        /// <summary>The dictionary that stores the factory record to be used to create an instance of a part object.</summary>
        private readonly Dictionary<uint, Func<ImagePartBase, ulong, ImagePartBase>> m_Creators = new Dictionary<uint, Func<ImagePartBase, ulong, ImagePartBase>>()
        {
                { Constants.Marker_Net_SollaRix, (parent, sectionCustomDataLikeVersion) => new ZendetorSection(parent, sectionCustomDataLikeVersion) },
        };
        /// <summary>
        /// Constructs the instance.
        /// </summary>
        /// <param name="loggerFactory">The ILoggerFactory instance that will be used to create loggers for the children elements.</param>
        public SollaRixDriverSectionCreator(ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
        }
        /// <summary>
        /// Creates a typed instance of a part object according to the specified marker.
        /// A relative argument is passed to the constructor. It contains the version of this {marker} as a raw T_ULINT. 
        /// </summary>
        /// <typeparam name="T">The requested part type. If the factory record cannot be found in the dictionary then an ArgumentNullException is thrown.</typeparam>
        /// <param name="parent">The parent part that will contain the requested part.</param>
        /// <param name="marker">The marker that identifies the factory record to use.</param>
        /// <param name="sectionCustomDataLikeVersion">The section (not specialized yet) custom data.</param>
        /// <returns>The created part cast to the requested type.</returns>
        public T CreateSection<T>(ImagePartBase parent, UInt32 marker, UInt64 sectionCustomDataLikeVersion) where T : ImagePartBase
        {
            // TryGetValue leaves creator null for an unknown marker, so the check below turns a
            // missing factory record into an ArgumentNullException.
            m_Creators.TryGetValue(marker, out Func<ImagePartBase, ulong, ImagePartBase> creator);

            if (creator == null)
            {
                throw new ArgumentNullException(nameof(creator));
            }

            // The as-cast yields null, not an exception, when the created part is not of type T.
            return creator?.Invoke(parent, sectionCustomDataLikeVersion) as T;
        }
    }
}
