/*
 * Maps the Hauser marker to a factory that builds a HauserSection. Callers can list the handled
 * markers through AvailableMarkers and then build a section for one of them with CreateSection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.ExecutableImage.Net.Hauser;

    public class HauserDriverSectionCreator : ISectionCreator
    {
        private readonly ILoggerFactory m_LoggerFactory;

        public HauserDriverSectionCreator(ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
        }

        public IEnumerable<uint> AvailableMarkers => m_Creators.Keys;

        private readonly Dictionary<uint, Func<ImagePartBase?, ulong, ImagePartBase>> m_Creators = new()
        {
            [Constants.Marker_Net_Hauser] = (parent, sectionCustomDataLikeVersion)
                => new Communications.Drivers.Client.Hauser.HauserSection(parent, sectionCustomDataLikeVersion),
        };

        /// <summary>
        /// A marker missing from the table throws ArgumentNullException, and if the built section
        /// is not a T, the as cast returns null.
        /// </summary>
        public T? CreateSection<T>(ImagePartBase? parent, uint marker, ulong sectionCustomDataLikeVersion) where T : ImagePartBase
        {
            m_Creators.TryGetValue(marker, out var creator);
            if (creator == null)
            { throw new ArgumentNullException(nameof(creator)); }

            // Invoke the delegate
            return creator?.Invoke(parent, sectionCustomDataLikeVersion) as T;
        }
    }
