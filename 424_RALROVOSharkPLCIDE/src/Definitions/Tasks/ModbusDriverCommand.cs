/*
 * Driver command codes: register operations use 1 to 4, and coil and discrete input operations use
 * 10 to 13. These codes differ from the Modbus function code values, so the two must not be cast
 * into each other.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public enum ModbusDriverCommand
    {
        ReadInputRegister = 1,
        ReadHoldRegister = 2,
        WriteMultipleRegisters = 3,
        WriteSingleRegister     = 4,
        ReadCoil = 10,
        ReadDiscInput = 11,
        WriteMultipleCoils = 12,
        WriteSingleCoil = 13

    }

}
