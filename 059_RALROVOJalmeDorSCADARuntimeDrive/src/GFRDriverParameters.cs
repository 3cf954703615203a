/*
 * Holds three integer timeout settings for the GFR driver. Persistence goes to
 * LegacyXmlSerialization, which ReadFrom and WriteTo call with this class's XML load and save
 * methods as callbacks. The copy constructor takes all three values from another instance.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.GFR
{
	public class GFRDriverParameters : IDriverParameters
	{
		public string DefaultName => "gFRDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private int m_ReadTimeout = 1500; // time out between command and response
		private int m_ByteTimeout = 500; // time out between byte in the response
		/// <summary>
		/// Starts at zero, while the read and byte timeouts start at nonzero values.
		/// </summary>
		private int m_ParityTimeout = 0;

		public int ReadTimeout
		{
			get { return m_ReadTimeout; }
			set { m_ReadTimeout = value; }
		}

		public int ByteTimeout
		{
			get { return m_ByteTimeout; }
			set { m_ByteTimeout = value; }
		}

		public int ParityTimeout
		{
			get { return m_ParityTimeout; }
			set { m_ParityTimeout = value; }
		}

		public GFRDriverParameters()
		{
		}

		/// <summary>
		/// Copies all three timeouts; a null argument throws NullReferenceException at the first
		/// property read.
		/// </summary>
		public GFRDriverParameters(GFRDriverParameters driverParams)
		{
			m_ReadTimeout   = driverParams.ReadTimeout;
			m_ParityTimeout = driverParams.ParityTimeout;
			m_ByteTimeout   = driverParams.ByteTimeout;
		}
	} 
}
