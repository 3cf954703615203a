namespace RALROVO.SharkPLC.ExecutableImage.Net.Hauser;

/// <summary>
/// Each marker must be unique among registered section creators.
/// </summary>
public static class Constants
{
    // ReSharper disable once InconsistentNaming
    public const uint Marker_Net_Hauser = 0x4E444852; // "NDHR"
}
