/*
 * Declares a direct channel section with its own marker whose channel-specific hooks are empty, so
 * it adds no bytes of its own to the image.
 */
using System.IO;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class GPIOChannelSection : DirectChannelSection
    {
        public GPIOChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x4347494Fu, channelId)
        {
        }

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
        }

        protected override void ReadChannelSpecificData(BinaryReader br, bool strippedImage)
        {
        }
    }
}
