/*
 * Holds the driver's settings and their defaults, and persists them through
 * LegacyXmlSerialization. ReadFrom and WriteTo pass LoadFromXML and SaveToXML on as callbacks, and
 * those in turn hand a fresh SBusDriver and this object to the shared loader and saver.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	public class SBusDriverParameters : IDriverParameters
	{
		/// <summary>
		/// A new SBusDriver is created on every load and every save call.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SBusDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SBusDriver(), this, writer);
		public string DefaultName => "sBusDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// The id comes from the runtime type, so a derived class reports its own GUID.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Both TimeSpan defaults are zero, while the read and byte timeouts below are plain int
		/// milliseconds.
		/// </summary>
		public static readonly TimeSpan PauseBetweenTelegramsDefault = TimeSpan.FromMilliseconds(0);
		public static readonly TimeSpan ParityTimeoutDefault = TimeSpan.FromMilliseconds(0);

		int m_ReadTimeout = 2000;//[ms]
		int m_ByteTimeout = 30;//[ms]
		bool m_SendAck;
		DriverMode m_Mode;
		TimeSpan m_ParityTimeout;
		TimeSpan m_PauseBetweenTelegrams;
		bool m_QuickUpdate;

		public int ByteTimeout
		{
			get { return m_ByteTimeout; }
			set { m_ByteTimeout = value; }
		}
		public DriverMode Mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}
		public TimeSpan ParityTimeout
		{
			get { return m_ParityTimeout; }
			set { m_ParityTimeout = value; }
		}
		public TimeSpan PauseBetweenTelegrams
		{
			get { return m_PauseBetweenTelegrams; }
			set { m_PauseBetweenTelegrams = value; }
		}
		public bool QuickUpdate
		{
			get { return m_QuickUpdate; }
			set { m_QuickUpdate = value; }
		}
		public int ReadTimeout
		{
			get { return m_ReadTimeout; }
			set { m_ReadTimeout = value; }
		}
		public bool SendAck
		{
			get { return m_SendAck; }
			set { m_SendAck = value; }
		}

		/// <summary>
		/// The default mode is Data, with no acknowledge and no quick update; the two int timeouts
		/// take their field initializer values, 2000 and 30.
		/// </summary>
		public SBusDriverParameters()
		{
			m_SendAck = false;
			m_Mode = DriverMode.Data;
			m_PauseBetweenTelegrams = PauseBetweenTelegramsDefault;
			m_ParityTimeout = ParityTimeoutDefault;
			m_QuickUpdate = false;
		}
	}
}
