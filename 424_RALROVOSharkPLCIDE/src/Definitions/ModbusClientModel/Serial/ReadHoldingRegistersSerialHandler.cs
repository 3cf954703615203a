/*
 * Serial handler for holding registers, each of which takes two data bytes.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    internal sealed class ReadHoldingRegistersSerialHandler
        : ModbusSerialReadFunctionHandler
    {
        public ReadHoldingRegistersSerialHandler()
            : base(ModbusFunctionCodeEnum.ReadHoldingRegisters)
        {
        }

        /// <summary>
        /// For example, 5 registers give 10 bytes. The byte cast keeps only the low eight bits, so
        /// 200 registers give 144.
        /// </summary>
        protected override byte GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            //count of registers * 2
            return (byte)(parameters.ElementCount * 2);
        }
    }
}
