/*
 * Holds the driver-wide poll timeout and persists it by passing itself, together with a new
 * DscDriver, to the shared legacy XML serialization helpers.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc
{
    /// <summary>
    /// Driver parameters class
    /// </summary>
    public class DscDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new DscDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new DscDriver(), this, writer);
        public string DefaultName => "dscDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Public properties

		/// <summary>
		/// Milliseconds: DscDriver.UpdateItem raises OnCommunicationError once a status request has
		/// gone unanswered for longer than this, e.g. more than 5000 ms by default.
		/// </summary>
		public int PollTimeout
		{
			get { return m_PollTimeout; }
			set { m_PollTimeout = value; }
		}

        #endregion

        #region Private fields
		private int m_PollTimeout;

        #endregion

        public DscDriverParameters()
            : base()
        {
            // This default also stands when DscDriver.LoadFromXML finds no PollTimeout element or
            // cannot parse it, because that method starts from a new instance.
            m_PollTimeout = 5000;
        }
    }
}
