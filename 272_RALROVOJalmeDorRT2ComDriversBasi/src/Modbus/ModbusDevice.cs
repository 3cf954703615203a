/*
 * Configures one Modbus slave for the driver. Its one-byte unit address is placed by ModbusParser
 * in the MBAP header of each request sent to it. The address is persisted as an attribute ahead of
 * the base device data.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    [SerializationGuid("6616E5CC-B122-4833-86D4-CAFD36067218")]
    public class ModbusDevice : Device<
        ModbusReadGroup,
        ModbusReadElement,
        ModbusWriteElement>
    {
        #region Instance data members

        private byte m_Address;

        #endregion // Instance data members

        #region Reading/writing instance data

        public byte Address
        {
            get => m_Address;
            set => m_Address = value;
        }

        #endregion // Reading/writing instance data

        /// <summary>
        /// A new device starts with address 0 until it is configured.
        /// </summary>
        public ModbusDevice()
            : this(0)
        {
        }

        public ModbusDevice(
            byte address)
            : base()
        {
            m_Address = address;
        }

        public override void ReadFrom(IReader reader)
        {
            // A missing attribute yields address 0; the address is read before the base data, in
            // the same order WriteTo uses.
            m_Address = reader.ReadValueAsAttribute<byte>(
                "http://dev.jalmedor.eu/rt2com",
                "addr",
                0);

            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/rt2com",
                "addr",
                m_Address,
                0);

            base.WriteTo(writer);
        }
    }
}
