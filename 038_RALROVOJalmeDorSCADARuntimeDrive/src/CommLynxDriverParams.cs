/*
 * Holds the CommLynx driver's settings: the response timeout and the delay between telegrams, both
 * in milliseconds, and this station's source address and subnet, with defaults of 130, 0, 1 and 0.
 * LegacyXmlSerialization handles persistence, and the IReader/IWriter path is routed through the
 * XML load and save methods.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx
{
	public class CommLynxDriverParams : IDriverParameters
	{
		/// <summary>
		/// Both XML methods pass LegacyXmlSerialization a new CommLynxUpdateDriver together with
		/// this object.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new CommLynxUpdateDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new CommLynxUpdateDriver(), this, writer);
		public string DefaultName => "commLynxDriverParams";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// CommLynxLayer divides this by 50 to get its number of 50 ms polling rounds, so the
		/// default of 130 gives 2.
		/// </summary>
		private int m_ResponseTimeout = 130;

		/// <summary>
		/// Passed to Thread.Sleep after each successful exchange, so 0 means no pause.
		/// </summary>
		private int m_DelayBetweenTelegrams = 0;

		private byte m_SourceAddress = 1;

		private byte m_SourceSubnet = 0;

		public int ResponseTimeout
		{
			get { return this.m_ResponseTimeout; }
			set { this.m_ResponseTimeout = value; }
		}

		public int DelayBetweenTelegrams
		{
			get { return this.m_DelayBetweenTelegrams; }
			set { this.m_DelayBetweenTelegrams = value; }
		}

		public byte SourceAddress
		{
			get { return this.m_SourceAddress; }
			set { this.m_SourceAddress = value; }
		}

		public byte SourceSubnet
		{
			get { return this.m_SourceSubnet; }
			set { this.m_SourceSubnet = value; }
		}
		
		/// <summary>
		/// Public ctor.
		/// </summary>
		public CommLynxDriverParams()
		{
			this.m_ResponseTimeout = 130;
			this.m_DelayBetweenTelegrams = 0;
			this.m_SourceAddress = 1;
			this.m_SourceSubnet = 0;
		}
	}
}
