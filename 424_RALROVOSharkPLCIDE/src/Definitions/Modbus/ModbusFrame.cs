namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    /// <summary>
    /// The Application Data Unit (ADU) is built by the client that initiates a Modbus transaction.
    /// The function indicates to the server what kind of action to perform.
    /// The Protocol Data Unit (PDU) is the central part of the ADU.
    /// </summary>
    public class ModbusSerialFrame<TPayload> : IModbusFrame<ModbusSerialHeader, TPayload>
        where TPayload : IModbusPayload
    {
        /// <summary>
        /// Serial frames carry a slave-address header, the function payload and a trailing 16-bit
        /// CRC.
        /// </summary>
        public ModbusSerialHeader Header { get; set; }
        public TPayload Payload { get; set; }
        public ushort Checksum { get; set; }
    }

    /// <summary>
    /// TCP frames have no checksum field; the application header's length and transaction id frame
    /// the payload instead.
    /// </summary>
    public class ModbusTcpFrame<TPayload> : IModbusFrame<ModbusApplicationHeader, TPayload>
        where TPayload : IModbusPayload
    {
        public ModbusApplicationHeader Header { get; set; }
        public TPayload Payload { get; set; }
    }
}
