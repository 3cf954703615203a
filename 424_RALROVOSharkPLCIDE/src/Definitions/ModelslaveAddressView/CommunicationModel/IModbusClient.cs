/*
 * Declares a Modbus client contract with four reads and four writes, each addressed by slave and
 * starting address and returning raw reply bytes.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModelslaveAddressView.CommunicationModel
{
    internal interface IModbusClient
    {
        /// <summary>
        /// Unlike ControllerDriverModbusAccess, these methods take no channel id and return byte[]
        /// rather than Memory&lt;byte&gt;.
        /// </summary>
        byte[] ReadCoils(byte slaveAddress, ushort startingCoil, ushort count);
        byte[] ReadDiscreteInputs(byte slaveAddress, ushort startingInput, ushort count);
        byte[] ReadHoldingRegisters(byte slaveAddress, ushort startingRegister, ushort count);
        byte[] ReadInputRegister(byte slaveAddress, ushort startingRegister, ushort count);

        /// <summary>
        /// Single writes carry one status or value in place of a count and a values array.
        /// </summary>
        byte[] WriteSingleCoil(byte slaveAddress, ushort startingCoil, ushort status);
        byte[] WriteSingleRegister(byte slaveAddress, ushort startingRegister, ushort value);
        byte[] WriteMultipleCoils(byte slaveAddress, ushort startingCoil, ushort count, byte[] values);
        byte[] WriteMultipleRegisters(byte slaveAddress, ushort startingRegister, ushort count, byte[] values);
    }
}
