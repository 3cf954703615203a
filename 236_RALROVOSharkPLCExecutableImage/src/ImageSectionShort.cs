/*
 * Writes a small section with a one-byte length. After EnsureNextSectionAlignment with 4, it
 * writes a 2-byte marker, a placeholder length byte, the version byte and the subclass content,
 * then seeks back to fill in the length. Write assumes the writer is at the end of the stream,
 * because the placeholder offset comes from the stream length and the writer seeks back to the end
 * afterwards.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ImageSectionShort : ImagePartBase
    {
        #region Abstract methods

        protected abstract void WriteContent(BinaryWriter bw, UidMapper uidMapper);

        #endregion

        #region Attributes

        protected byte m_SectionVersion = 0;
        private readonly ushort m_SectionMarker = 0;
        #endregion

        #region Properties

        public byte SectionVersion
        {
            get { return m_SectionVersion; }
        }
        #endregion

        #region C'tor

        public ImageSectionShort(ImagePartBase parent, byte version, ushort sectionMarker)
          : base(parent)
        {
            m_SectionVersion = version;
            m_SectionMarker = sectionMarker;
        }

        #endregion

        #region Methods

        public void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            EnsureNextSectionAlignment(bw, 4);
            GenericBitConverter.WriteUInt16(this.Image.Endianness, m_SectionMarker, bw);
            long slenOffset = PrepareSectionLen(bw);
            GenericBitConverter.WriteUInt8(this.Image.Endianness,m_SectionVersion, bw);

            WriteContent(bw, uidMapper);

            WriteSectionLen(bw, slenOffset);
        }

        private void WriteSectionLen(BinaryWriter bw, long sectionLenOffset)
        {
            long posActual = bw.BaseStream.Position;
            bw.Seek((int)sectionLenOffset, SeekOrigin.Begin);
            // The length covers everything from the marker to the end of the content. Example:
            // with the length byte at 102 and four content bytes, the writer ends at 108, and 2 +
            // 108 - 102 gives 8 (2 marker, 1 length, 1 version and 4 content bytes).
            uint sectionLen = (uint)(2 + posActual - sectionLenOffset);
            if (sectionLen < Byte.MaxValue)
                GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)sectionLen ,bw);
            else
                throw new ArgumentOutOfRangeException("Section length", "Section length is greater than maximal supported value (256 B)");
            bw.Seek(0, SeekOrigin.End);
        }

        private long PrepareSectionLen(BinaryWriter bw)
        {
            long sectionLenOffset = bw.BaseStream.Length;
            GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)0, bw);
            return sectionLenOffset;
        }

        public abstract void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage);

        #endregion
    }
}
