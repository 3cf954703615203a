namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    /// <summary>
    /// The header part of a Modbus frame: the serial line's slave address or the TCP application
    /// header (written from its users, IModbusFrame's constraint and the two headers; nothing is
    /// read through the interface itself).
    /// </summary>
    public interface IModbusHeader
    {
    }
}
