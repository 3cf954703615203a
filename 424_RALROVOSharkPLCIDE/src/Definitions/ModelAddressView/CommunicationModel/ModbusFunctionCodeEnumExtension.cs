/*
 * Translates a Modbus function code into the matching driver command through one extension method,
 * which throws for any code it does not map.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel
{
    static internal class ModbusFunctionCodeEnumExtension
    {
        /// <summary>
        /// Each case returns the driver command for the same operation, though some names are
        /// shortened, e.g. ReadHoldingRegisters gives ReadHoldRegister.
        /// </summary>
        internal static ModbusDriverCommand ToDriverCommand(this ModbusFunctionCodeEnum code)
        {
            switch (code)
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
                // Any value other than the eight listed codes throws ArgumentException, including
                // an integer cast to the enum, so callers must pass only mapped codes.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
