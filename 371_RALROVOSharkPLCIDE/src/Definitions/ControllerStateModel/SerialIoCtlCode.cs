/*
 * Numbers serial-port control operations: setting or reading line signals, frame spacing, and
 * purging buffers. The values run from 1 to 10.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    // ReSharper disable once InconsistentNaming
    public enum SerialIoCtlCode : int
    {
        SetBreak = 0x1,
        SetRts = 0x2,
        SetDtr = 0x3,
        GetCts = 0x4,
        GetDsr = 0x5,
        GetDcd = 0x6,
        FrameSpaceChars = 0x7,
        FrameSpaceTimeUs = 0x8,
        PurgeInput = 0x9,
        PurgeOutput = 0xA
    }
}
