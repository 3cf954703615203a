/*
 * Holds the four settings BawitDriver uses: the timeout it copies to the service proxy in
 * InitDriver, the millisecond pause it sleeps after each poll, and the credentials passed with
 * every request. Its own XML persistence goes through LegacyXmlSerialization with a newly built
 * BawitDriver, whose LoadFromXML and SaveToXML define the element names.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit
{
	public class BawitDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new BawitDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new BawitDriver(), this, writer);
		public string DefaultName => "bawitDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

		// Private fields
		private ushort m_ResponseTimeout;
		private ushort m_PauseBetweenRequests;

		private String m_User;
		private String m_Password;

		// PUBLIC constructor
		public BawitDriverParameters()
		{
			// Reset private fields to default values
			m_ResponseTimeout = 5000;
			// Both values are ushort and cannot exceed 65535; 500 gives a half-second pause
			// between polls.
			m_PauseBetweenRequests = 500;
			m_User = "YOUR_SERVICE_USER";
			m_Password = "YOUR_SERVICE_PASSWORD";
		}





		// PUBLIC properties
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

		/// <summary>
		/// Read on every UpdateItem, so a new value takes effect on the next poll.
		/// </summary>
		public ushort PauseBetweenRequests
		{
			get
			{
				return m_PauseBetweenRequests;
			}

			set
			{
				m_PauseBetweenRequests = value;
			}

		}

		/// <summary>
		/// Not validated; any string, including null, is passed to PPUGetValuesLast and written by
		/// SaveToXML.
		/// </summary>
		public String User
		{
			get
			{
				return m_User;
			}

			set
			{
				m_User = value;
			}

		}

		public String Password
		{
			get
			{
				return m_Password;
			}

			set
			{
				m_Password = value;
			}

		}

	}
}
