/*
 * Builds image sections for the three markers in Constants. A fixed marker-to-factory table
 * creates a local or web text-parser section or a file-channel section, and AvailableMarkers
 * exposes the table's keys so callers can tell which markers this creator handles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

namespace RALROVO.SharkPLC.ExecutableImage.Net.TextParser;

public class TextParserDriverSectionCreator : ISectionCreator
{
    private readonly ILoggerFactory m_LoggerFactory;

    public IEnumerable<uint> AvailableMarkers => m_Creators.Keys;

    private readonly Dictionary<uint, Func<ImagePartBase, ulong, ImagePartBase>> m_Creators = new Dictionary<uint, Func<ImagePartBase, ulong, ImagePartBase>>
    {
        //Local
        { 
            Constants.Marker_Net_TextParser_Local, 
            (ImagePartBase parent, ulong sectionCustomDataLikeVersion) =>
            {
                return new LocalTextParserSection(parent, sectionCustomDataLikeVersion);
            }
        },
        //Web
        {
            Constants.Marker_Net_TextParser_Web,
            (ImagePartBase parent, ulong sectionCustomDataLikeVersion) =>
            {
                return new WebTextParserSection(parent, sectionCustomDataLikeVersion);
            }
        },
        {
            Constants.Marker_Net_FileChannel,
                    (ImagePartBase parent, ulong sectionCustomDataLikeVersion) =>
            {
                // The file channel is built from the parent's image with channel id 0.
                return new RALROVO.SharkPLC.ExecutableImage.Communications.Channels.FileChannelSection(parent.Image, sectionCustomDataLikeVersion, 0);
            }
        },
    };

    public TextParserDriverSectionCreator(ILoggerFactory loggerFactory)
    {
        this.m_LoggerFactory = loggerFactory;
    }

    public T CreateSection<T>(ImagePartBase parent, uint marker, ulong sectionCustomDataLikeVersion) where T : ImagePartBase
    {
        // An unknown marker leaves the factory null, which throws an ArgumentNullException naming
        // "creator".
        m_Creators.TryGetValue(marker, out var creatorT);
        if (creatorT == null) throw new ArgumentNullException("creator");

        ImagePartBase instance = creatorT(parent, sectionCustomDataLikeVersion);

        // The as cast returns null when the created section is not a T, for example when
        // WebTextParserSection is requested with the local marker.
        return instance as T;
    }
}
