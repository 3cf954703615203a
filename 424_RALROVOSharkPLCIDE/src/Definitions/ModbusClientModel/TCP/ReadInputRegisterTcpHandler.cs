/*
 * TCP handler for input registers; the expected data length is twice the register count.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.TCP
{
    internal sealed class ReadInputRegisterTcpHandler
        : ModbusTcpReadFunctionHandler
    {
        public ReadInputRegisterTcpHandler()
            : base(ModbusFunctionCodeEnum.ReadInputRegister)
        {
        }

        /// <summary>
        /// For example, 3 registers give 6 data bytes after the MBAP and function headers.
        /// </summary>
        protected override ushort GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            return (ushort)(parameters.ElementCount * 2);
        }
    }
}
