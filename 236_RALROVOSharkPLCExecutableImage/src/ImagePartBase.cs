/*
 * Base for every image part. Each part links to its parent and finds the owning
 * SharkExecutableImage by walking up that chain, and that image's Endianness drives the padding
 * writes. Helpers pad a writer, or skip a reader, forward to the next multiple of an alignment.
 */
using System.IO;

using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ImagePartBase
    {
        private ImagePartBase m_Parent;
        private SharkExecutableImage m_Image;

        public ImagePartBase Parent { get { return m_Parent; } }
        public SharkExecutableImage Image { get { if (m_Image == null) { m_Image = FindParent<SharkExecutableImage>(); } return m_Image; } }

        protected ImagePartBase()
            : this(null)
        { }
        protected ImagePartBase(ImagePartBase parent)
        {
            SetParent(parent);
        }

        internal void SetParent(ImagePartBase parent)
        {
            m_Parent = parent;
            // Refreshes the cached image whenever the parent changes, so a reparented part does
            // not keep its old owner.
            m_Image = FindParent<SharkExecutableImage>();
        }

        public T FindParent<T>() where T : ImagePartBase
        {
            if (this is T)
                return this as T;
            if (Parent != null)
            {
                return Parent.FindParent<T>();
            }
            return null;
        }

        protected void EnsureNextSectionAlignment(BinaryWriter bw, int alignmentByteCount)
        {
            // Example: position 13 with alignment 8 writes three zero bytes to reach 16; an
            // already aligned position writes none.
            while ((bw.BaseStream.Position % alignmentByteCount) != 0)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)0x00, bw);
            }
        }

        protected void MoveReadToNextAlignment(BinaryReader br, int alignmentByteCount)
        {
            while ((br.BaseStream.Position % alignmentByteCount) != 0)
            {
                br.ReadByte();    // the align its automatically done while reading
            }
        }

    }
}
