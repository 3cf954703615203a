using System;
using System.IO;

using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class VmImageSection : ImageSection
    {
        /// <summary>
        /// Bytes handed to Image.Parse and, on read, filled straight from the stream; their length
        /// fixes how many bytes ReadContent consumes.
        /// </summary>
        private byte[] m_RawImageToParse;
        /// <summary>
        /// Bytes written out by default; may be longer than the parsed image when extra data
        /// follows it.
        /// </summary>
        private byte[] m_RawImageToSave;
        /// <summary>
        /// When true, WriteContent emits the parse buffer instead of the save buffer, dropping any
        /// trailing data.
        /// </summary>
        private bool m_WriteImageToParseToImage;

        private Image m_ParsedImage;

        /// <summary>
        /// Creates a VmImageSection instance.
        /// </summary>
        /// <param name="image">The executable image the section belongs to.</param>
        /// <param name="rawImageToParse">The raw image to parse.</param>
        /// <param name="rawImageToSave">
        ///  The raw image to save. If null, rawImageToParse is used.
        ///  This is useful when the image to save contains extra data following the image.
        /// </param>
        public VmImageSection(SharkExecutableImage image, UInt64 sectionCustomDataLikeVersion, byte[] rawImageToParse, byte[] rawImageToSave)
            : this(image, sectionCustomDataLikeVersion, rawImageToParse, rawImageToSave, true)
        { }
        /// <summary>
        /// Creates a VmImageSection instance.
        /// </summary>
        /// <param name="image">The executable image the section belongs to.</param>
        /// <param name="rawImageToParse">The raw image to parse.</param>
        /// <param name="rawImageToSave">
        ///  The raw image to save. If null, rawImageToParse is used.
        ///  This is useful when the image to save contains extra data following the image.
        /// </param>
        public VmImageSection(SharkExecutableImage image, UInt64 sectionCustomDataLikeVersion, byte[] rawImageToParse, byte[] rawImageToSave, bool parseImage)
            : base(image, sectionCustomDataLikeVersion, 0x564D4558)   // "VMEX"
        {
            m_RawImageToParse = rawImageToParse;
            // A null save buffer shares the parse buffer, so both properties then return the same
            // array.
            if (rawImageToSave == null)
            {
                m_RawImageToSave = m_RawImageToParse;
            }
            else
            {
                m_RawImageToSave = rawImageToSave;
            }

            // Parsing is skipped when asked or when there is nothing to parse, leaving ParsedImage
            // null.
            if (((parseImage) && (m_RawImageToParse != null)))
            {
                m_ParsedImage = ImageParser.Image.Parse(m_RawImageToParse, false);
            }
        }

        internal bool WriteImageToParseToImage { get { return m_WriteImageToParseToImage; } set { m_WriteImageToParseToImage = value; } }
        public byte[] RawImageToParse { get { return m_RawImageToParse; } }
        public byte[] RawImageToSave { get { return m_RawImageToSave; } }
        public Image ParsedImage { get { return m_ParsedImage; } }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            if (WriteImageToParseToImage)
            {
                bw.Write(m_RawImageToParse);
            }
            else
            {
                bw.Write(m_RawImageToSave);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            // The caller must preallocate the parse buffer at the exact content size; the section
            // length argument is not used to size it.
            if (m_RawImageToParse != null)
            {
                // After a read the save buffer is the same array as the parse buffer, so any
                // separate trailing data is discarded.
                m_RawImageToSave = m_RawImageToParse;
                // A short read throws instead of parsing a partly filled buffer.
                if (br.BaseStream.Read(m_RawImageToParse, 0, m_RawImageToParse.Length) != m_RawImageToParse.Length)
                {
                    throw new ArgumentException("Bad image.");
                }
                m_ParsedImage = ImageParser.Image.Parse(m_RawImageToParse, strippedImage);
            }
            else
            {
                throw new ArgumentNullException("m_RawImageToParse");
            }
        }
    }
}
