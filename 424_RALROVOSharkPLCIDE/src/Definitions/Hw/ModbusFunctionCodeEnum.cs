namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum ModbusFunctionCodeEnum : byte
    {
        /// <summary>
        /// The values are the Modbus protocol function codes and go straight into the frame's
        /// function byte, so they must not be renumbered. They are listed out of numeric order.
        /// </summary>
        ReadCoils = 1,
        ReadDiscreteInputs = 2,
        WriteSingleCoil = 5,
        WriteMultipleCoils = 15,
        ReadInputRegister = 4,
        ReadHoldingRegisters = 3,
        WriteSingleRegister = 6,
        WriteMultipleRegisters = 16,
        // The other function codes of the Modbus protocol 424's frame parser and monitor name
        ReadExceptionStatus = 7,
        Diagnostics = 8,
        FetchCommEventCounter = 11,
        FetchCommEventLog = 12,
        ReportServerId = 17,
        ReadFileRecord = 20,
        ReadFifoQueue = 24,
        MEI = 43,
    }
}
