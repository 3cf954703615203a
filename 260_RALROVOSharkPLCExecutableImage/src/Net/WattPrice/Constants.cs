/*
 * Holds the marker value that tags WattPrice driver sections in an image.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.WattPrice;
public static class Constants
{
    public const uint Marker_Net_WattPrice = 0x4E575044;
}
