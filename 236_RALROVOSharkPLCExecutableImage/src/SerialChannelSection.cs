/*
 * Carries serial port parameters for a direct channel section and, from custom data version 4 on,
 * an OEM parameters mapping after them. The parameters receive the section version, and the
 * mapping is only present from version 4, so write and read must use the same version to stay
 * aligned.
 */
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class SerialChannelSection : DirectChannelSection
    {
        #region Declarations

        SerialPortParameters m_SerialPortParameters;

        #endregion

        #region Properties

        public SerialPortParameters SerialPortParameters {
            get {
                return m_SerialPortParameters;
            }
            set {
                m_SerialPortParameters = value;
            }
        }

        #endregion

        public SerialChannelSection(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, SerialPortParameters serialPortParams, uint channelId) : base(image, sectionCustomDataLikeVersion, 0x43534552u, channelId)
        {
            m_SerialPortParameters = serialPortParams;
        }

        #region Overrides

        protected override void WriteChannelSpecificData(BinaryWriter bw, UidMapper uidMapper)
        {
            // The part info wraps the section version with the fixed values 0, 1 and false; the
            // read side builds an identical one so the mapping is decoded under the same settings.
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, 1, false);

            m_SerialPortParameters.Write(Image.Endianness, bw, m_SectionCustomDataLikeVersion);
            if (m_SectionCustomDataLikeVersion >= 4)
            {
                m_ParametersMapping.Write(bw, partInfo);
            }
        }

        protected override void ReadChannelSpecificData(BinaryReader br, bool strippedImage)
        {
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, 1, false);

            // Fills the parameters object passed to the constructor in place rather than creating
            // a new one.
            m_SerialPortParameters.Read(Image.Endianness, br, m_SectionCustomDataLikeVersion);
            if (m_SectionCustomDataLikeVersion >= 4)
            {
                m_ParametersMapping.Read(br, partInfo);
            }
        }

        #endregion
    }
}
