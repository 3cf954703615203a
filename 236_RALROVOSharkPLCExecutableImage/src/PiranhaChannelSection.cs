/*
 * Direct channel section whose channel-specific payload is the service memory object given to the
 * constructor, written by delegating to that object's own Write; only the write hook is
 * overridden.
 */
using System.IO;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class PiranhaChannelSection : DirectChannelSection
    {
        private PiranhaServiceMem m_ServiceMemory;

        public PiranhaChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, PiranhaServiceMem serviceMemoryContent, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43504E48u, channelId)
        {
            m_ServiceMemory = serviceMemoryContent;
        }

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
            m_ServiceMemory.Write(bw);
        }
    }
}
