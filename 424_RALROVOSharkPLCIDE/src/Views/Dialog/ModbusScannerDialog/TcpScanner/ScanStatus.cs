/*
 * State of one scan: in progress (0, the default), succeeded or failed.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    public enum ScanStatus
    {
        InProgress,
        Success,
        Failed
    }
}
