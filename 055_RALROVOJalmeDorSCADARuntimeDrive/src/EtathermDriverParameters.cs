/*
 * Holds the driver's two timing settings in milliseconds: ResponseTimeout, the wait for each reply
 * attempt, and PauseBetweenRequests, the sleep after each handled UpdateItem.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm
{
	public class EtathermDriverParameters : IDriverParameters
    {
		/// <summary>
		/// Load and save hand this object to LegacyXmlSerialization together with a new
		/// EtathermDriver instance.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new EtathermDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new EtathermDriver(), this, writer);
		public string DefaultName => "etathermDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private ushort m_ResponseTimeout;
		private ushort m_PauseBetweenRequests;

		public ushort ResponseTimeout
		{
			get
			{
				return m_ResponseTimeout;
			}
			set
			{
				m_ResponseTimeout = value;
			}
		}

		public ushort PauseBetweenRequests
		{
			get
			{
				return m_PauseBetweenRequests;
			}
			set
			{
				m_PauseBetweenRequests= value;
			}
		}

		/// <summary>
		/// These defaults remain whenever the driver's LoadFromXML finds an element missing or
		/// unparsable.
		/// </summary>
		public EtathermDriverParameters()
		{			
			m_ResponseTimeout = 2000;
			m_PauseBetweenRequests = 50;
		}
	}
}
