/*
 * Holds the Modbus driver's timing and response-address settings, with the constructor giving a 70
 * ms maximum telegram duration, no pause between telegrams and the address check turned off. XML
 * loading and saving are handed to LegacyXmlSerialization together with a new ModbusUpdateDriver
 * and this object, and ReadFrom and WriteTo pass LoadFromXML and SaveToXML to it for the
 * persistence reader and writer.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
	public class ModbusDriverParameters: IDriverParameters
	{ 
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new ModbusUpdateDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new ModbusUpdateDriver(), this, writer);
		public string DefaultName => "modbusDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		/// <summary>
		/// Uses the runtime type, so a subclass reports its own GUID rather than this class's.
		/// </summary>
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// The constructor copies these two defaults into its fields; a new instance starts from
		/// them until loading replaces them.
		/// </summary>
		public static readonly TimeSpan DefaultMaxTelegramDuration = TimeSpan.FromMilliseconds(70);
    public static readonly TimeSpan DefaultPauseBetweenTelegrams = TimeSpan.FromMilliseconds(0);

		private TimeSpan mMaxTelegramDuration;
    /// <summary>
    /// Time interval from end of write/read telegram to beginning of the next one
    /// </summary>
    private TimeSpan mPauseBetweenTelegrams;

		/// <summary>
		/// When true, a reply is also checked against the polled station number, not only against
		/// its CRC and function code.
		/// </summary>
		private bool m_CheckResponseAddress;

		public TimeSpan MaxTelegramDuration
		{
			get
			{
				return this.mMaxTelegramDuration;
			}
			set
			{
				this.mMaxTelegramDuration = value;
			}
		}	

		/// <summary>
		/// Time interval from end of write/read telegram to beginning of the next one
		/// </summary>
		public TimeSpan PauseBetweenTelegrams
		{
			get
			{
				return this.mPauseBetweenTelegrams;
			}
			set
			{
				this.mPauseBetweenTelegrams = value;
			}
		}

		public bool CheckResponseAddress
		{
			get { return m_CheckResponseAddress; }
			set { m_CheckResponseAddress = value; }
		}

		public ModbusDriverParameters()
		{
			this.mMaxTelegramDuration = DefaultMaxTelegramDuration;
			this.mPauseBetweenTelegrams = DefaultPauseBetweenTelegrams;
			m_CheckResponseAddress = false;
		}
	} 
} 
