/*
 * TCP read coils handler. The expected data length is the coil count divided by eight, rounded up,
 * returned as a ushort.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.TCP
{
    internal sealed class ReadCoilsTcpHandler : ModbusTcpReadFunctionHandler
    {
        public ReadCoilsTcpHandler() : base(Hw.ModbusFunctionCodeEnum.ReadCoils)
        {
        }

        protected override ushort GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            var registersPerDataByte = 8;
            // For example, 17 coils give 17/8 = 2.125, rounded up to 3 data bytes.
            var numberOfDataBytes = (ushort)Math.Ceiling((double)parameters.ElementCount / registersPerDataByte);

            return numberOfDataBytes;
        }
    }
}
