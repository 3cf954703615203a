/*
 * Protocol constants. LeftBracket is the first byte of every telegram, and these names are
 * accepted as command numbers in address XML.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
    public enum ConstProperties
    {
        LeftBracket = 0xAA,
        CommandCR = 0x17,
        CommandCW = 0x18,
        Inhibit_Busmaster = 0x19,
        Detect_Concentrator = 0x26,
        HW_DCELODEKLAD = 0x27,
        VENDOR_ID = 0xEC29,
        ModelNo_BUSCOB = 0x6024,
        SetBreak = 0x4000,
        ResetBreak = 0x4001,
        ResetOutputBuffer = 0x4003,
        ResetInputBuffer = 0x4007,
        RS485_2_WIRE = 0x20
    }

}
