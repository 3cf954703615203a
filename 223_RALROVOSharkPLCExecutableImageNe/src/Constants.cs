/*
 * Holds the marker that identifies the Daikin ITC driver section.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc
  {
  public static class Constants
    {
    public const uint Marker_Net_DaikinItc = 0x4E444954;
    }
  }
