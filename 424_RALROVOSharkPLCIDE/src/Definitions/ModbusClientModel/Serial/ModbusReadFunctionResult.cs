/*
 * Carries the outcome of a Modbus read: a success flag and the response bytes. ToString renders
 * these bytes as lowercase hex.
 */
using System.Diagnostics;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    [DebuggerDisplay("ModbusReadFunctionResult: {IsSuccess} -> {Response.Length}")]
    internal struct ModbusReadFunctionResult
    {
        /// <summary>
        /// Each read builds a new failed result whose Response is null.
        /// </summary>
        internal static ModbusReadFunctionResult Failure
        {
            get { return new ModbusReadFunctionResult { IsSuccess = false, Response = null }; }
        }

        public bool IsSuccess { get; set; }
        public byte[] Response { get; set; }

        public override string ToString()
        {
            return $"{IsSuccess} : {BufferToString()}";
        }

        private string BufferToString()
        {
            // Null and empty buffers both print as nothing, so Failure prints as "False : ".
            if (Response == null || Response.Length == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder(Response.Length * 2);
            foreach (var b in Response)
            {
                // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff".
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }
    }
}
