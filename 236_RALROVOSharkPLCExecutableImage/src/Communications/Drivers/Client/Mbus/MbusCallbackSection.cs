/*
 * Serializes an Mbus client-driver section. WriteContent emits version-dependent Mbus fields
 * (reserved word, retry count, collision-detection byte) ahead of the shared client-driver
 * content. ReadContent skips the same number of bytes before handing the stream to the base class,
 * so both methods must agree on layout per version.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus
{
    public class MbusCallbackSection : ClientDriverSection
    {
        #region Members

        public ushort m_NumberOfRetries;
        public MbusCollisionDetection m_CollisionDetection;

        #endregion Members

        #region Constructor

        /// <summary>
        /// The 'MBUS' tag goes to the base; retries and collision detection are kept only for
        /// WriteContent.
        /// </summary>
        public MbusCallbackSection(
            SharkExecutableImage image,
            FqNameAndOffset commErrorVariableFqName,
            FqNameAndOffset prioRefreshVariableFqName,
            UInt64 sectionCustomDataLikeVersion,
            UInt16 numberOfRetries,
            MbusCollisionDetection collisionDetection) : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 0x4D425553u) // 'MBUS'
        {
            m_NumberOfRetries = numberOfRetries;
            m_CollisionDetection = collisionDetection;
        }

        #endregion Constructor

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Only version 1 has four reserved zero bytes, giving 4 + 2 = 6 Mbus bytes.
            if (m_SectionCustomDataLikeVersion == 1)
            {
                GenericBitConverter.WriteUInt32(m_Image.Endianness, 0, bw); // m_Reserved0
            }
            if (m_SectionCustomDataLikeVersion >= 1)
            {
                GenericBitConverter.WriteUInt16(m_Image.Endianness, m_NumberOfRetries, bw);
                // Version 4 and above appends one byte, so version 4 writes 2 + 1 = 3 bytes;
                // version 0 writes none.
                if (m_SectionCustomDataLikeVersion >= 4)
                {
                    GenericBitConverter.WriteUInt8(m_Image.Endianness, (Byte)m_CollisionDetection, bw);
                }
            }
            base.WriteContent(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, UInt32 sectionLength, bool strippedImage = false)
        {
            // Skip the section-specific bytes laid out by WriteContent before the shared content.
            int specificLength = (m_SectionCustomDataLikeVersion == 1) ? 6 : (m_SectionCustomDataLikeVersion >= 1 ? 2 : 0);
            // Mirrors the version 4 byte added in WriteContent.
            if (m_SectionCustomDataLikeVersion >= 4)
            {
                specificLength += 1;
            }
            // The skipped values are discarded, so the fields are not refreshed from the stream.
            br.ReadBytes(specificLength);
            base.ReadContent(br, sectionLength, strippedImage);
        }
    }
}
