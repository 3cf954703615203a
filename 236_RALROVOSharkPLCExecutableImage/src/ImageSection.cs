/*
 * Base for every tagged section of an image. Write aligns to 8 bytes, then emits the four-byte
 * marker, a length placeholder and the eight-byte version, lets the subclass write its content,
 * and finally patches the length. Subclasses supply WriteContent and ReadContent, and ReadContent
 * receives the length already read from the header.
 */
using System;
using System.IO;

using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ImageSection : ImagePartBase
    {
        readonly UInt32 m_SectionMarker;
        protected UInt64 m_SectionCustomDataLikeVersion;

        public UInt64 SectionCustomDataLikeVersion { get { return m_SectionCustomDataLikeVersion; } }

        public ImageSection(ImagePartBase parent, UInt64 sectionCustomDataLikeVersion, UInt32 sectionMarker)
            : base(parent)
        {
            m_SectionCustomDataLikeVersion = sectionCustomDataLikeVersion;
            m_SectionMarker = sectionMarker;
        }

        public void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            EnsureNextSectionAlignment(bw, 8);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_SectionMarker, bw);
            long sectionLenOffset = PrepareSectionLen(bw);
            GenericBitConverter.WriteUInt64(Image.Endianness, m_SectionCustomDataLikeVersion, bw);
            WriteContent(bw, uidMapper);
            WriteSectionLen(bw, sectionLenOffset);
        }

        private void WriteSectionLen(BinaryWriter bw, long sectionLenOffset)
        {
            long savedPos = bw.BaseStream.Position;
            bw.Seek((int)sectionLenOffset, SeekOrigin.Begin);
            // The length counts from the marker to the end of the content. With empty content the
            // placeholder sits 4 bytes in and savedPos is 12 bytes past it, so the length is 4 +
            // 12 = 16.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)(4 + (savedPos - sectionLenOffset)), bw);
            bw.Seek(0, SeekOrigin.End);
        }
        private long PrepareSectionLen(BinaryWriter bw)
        {
            // Uses the stream length as the placeholder offset, which matches the write position
            // only while the writer appends at the end.
            long res = bw.BaseStream.Length;
            GenericBitConverter.WriteUInt32(Image.Endianness, 0x00000000, bw);
            return res;
        }

        protected abstract void WriteContent(BinaryWriter bw, UidMapper uidMapper);

        public abstract void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage);
    }
}
