namespace RALROVO.AlvoTix.CommServer.ModbusParser
{
    /// <summary>
    /// The Modbus function codes the parser serves (the second byte of an RTU telegram);
    /// Nothing marks a telegram whose header was not received.
    /// </summary>
    public enum TelegramTypes : byte
    {
        Nothing = 0,
        ReadCoils = 1,
        ReadDiscreteInputs = 2,
        ReadHoldingRegisters = 3,
        ReadInputRegisters = 4,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultipleCoils = 15,
        WriteMultipleRegisters = 16
    }
}
