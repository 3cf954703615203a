/*
 * Keeps the SPI bus number for a direct channel section and stores it as a single byte. The read
 * override takes that byte back from the same position, so the channel-specific payload is one
 * byte long.
 */
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class SPIChannelSection : DirectChannelSection
    {
        #region Declarations

        /// <summary>
        /// Bus 1 is the default, and because the field is a byte, bus numbers above 255 cannot be
        /// represented.
        /// </summary>
        byte m_BusNumber = 1;

        #endregion

        #region Properties

        public byte BusNumber {
            get {
                return m_BusNumber;
            }
            set {
                m_BusNumber = value;
            }
        }

        #endregion

        public SPIChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43535049u, channelId)
        {
        }

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_BusNumber, bw);
        }

        protected override void ReadChannelSpecificData(BinaryReader br, bool strippedImage)
        {
            m_BusNumber = GenericBitConverter.ReadUInt8(Image.Endianness, br);
        }
    }
}
