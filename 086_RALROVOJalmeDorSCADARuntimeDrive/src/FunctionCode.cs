/*
 * Names the Modbus function codes a request or reply can carry: the standard read and write codes,
 * their exception forms, five codes too large for one byte, and alias names. Each alias shares its
 * value with a primary member, so parsing any alias name yields that member, while ToString on a
 * shared value may return any of its names.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    public enum FunctionCode
    {
        ReadCoil = 1,
        ReadDiscreteInputs = 2,
        ReadHoldingRegisters = 3,
        ReadInputRegister = 4,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultipleCoils = 15,
        WriteMultipleRegisters = 16,
        /// <summary>
        /// Each exception code is its request code plus 128, the high bit set: ReadCoil 1 gives
        /// 129, WriteMultipleRegisters 16 gives 144.
        /// </summary>
        ReadCoilError = 129,
        ReadDiscreteInputsError = 130,
        ReadHoldingRegistersError = 131,
        ReadInputRegisterError = 132,
        WriteSingleCoilError = 133,
        WriteSingleRegisterError = 134,
        WriteMultipleRegistersError = 144,
        /// <summary>
        /// These five values do not fit in one byte.
        /// </summary>
        IngeconReadTan = 9699330,
        IngeconReadLimit = 9699332,
        IngeconWriteTan = 9699329,
        IngeconWriteLimit = 9699331,
        IngeconStartStop = 9699333,
        // The names the Caldelio device tools (190, 200) use: coils are the modules' digital points,
        // holding registers their analog ones (MCIO reads its DI with READ_COILS, MCIO2 with READ_DO).
        ReadCoils = ReadCoil, ReadCoilStatus = ReadCoil, READ_COILS = ReadCoil, READ_DO = ReadCoil, ReadOutputStatus = ReadCoil, ReadDiscreteOutputs = ReadCoil,
        READ_HOLDING_REGISTERS = ReadHoldingRegisters, READ_AI = ReadHoldingRegisters, ReadAnalogHoldingInputs = ReadHoldingRegisters,
        Read_multiple_putput_registers_or_inputs = ReadHoldingRegisters, ReadInputRegisters = ReadInputRegister,
        ForceMultipleCoils = WriteMultipleCoils, WriteMultipleCoil = WriteMultipleCoils, WRITE_MULTIPLE_OUTPUTS = WriteMultipleCoils, WRITE_DOS = WriteMultipleCoils,
        PresetMultipleRegisters = WriteMultipleRegisters, WRITE_MULTIPLE_REGISTERS = WriteMultipleRegisters, Write_multiple_holding_registers = WriteMultipleRegisters, WRITE_AO = WriteMultipleRegisters,
    }
}
