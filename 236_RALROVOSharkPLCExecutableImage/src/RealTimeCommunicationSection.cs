/*
 * Declares a communication section that differs from others only by its marker, with the version
 * supplied by the caller.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class RealTimeCommunicationSection : CommunicationSection
    {
        public RealTimeCommunicationSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : base(image, sectionCustomDataLikeVersion, 0x5254434Du)
        {
        }
    }
}
