
/*
 * Pairs a Modbus header with a payload, each constrained to its own interface.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    public interface IModbusFrame<THeader, TPayload> where THeader:IModbusHeader  where TPayload : IModbusPayload
    {
        THeader Header { get; set; }
        TPayload Payload { get; set; }

    }
}
