/*
 * Abstract base for CAN address parameter blocks: each subclass reads and writes its own fields,
 * using the image passed to the constructor, which is kept in m_Image.
 */
using RALROVO.SharkPLC.ExecutableImage;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server
{
    public abstract class CanAddresParameters
    {
        protected SharkExecutableImage m_Image;

        public CanAddresParameters(SharkExecutableImage image)
        {
            this.m_Image = image;
        }

        public abstract void Read(BinaryReader br, ImagePartSimpleInfo partInfo);

        public abstract void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);
    }
}
