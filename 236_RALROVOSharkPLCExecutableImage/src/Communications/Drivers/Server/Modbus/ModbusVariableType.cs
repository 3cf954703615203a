/*
 * The four Modbus data tables numbered 0 to 3, with Coil as the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus
{
    public enum ModbusVariableType
    {
        Coil = 0x0000,
        DiscreteInput = 0x0001,
        InputRegister = 0x0002,
        HoldingRegister = 0x0003
    }
}
