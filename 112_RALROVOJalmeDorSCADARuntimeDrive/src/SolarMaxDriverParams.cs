/*
 * Holds SolarMax settings that apply to the whole driver: a response timeout, whether PQ limits
 * are written by broadcast, passive mode, and whether active and reactive power are written. XML
 * loading and saving go through the legacy helper, which receives a new SolarMaxDriver together
 * with this object. ReadFrom and WriteTo wrap those same XML methods, so both formats share one
 * layout. Until a load replaces them, the values set in the constructor apply.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax
{
	public class SolarMaxDriverParams : IDriverParameters
	{
		/// <summary>
		/// Each call to load or save constructs a separate SolarMaxDriver just to pass it to the
		/// helper.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SolarMaxDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SolarMaxDriver(), this, writer);
		public string DefaultName => "solarMaxDriverParams";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        int m_ResponseTimeout;
		bool m_WritePQLimitWithBroadcast;
		bool m_PassiveMode;
		bool m_WriteActivePower;
		bool m_WriteReactivePower;

        public int ResponseTimeout  {
			get  {
				return m_ResponseTimeout;
			}
			set  {
                m_ResponseTimeout = value;
			}
		}

		public bool WritePQLimitWithBroadcast  {
			get  {
				return m_WritePQLimitWithBroadcast;
			}
			set  {
				m_WritePQLimitWithBroadcast = value;
			}
		}

		public bool PassiveMode  {
			get  {
				return m_PassiveMode;
			}
			set  {
				m_PassiveMode = value;
			}
		}

		public bool WriteActivePower  {
			get  {
				return m_WriteActivePower;
			}
			set  {
				m_WriteActivePower = value;
			}
		}

		public bool WriteReactivePower  {
			get  {
				return m_WriteReactivePower;
			}
			set  {
				m_WriteReactivePower = value;
			}
		}

		public SolarMaxDriverParams()
		{
            // Defaults: a timeout of 400, broadcast and passive mode turned off, and both active
            // and reactive power writes turned on.
            m_ResponseTimeout = 400;
			m_WritePQLimitWithBroadcast = false;
			m_PassiveMode = false;
			m_WriteActivePower = true;
			m_WriteReactivePower = true;
		}

	}
}
