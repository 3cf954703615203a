namespace RALROVO.SharkPLC.ExecutableImage.SmaNet
{
    /// <summary>
    /// Marker for the SmaNet section, used to identify it in the image.
    /// </summary>
    public static class Constants
    {
        // For creating ESIF marker
        public const uint Marker_SmaNet = 0x44534D41;
    }
}
