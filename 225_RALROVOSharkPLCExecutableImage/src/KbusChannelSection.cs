/*
 * Defines the KBUS channel section, which hands the KBUS channel marker and channel id to the
 * direct-channel base and writes no channel-specific bytes of its own.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class KbusChannelSection : DirectChannelSection
    {
        public KbusChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId)
            : base(image, sectionCustomDataLikeVersion, Kbus.Constants.Marker_KbusChannel, channelId)
        {
        }

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
            // Extra data for kbus section
        }
    }
}
