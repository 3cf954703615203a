/*
 * Offers the WattPrice marker as its only available marker and builds a WattPriceDriverSection for
 * it, passing the parent and version value through.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.ExecutableImage.Net.WattPrice;
public class WattPriceDriverSectionCreator : ISectionCreator
{
    private readonly ILoggerFactory m_LoggerFactory;
    private readonly IEnumerable<uint> m_AvailableMarkers = new[] { Constants.Marker_Net_WattPrice };

    public IEnumerable<uint> AvailableMarkers => this.m_AvailableMarkers;

    public WattPriceDriverSectionCreator(ILoggerFactory loggerFactory) => this.m_LoggerFactory = loggerFactory;

    /// <summary>
    /// The marker argument is ignored, and the as cast yields null when the section is not a T.
    /// </summary>
    public T CreateSection<T>(ImagePartBase parent, uint marker, ulong sectionCustomDataLikeVersion) where T : ImagePartBase => new WattPriceDriverSection(parent, sectionCustomDataLikeVersion) as T;
}
