/*
 * Holds I2C bus settings for a direct channel section and serializes them as three single bytes:
 * bus number, baud rate and addressing mode, in that order. The write and read overrides mirror
 * each other byte for byte, and nothing marks where the fields begin, so any change to one side
 * must be made on the other too.
 */
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class I2CChannelSection : DirectChannelSection
    {
        #region Declarations

        /// <summary>
        /// Bus 1 is used unless a caller or a read sets another value.
        /// </summary>
        byte m_BusNumber = 1;
        I2CBaudRates m_BaudRate;
        I2CAddressingMode m_AddressingMode;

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
        public I2CBaudRates BaudRate {
            get {
                return m_BaudRate;
            }
            set {
                m_BaudRate = value;
            }
        }
        public I2CAddressingMode AddressingMode {
            get {
                return m_AddressingMode;
            }
            set {
                m_AddressingMode = value;
            }
        }

        #endregion

        public I2CChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43493243u, channelId)
        {
        }

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt8(Image.Endianness, m_BusNumber, bw);
            // Both enums are stored as one byte each, so their values must fit in 0 to 255 to
            // round-trip.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_BaudRate, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_AddressingMode, bw);
        }

        protected override void ReadChannelSpecificData(BinaryReader br, bool strippedImage)
        {
            m_BusNumber = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // The byte is cast back to the enum without a range check, so an unknown value becomes
            // an unnamed enum value rather than an error.
            m_BaudRate = (I2CBaudRates)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_AddressingMode = (I2CAddressingMode)GenericBitConverter.ReadUInt8(Image.Endianness, br);
        }
    }
}
