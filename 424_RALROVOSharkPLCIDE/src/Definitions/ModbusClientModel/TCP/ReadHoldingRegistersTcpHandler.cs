/*
 * TCP handler for holding registers, expecting two data bytes per register.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.TCP
{
    internal sealed class ReadHoldingRegistersTcpHandler
        : ModbusTcpReadFunctionHandler
    {
        public ReadHoldingRegistersTcpHandler()
            : base(ModbusFunctionCodeEnum.ReadHoldingRegisters)
        {
        }

        /// <summary>
        /// The ushort cast, unlike the serial byte cast, lets 200 registers give 400 bytes.
        /// </summary>
        protected override ushort GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            //count of registers * 2
            return (ushort)(parameters.ElementCount * 2);
        }
    }
}
