/*
 * Declares a communication section whose only specific element is its marker, passed up together
 * with the caller's version.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class ServerCommunicationSection : CommunicationSection
    {
        public ServerCommunicationSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : base(image, sectionCustomDataLikeVersion, 0x53525643u)
        {
        }
    }
}
