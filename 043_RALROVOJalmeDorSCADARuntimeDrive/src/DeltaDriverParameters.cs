/*
 * Holds the driver's timing settings, with defaults of a 500 ms response timeout, a 50 ms pause
 * between requests and 3 request attempts. XML loading and saving go through a temporary
 * DeltaDriver, so the element format matches the driver's own LoadFromXML and SaveToXML.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta
{
	/// <summary>
	/// Summary description for DeltaDriverParameters.
	/// </summary>
	public class DeltaDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new DeltaDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new DeltaDriver(), this, writer);
		public string DefaultName => "deltaDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// Taken from the runtime type's GUID.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		#region Class members

		// response timeout in milliseconds
		private ushort m_ResponseTimeout;
		
		// pause between requests of the driver [milliseconds]
		private ushort  m_PauseBetweenRequests;

		// request repeat count, if nesessary [count]
		private int m_RequestRepeatCount;

		#endregion     

		#region Class public properties

		public ushort ResponseTimeout
		{
			get { return m_ResponseTimeout; }
			set { m_ResponseTimeout = value; }
		}

		public ushort PauseBetweenRequests
		{
			get { return m_PauseBetweenRequests; }
			set { m_PauseBetweenRequests = value; }
		}

		/// <summary>
		/// UpdateItem treats this as the total number of attempts; any value below 1 still yields
		/// one attempt.
		/// </summary>
		public int RequestRepeatCount
		{
			get { return m_RequestRepeatCount; }
			set { m_RequestRepeatCount = value; }
		}
		#endregion

		#region DeltaDriverParameters() constructor
		/// <summary>
		/// Defaults used until XML or the property setters replace them.
		/// </summary>
		public DeltaDriverParameters()
		{
			m_ResponseTimeout = 500;
			m_PauseBetweenRequests = 50;
			m_RequestRepeatCount = 3;
		}
		#endregion
	}
}
