/*
 * Numeric values equal the standard Modbus protocol function codes for reading and writing coils
 * and registers.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
	public enum ModbusFunction
	{
		ReadCoils = 1,
		ReadDiscreteInputs = 2,
		WriteSingleCoil = 5,
		WriteMultipleCoils = 15,
		ReadInputRegister = 4,
		ReadHoldingRegister = 3,
		WriteSingleRegister = 6,
		WriteMultipleRegisters = 16
	}
}
