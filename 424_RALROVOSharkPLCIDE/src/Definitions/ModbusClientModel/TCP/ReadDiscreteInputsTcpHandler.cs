/*
 * TCP handler for discrete inputs, which arrive as packed bits, eight per data byte.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.TCP
{
    internal sealed class ReadDiscreteInputsTcpHandler : ModbusTcpReadFunctionHandler
    {
        public ReadDiscreteInputsTcpHandler() : base(Hw.ModbusFunctionCodeEnum.ReadDiscreteInputs)
        {
        }

        protected override ushort GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            var registersPerDataByte = 8;
            // For example, 8 inputs give exactly 1 byte and 9 give 2. The result sets how many
            // bytes are received after the headers.
            var numberOfDataBytes = (ushort)Math.Ceiling((double)parameters.ElementCount / registersPerDataByte);

            return numberOfDataBytes;
        }
    }
}
