/*
 * Serial read coils handler. Coils pack eight per data byte, so for example 10 coils give 10/8 =
 * 1.25, rounded up to 2 bytes.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    internal sealed class ReadCoilsSerialHandler
        : ModbusSerialReadFunctionHandler
    {
        public ReadCoilsSerialHandler()
            : base(ModbusFunctionCodeEnum.ReadCoils)
        {
        }

        protected override byte GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            var registersPerDataByte = 8;
            var numberOfDataBytes = (byte)Math.Ceiling((double)parameters.ElementCount / registersPerDataByte);

            return numberOfDataBytes;
        }
    }
}
