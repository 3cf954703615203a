namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    public enum FunctionCode
    {
        ReadCoil = 1,
        ReadDiscreteInputs = 2,
        ReadHoldingRegisters = 3,
        ReadInputRegister = 4,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultipleCoils = 15,
        WriteMultipleRegisters = 16,
        /// <summary>
        /// Exception replies are the request code plus 128, with the high bit set.
        /// </summary>
        ReadCoilError = 129,
        ReadDiscreteInputsError = 130,
        ReadHoldingRegistersError = 131,
        ReadInputRegisterError = 132,
        WriteSingleCoilError = 133,
        WriteSingleRegisterError = 134,
        WriteMultipleRegistersError = 144,
        /// <summary>
        /// These exceed 255, so they cannot fit a one-byte Modbus function field.
        /// </summary>
        IngeconReadTan = 9699330,
        IngeconReadLimit = 9699332,
        IngeconWriteTan = 9699329,
        IngeconWriteLimit = 9699331,
        IngeconStartStop = 9699333,
    }
}
