/*
 * Disabled is zero, so a polarity left unset reads as disabled.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    public enum StatusBitPolarity
    {
        Disabled=0,
        ActiveHigh=1,
        ActiveLow=2
    }
}
