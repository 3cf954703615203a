/*
 * Ends the image with a section that carries only its tag; both content methods read and write
 * nothing.
 */
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class EofSection : ImageSection
    {
        // 4B - string 'EOF '

        public EofSection(SharkExecutableImage image)
            : base(image, 0, 0x20454F46u)
        {
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
        }
    }
}
