/*
 * Holds the three values a Modbus read request encodes: slave address, starting element offset and
 * element count.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    internal struct ModbusReadFunctionParameters
    {
        public byte SlaveAddress { get; set; }
        public ushort StartingElementOffset { get; set; }
        public ushort ElementCount { get; set; }
    }
}
