/*
 * Holds the driver-wide settings for the SmartServer driver, which is just a watchdog value, and
 * sends its XML and persistence reading and writing through the shared legacy serialization
 * helpers, which each receive a new SmartServerDriver and this object.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SmartServer
{
	/// <summary>
	/// Summary description for SmartServerDriverParameters.
	/// </summary>
	public class SmartServerDriverParameters : RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new SmartServerDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new SmartServerDriver(), this, writer);
		public string DefaultName => "smartServerDriverParameters";
		/// <summary>
		/// ReadFrom and WriteTo pass LoadFromXML and SaveToXML as callbacks, so both persistence
		/// routes go through the same XML methods.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		private ushort m_watchDog;

		public ushort WatchDog
		{
			get
			{
				return m_watchDog;
			}
			set
			{
				m_watchDog = value;
			}
		}

		public SmartServerDriverParameters()
		{
			// A new instance starts with a watchdog of 3000 until a setter changes it.
			m_watchDog = 3000;
		}
	}
}
