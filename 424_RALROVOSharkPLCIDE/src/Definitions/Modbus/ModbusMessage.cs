/*
 * Turns serial and TCP Modbus frames into one-line log text. Requests format themselves through
 * ToString, but responses need the request they answer, because the response payload is decoded
 * against that request's payload. Serial lines also show the CRC as four hex digits.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    #region Serial-Line and TCP-IP

    #region Modbus Messages

    public sealed class ModbusSerialRequest : ModbusSerialFrame<IRequestPayload>
    {
        public override string ToString()
        {
            return SH.Format(GT._("=> Send: {0}, {1}, CRC 0x{2}"), Header.ToString(), Payload.ToString(), Checksum.ToString("X4"));
        }
    }

    public sealed class ModbusTcpRequest : ModbusTcpFrame<IRequestPayload>
    {
        public override string ToString()
        {
            return SH.Format(GT._("=> Send: {0}, {1}"), Header.ToString(), Payload.ToString());
        }
    }

    #endregion

    #region Modbus Responses

    public sealed class ModbusSerialResponse : ModbusSerialFrame<IResponsePayload>
    {
        /// <summary>
        /// matchedRequest must not be null, since its Payload is read directly; that payload gives
        /// the response the starting address and quantity it uses to number its values.
        /// </summary>
        public string GetParsedText(ModbusSerialRequest matchedRequest)
        {
            return SH.Format(GT._("<= Recv: {0}, {1}, CRC 0x{2}"), Header.ToString(), Payload.GetFormattedText(matchedRequest.Payload), Checksum.ToString("X4"));
        }
    }

    public sealed class ModbusTcpResponse : ModbusTcpFrame<IResponsePayload>
    {
        public string GetParsedText(ModbusTcpRequest matchedRequest)
        {
            return SH.Format(GT._("<= Recv: {0}, {1}"), Header.ToString(), Payload.GetFormattedText(matchedRequest.Payload));
        }
    }

    #endregion

    #endregion
}
