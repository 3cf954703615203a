/*
 * Serial handler for input registers; each register is two data bytes.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    internal sealed class ReadInputRegistersSerialHandler
        : ModbusSerialReadFunctionHandler
    {
        public ReadInputRegistersSerialHandler()
            : base(ModbusFunctionCodeEnum.ReadInputRegister)
        {
        }

        /// <summary>
        /// For example, 4 registers give 8, which must match the reply's byte-count field.
        /// </summary>
        protected override byte GetExpectedDataSize(ModbusReadFunctionParameters parameters)
        {
            return (byte)(parameters.ElementCount * 2);
        }
    }
}
