/*
 * Holds the settings for the Teco driver: a maximum UDP timeout and a number of request attempts,
 * which the constructor sets to 500 ms and 5. The XML load and save methods hand this object and a
 * new TecoDriver to LegacyXmlSerialization. ReadFrom and WriteTo wrap those XML methods for the
 * IReader and IWriter persistence interfaces.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco {
	public class TecoDriverParameters : IDriverParameters {
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new TecoDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new TecoDriver(), this, writer);
		public string DefaultName => "tecoDriverParameters";
		/// <summary>
		/// LoadFromXML is passed as the callback, so reading from an IReader goes through the same
		/// loader as reading from XML.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// GetType() returns the runtime type, so a derived class reports its own GUID.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private TimeSpan m_MaximumUdpTimeout;
		private int m_NumberOfRequestAttempts;

		public TimeSpan MaximumUdpTimeout { 
			get { 
				return m_MaximumUdpTimeout; 
			} 
			set { 
				m_MaximumUdpTimeout = value; 
			} 
		}

		public int NumberOfRequestAttempts { 
			get { 
				return m_NumberOfRequestAttempts; 
			} 
			set { 
				m_NumberOfRequestAttempts = value; 
			} 
		}

		/// <summary>
		/// Defaults: a timeout of TimeSpan.FromMilliseconds(500) and 5 attempts. The property
		/// setters store any value without checking it.
		/// </summary>
		public TecoDriverParameters () {
			m_MaximumUdpTimeout = TimeSpan.FromMilliseconds (500);
			m_NumberOfRequestAttempts = 5;
		}
	}
}
