/*
 * Declares a direct channel section with its own marker that adds no overrides to the base
 * serialization.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class GenericChannelSection : DirectChannelSection
    {
        public GenericChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x4347454Eu, channelId)
        {
        }
    }
}
