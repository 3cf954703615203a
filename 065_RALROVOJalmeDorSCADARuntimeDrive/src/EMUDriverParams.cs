/*
 * Holds the EMU driver's settings. The IEC 62056-21 group covers the optical head flag, initial
 * and fast baud rates (300 and 4800 by default), and read and byte timeouts (10000 and 2000).
 * There are also two pause values (1000 and 60). Persistence is passed to LegacyXmlSerialization
 * together with a new EMUUpdateDriver.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
    public class EMUDriverParams : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new EMUUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new EMUUpdateDriver(), this, writer);
        public string DefaultName => "eMUDriverParams";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region  IEC 62056-21
        private bool m_UseOpticalHead;
        public bool UseOpticalHead
        {
            get { return m_UseOpticalHead; }
            set { m_UseOpticalHead = value; }
        }


        /// <summary>
        /// None of these setters checks its range, so zero or negative values are stored as given.
        /// </summary>
        private int m_InitialBaudRate = 300;
        public int InitialBaudRate
        {
            get { return m_InitialBaudRate; }
            set { m_InitialBaudRate = value; }
        }
        private int m_FastBaudRate = 4800;
        public int FastBaudRate
        {
            get { return m_FastBaudRate; }
            set { m_FastBaudRate = value; }
        }

        private int m_ReadTimeout = 10000;
        public int ReadTimeout
        {
            get { return m_ReadTimeout; }
            set { m_ReadTimeout = value; }
        }

        private int m_ByteTimeout = 2000;
        public int ByteTimeout
        {
            get { return m_ByteTimeout; }
            set { m_ByteTimeout = value; }
        }
        #endregion

        private int m_PauseBetweenTelegrams = 1000;
        public int PauseBetweenTelegrams
        {
            get { return m_PauseBetweenTelegrams; }
            set { m_PauseBetweenTelegrams = value; }
        }


        private int m_ErrorPause = 60;
        public int ErrorPause
        {
            get { return m_ErrorPause; }
            set { m_ErrorPause = value; }
        }

		/// <summary>
		/// Sets both baud rates to the same values their field initializers already gave them.
		/// </summary>
		public EMUDriverParams()
		{
        m_InitialBaudRate = 300;
		m_FastBaudRate = 4800;
		}
    }
}
