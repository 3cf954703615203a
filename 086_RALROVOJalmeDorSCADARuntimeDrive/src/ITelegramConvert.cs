/*
 * Exposes a received telegram's transaction id, function, error flag and code, and data values,
 * beside ParseResponse, which takes the raw bytes.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    public interface ITelegramConvert
    {
        int TransactionId { get; set; }
        FunctionCode Function { get; set; }
        bool Error { get; set; }
        int ErrorCode { get; set; }
        int[] DataReceived { get; set; }
        void ParseResponse(byte[] receivedTelegram);
    }
}
