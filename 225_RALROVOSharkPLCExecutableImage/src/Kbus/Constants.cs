/*
 * Holds the uint markers tagging KBUS channel and driver sections, with a separate sync-mode
 * driver marker.
 */
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Kbus
{
    public static class Constants
    {
        public const uint Marker_KbusChannel = 0x434B4253;

        public const uint Marker_Kbus = 0x444B4241;
		public const uint Marker_Kbus_Sync = 0x444B4253;
    }
}
