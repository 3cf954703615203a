/*
 * Direct channel section that writes the serial port parameters given to its constructor as its
 * channel-specific data, passing them the image's byte order and the section's custom data
 * version; only the write hook is overridden.
 */
using System.IO;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class ProfibusChannelSection : DirectChannelSection
    {
        #region Declarations

        SerialPortParameters m_SerialPortParameters;

        #endregion

        public ProfibusChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, SerialPortParameters serialPortParams, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43505242u, channelId)
        {
            m_SerialPortParameters = serialPortParams;
        }

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
            m_SerialPortParameters.Write(Image.Endianness, bw, m_SectionCustomDataLikeVersion);
        }
    }
}
