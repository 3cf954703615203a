/*
 * Describes an Sbus device that holds a one-byte address next to the read groups and write
 * elements kept by its generic base. Serialization stores that address as an attribute and then
 * hands the rest of the state to the base class.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	[SerializationGuidAttribute("62A81905-3398-ACA8-45ED-2326FA00009C")]
	public class SbusDevice : Device<SbusReadGroup, SbusReadElement, SbusWriteElement>
	{
		#region Private attributes
		private byte m_Address;
		#endregion

		#region Public properties
		public byte Address
		{
			get { return m_Address; }
			set { m_Address = value; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// The parameterless form starts at address 0. ReadFrom later overwrites it, and 0 is also
		/// the fallback when the attribute is absent.
		/// </summary>
		public SbusDevice() : this((byte)0)
		{
		}

		public SbusDevice (byte address)
		{
			m_Address = address;
		}
		#endregion

		#region IRalrovoSerializable Members

        public override void ReadFrom(IReader reader)
		{
			m_Address = reader.ReadValueAsAttribute<byte>("http://dev.example/rt2com", "addr", (byte)0x00);
			base.ReadFrom(reader);
		}

		public override void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>("http://dev.example/rt2com", "addr", m_Address, 0x00);
			base.WriteTo(writer);
		}

		#endregion
	}
}
