namespace RALROVO.SharkPLC.ExecutableImage.Teltonika
{
    /// <summary>
    /// Constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Alarm channel marker.
        /// </summary>
        public const uint Marker_AlarmChannel_Teltonika = 0x41544C54;
    }
}
