/*
 * Telegram kinds and the control bytes used to frame and acknowledge telegrams.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Term4
{
    public enum TelegramType { READ_REQUEST = 3, COMM_START = 5,  WRITE_REQUEST = 11 };
    public enum ControlChars : byte { ACK = 6, NAK = 0x15, BS = 0x08, STX = 0x02, ETX = 0x03, ENQ = 5, EOT = 4 }
}
