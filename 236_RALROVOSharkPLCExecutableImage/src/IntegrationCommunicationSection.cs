/*
 * Declares a communication section with its own marker; the one-argument constructor sets the
 * custom data version to 1.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class IntegrationCommunicationSection : CommunicationSection
    {
        public IntegrationCommunicationSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : base(image, sectionCustomDataLikeVersion, 0x4954434Du)
        {
        }

        public IntegrationCommunicationSection(SharkExecutableImage image) : this(image, 1)
        {
        }
    }
}
