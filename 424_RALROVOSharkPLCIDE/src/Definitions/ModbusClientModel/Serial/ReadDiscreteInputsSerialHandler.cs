using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    /// <summary>
    /// Function 0x02 (Discrete inputs)
    /// FC 0x02 (read discrete inputs) reads 1 or more statuses of the digital inputs in a remote device.
    /// </summary>
    internal sealed class ReadDiscreteInputsSerialHandler
        : ModbusSerialReadFunctionHandler
    {
        public ReadDiscreteInputsSerialHandler()
            : base(ModbusFunctionCodeEnum.ReadDiscreteInputs)
        {
        }

        /// <summary>
        /// Discrete inputs are bit-packed 8 per byte, so 9 inputs need 2 bytes. The byte cast wraps
        /// above 2040 inputs.
        /// </summary>
        protected override byte GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            var registersPerDataByte = 8;
            var numberOfDataBytes = (byte)Math.Ceiling((double)parameters.ElementCount / registersPerDataByte);

            return numberOfDataBytes;
        }
    }
}
