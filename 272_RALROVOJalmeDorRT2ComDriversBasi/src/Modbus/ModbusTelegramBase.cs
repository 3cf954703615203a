/*
 * Holds the three request parameters shared by Modbus read groups and write elements, and persists
 * them as attributes.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    [SerializationGuid("0532A3F7-9C00-4182-8AFA-C8D1CBA0ABA4")]
    public struct ModbusTelegramBase : IRalrovoSerializable
    {
        /// <summary>
        /// Cast to a byte when a frame is built, so only that byte reaches the wire.
        /// </summary>
        public ModbusFunction FunctionCode;
        public ushort StartingAddress;
        /// <summary>
        /// Number of coils or registers requested, sent big-endian.
        /// </summary>
        public ushort Quantity;


        #region IRalrovoSerializable members

        public void ReadFrom(IReader reader)
        {
            // Missing attributes read as 0.
            FunctionCode = (ModbusFunction)reader.ReadValueAsAttribute<byte>(
                "http://dev.jalmedor.eu/rt2com",
                "f",
                0);

            StartingAddress = reader.ReadValueAsAttribute<ushort>(
                "http://dev.jalmedor.eu/rt2com",
                "a",
                0);

            Quantity = reader.ReadValueAsAttribute<ushort>(
                "http://dev.jalmedor.eu/rt2com",
                "q",
                0);
        }

        public void WriteTo(IWriter writer)
        {
            // Values are widened to int on write and read back as byte and ushort.
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/rt2com",
                "f",
                (int)(byte)FunctionCode,
                0);

            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/rt2com",
                "a",
                (int)StartingAddress,
                0);

            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/rt2com",
                "q",
                (int)Quantity,
                0);
        }

        public string DefaultName => "pars";

        /// <summary>
        /// The unique serialization type GUID.
        /// </summary>
        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        #endregion // IRalrovoSerializable members
    }
}
