/*
 * Registers the factory that builds an ItcSection for the Daikin ITC marker. It lists the markers
 * it can build and creates a section when asked for one of them.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc
  {
  using System;
  using System.Collections.Generic;
  using Communications.Drivers.Client.Daikin;
  using RALROVO.SharkPLC.ExecutableImage;
  using Microsoft.Extensions.Logging;

  public class DaikinItcDriverSectionCreator : ISectionCreator
    {
    public IEnumerable<uint> AvailableMarkers
      {
      get
        {
        return m_Creators.Keys;
        }
      }

    public DaikinItcDriverSectionCreator(ILoggerFactory loggerFactory)
      {
      m_LoggerFactory = loggerFactory;
      }

    /// <summary>
    /// A marker with no factory throws ArgumentNullException. A known marker builds the section
    /// with the given parent and version, and the result is null if that section is not a T.
    /// </summary>
    public T CreateSection<T>(ImagePartBase parent, uint marker, ulong sectionCustomDataLikeVersion) where T : ImagePartBase
      {
      Func<ImagePartBase, ulong, ImagePartBase> creator;
      m_Creators.TryGetValue(marker, out creator);
      if(creator == null)
        {
        throw new ArgumentNullException("creator");
        }

      return creator?.Invoke(parent, sectionCustomDataLikeVersion) as T;
      }

    private readonly ILoggerFactory m_LoggerFactory;

    private readonly Dictionary<uint, Func<ImagePartBase, ulong, ImagePartBase>> m_Creators = new Dictionary<uint, Func<ImagePartBase, ulong, ImagePartBase>>
      {
        {
        Constants.Marker_Net_DaikinItc,
        (parent, sectionCustomDataLikeVersion) => new ItcSection(parent, sectionCustomDataLikeVersion)
        }
      };
    }
  }
