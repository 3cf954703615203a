/*
 * Modbus payload contracts: every payload has a function code, requests add a starting element,
 * and responses format text against their matched request.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    public interface IModbusPayload
    {
        Hw.ModbusFunctionCodeEnum FunctionCode { get; }
    }

    public interface IRequestPayload : IModbusPayload
    {
        ushort StartingElement { get; set; }
    }

    public interface IResponsePayload : IModbusPayload
    {
        string GetFormattedText(IRequestPayload matchedRequest);
    }
}
