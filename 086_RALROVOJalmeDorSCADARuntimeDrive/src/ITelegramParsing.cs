/*
 * Groups what a request needs, a hardware address, data length and value to write, with read and
 * write request builders, DataToSend bytes and a reply check.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    public interface ITelegramParsing
    {
        ModbusHWAddress ModbusHW { get; set; }
        ValueToWriteHolder ValueToWrite { get; }
        int DataLength { get; set; }
        byte[] DataToSend { get; }
        bool Error { get; set; }

        void ReadRequestToBytes();
        void WriteRequestToBytes();
        void CheckTelegramReceived(byte[] receivedTelegram);
    }
}
