/*
 * Translates Modbus function code values into driver command values in three ways: a one-to-one
 * mapping, the read command for the data area a code touches, and the write command for that area.
 * Each method is a switch that throws through Exceptions.UnhandledEnumValue for any code it does
 * not list, so a new function code must be added to all three switches.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications;

namespace RALROVO.Core.Extensions
{
    public static class ModbusFunctionCodeEnumExtension
    {
        /// <summary>
        /// Maps each listed code to its direct driver equivalent. For example, ReadHoldingRegisters
        /// gives ReadHoldRegister and WriteSingleCoil gives WriteSingleCoil.
        /// </summary>
        public static ModbusDriverCommand ToDriverCommand(this ModbusFunctionCodeEnum code)
        {
            switch(code)
            {
                case ModbusFunctionCodeEnum.ReadCoils:
                    return ModbusDriverCommand.ReadCoil;
                case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                    return ModbusDriverCommand.ReadDiscInput;
                case ModbusFunctionCodeEnum.WriteSingleCoil:
                    return ModbusDriverCommand.WriteSingleCoil;
                case ModbusFunctionCodeEnum.WriteMultipleCoils:
                    return ModbusDriverCommand.WriteMultipleCoils;
                case ModbusFunctionCodeEnum.ReadInputRegister:
                    return ModbusDriverCommand.ReadInputRegister;
                case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                    return ModbusDriverCommand.ReadHoldRegister;
                case ModbusFunctionCodeEnum.WriteSingleRegister:
                    return ModbusDriverCommand.WriteSingleRegister;
                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                    return ModbusDriverCommand.WriteMultipleRegisters;
                default:
                    // Reached by any code outside the eight listed above. The value is passed
                    // along with the parameter name to build the exception.
                    throw Exceptions.UnhandledEnumValue(nameof(code), code);
            }
        }

        /// <summary>
        /// Groups codes by the area they act on and returns the command that reads that area. The
        /// three coil codes all give ReadCoil and the three holding-register codes all give
        /// ReadHoldRegister, so a write code still yields a read of the same table. Discrete inputs
        /// and input registers keep their own read commands.
        /// </summary>
        public static ModbusDriverCommand GetReadDriverCommand(this ModbusFunctionCodeEnum code)
        {
            switch (code)
            {
                case ModbusFunctionCodeEnum.ReadCoils:
                case ModbusFunctionCodeEnum.WriteSingleCoil:
                case ModbusFunctionCodeEnum.WriteMultipleCoils:
                    return ModbusDriverCommand.ReadCoil;

                case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                    return ModbusDriverCommand.ReadDiscInput;

                case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                case ModbusFunctionCodeEnum.WriteSingleRegister:
                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                    return ModbusDriverCommand.ReadHoldRegister;

                case ModbusFunctionCodeEnum.ReadInputRegister:
                    return ModbusDriverCommand.ReadInputRegister;
                default:
                    throw Exceptions.UnhandledEnumValue(nameof(code), code);
            }
        }

        /// <summary>
        /// Always returns a multiple-write form, never a single write. For example, WriteSingleCoil
        /// gives WriteMultipleCoils and WriteSingleRegister gives WriteMultipleRegisters. The coil
        /// codes give WriteMultipleCoils and the remaining listed codes give
        /// WriteMultipleRegisters.
        /// </summary>
        public static ModbusDriverCommand GetWriteDriverCommand(this ModbusFunctionCodeEnum code)
        {
            switch (code)
            {
                case ModbusFunctionCodeEnum.ReadCoils:
                case ModbusFunctionCodeEnum.WriteSingleCoil:
                case ModbusFunctionCodeEnum.WriteMultipleCoils:
                    return ModbusDriverCommand.WriteMultipleCoils;

                case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                case ModbusFunctionCodeEnum.ReadInputRegister:
                case ModbusFunctionCodeEnum.WriteSingleRegister:
                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                    return ModbusDriverCommand.WriteMultipleRegisters;

                default:
                    throw Exceptions.UnhandledEnumValue(nameof(code), code);
            }
        }

    }
}
